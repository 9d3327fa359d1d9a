/*
 * Abstract base for one entry in a SelectionMenu list, holding the name label, highlight image and
 * equipped and locked icons. Its selected and equipped state is not stored in fields; it is read
 * back from whether the highlight image and the equipped icon are active. Subclasses decide
 * whether the entry is unlocked and what its unselected colour is. A subclass must set parentMenu
 * and listIndex before OnSelected is called, because clicks are forwarded to the parent menu by
 * index.
 */
using UnityEngine;
using UnityEngine.UI;
using PlayFab.ClientModels;

public abstract class MenuElement : MonoBehaviour
{
    [Header("Hierarchy")]
    [SerializeField] protected GameObject selectedImage = null;

    [SerializeField] protected Text nameText = null;
    [SerializeField] protected Image equippedIcon = null;
    [SerializeField] protected Image lockedIcon = null;

    protected int listIndex;
    protected SelectionMenu parentMenu;

    public CatalogItem playFabItem { get; protected set; } = null;
    public int gemCost { get; protected set; } = 0;
    public int coinCost { get; protected set; } = 0;

    public abstract bool IsUnlocked();
    public abstract Color GetDefaultFgColor();

    [Header("Text Label")]
    [SerializeField] protected Color textColorSelected = Color.white;

    /// <summary>
    /// True only while the equipped icon's object is active, so SetEquipped is what changes it.
    /// </summary>
    protected bool equipped
    {
        get { return equippedIcon.gameObject.activeSelf; }
    }
    protected bool selected
    {
        get { return selectedImage.gameObject.activeSelf; }
    }
    public string displayName
    {
        get { return nameText.text;  }
    }

    public virtual bool CanBePurchased()
    {
        return false;
    }

    public void OnSelected()
    {
        // Relies on parentMenu and listIndex having been assigned when the entry was populated.
        parentMenu.ItemSelected(listIndex, false);
    }

    internal virtual void SetSelected(bool a_selected)
    {
        selectedImage.SetActive(a_selected);

        // One colour is used for the label and both icons, so the whole entry switches between the
        // selected and default colours together.
        Color pick = a_selected ? textColorSelected : GetDefaultFgColor();
        nameText.color = pick;

        if (equippedIcon != null)
        {
            equippedIcon.color = pick;
        }
        if (lockedIcon != null)
        {
            lockedIcon.color = pick;
        }
    }

    internal void SetEquipped(bool a_equipped)
    {
        if (equippedIcon != null)
        {
            equippedIcon.gameObject.SetActive(a_equipped);
        }
    }

    /// <summary>
    /// Sets the selected visuals first, then shows or hides the equipped icon.
    /// </summary>
    internal void SetEquippedAndSelected(bool a_equippedAndSelected)
    {
        SetSelected(a_equippedAndSelected);
        SetEquipped(a_equippedAndSelected);
    }
}
