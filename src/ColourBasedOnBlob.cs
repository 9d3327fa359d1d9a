/*
 * Tints an effect to match a blob. Init swaps in the given inner and outer materials and sets
 * every particle system's start colour to a random pick between two colours. When Init got a
 * recycle pool, Update hands the object back to that pool once none of its particle systems is
 * alive.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColourBasedOnBlob : MonoBehaviour {
    public List<Renderer> innerColourRenderers;
    public List<Renderer> outerColourRenderers;
    public List<ParticleSystem> particleRenderers;
    RecycleStack recyclePool;

    public void Init(Material a_innerMaterial, Material a_outerMaterial, Color a_startColorFrom, Color a_startColorTo, RecycleStack a_recyclePool = null) {

        for (int i = 0; i < innerColourRenderers.Count; ++i)
        {
            innerColourRenderers[i].material = a_innerMaterial;
        }

        for (int i = 0; i < outerColourRenderers.Count; ++i)
        {
            outerColourRenderers[i].material = a_outerMaterial;
        }

        for (int i = 0; i < particleRenderers.Count; ++i)
        {
            var main = particleRenderers[i].main;
            main.startColor = new ParticleSystem.MinMaxGradient(a_startColorFrom, a_startColorTo);
        }

        // A null pool leaves the object in place after its particles finish.
        recyclePool = a_recyclePool;
    }
    
    private void Update() {
        if (recyclePool != null) {
            for (int i = 0; i < particleRenderers.Count; ++i)
            {
                // A single live system keeps the object out of the pool for this frame.
                if (particleRenderers[i].IsAlive())
                    return;
            }

            recyclePool.Recycle(gameObject);
        }
    }
}
