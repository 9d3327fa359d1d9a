// Stand-in for the KTPlay community SDK's KTPlay class (outside SDK, not rebuilt): keeps the delegates
// the game registers so a host can read or raise them; shows nothing and raises nothing by itself.
public class KTPlay
{
    public delegate void KTPlayDelegate();
    public delegate void KTPlayInterstitialNotificationDelegate(string a_interstitialID, KTInterstialNotificationEvent a_event);
    public delegate void KTPlayRewardsDelegate(KTPlayReward a_reward);
    public delegate void KTPlayActivityStatusDelegate(bool a_hasActivityStatus);
    public delegate void KTPlayAvailabilityChangedDelegate(bool a_isEnabled);
    public delegate void KTPlayDeepLinkDelegate(string a_linkScheme);

    public enum KTInterstialNotificationEvent
    {
        InterstitialNotificationWillAppear,
        InterstitialNotificationDidCancel,
        InterstitialNotificationDidFinish,
    }

    public static KTPlayDelegate viewDidAppearDelegate;
    public static KTPlayDelegate viewDidDisappearDelegate;
    public static KTPlayDelegate soundStartDelegate;
    public static KTPlayDelegate soundStopDelegate;
    public static KTPlayRewardsDelegate didDispatchRewardsDelegate;
    public static KTPlayActivityStatusDelegate activityStatusChangedDelegate;
    public static KTPlayAvailabilityChangedDelegate availabilityChangedDelegate;
    public static KTPlayDeepLinkDelegate deepLinkDelegate;
    public static System.Collections.Generic.Dictionary<string, KTPlayInterstitialNotificationDelegate> interstitialNotificationDelegates = new System.Collections.Generic.Dictionary<string, KTPlayInterstitialNotificationDelegate>();

    // what the game registered is forgotten on EngineHost.Reset
    static KTPlay()
    {
        UnityEngine.EngineHost.Resetting += () =>
        {
            viewDidAppearDelegate = viewDidDisappearDelegate = soundStartDelegate = soundStopDelegate = null;
            didDispatchRewardsDelegate = null;
            activityStatusChangedDelegate = null;
            availabilityChangedDelegate = null;
            deepLinkDelegate = null;
            interstitialNotificationDelegates.Clear();
        };
    }

    public static void SetViewDidAppearDelegate(KTPlayDelegate a_delegate) { viewDidAppearDelegate = a_delegate; }
    public static void SetViewDidDisappearDelegate(KTPlayDelegate a_delegate) { viewDidDisappearDelegate = a_delegate; }
    public static void SetSoundStartDelegate(KTPlayDelegate a_delegate) { soundStartDelegate = a_delegate; }
    public static void SetSoundStopDelegate(KTPlayDelegate a_delegate) { soundStopDelegate = a_delegate; }
    public static void SetDidDispatchRewardsDelegate(KTPlayRewardsDelegate a_delegate) { didDispatchRewardsDelegate = a_delegate; }
    public static void SetActivityStatusChangedDelegate(KTPlayActivityStatusDelegate a_delegate) { activityStatusChangedDelegate = a_delegate; }
    public static void SetAvailabilityChangedDelegate(KTPlayAvailabilityChangedDelegate a_delegate) { availabilityChangedDelegate = a_delegate; }
    public static void SetDeepLinkDelegate(KTPlayDeepLinkDelegate a_delegate) { deepLinkDelegate = a_delegate; }

    // No notification is ever available here, so the delegate is kept and never called.
    public static void ShowInterstitialNotification(string a_identifier, KTPlayInterstitialNotificationDelegate a_delegate)
    {
        interstitialNotificationDelegates[a_identifier] = a_delegate;
    }

    public static void RequestInterstitialNotification(string a_identifier) { }

    /// <summary>
    /// Opens nothing here, so viewDidAppearDelegate and viewDidDisappearDelegate are never called,
    /// while the SDK's Show opens the KTPlay community window.
    /// </summary>
    public static void Show() { }
}
