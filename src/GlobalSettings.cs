/*
 * Holds game-wide settings as one Unity asset that other code reads: bot names, unlockable
 * colours, weapons, hats, faces, tails, runes and emotes, reward names and icons, health bar and
 * name colours, UI text colours and reticle colours. The fields are set in the Inspector and saved
 * with the asset.
 */
using System.Collections.Generic;
using Malee;
using UnityEngine;

/// <summary>
/// Adds a Create menu entry under Scriptable Objects, so new assets of this type start out named
/// "Global Settings".
/// </summary>
[CreateAssetMenu(fileName = "Global Settings", menuName = "Scriptable Objects/Global Settings")]
public class GlobalSettings : ScriptableObject
{
    [Header("Bot Names")]
    public string[] botNames;

    [Header("Unlockables - Colours")]
    [Reorderable]
    public UnlockableColourList colours;

    [Header("Names")]
    public string commonChestName;
    public string rareChestName;
    public string epicChestName;
    public string legendaryChestName;
    public string coinsName;
    public string gemsName;
    public string runeSlotName;

    [Header("Icons")]
    public Sprite commonChestIcon;
    public Sprite rareChestIcon; 
    public Sprite epicChestIcon; 
    public Sprite legendaryChestIcon; 
    public Sprite coinsIcon; 
    public Sprite gemsIcon;
    public Sprite runeSlotIcon;

    [Header("Other Colours")]
    public Color myHealthBarColour;
    public Color allyHealthBarColour;
    public Color enemyHealthBarColour;
    public Color myNameColour;
    public Color allyNameColour;
    public Color enemyNameColour;
    public float disabledButtonAlpha;
    public int highestRandomNPCColour;

    [Header("Unlockables - 1H Weapons")]
    public GameObject weaponPrefabSingleHanded;
    public GameObject shieldPrefab;
    [Reorderable]
    public UnlockableWeaponList weaponsSingleHanded;

    [Header("Unlockables - Hats")]
    [Reorderable]
    public UnlockablePrefabList hats;
    public GameObject hatPrefab;

    [Header("Unlockables - Face")]
    [Reorderable]
    public UnlockablePrefabList faces;
    public GameObject facePrefab;

    [Reorderable]
    [Header("Unlockables - Tails")]
    public UnlockablePrefabList tails;
    public GameObject tailPrefab;


    [Reorderable]
    [Header("Runes")]
    public RuneColourList runeColours;
    /// <summary>
    /// Unity does not serialize Dictionary fields, so this is not saved with the asset and stays
    /// null unless code fills it at runtime.
    /// </summary>
    public Dictionary<string, RuneColour> sortedRuneColours;
    public GameObject runePrefab;

    [Header("Emotes")]
    [Reorderable]
    public GameObjectList emotes;

    [Header("UI")]
    public GameObject uiNotificationPrefab;

    /// <summary>
    /// These initializers only give defaults for a new or reset asset; the colours saved in the
    /// asset replace them.
    /// </summary>
    public Color      textColorCommon = Color.green;
    public Color      textColorRare = Color.blue;
    public Color      textColorLegendary = Colors.Orange;
    public Color      textColorMythic = Color.yellow;
    public Color      textColorGem = Color.yellow;
    public Color      textColorCoin = Color.yellow;
    public Color      textColorPowerGel = Color.green;
    public Color      textColorAbility = Colors.Orange;
    public Color      textColorSkill = Colors.Orange;
    public Color      textColorCommonChest = Colors.Orange;
    public Color      textColorRareChest = Colors.Orange;
    public Color      textColorEpicChest = Colors.Orange;
    public Color      textColorLegendaryChest = Colors.Orange;

    [Header("Player HUD")]
    public Color      playerReticleColorStronger = Color.red;
    /// <summary>
    /// The alpha is left out here, so it defaults to 1 and this colour is fully opaque.
    /// </summary>
    public Color      playerReticleColorWeaker = new Color(    0.0f, 0.6f, 0.0f );
}
