// Stand-in for UnityEngine.AssetBundle: a bundle file is a zip archive whose entries are text assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		readonly Dictionary<string, byte[]> m_Assets = new Dictionary<string, byte[]>();

		public static AssetBundle LoadFromFile(string path)
		{
			if (!File.Exists(path))
			{
				Debug.LogError("Unable to open archive file: " + path);
				return null;
			}
			AssetBundle bundle = new AssetBundle();
			bundle.name = Path.GetFileName(path);
			try
			{
				using (ZipArchive zip = ZipFile.OpenRead(path))
				{
					foreach (ZipArchiveEntry entry in zip.Entries)
					{
						if (entry.FullName.EndsWith("/", StringComparison.Ordinal)) continue;
						using (Stream s = entry.Open())
						using (MemoryStream ms = new MemoryStream())
						{
							s.CopyTo(ms);
							bundle.m_Assets[entry.FullName] = ms.ToArray();
						}
					}
				}
			}
			catch (InvalidDataException)
			{
				Debug.LogError("Failed to read data for the AssetBundle '" + path + "'.");
				return null;
			}
			return bundle;
		}

		public string[] GetAllAssetNames() { return new List<string>(m_Assets.Keys).ToArray(); }

		public bool Contains(string name) { return Find(name) != null; }

		string Find(string name)
		{
			if (name == null) return null;
			if (m_Assets.ContainsKey(name)) return name;
			foreach (string key in m_Assets.Keys)
			{
				if (string.Equals(key, name, StringComparison.OrdinalIgnoreCase)
					|| string.Equals(Path.GetFileNameWithoutExtension(key), name, StringComparison.OrdinalIgnoreCase)
					|| string.Equals(Path.GetFileName(key), name, StringComparison.OrdinalIgnoreCase))
					return key;
			}
			return null;
		}

		public Object LoadAsset(string name, Type type)
		{
			// Only TextAsset requests succeed in this stub, because every entry is read back as
			// text, unlike Unity, which loads any asset type the bundle holds.
			if (m_Destroyed || !type.IsAssignableFrom(typeof(TextAsset))) return null;
			string key = Find(name);
			if (key == null) return null;
			TextAsset asset = new TextAsset(m_Assets[key]);
			asset.name = Path.GetFileNameWithoutExtension(key);
			return asset;
		}

		public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }

		/// <summary>
		/// The request comes back already done, with its asset loaded synchronously, unlike Unity,
		/// where the load can take several frames.
		/// </summary>
		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object { return new AssetBundleRequest(LoadAsset<T>(name)); }

		public AssetBundleRequest LoadAssetAsync(string name, Type type) { return new AssetBundleRequest(LoadAsset(name, type)); }

		public void Unload(bool unloadAllLoadedObjects)
		{
			// unloadAllLoadedObjects is ignored, so TextAssets loaded earlier stay usable, unlike
			// Unity, which destroys them when the flag is true.
			m_Assets.Clear();
			m_Destroyed = true;
		}
	}

	public class AssetBundleRequest : AsyncOperation
	{
		readonly Object m_Asset;
		internal AssetBundleRequest(Object asset) : base(true) { m_Asset = asset; }
		public Object asset { get { return m_Asset; } }
		public Object[] allAssets { get { return (object)m_Asset == null ? new Object[0] : new[] { m_Asset }; } }
	}
}
