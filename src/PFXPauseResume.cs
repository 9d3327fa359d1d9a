/*
 * Pauses a particle system a set time after the object is enabled and optionally resumes it later,
 * timed on Time.fixedTime. OnEnable schedules the pause; Update pauses at that time and, when
 * pauseDuration is above zero, schedules the resume.
 */
using UnityEngine;

public class PFXPauseResume : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem pfxToPause;
    public float pfxDuration;

    private float timeToPause;
    private float timeToUnpause;

    [SerializeField]
    bool pauseChildren = true;
    [SerializeField]
    float pauseTime = 1.0f;
    public float pauseDuration = 3.0f;

    void OnEnable()
    {
        this.timeToPause = Time.fixedTime + this.pauseTime;
    }

    void Update()
    {
        // Zero marks a timer as not scheduled, so each pause and resume fires once per enable.
        // With pauseTime 1 and pauseDuration 3, enabling at 5 s pauses just after 6 s and resumes
        // just after 9 s.
        if (this.timeToPause != 0.0f && Time.fixedTime > this.timeToPause)
        {
            this.pfxToPause.Pause(this.pauseChildren);
            this.timeToPause = 0.0f;

            if (this.pauseDuration > 0.0f)
            {
                this.timeToUnpause = Time.fixedTime + this.pauseDuration;
            }
        }
        else if (this.timeToUnpause != 0.0f && Time.fixedTime > this.timeToUnpause)
        {
            this.pfxToPause.Play(this.pauseChildren);
            this.timeToUnpause = 0.0f;
        }
    }
}
