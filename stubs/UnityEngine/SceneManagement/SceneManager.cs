// Stand-in for UnityEngine.SceneManagement: a scene is one root object "<name>Root" carrying the component type "<name>".
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		readonly string m_Name;
		internal Scene(string name) { m_Name = name; }
		public string name { get { return m_Name ?? ""; } }
		public int buildIndex { get { return SceneUtility.IndexOf(m_Name); } }
		public bool isLoaded { get { return !string.IsNullOrEmpty(m_Name); } }
		public bool IsValid() { return isLoaded; }
	}

	public enum LoadSceneMode
	{
		Single,
		Additive,
	}

	public static class SceneManager
	{
		public static Scene GetActiveScene() { return new Scene(PlayerLoop.s_ActiveScene); }

		public static void LoadScene(string sceneName)
		{
			if (SceneUtility.FindSceneType(sceneName) == null)
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			PlayerLoop.s_PendingScene = sceneName;
		}

		internal static void LoadNow(string sceneName)
		{
			foreach (GameObject go in PlayerLoop.AllGameObjects())
			{
				if (go.m_Destroyed || (object)go.transform.m_Parent != null || go.m_DontDestroy) continue;
				Lifecycle.DestroyNow(go);
			}
			PlayerLoop.s_ActiveScene = sceneName;
			Time.LevelLoaded();
			GameObject root = new GameObject(sceneName + "Root");
			root.AddComponent(SceneUtility.FindSceneType(sceneName));
		}
	}

	public static class SceneUtility
	{
		static readonly List<string> s_BuildList = new List<string>();
		static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

		public static int GetBuildIndexByScenePath(string scenePath)
		{
			string name = System.IO.Path.GetFileNameWithoutExtension(scenePath ?? "");
			return FindSceneType(name) == null ? -1 : IndexOf(name);
		}

		internal static int IndexOf(string name)
		{
			if (string.IsNullOrEmpty(name)) return -1;
			// Build indexes here follow the order in which names are first asked for, not Unity's
			// build settings list; an unknown name gets the next free index.
			int i = s_BuildList.IndexOf(name);
			if (i >= 0) return i;
			s_BuildList.Add(name);
			return s_BuildList.Count - 1;
		}

		internal static Type FindSceneType(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			Type found;
			if (s_Types.TryGetValue(name, out found)) return found;
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = asm.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type t in types)
				{
					if (t != null && t.Name == name && !t.IsAbstract && typeof(Component).IsAssignableFrom(t))
					{
						found = t;
						break;
					}
				}
				if (found != null) break;
			}
			if (found != null) s_Types[name] = found;
			return found;
		}
	}
}
