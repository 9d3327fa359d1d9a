using UnityEngine;

/// <summary>
/// The upgrades screen: its abilities, skills and runes tabs, and the notification icons of those
/// tabs that the list items report to.
/// </summary>
public class UIUpgradesScreen : MonoBehaviour
{
	public NotiIconWithChildren abilitiesTabNotiIcon;
	public NotiIconWithChildren skillsTabNotiIcon;
	public NotiIconWithChildren runesTabNotiIcon;

	/// <summary>
	/// Abilities, skills and runes, in that order.
	/// </summary>
	[SerializeField] GameObject[] tabHierarchies = new GameObject[0];

	/// <summary>
	/// The tab icons report to the upgrades icon of the nav bar, as the equipment tabs do to the
	/// loadout icon.
	/// </summary>
	void Start()
	{
		abilitiesTabNotiIcon.Init(MenuManager.instance.scrollNav.notiIconUpgrades);
		skillsTabNotiIcon.Init(MenuManager.instance.scrollNav.notiIconUpgrades);
		runesTabNotiIcon.Init(MenuManager.instance.scrollNav.notiIconUpgrades);
	}

	public void SelectTab(int a_tab)
	{
		for (int i = 0; i < tabHierarchies.Length; i++)
		{
			tabHierarchies[i].SetActive(i == a_tab);
		}
	}
}
