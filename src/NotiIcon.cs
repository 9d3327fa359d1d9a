/*
 * Base class for notification badges that spawn or destroy a prefab under themselves according to
 * the subclass's ShouldBeVisible. All instances share two static lists of catalogue item ids and
 * parent icons still marked "not yet selected". DeserializeItemsNotYetSelected must run first:
 * before it, the lists are null, OnEnable skips refreshing, and the Set methods would fail.
 * SerializeItemsNotYetSelected writes both lists back to PlayfabPrefs as colon-separated strings.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public abstract class NotiIcon : MonoBehaviour
{
    public enum ParentIcons
    {
        None,

        Equipment_Color,
        Equipment_Weapons,
        Equipment_Hats,
        Equipment_Faces,
        Equipment_Tails,

        MainMenu_Upgrades,
        MainMenu_Loadout,

        Upgrades_Abilities,
        Upgrades_Skills,
        Upgrades_Runes,
    }

    /// <summary>
    /// Set through Init; when present it is told each time this icon appears or disappears.
    /// </summary>
    internal NotiIconWithChildren parentNotificationIcon;
    /// <summary>
    /// The badge instance currently parented to this object, or null when no badge is shown.
    /// </summary>
    protected GameObject spawnedIcon;

    #region static operations
    protected static List<string> catalogueItemsNotYetSelected;
    protected static List<ParentIcons> parentItemsNotYetSelected;
    #endregion // static operations

    public abstract bool ShouldBeVisible();
    public abstract void ButtonPressed();

    private void OnEnable()
    {
        if (catalogueItemsNotYetSelected == null)
        {
            return;
        }

        RefreshState();
    }

    protected void RefreshState()
    {
        // True only when the visible state actually changed, so refreshing an icon already in the
        // right state does not notify the parent.
        var foundChild = false;
        if (ShouldBeVisible())
        {
            if (spawnedIcon == null)
            {
                spawnedIcon = Instantiate(Global.settings.uiNotificationPrefab, transform);
                foundChild = true;
            }
        }
        else
        {
            if (spawnedIcon != null)
            {
                Destroy(spawnedIcon);
                spawnedIcon = null;

                foundChild = true;
            }
        }

        // Notify parent that the icon state changed.
        if (foundChild && parentNotificationIcon != null)
        {
            // Called both when a badge is spawned and when it is destroyed, despite the method's
            // name.
            parentNotificationIcon.ChildIconRemoved();
        }
    }

    public void Init(NotiIconWithChildren a_parentNotificationIcon)
    {
        parentNotificationIcon = a_parentNotificationIcon;
        if (parentNotificationIcon != null)
        {
            // Registers with the parent before the first refresh, so the parent already knows this
            // child when it is notified.
            parentNotificationIcon.AddChild(this);
        }
        RefreshState();
    }

    #region STATIC functions
    public static void DeserializeItemsNotYetSelected()
    {
        catalogueItemsNotYetSelected = new List<string>();
        var playerPrefList = PlayfabPrefs.GetString("CatalogueItemsNotYetSelected", string.Empty);
        if (!string.IsNullOrEmpty(playerPrefList))
        {
            // Ids are split on ':', so an id containing a colon would be read back as several
            // entries.
            var splitString = playerPrefList.Split(':');
            for (var i = 0; i < splitString.Length; i++)
            {
                catalogueItemsNotYetSelected.Add(splitString[i]);
            }
        }

        parentItemsNotYetSelected = new List<ParentIcons>();
        playerPrefList = PlayfabPrefs.GetString("ParentItemsNotYetSelected", string.Empty);
        if (!string.IsNullOrEmpty(playerPrefList))
        {
            var splitString = playerPrefList.Split(':');
            for (var i = 0; i < splitString.Length; i++)
            {
                parentItemsNotYetSelected.Add(Helpers.ParseEnum<ParentIcons>(splitString[i]));
            }
        }
    }

    public static void SerializeItemsNotYetSelected()
    {
        // Only the catalogue list is null-checked; Deserialize creates both lists together, so the
        // parent list is assumed to exist as well.
        if (catalogueItemsNotYetSelected == null)
        {
            return;
        }

        var stringBuilder = new StringBuilder();
        for (var i = 0; i < catalogueItemsNotYetSelected.Count; i++)
        {
            if (i > 0)
            {
                stringBuilder.Append(":");
            }
            stringBuilder.Append(catalogueItemsNotYetSelected[i]);
        }
        PlayfabPrefs.SetString("CatalogueItemsNotYetSelected", stringBuilder.ToString(), true);

        stringBuilder.Length = 0;
        for (var i = 0; i < parentItemsNotYetSelected.Count; i++)
        {
            if (i > 0)
            {
                stringBuilder.Append(":");
            }
            // Enum values are written by name. For example, [Equipment_Hats, MainMenu_Loadout] is
            // written as "Equipment_Hats:MainMenu_Loadout".
            stringBuilder.Append(parentItemsNotYetSelected[i]);
        }
        PlayfabPrefs.SetString("ParentItemsNotYetSelected", stringBuilder.ToString(), true);
    }

    public static void SetCatalogueItemNotSelected(string a_itemId)
    {
        // Adding an id that is already present is ignored, so the list holds no duplicates.
        if (!catalogueItemsNotYetSelected.Contains(a_itemId))
        {
            catalogueItemsNotYetSelected.Add(a_itemId);
        }
    }

    public static void SetParentItemNotSelected(ParentIcons a_iconId)
    {
        if (!parentItemsNotYetSelected.Contains(a_iconId))
        {
            parentItemsNotYetSelected.Add(a_iconId);
        }
    }
    #endregion // STATIC functions
}
