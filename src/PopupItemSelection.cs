/*
 * Builds a list of equip items from a prefab under a parent transform and repopulates them on each
 * refresh.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupItemSelection : MonoBehaviour {
    [Header("Hierarchy")]
    [SerializeField] Transform listHierarchy = null;
    [Header("Prefabs")]
    [SerializeField] GameObject listItemPrefab = null;
    protected EquipListItem[] listItems;

    public virtual void RefreshList(int a_listLength, NotiIconWithChildren a_parentNotiIcon) {
        // Items are created only on the first call and reused afterwards, so a_listLength must not
        // exceed the first call's length.
        if (listItems == null) { // Populate from shop prefab
            listItems = new EquipListItem[a_listLength];
            for (int i = 0; i < a_listLength; ++i) {
                GameObject go = Instantiate(listItemPrefab, listHierarchy);
                EquipListItem script = go.GetComponent<EquipListItem>();
                if (script == null) {
                    throw new UnityException("Could not find AbilityListItem component attached to '" + listItemPrefab.name + "'");
                }
                listItems[i] = script;
            }
        }

        // Each item is populated with its position, and then its selected marker is refreshed
        // again.
        for (int i = 0; i < a_listLength; ++i) {
            listItems[i].Populate(i, a_parentNotiIcon);
            listItems[i].RefreshSelected();
        }
    }
}
