/*
 * Swaps the container's current children for a fresh prefab instance at the container's origin,
 * with zero rotation, unit scale and the container's layer set through its hierarchy.
 */
using UnityEngine;

public class ArtLocator : MonoBehaviour
{
    [SerializeField]
    Transform meshContainer;

    // Equipping an item
    public virtual Transform EquipItem(GameObject prefab)
    {
        for (int i = meshContainer.childCount - 1; i >= 0; i--)
        {
            DestroyImmediate(meshContainer.GetChild(0).gameObject);
        }

        Transform t = Instantiate(prefab).transform;
        t.SetParent(meshContainer);
        t.localPosition = t.localEulerAngles = Vector3.zero;
        t.localScale = Vector3.one;

        Helpers.SetLayerRecursively(t.gameObject, meshContainer.gameObject.layer);

        return t;
    }
}
