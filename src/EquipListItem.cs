/*
 * Base for entries in popup equip lists. Populate stores the list index and the parent
 * notification icon, then shows the selected marker according to the subclass's ShouldBeSelected.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class EquipListItem : MonoBehaviour {
    [SerializeField] GameObject selectedHierarchy = null;
    public NotiIconWithCatalogItem notiIcon;
    protected int index;
    protected NotiIconWithChildren parentNotiIcon;

    public abstract void IconSelected();

    protected abstract bool ShouldBeSelected();

    public virtual void Populate(int a_index, NotiIconWithChildren a_parentNotiIcon) {
        index = a_index;
        parentNotiIcon = a_parentNotiIcon;
        RefreshSelected();
    }

    public virtual void RefreshSelected() {
        selectedHierarchy.SetActive(ShouldBeSelected());
    }
}
