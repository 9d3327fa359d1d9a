// Stand-in for the Yodo1 SDK's Unity entry point Yodo1U3dSDK (outside SDK, not rebuilt): keeps the
// configuration and the delegates the game registers, and delivers the SDK's answers through them on a
// later engine frame (never inside the call), from a hidden object kept across scenes.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Yodo1U3dSDK : MonoBehaviour
{
    public delegate void AdDelegate(Yodo1U3dConstants.AdEvent a_adEvent);
    public delegate void RequestProductsInfoDelegate(int a_resultCode, List<Yodo1U3dProductData> a_products);
    public delegate void PurchaseDelegate(Yodo1U3dConstants.PayStatus a_status, string a_orderId, string a_productId, Yodo1U3dConstants.PayType a_payType);

    public static Yodo1U3dInitConfig initConfig;
    internal static AdDelegate rewardVideoDelegate;
    internal static AdDelegate interstitialAdDelegate;
    internal static RequestProductsInfoDelegate requestProductsInfoDelegate;
    internal static PurchaseDelegate purchaseDelegate;

    static readonly List<KeyValuePair<int, Action>> pending = new List<KeyValuePair<int, Action>>();
    static Yodo1U3dSDK runner;

    static Yodo1U3dSDK()
    {
        EngineHost.Resetting += OnEngineReset;
    }

    public static void InitYodo1U3dSDK(Yodo1U3dInitConfig a_config) { initConfig = a_config; }
    public static void setRewardVideoDelegate(AdDelegate a_delegate) { rewardVideoDelegate = a_delegate; }
    public static void setInterstitialAdDelegate(AdDelegate a_delegate) { interstitialAdDelegate = a_delegate; }
    public static void setRequestProductsInfoDelegate(RequestProductsInfoDelegate a_delegate) { requestProductsInfoDelegate = a_delegate; }
    public static void setPurchaseDelegate(PurchaseDelegate a_delegate) { purchaseDelegate = a_delegate; }

    // Queues an answer for a frame after the current one.
    internal static void DeliverLater(Action a_answer)
    {
        pending.Add(new KeyValuePair<int, Action>(Time.frameCount, a_answer));
        if (runner == null)
        {
            GameObject host = new GameObject("Yodo1U3dSDK");
            DontDestroyOnLoad(host);
            runner = host.AddComponent<Yodo1U3dSDK>();
        }
    }

    void Update()
    {
        if (pending.Count == 0) return;
        List<Action> due = new List<Action>();
        for (int i = 0; i < pending.Count; i++)
        {
            if (pending[i].Key < Time.frameCount)
            {
                due.Add(pending[i].Value);
                pending.RemoveAt(i--);
            }
        }
        for (int i = 0; i < due.Count; i++)
        {
            due[i]();
        }
    }

    static void OnEngineReset()
    {
        initConfig = null;
        rewardVideoDelegate = interstitialAdDelegate = null;
        requestProductsInfoDelegate = null;
        purchaseDelegate = null;
        pending.Clear();
        runner = null;
    }
}
