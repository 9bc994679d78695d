// Stand-in for Unity's Time, Debug, Random, Application, PlayerPrefs, Resources and inspector attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public static class Time
	{
		static float s_TimeScale = 1f;

		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// Returns the summed simulated frame times, unlike Unity, where this is wall-clock time
		/// since startup.
		/// </summary>
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static float timeSinceLevelLoad { get { return time - s_LevelLoadTime; } }
		public static int frameCount { get; private set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		/// <summary>
		/// Stored but never read by Advance, so deltaTime is not capped here the way Unity caps it
		/// at this value.
		/// </summary>
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		static float s_LevelLoadTime;

		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = Math.Max(0f, value); }
		}

		internal static void Advance(float frameTime)
		{
			frameCount++;
			unscaledDeltaTime = frameTime;
			unscaledTime += frameTime;
			deltaTime = frameTime * s_TimeScale;
			time += deltaTime;
		}

		internal static void LevelLoaded() { s_LevelLoadTime = time; }

		internal static void ResetClock()
		{
			time = 0f;
			deltaTime = 0f;
			unscaledTime = 0f;
			unscaledDeltaTime = 0f;
			frameCount = 0;
			s_TimeScale = 1f;
			s_LevelLoadTime = 0f;
		}
	}

	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception,
	}

	public static class Debug
	{
		public static bool isDebugBuild { get { return true; } }

		static void Write(string prefix, object message)
		{
			Console.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
		}

		public static void Log(object message) { Write("", message); }
		public static void Log(object message, Object context) { Write("", message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void LogError(object message, Object context) { Write("Error: ", message); }
		public static void LogException(Exception exception) { Write("Exception: ", exception); }
		public static void LogException(Exception exception, Object context) { Write("Exception: ", exception); }
		public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args)); }
		public static void LogWarningFormat(string format, params object[] args) { Write("Warning: ", string.Format(format, args)); }
		public static void LogErrorFormat(string format, params object[] args) { Write("Error: ", string.Format(format, args)); }
		public static void Assert(bool condition) { if (!condition) Write("Assertion failed", ""); }
		public static void Assert(bool condition, object message) { if (!condition) Write("Assertion failed: ", message); }
	}

	public static class Random
	{
		static System.Random s_Random = new System.Random();

		public static void InitState(int seed) { s_Random = new System.Random(seed); }

		public static int Range(int min, int max)
		{
			if (max <= min) return min;
			return min + s_Random.Next(max - min);
		}

		public static float Range(float min, float max)
		{
			// NextDouble is always below 1, so max is never returned, whereas Unity's float Range
			// and value can both return the upper bound.
			return min + (float)s_Random.NextDouble() * (max - min);
		}

		public static float value { get { return (float)s_Random.NextDouble(); } }
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16,
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork,
	}

	public static class Application
	{
		public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

		public static string persistentDataPath
		{
			get
			{
				string path = PlayerHost.DataPath;
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

		public static string temporaryCachePath { get { return Path.Combine(PlayerHost.DataPath, "cache"); } }

		/// <summary>
		/// Fixed at Android whatever the host is, unlike Unity, which reports the platform actually
		/// running.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

		public static string version { get { return "1.0.0"; } }

		public static bool isPlaying { get { return true; } }

		public static bool isEditor { get { return false; } }

		public static bool isMobilePlatform { get { return true; } }

		public static int targetFrameRate { get; set; } = -1;

		public static bool runInBackground { get; set; }

		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

		public static void Quit()
		{
			if (PlayerHost.QuitRequested) return;
			PlayerHost.QuitRequested = true;
			Messages.Broadcast("OnApplicationQuit", null);
		}

		/// <summary>
		/// Only logs the URL; Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

		public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
		{
			// The callback runs synchronously, before this method returns, with an empty id; Unity
			// answers later, from the platform.
			if (delegateMethod != null) delegateMethod("", false, "advertising identifier not available");
			return true;
		}
	}

	public static class PlayerPrefs
	{
		/// <summary>
		/// Values live only in memory and Save does nothing, so they are lost when the process
		/// ends, whereas Unity persists them to disk.
		/// </summary>
		static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();

		public static bool HasKey(string key) { return s_Values.ContainsKey(key); }
		public static void DeleteKey(string key) { s_Values.Remove(key); }
		public static void DeleteAll() { s_Values.Clear(); }
		public static void Save() { }

		public static void SetInt(string key, int value) { s_Values[key] = value; }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue)
		{
			object v;
			return s_Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
		}

		public static void SetFloat(string key, float value) { s_Values[key] = value; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue)
		{
			object v;
			return s_Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
		}

		public static void SetString(string key, string value) { s_Values[key] = value; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue)
		{
			object v;
			return s_Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
		}
	}

	public static class Resources
	{
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			// Only text files are ever loaded; a request for another asset type, such as Sprite or
			// GameObject, gives null here where Unity would load it.
			if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
			string full = Path.Combine(PlayerHost.ResourcesPath, path.Replace('\\', '/'));
			string dir = Path.GetDirectoryName(full);
			string stem = Path.GetFileName(full);
			if (!Directory.Exists(dir)) return null;
			foreach (string file in Directory.GetFiles(dir))
			{
				if (Path.GetFileNameWithoutExtension(file) != stem || file.EndsWith(".meta", StringComparison.Ordinal)) continue;
				TextAsset asset = new TextAsset(File.ReadAllBytes(file));
				asset.name = stem;
				return asset;
			}
			return null;
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return new ResourceRequest(Load<T>(path)); }

		public static ResourceRequest LoadAsync(string path) { return new ResourceRequest(Load(path)); }

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(true); }
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
	public class HeaderAttribute : Attribute
	{
		public readonly string header;
		public HeaderAttribute(string header) { this.header = header; }
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Class | AttributeTargets.Struct, Inherited = true, AllowMultiple = true)]
	public class SpaceAttribute : Attribute
	{
		public readonly float height;
		public SpaceAttribute() { height = 8f; }
		public SpaceAttribute(float height) { this.height = height; }
	}
}
