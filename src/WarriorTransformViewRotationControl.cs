/*
 * Synchronizes only yaw over Photon, packed into one byte. Each frame it supplies the rotation to
 * show: the received one directly, or a step toward it by RotateTowards or Lerp.
 */
using UnityEngine;

//! Rotation functions.
/*!
 * Class that acts as a wrapper around the initial transform view rotation control.
*/
public class WarriorTransformViewRotationControl
{
    PhotonTransformViewRotationModel m_Model;
    Quaternion m_NetworkRotation;

    public WarriorTransformViewRotationControl(PhotonTransformViewRotationModel model)
    {
        m_Model = model;
    }

    public Quaternion GetNetworkRotation()
    {
        return m_NetworkRotation;
    }

    public Quaternion GetRotation(Quaternion currentRotation)
    {
        switch (m_Model.InterpolateOption)
        {
            // Any unlisted option falls through to Disabled and shows the network rotation
            // directly.
            default:
            case PhotonTransformViewRotationModel.InterpolateOptions.Disabled:
                return m_NetworkRotation;
            case PhotonTransformViewRotationModel.InterpolateOptions.RotateTowards:
                // Turns at most InterpolateRotateTowardsSpeed degrees per second toward the
                // network rotation.
                return Quaternion.RotateTowards(currentRotation, m_NetworkRotation, m_Model.InterpolateRotateTowardsSpeed * Time.deltaTime); ;
            case PhotonTransformViewRotationModel.InterpolateOptions.Lerp:
                return Quaternion.Lerp(currentRotation, m_NetworkRotation, m_Model.InterpolateLerpSpeed * Time.deltaTime);
                
        }
    }

    public void OnPhotonSerializeView(Quaternion currentRotation, PhotonStream stream, PhotonMessageInfo info)
    {
        if (!m_Model.SynchronizeEnabled)
        {
            return;
        }

        if (stream.isWriting)
        {
            // Yaw in [0, 360) maps to 0–255, about 1.41 degrees per step. For example, 180 becomes
            // 127, which decodes to about 179.3.
            byte mappedTurn = (byte)((currentRotation.eulerAngles.y / 360.0f) * 255.0f);
            stream.SendNext(mappedTurn);
            // The writer keeps its exact rotation, while receivers get the quantized yaw with
            // pitch and roll zeroed.
            m_NetworkRotation = currentRotation;
        }
        else
        {
            byte serializedMappedTurn = (byte)stream.ReceiveNext();
            m_NetworkRotation = Quaternion.Euler(0, (serializedMappedTurn / 255.0f) * 360.0f, 0);
        }
    }
}
