/*
 * Wraps either a Resources load request or an asset bundle load request behind one interface, so
 * callers can poll IsDone and then read the asset with GetAsset without knowing which kind of load
 * is running.
 */
using UnityEngine;

public partial class ResourceWrapper
{
    public ResourceRequest ResourceRequest = null;
    public AssetBundleRequest AssetBundleRequest = null;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public ResourceWrapper()
    {
        // 初期化
        ResourceRequest = null;
        AssetBundleRequest = null;
    }

    /// <summary>
    /// コンストラクタ
    /// resource用
    /// </summary>
    /// <param name="req"></param>
    public ResourceWrapper(ResourceRequest req)
    {
        ResourceRequest = req;
    }

    /// <summary>
    /// コンストラクタ
    /// assetbundle用
    /// </summary>
    /// <param name="req"></param>
    public ResourceWrapper(AssetBundleRequest req)
    {
        AssetBundleRequest = req;
    }

    /// <summary>
    /// データが有効化かどうか
    /// </summary>
    public bool IsValid
    {
        get
        {
            // False for the parameterless constructor, which leaves both requests null.
            return (ResourceRequest != null || AssetBundleRequest != null);
        }
    }

    /// <summary>
    /// アセット取得が完了したかどうか
    /// </summary>
    public bool IsDone
    {
        get
        {
            // The asset bundle request is checked first, so it decides the result if both fields
            // were set.
            if (AssetBundleRequest != null)
            {
                return AssetBundleRequest.isDone;
            }

            if (ResourceRequest != null)
            {
                return ResourceRequest.isDone;
            }

            // With no request this stays false, so check IsValid before waiting on it.
            return false;
        }
    }

}

public partial class ResourceWrapper
{
    /// <summary>
    /// アセットを取得する
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public T GetAsset<T>() where T : UnityEngine.Object
    {
        if (AssetBundleRequest != null)
        {
            if (AssetBundleRequest.isDone == true)
            {
                // The as cast gives null both before completion and when the loaded asset is not a
                // T, so null does not tell the two cases apart.
                return AssetBundleRequest.asset as T;
            }
            return null;
        }

        if (ResourceRequest != null)
        {
            if (ResourceRequest.isDone == true)
            {
                return ResourceRequest.asset as T;
            }
            return null;
        }

        return null;
    }
}
