using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One achievement on the achievements screen: its name, requirement, icon and rewards, the
/// progress bar while it is not done (only achievements counted across games have one), the claim
/// button once it is done and the claimed mark after.
/// </summary>
public class AchievementListItem : MonoBehaviour
{
	[SerializeField] Text nameText = null;
	[SerializeField] Text requirementText = null;
	[SerializeField] Image iconImage = null;
	[SerializeField] Text rewardGemsText = null;
	[SerializeField] Text rewardCoinsText = null;
	[SerializeField] Slider progressBar = null;
	[SerializeField] GameObject claimButton = null;
	[SerializeField] GameObject claimedHierarchy = null;

	AchievementsScreen screen;
	string achievementId;

	public void Populate(AchievementsScreen a_screen, AchievementStats.AchievementStat a_stat)
	{
		screen = a_screen;
		achievementId = a_stat.id;
		nameText.text = a_stat.name;
		requirementText.text = a_stat.requirements;
		iconImage.sprite = AchievementStats.GetSprite(a_stat.iconPath);
		rewardGemsText.text = a_stat.reward.ToString();
		rewardCoinsText.text = a_stat.rewardCoins.ToString();

		AchievementManager.AchievementState state = AchievementManager.GetAchievementState(achievementId);
		float? progress = AchievementManager.GetAchievementProgress(achievementId);
		progressBar.gameObject.SetActive(state == AchievementManager.AchievementState.NOT_COMPLETE && progress.HasValue);
		progressBar.value = progress ?? 0f;
		claimButton.SetActive(state == AchievementManager.AchievementState.COMPLETE);
		claimedHierarchy.SetActive(state == AchievementManager.AchievementState.CLAIMED);
	}

	/// <summary>
	/// Claim button: the rewards go to the balance and the "new" mark on the nav bar is refreshed.
	/// </summary>
	public void Claim()
	{
		if (AchievementManager.ClaimAchievement(achievementId))
		{
			screen.Refresh();
			NavButtonNotifications.instance.UpdateAchievementNotification();
		}
	}
}
