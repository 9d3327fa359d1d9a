/*
 * Pairs renderers with substitute materials for a menu silhouette. The lookup scans the serialized
 * pairs in order and returns the first matching entry's materials, or an empty array and false
 * when none match.
 */
using UnityEngine;

public class EquipmentArt : MonoBehaviour
{
    [System.Serializable]
    public class RendererWithOverrideMaterials
    {
        public Renderer renderer;
        public Material[] overrideMaterials;
    }

    [SerializeField]
    RendererWithOverrideMaterials[] menuSilhouetteOverrides;

    public bool RendererIsWithinOverrides(Renderer a_renderer, out Material[] a_overrideMats)
    {
        for (int i = 0; i < menuSilhouetteOverrides.Length; i++)
        {
            if (menuSilhouetteOverrides[i].renderer == a_renderer)
            {
                a_overrideMats = menuSilhouetteOverrides[i].overrideMaterials;
                return true;
            }
        }
        a_overrideMats = new Material[0];
        return false;
    }
}
