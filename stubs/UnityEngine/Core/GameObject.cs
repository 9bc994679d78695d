// Stand-in for UnityEngine.GameObject.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed partial class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal bool m_DontDestroy;
		internal bool m_Destroying;
		string m_Tag = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, new Type[0]) { }

		public GameObject(string name, params Type[] components)
		{
			bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
			Init(name, rect ? typeof(RectTransform) : typeof(Transform));
			foreach (Type t in components)
			{
				if (typeof(Transform).IsAssignableFrom(t)) continue;
				AddComponent(t);
			}
		}

		internal GameObject(string name, Type transformType, bool internalCtor)
		{
			Init(name, transformType);
		}

		void Init(string name, Type transformType)
		{
			base.name = name ?? "";
			Transform t = (Transform)Activator.CreateInstance(transformType, true);
			t.m_GameObject = this;
			m_Transform = t;
			m_Components.Add(t);
			PlayerLoop.Register(this);
		}

		public GameObject gameObject { get { return this; } }

		public Transform transform { get { return m_Transform; } }

		public int layer { get; set; }

		public string tag
		{
			get { return m_Tag; }
			// Any string is accepted as a tag in this stub, unlike Unity, which rejects a tag that
			// is not defined in the project's tag list.
			set { m_Tag = value ?? "Untagged"; }
		}

		public bool CompareTag(string tag) { return m_Tag == tag; }

		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				if (m_Destroyed || !m_ActiveSelf) return false;
				Transform p = m_Transform.m_Parent;
				return (object)p == null || p.m_GameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (m_Destroyed || m_ActiveSelf == value) return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			bool now = activeInHierarchy;
			if (was != now) Lifecycle.ActivationChanged(this, now);
		}

		// --- components ---

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			if (m_Destroyed) return null;
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
			{
				Debug.LogError("AddComponent: invalid component type " + componentType);
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform)) UpgradeToRectTransform();
				return m_Transform;
			}
			foreach (RequireComponent req in (RequireComponent[])componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (req.m_Type0 != null && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
			}
			// No DisallowMultipleComponent check is made, so a second component of such a class is
			// added, unlike Unity, which refuses it and returns null.
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb != null)
			{
				PlayerLoop.Register(mb);
				if (activeInHierarchy) Lifecycle.Awaken(mb);
			}
			return c;
		}

		void UpgradeToRectTransform()
		{
			Transform old = m_Transform;
			RectTransform rt = (RectTransform)Activator.CreateInstance(typeof(RectTransform), true);
			rt.m_GameObject = this;
			rt.m_LocalPosition = old.m_LocalPosition;
			rt.m_LocalRotation = old.m_LocalRotation;
			rt.m_LocalScale = old.m_LocalScale;
			rt.m_Parent = old.m_Parent;
			if ((object)old.m_Parent != null)
			{
				int i = old.m_Parent.m_Children.IndexOf(old);
				old.m_Parent.m_Children[i] = rt;
			}
			foreach (Transform child in old.m_Children)
			{
				child.m_Parent = rt;
				rt.m_Children.Add(child);
			}
			old.m_Children.Clear();
			old.m_Destroyed = true;
			m_Components[m_Components.IndexOf(old)] = rt;
			m_Transform = rt;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && c is T) return (T)(object)c;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && c.GetType().Name == type) return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			Collect(this, list);
			return list.ToArray();
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> list = new List<Component>();
			foreach (Component c in m_Components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
			return list.ToArray();
		}

		static void Collect<T>(GameObject go, List<T> list)
		{
			foreach (Component c in go.m_Components)
				if (!c.m_Destroyed && c is T) list.Add((T)(object)c);
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return default(T);
			T found = GetComponent<T>();
			if (found != null) return found;
			foreach (Transform child in m_Transform.m_Children.ToArray())
			{
				if (!includeInactive && !child.m_GameObject.m_ActiveSelf) continue;
				found = child.m_GameObject.GetComponentInChildren<T>(includeInactive);
				if (found != null) return found;
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			if (includeInactive || activeInHierarchy) CollectChildren(this, list, includeInactive);
			return list.ToArray();
		}

		static void CollectChildren<T>(GameObject go, List<T> list, bool includeInactive)
		{
			Collect(go, list);
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
			{
				if (!includeInactive && !child.m_GameObject.m_ActiveSelf) continue;
				CollectChildren(child.m_GameObject, list, includeInactive);
			}
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
			{
				if (!t.m_GameObject.activeInHierarchy) continue;
				T found = t.m_GameObject.GetComponent<T>();
				if (found != null) return found;
			}
			return default(T);
		}

		public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
			{
				if (!includeInactive && !t.m_GameObject.activeInHierarchy) continue;
				Collect(t.m_GameObject, list);
			}
			return list.ToArray();
		}

		// --- global lookups ---

		public static GameObject Find(string name)
		{
			if (name == null) return null;
			string path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			foreach (GameObject go in PlayerLoop.AllGameObjects())
			{
				if (go.name != first) continue;
				if (name.StartsWith("/") && (object)go.m_Transform.m_Parent != null) continue;
				GameObject target = go;
				if (slash >= 0)
				{
					Transform t = go.m_Transform.Find(path.Substring(slash + 1));
					if ((object)t == null) continue;
					target = t.m_GameObject;
				}
				if (target.activeInHierarchy) return target;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			foreach (GameObject go in PlayerLoop.AllGameObjects())
				if (go.m_Tag == tag && go.activeInHierarchy) return go;
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in PlayerLoop.AllGameObjects())
				if (go.m_Tag == tag && go.activeInHierarchy) list.Add(go);
			return list.ToArray();
		}
	}
}
