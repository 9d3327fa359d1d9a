/*
 * Fills the player profile screen from PlayerProfile stats each time it is enabled: name, level,
 * progress toward the next level and lifetime stats, with durations shown as
 * hours:minutes:seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerProfileScreen : MonoBehaviour 
{
	[Header("Title")]
	[SerializeField]
	Text playerNameText;

	[SerializeField]
	Text playerLevelText;
	
	[Header("Progress bar")]
	[SerializeField]
	Text currentLevelText;

	[SerializeField]
	Text nextLevelText;

	[SerializeField]
	Text subLevelText;

	[SerializeField]
	Text subLevelMaxText;

	[SerializeField]
	Slider levelBarSlider;

	[Header("Stats")]
	[SerializeField]
	Text totalKillsText;

	[SerializeField]
	Text timePlayedText;

	[SerializeField]
	Text deathsText;

	[SerializeField]
	Text totalGamesText;

	[SerializeField]
	Text multiKillsText;

	[SerializeField]
	Text bestLeadText;

	void OnEnable()
	{
		// Only the name and level title texts are checked and skipped when unassigned; every other
		// field is used without a check.
		if(playerNameText)
		{
			playerNameText.text = PlayerPrefs.GetString("name");
		}

		if(playerLevelText)
		{
			playerLevelText.text = PlayerProfile.GetStat(PlayerProfile.Stats.Level).ToString();
		}

		currentLevelText.text = PlayerProfile.GetStat(PlayerProfile.Stats.Level).ToString();
		nextLevelText.text = (PlayerProfile.GetStat(PlayerProfile.Stats.Level) + 1).ToString();
		subLevelText.text = PlayerProfile.GetStat(PlayerProfile.Stats.SubLevelProgress).ToString();
		subLevelMaxText.text = PlayerProfile.levelMax.ToString();
		// The fill fraction is sub-level progress over levelMax, so 30 of 120 gives 0.25; the
		// float casts avoid integer division, which would give 0.
		levelBarSlider.value = (float)PlayerProfile.GetStat(PlayerProfile.Stats.SubLevelProgress)/(float)PlayerProfile.levelMax;

		totalKillsText.text = PlayerProfile.GetStat(PlayerProfile.Stats.TotalKills).ToString();
		timePlayedText.text = SecondsToTimeStr(PlayerProfile.GetStat(PlayerProfile.Stats.TimePlayedInSeconds));
		deathsText.text = PlayerProfile.GetStat(PlayerProfile.Stats.Deaths).ToString();
		totalGamesText.text = PlayerProfile.GetStat(PlayerProfile.Stats.TotalGames).ToString();
		multiKillsText.text = PlayerProfile.GetStat(PlayerProfile.Stats.MultiKills).ToString();
		bestLeadText.text = SecondsToTimeStr(PlayerProfile.GetStat(PlayerProfile.Stats.BestLeadInSeconds));

	}

	/// <summary>
	/// Splits seconds into hours, minutes and remainder. For example, 3725 gives 1 hour with 125
	/// left, then 2 minutes with 5 left, shown as 01:02:05; more than 99 hours prints extra digits.
	/// </summary>
	string SecondsToTimeStr(int a_seconds)
	{
		int hours = a_seconds/3600;
		a_seconds -= hours*3600;
		int minutes = a_seconds/60;
		a_seconds -= minutes*60;

		return string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, a_seconds);
	}
}
