/*
 * Makes the first KTPlayManager to start into a singleton that survives scene loads, and has it
 * register callbacks with the KTPlay SDK for view, interstitial, reward, activity, availability,
 * deep link, login and sound events. Every callback only writes to the Unity log. Any later copy
 * destroys its own GameObject, so the callbacks are registered once. The static methods wrap
 * single SDK calls: opening the main view, requesting and showing an interstitial, logging in with
 * a game user id (and then updating the nickname on success), logging out and updating the
 * profile.
 */
using UnityEngine;

public class KTPlayManager : MonoBehaviour {
	public static KTPlayManager instance;
	static KTPlay.KTPlayDelegate viewWillAppearDelegate;
	static KTPlay.KTPlayDelegate viewDidAppearDelegate;
	static KTPlay.KTPlayInterstitialNotificationDelegate ktplayInterstitialNotificationDelegate;
	static KTPlay.KTPlayRewardsDelegate ktplayRewardsDelegate;
	static KTPlay.KTPlayActivityStatusDelegate ktplayActivityStatusDelegate;
	static KTPlay.KTPlayAvailabilityChangedDelegate ktplayAvailabilityChangedDelegate;
	static KTPlay.KTPlayDeepLinkDelegate ktplayDeepLinkDelegate;
	static KTAccountManager.KTLoginStatusChangeDelegate ktLoginStatusChangeDelegate;

	static KTPlay.KTPlayDelegate soundStartDelegate;
	static KTPlay.KTPlayDelegate soundStopDelegate;
	static KTPlay.KTPlayInterstitialNotificationDelegate ktPlayInterstitialNotificationDelegate;
	static KTAccountManager.KTUpdateProfileDelegate ktUpdateProfileDelegate;
 
	/// <summary>
	/// All callback output goes through this one helper, which forwards to Debug.Log.
	/// </summary>
	public static void Log (string s)
    {
		Debug.Log(s);
	}

	// Use this for initialization
	void Start () {
		// The first instance to start keeps the registrations. Any later copy, for example one
		// placed in a scene loaded after the persistent one, takes the else branch and is removed.
		if (instance == null) {
			instance = this;
			// Keeps this component alive across scene loads, so the registered callbacks keep
			// logging after the first scene is unloaded.
			DontDestroyOnLoad (this);

			// ----------------- 初始化回调函数 -----------------
			// 设置 viewDidAppearDelegate / viewDidDisappearDelegate 回调
			KTPlay.SetViewDidAppearDelegate (delegate {
				Log ("[------Unity------] SetViewDidAppearDelegate, DidAppear");
			});
			KTPlay.SetViewDidDisappearDelegate (delegate {
				Log ("[------Unity------] SetViewDidDisappearDelegate, DidDisappear");
			});
			// 设置 ktplayInterstitialNotificationDelegate 回调
			KTPlay.ShowInterstitialNotification ("fdasf", delegate(string interstitialID, KTPlay.KTInterstialNotificationEvent interstialNotificationEvent) 
			{
				switch (interstialNotificationEvent) 
				{
				case KTPlay.KTInterstialNotificationEvent.InterstitialNotificationWillAppear:
					break;
				case KTPlay.KTInterstialNotificationEvent.InterstitialNotificationDidCancel:
					break;
				case KTPlay.KTInterstialNotificationEvent.InterstitialNotificationDidFinish:
					break;
				}
				// All three event cases leave the switch without doing anything, so every event,
				// whether appear, cancel or finish, ends up at this one log line.
				Log ("[------Unity------] ShowInterstitialNotification, interstialNotificationEvent = " + interstialNotificationEvent);
			});
			// 设置 dispatchRewardsDelegate 回调
			KTPlay.SetDidDispatchRewardsDelegate (delegate(KTPlayReward reward) {
				// The count is read once before the loop. Each element is then cast to
				// KTPlayRewardsItem, and that cast throws InvalidCastException if an element has
				// another type.
				int count = reward.items.Count;
				Log ("[------Unity------] SetDidDispatchRewardsDelegate, count =  " + count + " messageId=" + reward.messageId + " ktUserId=" + reward.ktUserId + " gameUserId=" + reward.gameUserId);
				for (int i=0;i<count;i++) {
					KTPlayRewardsItem item = (KTPlayRewardsItem)reward.items[i];
					Log("[------Unity------] SetDidDispatchRewardsDelegate.OnDispatchRewoards, reward.name = " + item.name);
					Log("[------Unity------] SetDidDispatchRewardsDelegate.OnDispatchRewoards, reward.typeId = " + item.typeId);
					Log("[------Unity------] SetDidDispatchRewardsDelegate.OnDispatchRewoards, reward.value = " + item.value);
				}
			});
			// 设置 activityStatusChangedDelegate 回调
			KTPlay.SetActivityStatusChangedDelegate (delegate(bool hasActivityStatus) {
				Log ("[------Unity------] SetActivityStatusChangedDelegate, hasActivityStatus = " + hasActivityStatus);
			});
			// 设置 availabilityChangedDelegate 回调
			KTPlay.SetAvailabilityChangedDelegate (delegate(bool isEnbled) {
				Log ("[------Unity------] SetAvailabilityChangedDelegate, isEnbled = " + isEnbled);
			});
			// 设置 deepLinkDelegate 回调
			KTPlay.SetDeepLinkDelegate (delegate(string linkScheme) {
				Log ("[------Unity------] SetDeepLinkDelegate, linkScheme = " + linkScheme);
			});
			// 设置 loginStatusChangeDelegate 回调
			KTAccountManager.SetLoginStatusChangeDelegate (delegate(bool isLoggedIn, KTUser user) {
				// The user's fields are only read when isLoggedIn is true. On logout a fixed
				// message is logged and user is not touched.
				if (isLoggedIn) {
					Log ("[------Unity------] SetLoginStatusChangeDelegate, user.userId = " + user.userId);
					Log ("[------Unity------] SetLoginStatusChangeDelegate, user.headerUrl = " + user.headerUrl);
					Log ("[------Unity------] SetLoginStatusChangeDelegate, user.nickname = " + user.nickname);
					Log ("[------Unity------] SetLoginStatusChangeDelegate, user.gender = " + user.gender);
					Log ("[------Unity------] SetLoginStatusChangeDelegate, user.score = " + user.score);
					Log ("[------Unity------] SetLoginStatusChangeDelegate, user.rank = " + user.rank);
					Log ("[------Unity------] SetLoginStatusChangeDelegate, user.snsUserId = " + user.snsUserId);
					Log ("[------Unity------] SetLoginStatusChangeDelegate, user.loginType = " + user.loginType);
					Log ("[------Unity------] SetLoginStatusChangeDelegate, user.gameUserId = " + user.gameUserId);
					Log ("[------Unity------] SetLoginStatusChangeDelegate, user.scoreTag = " + user.scoreTag);
					Log ("[------Unity------] SetLoginStatusChangeDelegate, user.originScore = " + user.originScore.ToString());
					Log ("[------Unity------] SetLoginStatusChangeDelegate, user.needPresentNickname = " + user.needPresentNickname);
					Log ("[------Unity------] SetLoginStatusChangeDelegate, user.isNicknameChanged = " + user.isNicknameChanged);
				} else {
					Log ("[------Unity------] SetLoginStatusChangeDelegate, user logout");
				}
			});
			// 设置 soundStartDelegate 回调
			KTPlay.SetSoundStartDelegate (delegate {
				Log ("[------Unity------] SetSoundStartDelegate");
			});
			// 设置 soundStopDelegate 回调
			KTPlay.SetSoundStopDelegate (delegate {
				Log ("[------Unity------] SetSoundStopDelegate");
			});
		} else {
			// Removes the whole GameObject, not just this component, so a duplicate manager leaves
			// nothing behind.
			Destroy (this.gameObject);
		}

	}

    /// <summary>
    /// Requests the interstitial with the id "notification" and then shows that same id at once,
    /// without waiting for the request to finish. The show callback only logs the event it
    /// receives.
    /// </summary>
    public static void ShowKTPlayInterstital()
    {
		KTPlay.RequestInterstitialNotification("notification");
		KTPlay.ShowInterstitialNotification ("notification", delegate(string interstitialID, KTPlay.KTInterstialNotificationEvent interstialNotificationEvent) {
			string textString = "[------Unity------] ShowInterstitialNotification interstialNotificationEvent = " + interstialNotificationEvent;
			Log (textString);
		});
	}
	/// <summary>
	/// Opens the KTPlay main view. Its appear and disappear events are logged by the delegates set
	/// in Start.
	/// </summary>
	public static void ShowKTPlay()
    {
		KTPlay.Show ();
	}
	/// <summary>
	/// The login finishes asynchronously. A null error counts as success, and only then, if
	/// nickName is not null or empty, is UpdateProfile called. For example, ("42", "") logs in and
	/// skips the profile update.
	/// </summary>
	public static void LoginWithGameUser(string userID,string nickName)
    {
		KTAccountManager.LoginWithGameUser (userID, delegate(KTUser user, KTError error) {
			if(error==null)
            {
				Debug.Log("KT LoginWithGameUser success");
				if(!string.IsNullOrEmpty(nickName))
                {
					UpdateProfile(nickName);
				}
			}
            else
            {
				Debug.Log("KT LoginWithGameUser failed");
			}
		});
		// This runs straight after the login request is issued, before the login callback has
		// fired.
		KTAccountManager.setUserProfileLocks(1);
	}
	public static void KTAccountOut()
    {
		KTAccountManager.Logout ();
	}

	/// <summary>
	/// Defaults to no avatar path and gender 0. The result is only logged, and user and error are
	/// not read.
	/// </summary>
	public static void UpdateProfile(string nickName,string avatarFilePath=null, int gender=0)
    {
		KTAccountManager.UpdateProfile (nickName, avatarFilePath, gender, delegate (bool isSuccess, KTUser user, KTError error){
			if(isSuccess)
            {
				Debug.Log("KT UpdateProfile success");
			}
            else
            {
				Debug.Log("KT UpdateProfile failed");
			}
		});
	}
}
