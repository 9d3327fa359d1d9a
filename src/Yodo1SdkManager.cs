/*
 * Wraps the Yodo1 SDK for one persistent scene object that sets up the SDK, runs rewarded video
 * and interstitial ads, and handles in-app purchases. Callers pass a callback to Pay, ShowAdVideo
 * or ShowAdInterstitial. Each request stores its callback in one field per kind, replacing any
 * earlier one. The SDK later calls the private handlers registered in Start, and they forward the
 * outcome to the stored callback. Start must run before these public methods so the SDK is
 * initialised and the handlers are registered.
 */
using System.Collections.Generic;
using UnityEngine;

public class Yodo1SdkManager : MonoBehaviour
{
    // 单例
    public static Yodo1SdkManager Instance;
    /// <summary>
    /// 初始化注册放回的产品Id，可以存储产品需要的数据
    /// </summary>
    public Dictionary<string, Yodo1U3dProductData> yodo1ProductsList = new Dictionary<string, Yodo1U3dProductData>();
    #region 广告，内购事件
    /// <summary>
    /// Each field holds at most one pending callback: a new request overwrites whatever an earlier,
    /// unfinished request left here.
    /// </summary>
    private System.Action<Yodo1AdvertState> VideoDelegate;
    private System.Action<Yodo1AdvertState> InterstitialDelegate;
    private System.Action<bool, string> PayDelegate;
    #endregion

    private Yodo1U3dConstants.PayType m_payType;
    public Yodo1U3dConstants.PayType PayType
    {
        get { return m_payType; }
        set { m_payType = value; }
    }

    private string Yodo1_APP_KEY = "YOUR_YODO1_APP_KEY";//AppKey
    private string GameRegionCode = "YOUR_REGION_CODE";//GameRegionCode
    #region Start
    /// <summary>
    /// Keeps a single live manager; DontDestroyOnLoad lets it and its pending callbacks survive
    /// scene loads.
    /// </summary>
    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// The order matters: the SDK is initialised first, the handlers are registered next, and
    /// product data is requested last, so the product result reaches RequestProductsInfoDelegate.
    /// </summary>
    void Start()
    {
        //这一步要放在 SDK 其它调用逻辑前 至少要在Start中，放在awake 会卡死
        Yodo1U3dSDK.InitYodo1U3dSDK(new Yodo1U3dInitConfig()
        {
            OpsAppKey = Yodo1_APP_KEY,
            OpsRegionCode = GameRegionCode,
            GameType = Yodo1U3dConstants.GameType.OFFLINE,
        });
        //注册用户账号
        Yodo1U3dAccount.submitUser(new Yodo1U3dUser()
        {
            PlayedId = Yodo1U3dUtils.getDeviceId()
        });
        //设置广告事件代理
        Yodo1U3dSDK.setRewardVideoDelegate(RewardVideoDelegate);
        Yodo1U3dSDK.setInterstitialAdDelegate(InterstitialAdDelegate);
        //设置内购事件回调
        Yodo1U3dSDK.setRequestProductsInfoDelegate(RequestProductsInfoDelegate);
        Yodo1U3dSDK.setPurchaseDelegate(PurchaseDelegate);

        // Every purchase made through Pay uses this pay type unless the PayType property is
        // changed before the call.
        m_payType = Yodo1U3dConstants.PayType.PayTypeChannel;
        Yodo1U3dPayment.requestProductsData();
    }
    #endregion

    #region 支付
    /// <summary>
    /// The callback stays stored after the purchase result arrives, until the next Pay call
    /// replaces it.
    /// </summary>
    public void Pay(string _productID, System.Action<bool, string> _Delegate)
    {
        PayDelegate = null;
        PayDelegate = _Delegate;
        Yodo1U3dPayment.purchase(_productID, m_payType, null);
    }
    #endregion
    
    #region 广告
    public void ShowAdVideo(System.Action<Yodo1AdvertState> _videoDelegate)
    {
        VideoDelegate = null;
        VideoDelegate = _videoDelegate;
        // When no video is ready, the callback runs at once with NOADVERT and is cleared, so the
        // caller receives the result during this call.
        if (Yodo1U3dAdvert.HasVideoAd())
        {
            Yodo1U3dAdvert.showRewardVideo();
        }
        else
        {
            InvokeVideoDelegate(Yodo1AdvertState.NOADVERT);
        }
    }
    public void ShowAdInterstitial(System.Action<Yodo1AdvertState> _interstitialDelegate)
    {
        InterstitialDelegate = null;
        InterstitialDelegate = _interstitialDelegate;
        // No availability check is made here; the outcome arrives only through
        // InterstitialAdDelegate.
        Yodo1U3dAdvert.ShowInterstitialAd();
    }
    #endregion

    #region 广告回调函数
    private void RewardVideoDelegate(Yodo1U3dConstants.AdEvent adEvent)
    {
        Debug.Log("yodo1sdk------RewardVideoDelegate--adEvent:-----" + adEvent);
        // Events other than Finish, Close and Error are ignored and leave the callback pending. If
        // a Close follows a Finish, it finds the callback already cleared and only logs an error.
        if (adEvent == Yodo1U3dConstants.AdEvent.AdEventFinish)//播放 视频完成 给奖励
        {
            InvokeVideoDelegate(Yodo1AdvertState.SUCCESSFUL);
        }
        else if (adEvent == Yodo1U3dConstants.AdEvent.AdEventClose || adEvent == Yodo1U3dConstants.AdEvent.AdEventError)//播放 什么都没有 或者 出错了
        {
            InvokeVideoDelegate(Yodo1AdvertState.FAIL);
        }
    }
    private void InterstitialAdDelegate(Yodo1U3dConstants.AdEvent adEvent)
    {
        Debug.Log("jdoe------InterstitialAdDelegate--adEvent:-----" + adEvent);
        if (adEvent == Yodo1U3dConstants.AdEvent.AdEventFinish)//播放 视频完成 给奖励
        {
            InvokeInterstitialDelegate(Yodo1AdvertState.SUCCESSFUL);
        }
        else if (adEvent == Yodo1U3dConstants.AdEvent.AdEventClose || adEvent == Yodo1U3dConstants.AdEvent.AdEventError)//播放 什么都没有 或者 出错了
        {
            InvokeInterstitialDelegate(Yodo1AdvertState.FAIL);
        }
    }
    #endregion

    #region 调用委托
    /// <summary>
    /// The callback is cleared after it runs, so each show request reports at most once.
    /// </summary>
    private void InvokeVideoDelegate(Yodo1AdvertState _state)
    {
        if (VideoDelegate != null)
            VideoDelegate(_state);
        else
            Debug.LogError("VideoDelegate is null");

        VideoDelegate = null;
    }
    private void InvokeInterstitialDelegate(Yodo1AdvertState _state)
    {
        if (InterstitialDelegate != null)
            InterstitialDelegate(_state);
        else
            Debug.LogError("InterstitialDelegate is null");

        InterstitialDelegate = null;
    }
    #endregion

    #region 内购回调函数

    /// <summary>
    /// 内购结果回调
    /// </summary>
    /// <param name="status">内购状态</param>
    /// <param name="orderId">相关orderId</param>
    /// <param name="productId">相关产品Id</param>
    /// <param name="payType">支付类型</param>
    private void PurchaseDelegate(Yodo1U3dConstants.PayStatus status, string orderId, string productId, Yodo1U3dConstants.PayType payType)
    {
        Debug.Log("status : " + status + ",productId : " + productId + ", orderId : " + orderId);
        // On success the caller is told before sendGoods runs, and sendGoods is skipped when no
        // callback is stored.
        if (status == Yodo1U3dConstants.PayStatus.PaySuccess)
        {
            if (PayDelegate != null)
            {
                PayDelegate(true, productId); // 返还产品Id
                Yodo1U3dPayment.sendGoods(orderId);//发货
            }
            else Debug.LogError("pay successful but delegate is null !");
        }
        else
        {
            // On failure the caller receives an empty string instead of the product id.
            if (PayDelegate != null)
                PayDelegate(false, string.Empty);
            else Debug.LogError("pay fail and delegate is null !");
        }
    }

    /// <summary>
    /// Requests the products info delegate.
    /// </summary>
    /// <param name="resultCode">请求码，回调代码.</param>
    /// <param name="products">Products.</param>
    private void RequestProductsInfoDelegate(int resultCode, List<Yodo1U3dProductData> products)
    {
        Debug.Log("asmith-----");
        // resultCode is not checked. A product id already in the dictionary makes Add throw, which
        // stops the loop at that product.
        if (products != null)
        {
            for (int i = 0; i < products.Count; i++)
            {
                yodo1ProductsList.Add(products[i].ProductId, products[i]);
            }
        }
    }
    #endregion
}
