using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Local save of the earlier app version; only its UUID is carried over to AppSettings
/// </summary>
public static class SaveData
{
	[Serializable]
	public class Data
	{
		public string UUID;
	}

	private static string file = "SaveData.json";

	public static Data Access { get; private set; }

	private static string Path { get { return Application.persistentDataPath + "/" + file; } }

	public static void Load()
	{
		if (File.Exists(Path))
		{
			Access = JsonUtility.FromJson<Data>(File.ReadAllText(Path));
		}
		if (Access == null || string.IsNullOrEmpty(Access.UUID))
		{
			Access = new Data();
			Access.UUID = Guid.NewGuid().ToString();
		}
	}

	public static void Delete()
	{
		if (File.Exists(Path))
		{
			File.Delete(Path);
		}
		Access = null;
	}
}
