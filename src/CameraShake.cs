using UnityEngine;

/// <summary>
/// Sits on a camera and shakes it for a short time, by named profile. The match and menu cameras
/// register as instance, the pregame podium camera as pregameInstance. The shake is an offset in
/// the camera's own right/up plane, added on top of wherever other scripts put the camera.
/// </summary>
public class CameraShake : MonoBehaviour
{
    [System.Serializable]
    public class ShakeProfile
    {
        public string name;
        public float duration;
        public float magnitude;
        /// <summary>
        /// Positional shakes only: full strength at the listener, none from this distance on.
        /// </summary>
        public float radius;
    }

    public static CameraShake instance;
    public static CameraShake pregameInstance;

    [SerializeField]
    private bool isPregameCamera;

    [SerializeField]
    private ShakeProfile[] profiles =
    {
        new ShakeProfile { name = "Spike", duration = 0.15f, magnitude = 0.15f },
        new ShakeProfile { name = "Hook", duration = 0.2f, magnitude = 0.2f },
        new ShakeProfile { name = "Counter", duration = 0.25f, magnitude = 0.25f },
        new ShakeProfile { name = "SpinHit", duration = 0.2f, magnitude = 0.2f },
        new ShakeProfile { name = "GetHit", duration = 0.2f, magnitude = 0.25f },
        new ShakeProfile { name = "Reach", duration = 0.2f, magnitude = 0.2f },
        new ShakeProfile { name = "Boost", duration = 0.3f, magnitude = 0.1f },
        new ShakeProfile { name = "ChestOpen", duration = 0.5f, magnitude = 0.3f },
        new ShakeProfile { name = "PregameCenterPlayer", duration = 0.4f, magnitude = 0.4f },
        new ShakeProfile { name = "PregameSidePlayers", duration = 0.3f, magnitude = 0.25f },
        new ShakeProfile { name = "PregameOuterPlayers", duration = 0.25f, magnitude = 0.15f },
        new ShakeProfile { name = "Bomb", duration = 0.4f, magnitude = 0.5f, radius = 12f },
        new ShakeProfile { name = "Fireball", duration = 0.25f, magnitude = 0.3f, radius = 8f },
        new ShakeProfile { name = "Slam", duration = 0.35f, magnitude = 0.4f, radius = 10f },
    };

    private float duration;
    private float timeLeft;
    private float magnitude;
    private Vector3 appliedOffset;

    private void Awake()
    {
        if (isPregameCamera)
        {
            pregameInstance = this;
        }
        else
        {
            instance = this;
        }
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
        if (pregameInstance == this)
        {
            pregameInstance = null;
        }
    }

    public void StartCameraShake(string a_profile)
    {
        ShakeProfile profile = GetProfile(a_profile);
        if (profile != null)
        {
            Shake(profile.duration, profile.magnitude);
        }
    }

    /// <summary>
    /// Shake for something happening at a_position: weaker the further it is from the local
    /// player (or, without one, from the camera's ground position), nothing beyond the profile's
    /// radius.
    /// </summary>
    public void StartCameraShakeAtPosition(string a_profile, Vector3 a_position)
    {
        ShakeProfile profile = GetProfile(a_profile);
        if (profile == null)
        {
            return;
        }

        Vector3 listener = transform.position;
        if (PlayerController.localInstance != null && PlayerController.localInstance.controlledPlayer != null)
        {
            listener = PlayerController.localInstance.controlledPlayer.position;
        }

        float distance = Vector2.Distance(Helpers.Vec3To2(listener), Helpers.Vec3To2(a_position));
        float falloff = profile.radius > 0f ? 1f - distance / profile.radius : 1f;
        if (falloff > 0f)
        {
            Shake(profile.duration, profile.magnitude * falloff);
        }
    }

    /// <summary>
    /// Stops any shake and puts the camera back where it was without it.
    /// </summary>
    public void Reset()
    {
        timeLeft = 0f;
        transform.position -= appliedOffset;
        appliedOffset = Vector3.zero;
    }

    private ShakeProfile GetProfile(string a_name)
    {
        for (int i = 0; i < profiles.Length; i++)
        {
            if (profiles[i].name == a_name)
            {
                return profiles[i];
            }
        }
        Debug.LogWarning("CameraShake: no profile named '" + a_name + "'");
        return null;
    }

    /// <summary>
    /// A weaker shake does not cut short a stronger one that is still running.
    /// </summary>
    private void Shake(float a_duration, float a_magnitude)
    {
        if (timeLeft > 0f && magnitude * (timeLeft / duration) > a_magnitude)
        {
            return;
        }
        duration = a_duration;
        timeLeft = a_duration;
        magnitude = a_magnitude;
    }

    private void LateUpdate()
    {
        Vector3 offset = Vector3.zero;
        if (timeLeft > 0f)
        {
            timeLeft -= Time.deltaTime;
            // Strength fades linearly to nothing over the shake.
            float strength = timeLeft > 0f ? magnitude * (timeLeft / duration) : 0f;
            Quaternion rotation = transform.rotation;
            offset = (rotation * Vector3.right) * (Random.Range(-1f, 1f) * strength)
                + (rotation * Vector3.up) * (Random.Range(-1f, 1f) * strength);
        }

        if (offset != appliedOffset)
        {
            transform.position += offset - appliedOffset;
            appliedOffset = offset;
        }
    }
}
