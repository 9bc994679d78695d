/*
 * Exposes Android runtime-permission checks, requests and the settings screen as static calls,
 * each forwarding to the singleton instance and on to static methods of a Java class. The Java
 * class handle is created in Awake, so every private method depends on Awake having run. A request
 * stores the caller's callback, and RequestCallbackInternal later turns a result string into a
 * bool for it.
 */
using System;
using UnityEngine;
using UnityEngine.Profiling;

/// <summary>
/// アンドロイドのパーミッション管理クラス
/// </summary>
public class PermissionManager : EngineSingleton<PermissionManager>
{
    /// <summary>
    /// Holds at most one pending callback; a new request replaces one that has not been answered
    /// yet.
    /// </summary>
    public Action<bool> RequestCallback = null;

    #region Java連携

    /// <summary>
    /// Fully qualified Java class name passed to AndroidJavaClass; it must match the class in the
    /// Android plugin.
    /// </summary>
    private const string PermissionManagerClassName = "com.grounding.libgr.PermissionManager";

    private AndroidJavaClass PermissionManagerClass;
    private const string PERMISSION_GRANTED = "PERMISSION_GRANTED";
    private const string PERMISSION_DENIED  = "PERMISSION_DENIED";

    /// <summary>
    /// Prefixes the enum member's name, so a member named CAMERA would give
    /// "android.permission.CAMERA"; the enum names must therefore match Android's permission
    /// constants exactly.
    /// </summary>
    public static string GetAndroidPermissionString(AndroidPermission permission)
    {
        return "android.permission." + permission.ToString();
    }

    public static bool CheckPermission(AndroidPermission permission)
    {
        // With no instance, the check reports false rather than throwing.
        if (Instance != null)
        {
            return Instance.checkPermission(permission);
        }
        return false;
    }
    public static bool ShouldShowRationale(AndroidPermission permission)
    {
        if (Instance != null)
        {
            return Instance.shouldShowRationale(permission);
        }
        return false;
    }

    public static void RequestPermission(AndroidPermission permission, Action<bool> requestCallback = null)
    {
        if (Instance != null)
        {
            Instance.requestPermission(permission, requestCallback);
        }
    }

    public static void OpenSettings()
    {
        if (Instance != null)
        {
            Instance.openSettings();
        }
    }

    private void Awake()
    {
        // Every later CallStatic goes through this handle.
        PermissionManagerClass = new AndroidJavaClass(PermissionManagerClassName);
    }

    private bool checkPermission(AndroidPermission permission)
    {
        return PermissionManagerClass.CallStatic<bool>("checkPermission", GetAndroidPermissionString(permission));
    }
    private bool shouldShowRationale(AndroidPermission permission)
    {
        return PermissionManagerClass.CallStatic<bool>("shouldShowRequestPermissionRationale", GetAndroidPermissionString(permission));
    }

    private void requestPermission(AndroidPermission permission, Action<bool> requestCallback = null)
    {
        // The callback is stored before the Java call, so it is already in place when a result
        // arrives.
        RequestCallback = requestCallback;
        PermissionManagerClass.CallStatic("requestPermission", GetAndroidPermissionString(permission));
    }

    private void openSettings()
    {
        PermissionManagerClass.CallStatic("openSettings");
    }

    private void RequestCallbackInternal(string message)
    {
        if (RequestCallback != null)
        {
            // Only the exact PERMISSION_GRANTED string counts as granted; PERMISSION_DENIED or any
            // other text gives false.
            RequestCallback(message == PERMISSION_GRANTED);
            // Cleared after the call, so each stored callback fires at most once.
            RequestCallback = null;
        }
    }
    #endregion
}
