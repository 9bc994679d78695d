/*
 * Wraps Unity IAP for consumable products and keeps a saved list of purchase receipts that still
 * need server verification. Setup registers product keys once Start has built the configuration
 * builder. Initialization then calls OnInitialized, which stores the controller, saves any
 * receipts the store still reports, and sends each unverified receipt to the shop verification API
 * in turn. Purchase starts a buy and clears the static IsDone and IsError flags, which
 * ProcessPurchase or OnPurchaseFailed set later, so callers poll them. Receipts are kept as JSON
 * strings in AppSettings.tempReceipt and as parsed objects in PurchasingReceipt, in matching
 * order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;


public class PurchasingManager : EngineSingleton<PurchasingManager>, IStoreListener
{
    #region メンバ変数
    private ConfigurationBuilder builder = null;
    /// <summary>
    /// Its existence is what CheckUnverifiedReceipt tests before loading receipts.
    /// </summary>
    public static string filePath;
    #endregion


    #region プロパティ
    private IStoreController StoreController { get; set; }
    private IExtensionProvider StoreExtensionProvider { get; set; }
    /// <summary>
    /// True only after OnInitialized has set both the controller and the extension provider;
    /// Purchase does nothing before then.
    /// </summary>
    public static bool IsInitialized
    {
        get { return EngineSingleton<PurchasingManager>.Instance.StoreController != null && EngineSingleton<PurchasingManager>.Instance.StoreExtensionProvider != null; }
    }

    /// <summary>
    /// Polled after Purchase: IsDone becomes true on either outcome, and IsError tells which one.
    /// </summary>
    public static bool IsDone { get; private set; } = false;
    public static bool IsError { get; private set; } = false;
    public static PurchaseFailureReason FailureReason { get; private set; } = default(PurchaseFailureReason);
    /// <summary>
    /// Parsed copy of AppSettings.tempReceipt.receipt in the same order, rebuilt by LoadReceipt;
    /// null when nothing is stored.
    /// </summary>
    public static Receipt[] PurchasingReceipt { get; private set; }
    public static Receipt LastReceipt { get; private set; }
    #endregion


    #region メソッド

    /// <summary>
    /// 課金アイテムを使用する前に呼ぶ処理
    /// Unityが課金商品を管理するのに必要
    /// </summary>
    void Start()
    {
        this.builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        filePath = Application.persistentDataPath + "/$TEMPRC$";
    }

    /// <summary>
    /// 課金設定
    /// </summary>
    public void Setup(WebApiManager.M_Product[] products)
    {
        StartCoroutine(EngineSingleton<PurchasingManager>.Instance.setup(products));
    }

    IEnumerator setup(WebApiManager.M_Product[] products)
    {
        // Setup may be called before Start has created the builder, so registration waits a frame
        // at a time until it exists.
        yield return new WaitUntil(() => { return builder != null; });
        for (int i = 0; i < products.Length; ++i)
        {
            var product = products[i];
            // Every key is registered as consumable, so the store lets the same product be bought
            // again.
            builder.AddProduct(product.product_key, ProductType.Consumable);
        }

        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// 商品の購入
    /// </summary>
    /// <param name="product_key">課金対象の個別商品key</param>
    /// <param name="payload">リクエストしたDeveloperに一任されている追加データ</param>
    /// <returns></returns>
    public static Product Purchase(string product_key, string payload)
    {
        // Returns the product found, or null when the store is not initialized or the key is
        // unknown; a non-null result does not mean a purchase started, since an unavailable
        // product is returned without buying.
        Product product = null;

        if (IsInitialized)
        {
            product = EngineSingleton<PurchasingManager>.Instance.StoreController.products.WithID(product_key);
            if (product != null && product.availableToPurchase)
            {
                // The flags are reset only when a purchase is actually started; otherwise they
                // keep the previous purchase's values.
                IsDone = false;
                IsError = false;
                EngineSingleton<PurchasingManager>.Instance.StoreController.InitiatePurchase(product, payload);
            }
        }
        return product;
    }


    /// <summary>
    /// 未検証の購入レシートを保存する
    /// </summary>
    /// <param name="json"></param>
    public static void SaveReceipt(string json)
    {
        List<string> List;
        if (AppSettings.tempReceipt.receipt != null)
        {
            List = new List<string>(AppSettings.tempReceipt.receipt);
        }
        else
        {
            List = new List<string>();
        }
        // Appends rather than replaces, so earlier unverified receipts stay until DeleteReceipt
        // removes them.
        List.Add(json);
        AppSettings.tempReceipt.receipt = List.ToArray();
        AppSettings.tempReceipt.Save();

        // Reloading rebuilds PurchasingReceipt from the whole stored list, and the just-parsed
        // LastReceipt then takes the final slot; with two receipts stored, the list grows to
        // three, all three are parsed, and index 2 is set to LastReceipt.
        LoadReceipt();
        LastReceipt = JsonUtility.FromJson<Receipt>(json);
        if (PurchasingReceipt.Length > 0)
        {
            PurchasingReceipt[PurchasingReceipt.Length - 1] = LastReceipt;
        }
    }

    /// <summary>
    /// レシートを読み込む
    /// </summary>
    /// <returns></returns>
    public static Receipt[] LoadReceipt()
    {
        string[] receipt = AppSettings.tempReceipt.receipt;
        if (receipt != null)
        {
            int ReceiptCnt = receipt.Length;
            PurchasingReceipt = new Receipt[ReceiptCnt];
            for (var i = 0; i < ReceiptCnt; i++)
            {
                PurchasingReceipt[i] = JsonUtility.FromJson<Receipt>(receipt[i]);
            }
        }
        else
        {
            PurchasingReceipt = null;
        }
        return PurchasingReceipt;
    }

    /// <summary>
    /// 引数のレシートを削除する
    /// </summary>
    /// <param name="transaction_id"></param>
    public static void DeleteReceipt(string transaction_id)
    {
        if (PurchasingReceipt != null)
        {
            // The index is found among the parsed receipts and then removed from the stored
            // strings, which relies on both arrays sharing the order LoadReceipt gives them; only
            // the first match is removed, and nothing happens when PurchasingReceipt is null or no
            // ID matches.
            int IndexNo = Array.FindIndex(PurchasingReceipt, c => c.TransactionID == transaction_id);
            if (IndexNo >= 0)
            {
                List<string> NewList;
                if (AppSettings.tempReceipt.receipt != null)
                {
                    NewList = new List<string>(AppSettings.tempReceipt.receipt);
                    NewList.RemoveAt(IndexNo);
                }
                else
                {
                    NewList = new List<string>();
                }
                AppSettings.tempReceipt.receipt = NewList.ToArray();
                AppSettings.tempReceipt.Save();

                LoadReceipt();
            }
        }
    }

    /// <summary>
    /// 未検証レシートが存在するかどうか
    /// 	存在する場合はレシートを返す
    /// </summary>
    /// <returns></returns>
    public static Receipt[] CheckUnverifiedReceipt()
    {
        // Returns null when no file exists at filePath, whatever AppSettings holds.
        if (System.IO.File.Exists(filePath))
        {
            Receipt[] receipt = LoadReceipt();
            return receipt;
        }
        return null;
    }

    #endregion


    #region メソッド - レシート解析
    [Serializable]
    public class Receipt
    {
        public string Store, TransactionID, Payload;
    }
    public static Android_Receipt GetAndroidReceipt(Receipt receipt)
    {
        if (receipt != null && receipt.Payload != null)
        {
            // Payload is itself a JSON string with json and signature fields.
            Android_Receipt android = JsonUtility.FromJson<Android_Receipt>(receipt.Payload);
            return android;
        }
        return null;
    }
    /// <summary>
    /// Google playストアの配布時に組み込まれている課金検証用変数を設定するクラス
    /// </summary>
    [Serializable]
    public class Android_Receipt
    {
        public string json, signature;
    }
    #endregion


    #region プロパティ
    #region IStoreListener
    /// <summary>
    /// 初期化が完了したら
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="extensions"></param>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        StoreController = controller;
        StoreExtensionProvider = extensions;

        // Receipts still attached to products are saved before the unverified check, so they join
        // the verification pass.
        foreach (var product in controller.products.all)
        {
            if (product.hasReceipt)
            {
                SaveReceipt(product.receipt);
            }
        }

        //未実行レシート確認
        Receipt[] receipts = CheckUnverifiedReceipt();
        if (receipts != null)
        {
            StartCoroutine(shopVerify(receipts));
        }
    }

    IEnumerator shopVerify(Receipt[] receipt)
    {
        for (int i = 0; i < receipt.Length; ++i)
        {
            // Receipts are sent one at a time; the next request starts only after the previous one
            // reports done, whatever its result.
            WebApiManager.ApiBase webApi = WebApiManager.StartApiShopVerify(null, receipt[i]);
            yield return new WaitUntil(() => { return webApi.IsDone; });
        }
    }
    /// <summary>
    /// 初期化に失敗したら
    /// </summary>
    /// <param name="error"></param>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
    }

    /// <summary>
    /// 購入に失敗したら
    /// </summary>
    /// <param name="i"></param>
    /// <param name="p"></param>
    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
        IsDone = true;
        IsError = true;
        // This is the only place IsError becomes true; FailureReason keeps this value until the
        // next failure.
        FailureReason = p;
    }

    /// <summary>
    /// 課金成功てきた確認を行う処理？
    /// </summary>
    /// <param name="e"></param>
    /// <returns></returns>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        // Apple系。レシート確認
        Receipt check = JsonUtility.FromJson<Receipt>(e.purchasedProduct.receipt);

        // The receipt is saved before returning Complete, because Complete tells Unity IAP the
        // transaction is finished and will not be delivered again; the saved copy is what
        // verification uses later.
        SaveReceipt(e.purchasedProduct.receipt);

        IsDone = true;
        IsError = false;
        return PurchaseProcessingResult.Complete;
    }
    #endregion
    #endregion
}
