/*
 * Destroys its game object on the first frame the assigned particle system is not playing.
 */
using UnityEngine;

public class DestroyAfterPFX : MonoBehaviour
{
    [SerializeField]
    ParticleSystem m_particleSystem;

    private void Update()
    {
        if(!m_particleSystem.isPlaying)
        {
            Destroy(gameObject);
        }
    }
}
