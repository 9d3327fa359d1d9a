/*
 * Equips through the base locator, then caches the new instance's WeaponArt component.
 */
using UnityEngine;

public class WeaponLocator : ArtLocator
{
    [System.NonSerialized]
    public WeaponArt weaponArt;

    public override Transform EquipItem(GameObject prefab)
    {
        Transform t = base.EquipItem(prefab);
        weaponArt = t.GetComponent<WeaponArt>();
        return t;
    }
}
