/*
 * Creates the AppClient singleton, builds the UI prefabs through UIManager, then enables input,
 * returning true once all three steps finish.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public static class AppInitializer
{
    public static bool Initialize()
    {
        EngineSingleton<AppClient>.CreateInstance();
        EngineSingleton<UIManager>.Instance.InitializeUIPrefabs();
        InputManager.IsEnabled = true;
        return true;
    }
}
