// Stand-in for the Yodo1 SDK's Yodo1U3dAdvert (outside SDK, not rebuilt): a video ad is always there;
// showing one "plays" a blank ad and reports it finished through the registered delegate on a later
// frame.
public static class Yodo1U3dAdvert
{
    public static bool HasVideoAd()
    {
        return true;
    }

    public static void showRewardVideo()
    {
        Yodo1U3dSDK.DeliverLater(() =>
        {
            if (Yodo1U3dSDK.rewardVideoDelegate != null)
                Yodo1U3dSDK.rewardVideoDelegate(Yodo1U3dConstants.AdEvent.AdEventFinish);
        });
    }

    public static void ShowInterstitialAd()
    {
        Yodo1U3dSDK.DeliverLater(() =>
        {
            if (Yodo1U3dSDK.interstitialAdDelegate != null)
                Yodo1U3dSDK.interstitialAdDelegate(Yodo1U3dConstants.AdEvent.AdEventFinish);
        });
    }
}
