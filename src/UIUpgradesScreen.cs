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

	public void SelectTab(int a_tab)
	{
		for (int i = 0; i < tabHierarchies.Length; i++)
		{
			tabHierarchies[i].SetActive(i == a_tab);
		}
	}
}
