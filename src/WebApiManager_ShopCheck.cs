/*
 * Sends a shop check for one product key through a single cached ApiShopCheck, overwriting its
 * product_key on each call before posting and returning it.
 */
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Purchasing;

public partial class WebApiManager : EngineSingleton<WebApiManager>
{
    public static ApiShopCheck StartApiShopCheck(string product_key)
    {
        if (Instance.apiShopCheck == null)
        {
            Instance.apiShopCheck = new ApiShopCheck();
        }

        Instance.apiShopCheck.product_key = product_key;
        Instance.apiShopCheck.Post();
        return Instance.apiShopCheck;
    }
}
