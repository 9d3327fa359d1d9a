// Stand-in for the KTPlay SDK's KTAccountManager (outside SDK, not rebuilt): keeps the login-status
// delegate it is given; no KTPlay account service exists here, so nothing answers by itself and the
// other requests are taken and dropped.
public class KTAccountManager
{
    public delegate void KTLoginStatusChangeDelegate(bool a_isLoggedIn, KTUser a_user);
    public delegate void KTLoginDelegate(KTUser a_user, KTError a_error);
    public delegate void KTUpdateProfileDelegate(bool a_isSuccess, KTUser a_user, KTError a_error);

    public static KTLoginStatusChangeDelegate loginStatusChangeDelegate;

    // forgotten on EngineHost.Reset
    static KTAccountManager()
    {
        UnityEngine.EngineHost.Resetting += () => loginStatusChangeDelegate = null;
    }

    public static void SetLoginStatusChangeDelegate(KTLoginStatusChangeDelegate a_delegate) { loginStatusChangeDelegate = a_delegate; }

    public static void LoginWithGameUser(string a_gameUserId, KTLoginDelegate a_delegate) { }

    public static void setUserProfileLocks(int a_locks) { }

    public static void Logout() { }

    public static void UpdateProfile(string a_nickname, string a_avatarPath, int a_gender, KTUpdateProfileDelegate a_delegate) { }
}
