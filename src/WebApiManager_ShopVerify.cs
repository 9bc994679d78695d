/*
 * Verifies a purchase by copying the JSON and signature from the Android receipt into one cached
 * ApiShopVerify before posting it.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public partial class WebApiManager : EngineSingleton<WebApiManager>
{
    public static ApiShopVerify StartApiShopVerify(string product_key, PurchasingManager.Receipt _receipt)
    {
        if (Instance.apiShopVerify == null)
        {
            Instance.apiShopVerify = new ApiShopVerify();
        }

        PurchasingManager.Android_Receipt receiptWrapper = PurchasingManager.GetAndroidReceipt(_receipt);
        Instance.apiShopVerify.purchase_data = receiptWrapper.json;
        Instance.apiShopVerify.signature = receiptWrapper.signature;
        // The transaction ID is written onto the response object, not the request fields, and this
        // happens before Post runs.
        Instance.apiShopVerify.ResponseData.transactionID = _receipt.TransactionID;
        Instance.apiShopVerify.Post();
        return Instance.apiShopVerify;
    }
}
