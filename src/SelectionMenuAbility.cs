using Warrior.Ability;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The two equipped abilities. They are stored in PlayfabPrefs under "abilityChoice1" and
/// "abilityChoice2" as the zero-based list index (EAbilityType - 1); by default slot 1 holds the
/// first ability and slot 2 the second. A slot button opens the ability list, and the ability
/// picked there goes into that slot; picking the ability of the other slot swaps the two.
/// </summary>
public class SelectionMenuAbility : SelectionMenu
{
	const string PlayfabPrefsKey = "abilityChoice";

	/// <summary>
	/// Slot 1 at index 0, slot 2 at index 1.
	/// </summary>
	[SerializeField] Image[] slotIcons = new Image[0];
	[SerializeField] Text[] slotNames = new Text[0];
	[SerializeField] GameObject[] starPFX = new GameObject[0];

	/// <summary>
	/// Zero-based list indices of the equipped abilities.
	/// </summary>
	public int equippedAbility1;
	public int equippedAbility2 = 1;

	int slotToChange = 1;

	/// <summary>
	/// The EAbilityType value equipped in slot 1 or 2.
	/// </summary>
	public static int GetCurrentAbility(int a_slot)
	{
		return PlayfabPrefs.GetInt(PlayfabPrefsKey + a_slot, a_slot - 1) + 1;
	}

	void OnEnable()
	{
		equippedAbility1 = GetCurrentAbility(1) - 1;
		equippedAbility2 = GetCurrentAbility(2) - 1;
		RefreshSlots();
	}

	/// <summary>
	/// Slot button: remembers the slot (1 or 2) and opens the ability list.
	/// </summary>
	public void SelectSlot(int a_slot)
	{
		slotToChange = a_slot;
		PanelManager.Instance.EnableScreen(PanelID.AbilitySelect);
		AudioController.Play("UI_Select");
	}

	public override void ItemSelected(int a_index, bool a_forceSelect = false)
	{
		if (slotToChange == 1)
		{
			if (equippedAbility2 == a_index)
			{
				equippedAbility2 = equippedAbility1;
			}
			equippedAbility1 = a_index;
		}
		else
		{
			if (equippedAbility1 == a_index)
			{
				equippedAbility1 = equippedAbility2;
			}
			equippedAbility2 = a_index;
		}

		PlayfabPrefs.SetInt(PlayfabPrefsKey + 1, equippedAbility1, false);
		PlayfabPrefs.SetInt(PlayfabPrefsKey + 2, equippedAbility2);
		RefreshSlots();
	}

	public void SetStarPFXEnabled(bool a_enabled)
	{
		for (int i = 0; i < starPFX.Length; i++)
		{
			starPFX[i].SetActive(a_enabled);
		}
	}

	void RefreshSlots()
	{
		for (int i = 0; i < slotIcons.Length; i++)
		{
			MetaAbilitiesStats.MetaAbilityStats stats = MetaAbilitiesStats.sortedStats[(EAbilityType)((i == 0 ? equippedAbility1 : equippedAbility2) + 1)];
			slotIcons[i].sprite = stats.iconSprite;
			slotNames[i].text = stats.playFabItem.DisplayName;
		}
	}
}
