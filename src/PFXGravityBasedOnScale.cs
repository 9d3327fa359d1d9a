/*
 * Scales each listed particle system's gravity modifier by this object's X scale each time Init is
 * called.
 */
using UnityEngine;

public class PFXGravityBasedOnScale : MonoBehaviour
{
    [System.Serializable]
    public class PFXInfo
    {
        public ParticleSystem pfx;
        public float defaultGravity;
    }

    [SerializeField]
    private PFXInfo[] pfxToUpdate;

    public void Init()
    {
        float size = transform.localScale.x;
        for(int i = 0; i < pfxToUpdate.Length; ++i)
        {
            PFXInfo info = pfxToUpdate[i];

            var mainModule = info.pfx.main;
            // With defaultGravity 1 and X scale 2, the modifier becomes a constant 2. Y and Z
            // scale are not used.
            mainModule.gravityModifier = new ParticleSystem.MinMaxCurve(info.defaultGravity * size);
        }
    }
}
