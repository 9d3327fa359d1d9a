/*
 * Turns a boost trail's continuous particle emission on or off. Each time the trail is shown, it
 * also restarts a set of burst objects, which Update hides once burstVisibleDuration has passed on
 * the fixed-time clock. A timeToDisableBursts of zero means no bursts are pending.
 */
using UnityEngine;

public class BoostTrail : MonoBehaviour {

    [SerializeField]
    ParticleSystem mainPFX;
    [SerializeField]
    GameObject[] burstPFX;
    [SerializeField]
    float burstVisibleDuration = 1f;

    float timeToDisableBursts;


    public void ShowOrHide(bool a_show)
    {
        ParticleSystem.EmissionModule emit = mainPFX.emission;
        emit.enabled = a_show;

        if (a_show)
        {
            for (int i = 0; i < burstPFX.Length; i++)
            {
                // If bursts from an earlier call are still showing, they are deactivated first so
                // SetActive(true) puts them through a fresh enable.
                if (timeToDisableBursts != 0f)
                    burstPFX[i].SetActive(false);

                burstPFX[i].SetActive(true);
            }

            timeToDisableBursts = Time.fixedTime + burstVisibleDuration;
        }
    }

    void Update()
    {
        if (timeToDisableBursts != 0f && Time.fixedTime > timeToDisableBursts)
        {
            for (int i = 0; i < burstPFX.Length; i++)
            {
                burstPFX[i].SetActive(false);
            }

            timeToDisableBursts = 0f;
        }
    }
}
