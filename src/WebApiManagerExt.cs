/*
 * Each method sends a friend unfollow request through one request object that is created on first
 * use and then cached on the singleton. It sets public_id, posts, and returns that same object, so
 * a later call overwrites the id on the shared object.
 */
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using UnityEngine.Networking;

public partial class WebApiManager : EngineSingleton<WebApiManager>
{
    public static ApiFriendUnfollow StartApiFriendUnfollow(long public_id)
    {
        if (Instance.apiFriendUnfollow == null)
        {
            Instance.apiFriendUnfollow = new ApiFriendUnfollow();
        }
        Instance.apiFriendUnfollow.public_id = public_id;
        Instance.apiFriendUnfollow.Post();
        return Instance.apiFriendUnfollow;
    }

    public static ApiFriendUnfollower StartApiFriendUnfollower(long public_id)
    {
        if (Instance.apiFriendUnfollower == null)
        {
            Instance.apiFriendUnfollower = new ApiFriendUnfollower();
        }
        Instance.apiFriendUnfollower.public_id = public_id;
        Instance.apiFriendUnfollower.Post();
        return Instance.apiFriendUnfollower;
    }
}
