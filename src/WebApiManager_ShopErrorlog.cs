/*
 * Posts an error log string through one cached ApiShopErrorlog. Each call replaces error_log on
 * that shared object before posting and then returns it.
 */
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Purchasing;

public partial class WebApiManager : EngineSingleton<WebApiManager>
{
    public static ApiShopErrorlog StartApiShopErrorlog(string errorlog)
    {
        if (Instance.apiShopErrorlog == null)
        {
            Instance.apiShopErrorlog = new ApiShopErrorlog();
        }
        Instance.apiShopErrorlog.error_log = errorlog;
        Instance.apiShopErrorlog.Post();
        return Instance.apiShopErrorlog;
    }
}
