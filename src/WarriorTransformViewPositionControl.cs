/*
 * Synchronizes a 2D position over Photon. The owner writes it as two shorts, plus speed and turn
 * speed when either option is SynchronizeValues. Receivers decode it and keep a capped queue of
 * earlier received positions. Each frame, UpdatePosition sets a target of the latest network
 * position plus an extrapolated offset. It moves toward that target by the model's interpolation
 * option, then snaps if too far off. OnPhotonSerializeView must be called from the view's
 * serialize callback and UpdatePosition once per frame.
 */
using UnityEngine;
using System.Collections.Generic;

//! Position functions.
/*!
 * Class that acts as a wrapper around the initial transform view position control.
*/
public class WarriorTransformViewPositionControl
{
    PhotonTransformViewPositionModel m_Model;
    float m_CurrentSpeed;
    double m_LastSerializeTime;

    /// <summary>
    /// Earlier received positions with the oldest at the head. DeserializeData caps the count, and
    /// speed and direction estimates use the span from the oldest to m_NetworkPosition.
    /// </summary>
    public Queue<Vector2> m_OldNetworkPositions = new Queue<Vector2>();

    Vector2 m_SynchronizedSpeed = Vector2.zero;
    float m_SynchronizedTurnSpeed = 0;

    Vector2 m_NetworkPosition;

    /// <summary>
    /// Each axis is sent as a fraction of ±75 units. For example, 37.5 becomes 16383, which decodes
    /// to about 37.4989, a step of about 0.0023 units.
    /// </summary>
    public const float MAX_MAP_HALF_WIDTH = 75.0f;

    /// <summary>
    /// Compared with a squared length, so a displacement under about 0.55 units counts as standing
    /// still.
    /// </summary>
    public const float MIN_SQR_DETECT_MOVEMENT_AMOUNT = 0.3f;

    /// <summary>
    /// Cleared after every serialize, so Disabled mode snaps once per update and then holds.
    /// </summary>
    bool m_UpdatedPositionAfterOnSerialize = true;

    public WarriorTransformViewPositionControl(PhotonTransformViewPositionModel model)
    {
        m_Model = model;
    }

    /// <summary>
    /// Returns the head of the queue, or the current network position when the queue is empty, so
    /// any estimate from it becomes zero.
    /// </summary>
    Vector2 GetOldestStoredNetworkPosition()
    {
        Vector2 pos = m_NetworkPosition;
        if (m_OldNetworkPositions.Count > 0)
        {
            pos = m_OldNetworkPositions.Peek();
        }

        return pos;
    }

    /// <summary>
    /// Set on the owner before serializing; overwritten on receivers by DeserializeData.
    /// </summary>
    public void SetSynchronizedValues(Vector2 speed, float turnSpeed)
    {
        m_SynchronizedSpeed = speed;
        m_SynchronizedTurnSpeed = turnSpeed;
    }

    public Vector2 UpdatePosition(Vector2 currentPosition)
    {
        Vector2 targetPosition = GetNetworkPosition() + GetExtrapolatedPositionOffset();

        switch (m_Model.InterpolateOption)
        {
            case PhotonTransformViewPositionModel.InterpolateOptions.Disabled:
                // Disabled mode jumps to the target only once after each serialize and ignores
                // later extrapolation until the next one.
                if (!m_UpdatedPositionAfterOnSerialize)
                {
                    currentPosition = targetPosition;
                    m_UpdatedPositionAfterOnSerialize = true;   // note: neither Disabled nor Estimated need this. it just helps to avoid duplicate code
                }
                break;
            case PhotonTransformViewPositionModel.InterpolateOptions.FixedSpeed:
                currentPosition = Vector2.MoveTowards(currentPosition, targetPosition, Time.deltaTime * m_Model.InterpolateMoveTowardsSpeed);
                break;
            case PhotonTransformViewPositionModel.InterpolateOptions.EstimatedSpeed:
                if (m_OldNetworkPositions.Count == 0) // if we don't have any data we can't estimate speed and stop now
                {
                    break;
                }

                // Distance from oldest to newest divided by the number of stored intervals, times
                // the send rate. For example, 3 units over 3 stored positions at a send rate of 10
                // gives 10 units per second.
                float estimatedSpeed = Vector2.Distance(m_NetworkPosition, GetOldestStoredNetworkPosition()) / m_OldNetworkPositions.Count * (float)PhotonNetwork.sendRateOnSerialize;

                currentPosition = Vector2.MoveTowards(currentPosition, targetPosition, Time.deltaTime * estimatedSpeed);
                break;
            case PhotonTransformViewPositionModel.InterpolateOptions.SynchronizeValues:
                // With zero synchronized speed there is no rate to move at, so the position snaps
                // to the target.
                if (m_SynchronizedSpeed.magnitude == 0)
                {
                    currentPosition = targetPosition;

                    // don't do any lerping in this case
                    break;
                }

                currentPosition = Vector2.MoveTowards(currentPosition, targetPosition, Time.deltaTime * m_SynchronizedSpeed.magnitude);
                break;
            case PhotonTransformViewPositionModel.InterpolateOptions.Lerp:
                // Each frame closes a fraction deltaTime times speed of the remaining gap. For
                // example, 0.016 times 5 is 8%, so movement slows near the target.
                currentPosition = Vector2.Lerp(currentPosition, targetPosition, Time.deltaTime * m_Model.InterpolateLerpSpeed);
                break;
            default:
                break;
        }

        if (m_Model.TeleportEnabled)
        {
            // Measured against the raw network position, not the extrapolated target, and snaps to
            // that raw position.
            if (Vector2.Distance(currentPosition, GetNetworkPosition()) > m_Model.TeleportIfDistanceGreaterThan)
            {
                currentPosition = GetNetworkPosition();
            }
        }

        return currentPosition;
    }

    public Vector2 GetNetworkPosition()
    {
        return m_NetworkPosition;
    }

    public Vector2 GetExtrapolatedPositionOffset()
    {
        // Seconds since the last serialize on this client. When enabled, the ping in milliseconds
        // is added as seconds.
        float timePassed = (float)(PhotonNetwork.time - m_LastSerializeTime);
        if (m_Model.ExtrapolateIncludingRoundTripTime)
        {
            timePassed += (PhotonNetwork.GetPing() / 1000.0f);
        }

        Vector2 extrapolatedPositionOffset = Vector2.zero;
        switch (m_Model.ExtrapolateOption)
        {
            case PhotonTransformViewPositionModel.ExtrapolateOptions.SynchronizeValues:
                // Scales the synced velocity by elapsed time, then turns it about Y by the angle
                // turned over that time, converting to 3D and back around the rotation.
                Quaternion rotBetweenFromTo = Quaternion.Euler(0,(m_SynchronizedTurnSpeed * timePassed),0);
                extrapolatedPositionOffset = Helpers.Vec3To2(rotBetweenFromTo * (Helpers.Vec2To3(m_SynchronizedSpeed) * timePassed));
                break;
            case PhotonTransformViewPositionModel.ExtrapolateOptions.FixedSpeed:
                // Heads from the oldest stored position toward the newest at the model's fixed
                // speed; the offset is zero when the two are equal.
                Vector2 movementVectorNormalized = (m_NetworkPosition - GetOldestStoredNetworkPosition()).normalized;
                extrapolatedPositionOffset = movementVectorNormalized * m_Model.ExtrapolateSpeed * timePassed;
                break;
            case PhotonTransformViewPositionModel.ExtrapolateOptions.EstimateSpeedAndTurn:
                // For example, a displacement of (1, 0) at a send rate of 10 becomes (10, 0) per
                // second, giving (0.5, 0) after 0.05 seconds.
                Vector2 estimatedSpeed = m_NetworkPosition - GetOldestStoredNetworkPosition();
                if (estimatedSpeed.sqrMagnitude < MIN_SQR_DETECT_MOVEMENT_AMOUNT)
                {
                    estimatedSpeed = Vector2.zero;
                }
                else
                {
                    estimatedSpeed *= (float)PhotonNetwork.sendRateOnSerialize;
                }

                extrapolatedPositionOffset = estimatedSpeed * timePassed;
                break;
            default:
                break;
        }

        return extrapolatedPositionOffset;
    }

    public void OnPhotonSerializeView(Vector2 currentPosition, PhotonStream stream, PhotonMessageInfo info)
    {
        // When disabled, neither the timestamp nor the snap flag is touched.
        if (!m_Model.SynchronizeEnabled)
        {
            return;
        }

        if (stream.isWriting)
        {
            SerializeData(currentPosition, stream, info);
        }
        else
        {
            DeserializeData(stream, info);
        }

        // The timestamp starts the extrapolation clock, and clearing the flag lets Disabled mode
        // snap once.
        m_LastSerializeTime = PhotonNetwork.time;
        m_UpdatedPositionAfterOnSerialize = false;
    }

    void SerializeData(Vector2 currentPosition, PhotonStream stream, PhotonMessageInfo info)
    {
        // map to shorts for better serialization
        short x = (short)((currentPosition.x / MAX_MAP_HALF_WIDTH) * short.MaxValue);
        // DeserializeData reads in this same order and needs the same model options, or the
        // optional speed fields would be read out of step.
        short z = (short)((currentPosition.y / MAX_MAP_HALF_WIDTH) * short.MaxValue);
        stream.SendNext(x);
        stream.SendNext(z);

        // The writer keeps its unquantized position as the network position.
        m_NetworkPosition = currentPosition;

        if (m_Model.ExtrapolateOption == PhotonTransformViewPositionModel.ExtrapolateOptions.SynchronizeValues ||
            m_Model.InterpolateOption == PhotonTransformViewPositionModel.InterpolateOptions.SynchronizeValues)
        {
            stream.SendNext(m_SynchronizedSpeed);
            stream.SendNext(m_SynchronizedTurnSpeed);
        }
    }

    void DeserializeData(PhotonStream stream, PhotonMessageInfo info)
    {
        // map back from shorts
        short x = ((short)(stream.ReceiveNext()));
        short z = ((short)(stream.ReceiveNext()));
        Vector2 networkPosition = new Vector2(x / ((float)short.MaxValue) * MAX_MAP_HALF_WIDTH, z / ((float)short.MaxValue) * MAX_MAP_HALF_WIDTH);

        if (m_Model.ExtrapolateOption == PhotonTransformViewPositionModel.ExtrapolateOptions.SynchronizeValues ||
            m_Model.InterpolateOption == PhotonTransformViewPositionModel.InterpolateOptions.SynchronizeValues)
        {
            m_SynchronizedSpeed = (Vector2)stream.ReceiveNext();
            m_SynchronizedTurnSpeed = (float)stream.ReceiveNext();
        }

        // On the first packet, the previous value is seeded with the new one, so oldest equals
        // newest and no speed is estimated from a stale origin.
        if (m_OldNetworkPositions.Count == 0)
        {
            m_NetworkPosition = networkPosition;
        }

        m_OldNetworkPositions.Enqueue(m_NetworkPosition);

        m_NetworkPosition = networkPosition;

        // Keeps at most ExtrapolateNumberOfStoredPositions entries, dropping the oldest first; a
        // cap of 0 empties the queue every time.
        while (m_OldNetworkPositions.Count > m_Model.ExtrapolateNumberOfStoredPositions)
        {
            m_OldNetworkPositions.Dequeue();
        }
    }
}
