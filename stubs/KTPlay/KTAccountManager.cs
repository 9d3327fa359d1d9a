// Stand-in for the KTPlay SDK's KTAccountManager (outside SDK, not rebuilt): keeps the delegates and
// the requests it is given; no KTPlay account service exists here, so nothing answers by itself.
public class KTAccountManager
{
    public delegate void KTLoginStatusChangeDelegate(bool a_isLoggedIn, KTUser a_user);
    public delegate void KTLoginDelegate(KTUser a_user, KTError a_error);
    public delegate void KTUpdateProfileDelegate(bool a_isSuccess, KTUser a_user, KTError a_error);

    public static KTLoginStatusChangeDelegate loginStatusChangeDelegate;
    public static KTLoginDelegate loginDelegate;
    public static KTUpdateProfileDelegate updateProfileDelegate;
    public static string gameUserId;
    public static int userProfileLocks;

    // forgotten on EngineHost.Reset
    static KTAccountManager()
    {
        UnityEngine.EngineHost.Resetting += () => { loginStatusChangeDelegate = null; loginDelegate = null; updateProfileDelegate = null; gameUserId = null; };
    }

    public static void SetLoginStatusChangeDelegate(KTLoginStatusChangeDelegate a_delegate) { loginStatusChangeDelegate = a_delegate; }

    public static void LoginWithGameUser(string a_gameUserId, KTLoginDelegate a_delegate)
    {
        gameUserId = a_gameUserId;
        loginDelegate = a_delegate;
    }

    public static void setUserProfileLocks(int a_locks) { userProfileLocks = a_locks; }

    public static void Logout() { gameUserId = null; }

    public static void UpdateProfile(string a_nickname, string a_avatarPath, int a_gender, KTUpdateProfileDelegate a_delegate)
    {
        updateProfileDelegate = a_delegate;
    }
}
