// Stand-in for the Yodo1 SDK's Yodo1U3dPayment (outside SDK, not rebuilt): the store's billing. A
// purchase answers unpaid (PayFail) through the purchase delegate on a later frame; only a test's own
// call may set hostAnswersPaid, which the game and the start never touch. The products request answers
// with the products the host listed in hostProducts (none by default).
using System.Collections.Generic;

public static class Yodo1U3dPayment
{
    public static bool hostAnswersPaid = false;
    public static readonly List<Yodo1U3dProductData> hostProducts = new List<Yodo1U3dProductData>();
    public static readonly List<string> goodsSent = new List<string>();
    static int orderCount;

    static Yodo1U3dPayment()
    {
        UnityEngine.EngineHost.Resetting += () =>
        {
            hostAnswersPaid = false;
            hostProducts.Clear();
            goodsSent.Clear();
        };
    }

    public static void requestProductsData()
    {
        List<Yodo1U3dProductData> products = new List<Yodo1U3dProductData>(hostProducts);
        Yodo1U3dSDK.DeliverLater(() =>
        {
            if (Yodo1U3dSDK.requestProductsInfoDelegate != null)
                Yodo1U3dSDK.requestProductsInfoDelegate(1, products);
        });
    }

    public static void purchase(string a_productId, Yodo1U3dConstants.PayType a_payType, string a_extra)
    {
        bool paid = hostAnswersPaid;
        string orderId = paid ? "order-" + (++orderCount) : string.Empty;
        Yodo1U3dSDK.DeliverLater(() =>
        {
            if (Yodo1U3dSDK.purchaseDelegate != null)
                Yodo1U3dSDK.purchaseDelegate(paid ? Yodo1U3dConstants.PayStatus.PaySuccess : Yodo1U3dConstants.PayStatus.PayFail,
                    orderId, a_productId, a_payType);
        });
    }

    public static void sendGoods(string a_orderId)
    {
        goodsSent.Add(a_orderId);
    }
}
