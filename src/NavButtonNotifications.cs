/*
 * Shows or hides the achievement and friends badges on the navigation buttons, refreshing both
 * each time it is enabled; other code can refresh them through the static instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class NavButtonNotifications : MonoBehaviour 
{	
	[SerializeField]
	GameObject achievementNotification;

	[SerializeField]
	GameObject friendsNotification;
	
	
	public void OnEnable()
	{
		UpdateAchievementNotification();
		UpdateFriendsNotification();
	}

	public void UpdateAchievementNotification()
	{
		achievementNotification.SetActive(AchievementManager.GetIfThereAreUnclaimedAchievements());
	}

	public void UpdateFriendsNotification()
	{
		// With no FriendsManager present, the friends badge keeps whatever state it had.
		if(FriendsManager.Instance != null)
		{
			friendsNotification.SetActive(FriendsManager.Instance.FriendsRequestNotificationActiveSelf());
		}
	}
	
	public static NavButtonNotifications instance;
	void Awake()
	{
		instance = this;
	}
}
