// Stand-in for PUN classic's PhotonTransformViewPositionModel and PhotonTransformViewRotationModel (Photon
// Unity Networking, not rebuilt): the inspector settings of a network transform, plain data.
using System;

[Serializable]
public class PhotonTransformViewPositionModel
{
    public enum InterpolateOptions { Disabled, FixedSpeed, EstimatedSpeed, SynchronizeValues, Lerp }
    public enum ExtrapolateOptions { Disabled, SynchronizeValues, EstimateSpeedAndTurn, FixedSpeed }

    public bool SynchronizeEnabled;
    public bool TeleportEnabled = true;
    public float TeleportIfDistanceGreaterThan = 3f;
    public InterpolateOptions InterpolateOption = InterpolateOptions.EstimatedSpeed;
    public float InterpolateMoveTowardsSpeed = 1f;
    public float InterpolateLerpSpeed = 1f;
    public ExtrapolateOptions ExtrapolateOption = ExtrapolateOptions.Disabled;
    public float ExtrapolateSpeed = 1f;
    public bool ExtrapolateIncludingRoundTripTime = true;
    public int ExtrapolateNumberOfStoredPositions = 1;
}

[Serializable]
public class PhotonTransformViewRotationModel
{
    public enum InterpolateOptions { Disabled, RotateTowards, Lerp }

    public bool SynchronizeEnabled;
    public InterpolateOptions InterpolateOption = InterpolateOptions.RotateTowards;
    public float InterpolateRotateTowardsSpeed = 180f;
    public float InterpolateLerpSpeed = 5f;
}
