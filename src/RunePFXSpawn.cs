/*
 * Clones the assigned effect prefab once, at and under the parent, and keeps it hidden. Each
 * OnSpawnPFX call turns it off and on again, so the effect restarts even if it is still active.
 */
using UnityEngine;

public class RunePFXSpawn : MonoBehaviour
{

    [SerializeField] private GameObject runeEquippedPFX;

    private void Awake()
    {
        runeEquippedPFX = Instantiate(runeEquippedPFX, transform.parent.position, Quaternion.identity, transform.parent);
        runeEquippedPFX.SetActive(false);
    }

    public void OnSpawnPFX()
    {
        runeEquippedPFX.SetActive(false);
        runeEquippedPFX.SetActive(true);
    }
}
