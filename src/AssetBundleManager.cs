/*
 * Keeps a manifest of asset bundles and the bundles themselves as files under
 * persistentDataPath/AssetBundles/<subUrl>. It also maps each loaded asset's file name to the
 * bundle that holds it. Initialize resets the state and loads a manifest cached from an earlier
 * run; SetURL fetches a new manifest in a coroutine, saves it, and loads the bundles. A bundle
 * counts as kept when its file's SHA-1 matches the manifest. All bundles are loaded, and IsReady
 * set, only once nothing is left to download, that is when calcDownloadSize returns 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Asset bundles: the manifest and the bundles are fetched from the asset server and kept per version
/// under persistentDataPath.
/// </summary>
public static class AssetBundleManager
{
	/// <summary>
	/// A manifest entry: size is added to DownloadSize while the bundle is missing, and hash is
	/// compared with the SHA-1 of the kept file.
	/// </summary>
	[Serializable]
	private class BundleInfo
	{
		public string name;
		public long size;
		public string hash;
	}

	/// <summary>
	/// url and subUrl are overwritten with the values used to fetch the manifest, so the cached
	/// copy records where bundles are downloaded from; subUrl also names the cache subfolder.
	/// </summary>
	[Serializable]
	private class Manifest
	{
		public string url;
		public string subUrl;
		public BundleInfo[] bundles;
	}

	/// <summary>
	/// Coroutine run after each failed manifest request, before the request is tried again.
	/// </summary>
	private static Func<string, IEnumerator> onError;
	private static Manifest manifest;
	private static Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();
	/// <summary>
	/// Asset file name (no extension) to bundle name, ignoring case; if two bundles hold the same
	/// name, the bundle loaded later wins.
	/// </summary>
	private static Dictionary<string, string> assetBundles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

	public static bool BaseLoadComplete { get; private set; }

	public static bool Initialized { get; private set; }

	public static bool IsReady { get; private set; }

	public static long DownloadSize { get; private set; }

	public static string AssetBundleURL { get; private set; }

	public static string PlatformFolderForAssetBundles { get { return "Android"; } }

	private static string CacheRoot { get { return Path.Combine(Application.persistentDataPath, "AssetBundles"); } }

	private static string ManifestCachePath { get { return Path.Combine(CacheRoot, "manifest.json"); } }

	/// <summary>
	/// Needs manifest to be set; bundles listed under different subUrl values are stored in
	/// separate folders.
	/// </summary>
	private static string bundlePath(string bundleName)
	{
		return Path.Combine(CacheRoot, manifest.subUrl, bundleName);
	}

	public static void Initialize(Func<string, IEnumerator> errorHandler)
	{
		onError = errorHandler;
		unloadAllBundles();
		manifest = null;
		Initialized = false;
		IsReady = false;
		// manifest was just set to null, so this rereads manifest.json from disk.
		LoadFromCache();
		BaseLoadComplete = true;
	}

	/// <summary>
	/// Loads the bundles kept from the last download.
	/// </summary>
	public static void LoadFromCache()
	{
		// The file is read only when no manifest is in memory, so a manifest fetched by SetURL is
		// not replaced by the cached one.
		if (manifest == null && File.Exists(ManifestCachePath))
		{
			manifest = JsonUtility.FromJson<Manifest>(File.ReadAllText(ManifestCachePath));
			AssetBundleURL = manifest.url;
		}
		// When anything is missing, IsReady stays false and DownloadSize holds the bytes still to
		// fetch.
		if (manifest != null && calcDownloadSize() == 0)
		{
			loadAllBundles();
		}
	}

	public static void SetURL(string url, string subUrl, uint version)
	{
		AssetBundleURL = url;
		Initialized = false;
		EngineSingleton<Engine>.Instance.StartCoroutine(loadManifest(url, subUrl));
	}

	private static IEnumerator loadManifest(string url, string subUrl)
	{
		// Retries with no limit until a request succeeds; the error handler is awaited between
		// attempts, so it sets the pace.
		while (true)
		{
			using (UnityWebRequest www = UnityWebRequest.Get(url + subUrl + PlatformFolderForAssetBundles))
			{
				yield return www.SendWebRequest();
				if (!www.isNetworkError && !www.isHttpError)
				{
					Manifest loaded = JsonUtility.FromJson<Manifest>(www.downloadHandler.text);
					loaded.url = url;
					loaded.subUrl = subUrl;
					manifest = loaded;
					break;
				}
				Debug.LogWarning("AssetBundleManager: " + www.error);
				if (onError != null)
				{
					yield return onError(www.error);
				}
			}
		}
		// Saved so that LoadFromCache finds this manifest on the next start.
		Directory.CreateDirectory(CacheRoot);
		File.WriteAllText(ManifestCachePath, JsonUtility.ToJson(manifest));
		// The new manifest may list bundles not yet on disk; only loadAllBundles sets IsReady back
		// to true.
		IsReady = false;
		if (calcDownloadSize() == 0)
		{
			loadAllBundles();
		}
		Initialized = true;
	}

	/// <summary>
	/// Sums the sizes of bundles that are not kept; with bundles of 100 and 250 bytes and only the
	/// second missing, the result is 250.
	/// </summary>
	private static long calcDownloadSize()
	{
		DownloadSize = 0;
		for (int i = 0; i < manifest.bundles.Length; i++)
		{
			if (!isCached(manifest.bundles[i]))
			{
				DownloadSize += manifest.bundles[i].size;
			}
		}
		return DownloadSize;
	}

	private static bool isCached(BundleInfo info)
	{
		string path = bundlePath(info.name);
		if (!File.Exists(path))
		{
			return false;
		}
		using (SHA1 sha1 = SHA1.Create())
		{
			// BitConverter gives "AB-CD-…"; removing dashes and lowercasing gives "abcd…", so the
			// manifest hash must be lowercase hex to match.
			return BitConverter.ToString(sha1.ComputeHash(File.ReadAllBytes(path))).Replace("-", "").ToLowerInvariant() == info.hash;
		}
	}

	private static void loadAllBundles()
	{
		// Unloads first so no bundle is loaded twice; a bundle that fails to load is skipped and
		// IsReady is still set.
		unloadAllBundles();
		for (int i = 0; i < manifest.bundles.Length; i++)
		{
			loadBundle(manifest.bundles[i].name);
		}
		IsReady = true;
	}

	private static bool loadBundle(string bundleName)
	{
		AssetBundle bundle = AssetBundle.LoadFromFile(bundlePath(bundleName));
		if (bundle == null)
		{
			return false;
		}
		bundles[bundleName] = bundle;
		foreach (string assetName in bundle.GetAllAssetNames())
		{
			// Only the file name is kept: an asset path such as "assets/ui/icon.png" is registered
			// as "icon".
			assetBundles[Path.GetFileNameWithoutExtension(assetName)] = bundleName;
		}
		return true;
	}

	private static void unloadAllBundles()
	{
		// The keys are copied because unloadBundle removes entries from the dictionary being read.
		foreach (string bundleName in new List<string>(bundles.Keys))
		{
			unloadBundle(bundleName);
		}
	}

	private static void unloadBundle(string bundleName)
	{
		// Unload(false) frees the bundle but leaves assets already loaded from it alive.
		bundles[bundleName].Unload(false);
		bundles.Remove(bundleName);
		foreach (KeyValuePair<string, string> pair in new List<KeyValuePair<string, string>>(assetBundles))
		{
			if (pair.Value == bundleName)
			{
				assetBundles.Remove(pair.Key);
			}
		}
	}

	public static long GetAssetBundleSize(string bundleName)
	{
		BundleInfo info = Array.Find(manifest.bundles, b => b.name == bundleName);
		return info != null ? info.size : 0;
	}

	public static string[] GetAllAssetBundleNames()
	{
		return Array.ConvertAll(manifest.bundles, b => b.name);
	}

	public static long[] GetAllAssetBundleSize()
	{
		return Array.ConvertAll(manifest.bundles, b => b.size);
	}

	/// <summary>
	/// Downloads the bundles not kept yet; progress gets (progress, file index, complete, error).
	/// </summary>
	public static void DownloadAssetBundle(string[] bundleNames, Action<float, int, bool, string> progress)
	{
		EngineSingleton<Engine>.Instance.StartCoroutine(downloadAssetBundle(bundleNames, progress));
	}

	/// <summary>
	/// A name not in the manifest, or already kept, reports 1 and is skipped. On a failed request
	/// the error is reported and the loop stops, with no final complete call and no loading.
	/// </summary>
	private static IEnumerator downloadAssetBundle(string[] bundleNames, Action<float, int, bool, string> progress)
	{
		for (int i = 0; i < bundleNames.Length; i++)
		{
			BundleInfo info = Array.Find(manifest.bundles, b => b.name == bundleNames[i]);
			if (info == null || isCached(info))
			{
				progress(1f, i, false, null);
				continue;
			}
			using (UnityWebRequest www = UnityWebRequest.Get(manifest.url + manifest.subUrl + info.name))
			{
				progress(0f, i, false, null);
				yield return www.SendWebRequest();
				if (www.isNetworkError || www.isHttpError)
				{
					// Reports the fraction of names already handled; a failure on the third of
					// four names reports 2/4 = 0.5.
					progress((float)i / bundleNames.Length, i, false, www.error);
					yield break;
				}
				string path = bundlePath(info.name);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				// The hash is not checked here; calcDownloadSize checks it again below.
				File.WriteAllBytes(path, www.downloadHandler.data);
				progress(1f, i, false, null);
			}
		}
		if (calcDownloadSize() == 0)
		{
			loadAllBundles();
		}
		// Complete is reported even when bundles are still missing, such as when only some names
		// were asked for.
		progress(1f, bundleNames.Length - 1, true, null);
	}

	public static T GetAsset<T>(string name) where T : UnityEngine.Object
	{
		string bundleName;
		// Null when no loaded bundle holds an asset of that name.
		return assetBundles.TryGetValue(name, out bundleName) ? bundles[bundleName].LoadAsset<T>(name) : null;
	}

	public static AssetBundleRequest GetAssetAsync<T>(string name) where T : UnityEngine.Object
	{
		string bundleName;
		return assetBundles.TryGetValue(name, out bundleName) ? bundles[bundleName].LoadAssetAsync<T>(name) : null;
	}

	/// <summary>
	/// Unloads the bundle that holds the asset; returns its name so that it can be loaded again.
	/// </summary>
	public static string UnloadBundleWithAssetAndReload(string assetName)
	{
		string bundleName;
		if (!assetBundles.TryGetValue(assetName, out bundleName))
		{
			return null;
		}
		// The bundle stays unloaded, and its assets unknown to GetAsset, until LoadAssetBundle is
		// called with the returned name.
		unloadBundle(bundleName);
		return bundleName;
	}

	public static void LoadAssetBundle(string bundleName, Action<bool, string> callback)
	{
		// Loads one bundle and registers its assets again; IsReady is not changed.
		if (loadBundle(bundleName))
		{
			callback(true, null);
		}
		else
		{
			callback(false, "cannot load " + bundleName);
		}
	}

	/// <summary>
	/// Deletes the kept bundles.
	/// </summary>
	public static IEnumerator CoClearCache(Action<bool> callback)
	{
		// Bundles are unloaded before their files are deleted.
		unloadAllBundles();
		bool success = true;
		try
		{
			if (Directory.Exists(CacheRoot))
			{
				Directory.Delete(CacheRoot, true);
			}
		}
		catch (Exception e)
		{
			Debug.LogWarning("AssetBundleManager: " + e.Message);
			success = false;
		}
		IsReady = false;
		// The manifest stays in memory, so DownloadSize is recomputed to count every bundle as
		// missing.
		if (manifest != null)
		{
			calcDownloadSize();
		}
		callback(success);
		// Everything runs before the first yield; the coroutine finishes in a single step.
		yield break;
	}
}
