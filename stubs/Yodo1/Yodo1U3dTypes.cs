// Stand-in for the Yodo1 SDK's small types Yodo1U3dConstants, Yodo1U3dInitConfig, Yodo1U3dUser,
// Yodo1U3dProductData, Yodo1U3dAccount and Yodo1U3dUtils (outside SDK, not rebuilt): plain holders
// (Yodo1U3dAccount forgets the submitted user on EngineHost.Resetting).
public static class Yodo1U3dConstants
{
    public enum AdEvent
    {
        AdEventClose,
        AdEventFinish,
        AdEventError,
    }

    public enum PayStatus
    {
        PayFail,
        PaySuccess,
    }

    public enum PayType
    {
        PayTypeChannel,
    }

    public enum GameType
    {
        OFFLINE,
    }
}

public class Yodo1U3dInitConfig
{
    public string OpsAppKey;
    public string OpsRegionCode;
    public Yodo1U3dConstants.GameType GameType;
}

public class Yodo1U3dUser
{
    public string PlayedId;
}

public class Yodo1U3dProductData
{
    public string ProductId;
    public string Price;
}

public static class Yodo1U3dAccount
{
    public static Yodo1U3dUser submittedUser;

    static Yodo1U3dAccount()
    {
        UnityEngine.EngineHost.Resetting += () => submittedUser = null;
    }

    public static void submitUser(Yodo1U3dUser a_user) { submittedUser = a_user; }
}

public static class Yodo1U3dUtils
{
    static readonly string deviceId = System.Guid.NewGuid().ToString("N");

    public static string getDeviceId() { return deviceId; }
}
