using UnityEngine;

/// <summary>
/// The player's network transform, observed by its PhotonView. The owner sends its ground-plane
/// (x,z) position and yaw; other clients move their copy toward what they received. Height is
/// never synchronised, so local effects on y (stun hops) are kept. Disabling the component stops
/// the moving only, e.g. while a hook pulls the player locally.
/// </summary>
public class WarriorTransformView : Photon.MonoBehaviour, IPunObservable
{
    [SerializeField]
    private PhotonTransformViewPositionModel m_PositionModel = new PhotonTransformViewPositionModel();
    [SerializeField]
    private PhotonTransformViewRotationModel m_RotationModel = new PhotonTransformViewRotationModel();

    private WarriorTransformViewPositionControl m_PositionControl;
    private WarriorTransformViewRotationControl m_RotationControl;

    private bool m_ReceivedNetworkUpdate = false;

    private Vector2 m_LastOwnPosition;
    private float m_LastOwnYaw;

    private void Awake()
    {
        m_PositionControl = new WarriorTransformViewPositionControl(m_PositionModel);
        m_RotationControl = new WarriorTransformViewRotationControl(m_RotationModel);
        m_LastOwnPosition = Helpers.Vec3To2(transform.position);
        m_LastOwnYaw = transform.rotation.eulerAngles.y;
    }

    private void Update()
    {
        if (photonView.isMine)
        {
            UpdateOwnSpeed();
            return;
        }

        if (!m_ReceivedNetworkUpdate)
        {
            return;
        }

        if (m_PositionModel.SynchronizeEnabled)
        {
            Vector2 position = m_PositionControl.UpdatePosition(Helpers.Vec3To2(transform.position));
            transform.position = new Vector3(position.x, transform.position.y, position.y);
        }

        if (m_RotationModel.SynchronizeEnabled)
        {
            transform.rotation = m_RotationControl.GetRotation(transform.rotation);
        }
    }

    /// <summary>
    /// The owner measures its own ground speed (units/s) and turn speed (degrees/s) each frame, for
    /// the SynchronizeValues options.
    /// </summary>
    private void UpdateOwnSpeed()
    {
        Vector2 position = Helpers.Vec3To2(transform.position);
        float yaw = transform.rotation.eulerAngles.y;
        if (Time.deltaTime > 0f)
        {
            m_PositionControl.SetSynchronizedValues((position - m_LastOwnPosition) / Time.deltaTime,
                Mathf.DeltaAngle(m_LastOwnYaw, yaw) / Time.deltaTime);
        }
        m_LastOwnPosition = position;
        m_LastOwnYaw = yaw;
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // The order is the same on both sides: position values, then the yaw byte.
        m_PositionControl.OnPhotonSerializeView(Helpers.Vec3To2(transform.position), stream, info);
        m_RotationControl.OnPhotonSerializeView(transform.rotation, stream, info);

        if (!stream.isWriting && !m_ReceivedNetworkUpdate)
        {
            // The first update places the copy at once instead of sliding it in from where it
            // was created.
            m_ReceivedNetworkUpdate = true;
            if (m_PositionModel.SynchronizeEnabled)
            {
                Vector2 position = m_PositionControl.GetNetworkPosition();
                transform.position = new Vector3(position.x, transform.position.y, position.y);
            }
            if (m_RotationModel.SynchronizeEnabled)
            {
                transform.rotation = m_RotationControl.GetNetworkRotation();
            }
        }
    }
}
