using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The achievements screen (PanelID.Achievements, opened from the profile): a row for each
/// achievement of the table and how many of them are done. Rows are made once, then refreshed on
/// every enable and after each claim.
/// </summary>
public class AchievementsScreen : MonoBehaviour
{
	[SerializeField] Transform listHierarchy = null;
	[SerializeField] GameObject listItemPrefab = null;
	[SerializeField] Text completedText = null;

	AchievementListItem[] listItems;

	void OnEnable()
	{
		Refresh();
	}

	public void Refresh()
	{
		if (listItems == null)
		{
			listItems = new AchievementListItem[AchievementStats.stats.Length];
			for (int i = 0; i < listItems.Length; i++)
			{
				listItems[i] = Instantiate(listItemPrefab, listHierarchy).GetComponent<AchievementListItem>();
			}
		}

		for (int i = 0; i < listItems.Length; i++)
		{
			listItems[i].Populate(this, AchievementStats.stats[i]);
		}
		completedText.text = AchievementManager.GetNumberOfCompletedAchievements() + "/" + AchievementStats.stats.Length;
	}
}
