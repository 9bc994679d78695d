/*
 * Holds inspector-assigned scene and UI prefab lists; each entry's Key is its prefab's name, or
 * empty when unset.
 */
using System;
using UnityEngine;

[Serializable]
public class PrefabData
{
    public GameObject Prefab;
    public bool InstantiatesAuto;

    public string Key { get { return Prefab == null ? string.Empty : Prefab.name; } }
}

public class SceneAssets : EngineBehaviour
{
    public PrefabData[] ScenePrefabs;
    public PrefabData[] UiPrefabs;
}
