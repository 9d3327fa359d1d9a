using UnityEngine;
using System;
using System.Collections.Generic;
using Malee;

/// <summary>
/// This is a global acess point for the project containing project wide variables
/// Provides acess to singletons
/// </summary>
public class Global : MonoBehaviour
{
    /// <summary>
    /// Set only by the first Global to run Awake; later copies destroy themselves, so this keeps
    /// pointing at the one persistent object.
    /// </summary>
    public static Global instance = null;
    /// <summary>
    /// Loaded from the Resources asset named GlobalSettings in Awake; the static getters below
    /// assume Awake has already run.
    /// </summary>
    public static GlobalSettings settings;

    //Base Layer Masks, Used For Raycasting, 32 bits
    public const int UI_LAYER = 1 << 5;
    /// <summary>
    /// Each mask is 1 shifted by the matching *_INDEX value below, so a layer change must update
    /// both constants together.
    /// </summary>
    public const int CHARACTER_LAYER = 1 << 8;
    public const int WALL_LAYER = 1 << 9;
    public const int FLOOR_LAYER = 1 << 10;
    public const int WEAPON_LAYER = 1 << 11;
    public const int GRASS_LAYER = 1 << 12;
    public const int DEATH_PIT = 1 << 13;
    public const int BOT_REDIRECT_LAYER = 1 << 15;
    public const int ONE_SIDED_WALL = 1 << 18;

    //Layer Values
    public const int UI_LAYER_INDEX = 5;
    public const int CHARACTER_LAYER_INDEX = 8;
    public const int WALL_LAYER_INDEX = 9;
    public const int FLOOR_LAYER_INDEX = 10;
    public const int WEAPON_LAYER_INDEX = 11;
    public const int GRASS_LAYER_INDEX = 12;
    public const int DEATH_PIT_INDEX = 13;
    public const int UI3D_LAYER_INDEX = 14;
    public const int BOT_REDIRECT_LAYER_INDEX = 15;
    public const int ONE_SIDED_WALL_INDEX = 18;

	//Photon's time 
	public const double MAX_PHOTON_TIME = 4294967.295;//seconds
	

    //Awake is called when the script instance is being loaded.
    private void Awake()
    {
        //Check if instance already exists
        if (instance != null)
        {
            //If instance already exists, Destroy Global Object
            Destroy(gameObject);
            //Stop executing method.
            return;
        }
        //If instance does not already exist, persist between scenes.
        DontDestroyOnLoad(gameObject);
        //Set instance to contain a reference to this Global instance
        instance = this;
        //set all global variables to GlobalSettings Instance
        settings = (GlobalSettings)Resources.Load("GlobalSettings");
        //prevent the phone from locking
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        //sort rune colours
        settings.sortedRuneColours = new Dictionary<string, RuneColour>();
        // Rune colour names must be unique: Dictionary.Add throws on a duplicate colourName, and
        // that exception stops Awake before NotiIcon deserialization runs.
        for (int i = 0; i < settings.runeColours.Length; i++)
        {
            settings.sortedRuneColours.Add(settings.runeColours[i].colourName, settings.runeColours[i]);
        }

        NotiIcon.DeserializeItemsNotYetSelected();
    }

	/// <summary>
	/// Not called from Awake, so level and meta systems stay uninitialised until something calls
	/// this on instance.
	/// </summary>
	public void InitAllSystems()
	{
		//setup level manager
		LevelManager.Init();
		//Set up "meta" game
		MetaSystem.Load();
	}

	private void OnApplicationQuit()
	{
		// Restores the device default that Awake overrode with NeverSleep.
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		AchievementManager.SyncToPlayfab();
	}

	//gets chest's name
	public static string GetChestName(ChestTypes a_type)
	{
		switch(a_type)
		{
		case ChestTypes.Common:      return settings.commonChestName;
		case ChestTypes.Rare:        return settings.rareChestName;
		case ChestTypes.Epic:        return settings.epicChestName;
		case ChestTypes.Legendary:   return settings.legendaryChestName;
		default:break;
		}
		// Unlisted chest types give an empty name rather than throwing.
		return string.Empty;
	}

	//returns the colour for a given item rarity
	public static Color GetRarityColour(ItemRarities a_rarity)
	{
		switch(a_rarity)
		{
		case ItemRarities.Common:      return settings.textColorCommon;
		case ItemRarities.Rare:        return settings.textColorRare;
		case ItemRarities.Legendary:   return settings.textColorLegendary;
		case ItemRarities.Mythic:      return settings.textColorMythic;
		default:break;
		}
		// Rarities without a configured colour fall back to white.
		return Color.white;
	}

	//returns the colour for a given currency type
	public static Color GetCurrencyColour(Inventory.CurrencyTypes a_currency)
	{
		switch(a_currency)
		{
		case Inventory.CurrencyTypes.CommonChests:      return settings.textColorCommonChest;
		case Inventory.CurrencyTypes.RareChests:        return settings.textColorRareChest;
		case Inventory.CurrencyTypes.EpicChests:        return settings.textColorEpicChest;
		case Inventory.CurrencyTypes.LegendaryChests:   return settings.textColorLegendaryChest;
		case Inventory.CurrencyTypes.Gems:              return settings.textColorGem;
		case Inventory.CurrencyTypes.PowerBlobs:        return settings.textColorPowerGel;
		default:break;
		}
		return Color.white;
	}

	//returns a currency text including a rich text element for colour, a_colour is used to return the colour used as a string, should there need to be any other currency text, can port to that
	public static string GetColouredCurrencyText(Inventory.CurrencyTypes a_currency, out string a_colour)
	{
		// a_colour receives the colour as an RGBA hex string without '#', e.g. opaque white gives
		// "FFFFFFFF".
		a_colour = ColorUtility.ToHtmlStringRGBA(GetCurrencyColour(a_currency));
		string text = "<color=#" + a_colour + ">";
		switch(a_currency)
		{
		case Inventory.CurrencyTypes.CommonChests:
		case Inventory.CurrencyTypes.RareChests:
		case Inventory.CurrencyTypes.EpicChests:
		// All four chest currencies share one label; only their colour differs.
		case Inventory.CurrencyTypes.LegendaryChests:   return text + "CHESTS</color>";
		case Inventory.CurrencyTypes.Gems:              return text + "GEMS</color>";
		case Inventory.CurrencyTypes.PowerBlobs:        return text + "POWER GEL</color>";
		default:break;
		}
		// Unknown currencies return empty text even though a_colour has already been set to white.
		return string.Empty;
	}

	/// <summary>
	/// Returns the position of a_id in the settings list for a_type, or 0 when the id is null or
	/// empty, not found, the type has no list here, or ownership is required and the player lacks
	/// it, so 0 doubles as the fallback and a real first index.
	/// </summary>
	public static int GetIndexOfItemWithId(SelectionMenuEquipment.EquipmentTypes a_type, string a_id, bool a_onlyIncludeOwnedItems = true)
	{
		if(string.IsNullOrEmpty(a_id))
		{
			return 0;
		}
		switch(a_type)
		{
		case SelectionMenuEquipment.EquipmentTypes.COLOR:
			for(int i = 0; i < settings.colours.Count; i++)
			{
				if(settings.colours[i].id == a_id)
				{
					// The ownership check only happens once the id is found, so
					// PlayfabManager.instance must exist whenever a_onlyIncludeOwnedItems is true
					// and the id is listed.
					if(a_onlyIncludeOwnedItems && PlayfabManager.instance.GetInventoryItem(a_id) == null)
					{
						return 0;
					}
					return i;
				}
			}
			break;
		case SelectionMenuEquipment.EquipmentTypes.FACE:
			for(int i = 0; i < settings.faces.Count; i++)
			{
				if(settings.faces[i].id == a_id)
				{
					if(a_onlyIncludeOwnedItems && PlayfabManager.instance.GetInventoryItem(a_id) == null)
					{
						return 0;
					}
					return i;
				}
			}
			break;
		case SelectionMenuEquipment.EquipmentTypes.HAT:
			for(int i = 0; i < settings.hats.Count; i++)
			{
				if(settings.hats[i].id == a_id)
				{
					if(a_onlyIncludeOwnedItems && PlayfabManager.instance.GetInventoryItem(a_id) == null)
					{
						return 0;
					}
					return i;
				}
			}
			break;
		case SelectionMenuEquipment.EquipmentTypes.TAIL:
			for(int i = 0; i < settings.tails.Count; i++)
			{
				if(settings.tails[i].id == a_id)
				{
					if(a_onlyIncludeOwnedItems && PlayfabManager.instance.GetInventoryItem(a_id) == null)
					{
						return 0;
					}
					return i;
				}
			}
			break;
		case SelectionMenuEquipment.EquipmentTypes.WEAPON:
			// Weapons are looked up only in the single-handed list, so the index is relative to
			// weaponsSingleHanded.
			for(int i = 0; i < settings.weaponsSingleHanded.Count; i++)
			{
				if(settings.weaponsSingleHanded[i].id == a_id)
				{
					if(a_onlyIncludeOwnedItems && PlayfabManager.instance.GetInventoryItem(a_id) == null)
					{
						return 0;
					}
					return i;
				}
			}
			break;
		default:break;
		}
		return 0;
	}

}

[Serializable]
public class UnlockableBase
{
    /// <summary>
    /// Compared with ordinal equality in GetIndexOfItemWithId and also used as the PlayFab
    /// inventory key there.
    /// </summary>
    public string id;
}

[Serializable]
public class UnlockableColour : UnlockableBase
{
    public Material innerMaterial;
    public Material outerMaterial;
    public Color pfxColourMin;
    public Color pfxColourMax;
}
[Serializable]
public class UnlockableColourList : ReorderableArray<UnlockableColour> { }

[Serializable]
public class UnlockableWeapon : UnlockableBase
{
    public GameObject weaponPrefab;
    public GameObject leftHandPrefab;
}
[Serializable]
public class UnlockableWeaponList : ReorderableArray<UnlockableWeapon> { }

[Serializable]
public class UnlockablePrefab : UnlockableBase
{
    public GameObject prefab;
}
[Serializable]
public class UnlockablePrefabList : ReorderableArray<UnlockablePrefab> { }

[Serializable]
public class RuneColour
{
    public string colourName;
    public Material mainColour;
    public Material symbolColour;
}
[Serializable]
public class RuneColourList : ReorderableArray<RuneColour> { }

[Serializable]
public class GameObjectList : ReorderableArray<GameObject> { }
