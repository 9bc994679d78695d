// Stand-in for the Unity player loop: messages, coroutines, deferred destroys, scene changes; PlayerHost drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>Drives the stand-in player: what the Unity player does between frames.</summary>
	public static class PlayerHost
	{
		static string s_DataPath;
		static string s_ResourcesPath;

		public static float FrameTime = 1f / 60f;

		public static bool QuitRequested { get; set; }

		public static string DataPath
		{
			get { return s_DataPath ?? (s_DataPath = Path.Combine(Path.GetTempPath(), "unity-player-data")); }
			set { s_DataPath = value; }
		}

		public static string ResourcesPath
		{
			get { return s_ResourcesPath ?? (s_ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources")); }
			set { s_ResourcesPath = value; }
		}

		public static void Step() { PlayerLoop.Frame(); }

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n; i++) PlayerLoop.Frame();
		}

		public static bool RunUntil(Func<bool> cond, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (cond()) return true;
				PlayerLoop.Frame();
			}
			return cond();
		}

		public static void Reset()
		{
			PlayerLoop.Reset();
			QuitRequested = false;
		}
	}

	internal static class PlayerLoop
	{
		static readonly List<GameObject> s_Objects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
		internal static string s_PendingScene;
		internal static string s_ActiveScene = "";
		// 0 = between frames, 1 = Start/Update, 2 = coroutines, 3 = LateUpdate, 4 = end of frame
		static int s_Phase;

		internal static void Register(GameObject go) { s_Objects.Add(go); }

		internal static void Unregister(GameObject go) { s_Objects.Remove(go); }

		internal static void Register(MonoBehaviour mb)
		{
			mb.m_AddedFrame = Time.frameCount;
			s_Behaviours.Add(mb);
		}

		internal static void Register(Coroutine co) { s_Coroutines.Add(co); }

		internal static List<GameObject> AllGameObjects()
		{
			List<GameObject> list = new List<GameObject>(s_Objects.Count);
			foreach (GameObject go in s_Objects)
				if (!go.m_Destroyed) list.Add(go);
			return list;
		}

		internal static List<MonoBehaviour> AllBehaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>(s_Behaviours.Count);
			foreach (MonoBehaviour mb in s_Behaviours)
				if (!mb.m_Destroyed) list.Add(mb);
			return list;
		}

		internal static int RootIndex(GameObject go)
		{
			int i = 0;
			foreach (GameObject o in s_Objects)
			{
				if (ReferenceEquals(o, go)) return i;
				if ((object)o.m_Transform.m_Parent == null && !o.m_Destroyed) i++;
			}
			return -1;
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, delay)));
		}

		internal static void Frame()
		{
			// Each frame advances the clock by the constant PlayerHost.FrameTime rather than by
			// measured elapsed time as the Unity player does, so time-based code sees the same
			// deltaTime every frame.
			Time.Advance(PlayerHost.FrameTime);
			int frame = Time.frameCount;
			try
			{
				// The frame runs Start, Update, coroutines, LateUpdate, end-of-frame coroutines,
				// destroys and scene loads, but never calls FixedUpdate, physics callbacks or
				// OnGUI, which the Unity player does call.
				s_Phase = 1;
				foreach (MonoBehaviour mb in AllBehaviours())
				{
					if (mb.m_Destroyed || !mb.m_Awoken || mb.m_Started || mb.m_AddedFrame >= frame || !mb.isActiveAndEnabled) continue;
					mb.m_Started = true;
					IEnumerator routine = Messages.Invoke(mb, "Start") as IEnumerator;
					if (routine != null && !mb.m_Destroyed && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
				}
				foreach (MonoBehaviour mb in AllBehaviours())
					if (!mb.m_Destroyed && mb.m_Started && mb.isActiveAndEnabled) Messages.Invoke(mb, "Update");

				s_Phase = 2;
				ResumeCoroutines(false);

				s_Phase = 3;
				foreach (MonoBehaviour mb in AllBehaviours())
					if (!mb.m_Destroyed && mb.m_Started && mb.isActiveAndEnabled) Messages.Invoke(mb, "LateUpdate");

				s_Phase = 4;
				ResumeCoroutines(true);

				RunPendingDestroys();

				if (s_PendingScene != null)
				{
					string scene = s_PendingScene;
					s_PendingScene = null;
					SceneManagement.SceneManager.LoadNow(scene);
				}
			}
			finally
			{
				s_Phase = 0;
				s_Behaviours.RemoveAll(mb => mb.m_Destroyed);
				s_Coroutines.RemoveAll(co => co.m_Done);
				s_Objects.RemoveAll(go => go.m_Destroyed);
			}
		}

		static void RunPendingDestroys()
		{
			for (int guard = 0; guard < 100; guard++)
			{
				List<Object> due = new List<Object>();
				for (int i = 0; i < s_PendingDestroy.Count; i++)
				{
					if (s_PendingDestroy[i].Value <= Time.time)
					{
						due.Add(s_PendingDestroy[i].Key);
						s_PendingDestroy.RemoveAt(i--);
					}
				}
				if (due.Count == 0) return;
				foreach (Object o in due) Lifecycle.DestroyNow(o);
			}
		}

		static void ResumeCoroutines(bool endOfFrame)
		{
			int frame = Time.frameCount;
			foreach (Coroutine co in s_Coroutines.ToArray())
			{
				if (co.m_Done || co.m_Running || frame < co.m_ReadyFrame) continue;
				bool ready;
				switch (co.m_WaitKind)
				{
					case 1: ready = !endOfFrame; break;
					case 2: ready = !endOfFrame && Time.time >= co.m_ResumeTime; break;
					case 3: ready = endOfFrame; break;
					case 5: ready = !endOfFrame && co.m_Operation.isDone; break;
					default: ready = false; break;
				}
				if (ready) Resume(co);
			}
		}

		internal static void Resume(Coroutine co)
		{
			if (co.m_Running) return;
			co.m_Running = true;
			co.m_WaitKind = 0;
			try
			{
				while (!co.m_Done)
				{
					IEnumerator top = co.m_Stack[co.m_Stack.Count - 1];
					bool more;
					object current;
					try
					{
						more = top.MoveNext();
						current = more ? top.Current : null;
					}
					catch (Exception e)
					{
						Debug.LogException(e);
						Stop(co);
						return;
					}
					if (co.m_Done) return;
					if (!more)
					{
						co.m_Stack.RemoveAt(co.m_Stack.Count - 1);
						if (co.m_Stack.Count == 0)
						{
							Finish(co);
							return;
						}
						continue;
					}
					if (current is IEnumerator)
					{
						co.m_Stack.Add((IEnumerator)current);
						continue;
					}
					Coroutine other = current as Coroutine;
					if (other != null)
					{
						if (other.m_Done) continue;
						if (other.m_Waiters == null) other.m_Waiters = new List<Coroutine>();
						other.m_Waiters.Add(co);
						co.m_WaitKind = 4;
						return;
					}
					co.m_ReadyFrame = Time.frameCount + 1;
					if (current is WaitForSeconds)
					{
						co.m_WaitKind = 2;
						co.m_ResumeTime = Time.time + ((WaitForSeconds)current).m_Seconds;
					}
					else if (current is WaitForEndOfFrame)
					{
						co.m_WaitKind = 3;
						if (s_Phase != 0 && s_Phase < 4) co.m_ReadyFrame = Time.frameCount;
					}
					else if (current is AsyncOperation)
					{
						co.m_WaitKind = 5;
						co.m_Operation = (AsyncOperation)current;
					}
					else co.m_WaitKind = 1;
					return;
				}
			}
			finally
			{
				co.m_Running = false;
			}
		}

		static void Finish(Coroutine co)
		{
			co.m_Done = true;
			co.m_Owner.m_Coroutines.Remove(co);
			if (co.m_Waiters == null) return;
			foreach (Coroutine w in co.m_Waiters)
				if (!w.m_Done && w.m_WaitKind == 4) Resume(w);
			co.m_Waiters = null;
		}

		internal static void Stop(Coroutine co)
		{
			co.m_Done = true;
			co.m_Owner.m_Coroutines.Remove(co);
		}

		internal static void Reset()
		{
			foreach (GameObject go in AllGameObjects())
				if ((object)go.m_Transform.m_Parent == null) Lifecycle.DestroyNow(go);
			foreach (GameObject go in AllGameObjects()) Lifecycle.DestroyNow(go);
			s_Objects.Clear();
			s_Behaviours.Clear();
			foreach (Coroutine co in s_Coroutines) co.m_Done = true;
			s_Coroutines.Clear();
			s_PendingDestroy.Clear();
			s_PendingScene = null;
			s_ActiveScene = "";
			s_Phase = 0;
			Time.ResetClock();
			PlayerPrefs.DeleteAll();
		}
	}

	/// <summary>Awake/OnEnable/OnDisable/OnDestroy sequencing for activation, enabling and destruction.</summary>
	internal static class Lifecycle
	{
		internal static void Awaken(MonoBehaviour mb)
		{
			if (mb.m_Destroyed) return;
			if (!mb.m_Awoken)
			{
				mb.m_Awoken = true;
				Messages.Invoke(mb, "Awake");
			}
			if (!mb.m_Destroyed && mb.enabled && !mb.m_EnableCalled && mb.gameObject.activeInHierarchy)
			{
				mb.m_EnableCalled = true;
				Messages.Invoke(mb, "OnEnable");
			}
		}

		internal static void ActivationChanged(GameObject go, bool active)
		{
			if (active) Activate(go);
			else Deactivate(go);
		}

		static void Activate(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if ((object)mb == null) continue;
				if (!go.activeInHierarchy) return;
				Awaken(mb);
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
				if (child.m_GameObject.m_ActiveSelf) Activate(child.m_GameObject);
		}

		static void Deactivate(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if ((object)mb == null || mb.m_Destroyed) continue;
				mb.StopAllCoroutines();
				if (mb.m_EnableCalled)
				{
					mb.m_EnableCalled = false;
					Messages.Invoke(mb, "OnDisable");
				}
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
				if (child.m_GameObject.m_ActiveSelf) Deactivate(child.m_GameObject);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if ((object)mb == null || mb.m_Destroyed || !mb.m_Awoken || !mb.gameObject.activeInHierarchy) return;
			if (mb.enabled && !mb.m_EnableCalled)
			{
				mb.m_EnableCalled = true;
				Messages.Invoke(mb, "OnEnable");
			}
			else if (!mb.enabled && mb.m_EnableCalled)
			{
				mb.m_EnableCalled = false;
				Messages.Invoke(mb, "OnDisable");
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (Object.IsNull(obj)) return;
			GameObject go = obj as GameObject;
			if ((object)go != null)
			{
				DestroyGameObject(go);
				return;
			}
			Component c = obj as Component;
			if ((object)c != null)
			{
				if (c is Transform)
				{
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					return;
				}
				DestroyComponent(c);
				c.m_GameObject.m_Components.Remove(c);
				return;
			}
			Messages.Invoke(obj, "OnDestroy");
			obj.m_Destroyed = true;
		}

		static void DestroyGameObject(GameObject go)
		{
			if (go.m_Destroying) return;
			List<GameObject> tree = new List<GameObject>();
			CollectTree(go, tree);
			foreach (GameObject g in tree) g.m_Destroying = true;
			if (go.activeInHierarchy) Deactivate(go);
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.m_Components.ToArray()) DestroyComponent(c);
				g.m_Destroyed = true;
			}
			go.m_Transform.SetParentRaw(null);
			foreach (GameObject g in tree) PlayerLoop.Unregister(g);
		}

		static void CollectTree(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform child in go.m_Transform.m_Children) CollectTree(child.m_GameObject, tree);
		}

		static void DestroyComponent(Component c)
		{
			if (c.m_Destroyed) return;
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb != null)
			{
				mb.StopAllCoroutines();
				if (mb.m_EnableCalled)
				{
					mb.m_EnableCalled = false;
					Messages.Invoke(mb, "OnDisable");
				}
				if (mb.m_Awoken) Messages.Invoke(mb, "OnDestroy");
				mb.StopAllCoroutines();
			}
			c.m_Destroyed = true;
		}
	}

	/// <summary>Finds and calls message methods (Awake, Start, Update...) by name, at any access level.</summary>
	internal static class Messages
	{
		static readonly Dictionary<ValueTuple<Type, string>, MethodInfo> s_Cache = new Dictionary<ValueTuple<Type, string>, MethodInfo>();
		const BindingFlags Flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		internal static MethodInfo Find(Type type, string name, Type[] args)
		{
			ValueTuple<Type, string> key = new ValueTuple<Type, string>(type, name);
			MethodInfo m;
			if (s_Cache.TryGetValue(key, out m)) return m;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
			{
				m = t.GetMethod(name, Flags, null, args, null);
				if (m != null) break;
			}
			s_Cache[key] = m;
			return m;
		}

		internal static MethodInfo FindCoroutineMethod(Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name == name && typeof(IEnumerator).IsAssignableFrom(m.ReturnType) && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
						return m;
				}
			}
			return null;
		}

		internal static object Invoke(object target, string name)
		{
			MethodInfo m = Find(target.GetType(), name, Type.EmptyTypes);
			return m == null ? null : Call(m, target, null);
		}

		internal static void Invoke(object target, string name, bool arg)
		{
			MethodInfo m = Find(target.GetType(), name, new[] { typeof(bool) });
			if (m != null) Call(m, target, new object[] { arg });
		}

		static object Call(MethodInfo m, object target, object[] args)
		{
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}

		internal static void Broadcast(string name, bool? arg)
		{
			foreach (MonoBehaviour mb in PlayerLoop.AllBehaviours())
			{
				if (!mb.isActiveAndEnabled) continue;
				if (arg.HasValue) Invoke(mb, name, arg.Value);
				else Invoke(mb, name);
			}
		}
	}

	/// <summary>Instantiate: copies a GameObject hierarchy and its components' fields.</summary>
	internal static class Cloner
	{
		const BindingFlags Flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		internal static Transform TransformOf(Object o)
		{
			GameObject go = o as GameObject;
			if ((object)go != null) return go.transform;
			Component c = o as Component;
			return (object)c != null ? c.transform : null;
		}

		internal static Object Clone(Object original, Transform parent, bool worldPositionStays, bool noParent)
		{
			if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject;
			if ((object)src == null && original is Component) src = ((Component)original).gameObject;
			if ((object)src == null)
			{
				// A non-GameObject original such as a ScriptableObject or TextAsset gets a
				// memberwise shallow copy here, so any list or array field stays shared with the
				// original, and no Awake or OnEnable message is sent; Unity's Instantiate copies
				// serialized fields into new containers and does send those messages to a cloned
				// ScriptableObject.
				Object copy = original.ShallowCopy();
				copy.m_Destroyed = false;
				copy.name = original.name + "(Clone)";
				return copy;
			}

			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CloneTree(src, map);
			clone.name = src.name + "(Clone)";
			foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
			{
				Component c = pair.Key as Component;
				if ((object)c != null) CopyFields(c, pair.Value, map);
			}

			Transform t = clone.transform;
			Transform st = src.transform;
			if ((object)parent != null && !parent.m_Destroyed)
			{
				t.SetParentRaw(parent);
				if (worldPositionStays)
				{
					t.position = st.position;
					t.rotation = st.rotation;
				}
			}
			else if ((object)st.m_Parent != null)
			{
				t.m_LocalPosition = st.position;
				t.m_LocalRotation = st.rotation;
			}
			if (clone.activeInHierarchy) Lifecycle.ActivationChanged(clone, true);
			return original is GameObject ? clone : (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
		{
			GameObject g = new GameObject(src.name, src.transform.GetType(), true);
			g.m_ActiveSelf = src.m_ActiveSelf;
			g.tag = src.tag;
			g.layer = src.layer;
			map[src] = g;
			Transform st = src.transform, t = g.transform;
			map[st] = t;
			t.m_LocalPosition = st.m_LocalPosition;
			t.m_LocalRotation = st.m_LocalRotation;
			t.m_LocalScale = st.m_LocalScale;
			foreach (Component c in src.m_Components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.m_GameObject = g;
				g.m_Components.Add(nc);
				map[c] = nc;
				if (nc is MonoBehaviour) PlayerLoop.Register((MonoBehaviour)nc);
			}
			foreach (Transform child in st.m_Children)
			{
				if (child.m_Destroyed) continue;
				CloneTree(child.m_GameObject, map).transform.SetParentRaw(t);
			}
			return g;
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			for (Type type = src.GetType(); type != null && type != typeof(Object); type = type.BaseType)
			{
				if (type == typeof(Component) || type == typeof(Transform) || type == typeof(MonoBehaviour)) continue;
				foreach (FieldInfo f in type.GetFields(Flags))
				{
					if (f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false) || HoldsDelegates(f.FieldType)) continue;
					object v = f.GetValue(src);
					if (v != null && !Copyable(v.GetType())) continue;
					f.SetValue(dst, CopyValue(v, map));
				}
			}
		}

		// What the serializer carries over; other references (dictionaries, sets...) keep the clone's own constructed value.
		static bool Copyable(Type t)
		{
			if (t.IsValueType || t == typeof(string) || t.IsArray || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return true;
			return IsSerializableClass(t);
		}

		static bool IsSerializableClass(Type t)
		{
			return t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t);
		}

		static readonly Dictionary<Type, bool> s_StructsWithReferences = new Dictionary<Type, bool>();

		static bool HasReferenceFields(Type t)
		{
			bool has;
			if (s_StructsWithReferences.TryGetValue(t, out has)) return has;
			s_StructsWithReferences[t] = false;
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				Type ft = f.FieldType;
				if (!ft.IsValueType || (!ft.IsPrimitive && !ft.IsEnum && HasReferenceFields(ft))) { has = true; break; }
			}
			s_StructsWithReferences[t] = has;
			return has;
		}

		// Delegates are never serialized, so a clone keeps its own (constructed) listeners.
		static bool HoldsDelegates(Type t)
		{
			if (typeof(Delegate).IsAssignableFrom(t)) return true;
			if (t.IsArray) return HoldsDelegates(t.GetElementType());
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && HoldsDelegates(t.GetGenericArguments()[0]);
		}

		static object CopyValue(object v, Dictionary<object, object> map)
		{
			if (v == null) return null;
			Type t = v.GetType();
			if (t.IsValueType)
			{
				if (t.IsPrimitive || t.IsEnum || !HasReferenceFields(t)) return v;
				object boxed = RuntimeHelpers.GetObjectValue(v);
				CopyFields(v, boxed, map);
				return boxed;
			}
			if (v is string || v is Delegate || v is Type) return v;
			object done;
			if (map.TryGetValue(v, out done)) return done;
			if (v is Object) return v;
			Array arr = v as Array;
			if (arr != null)
			{
				if (arr.Rank != 1) return v;
				Array na = Array.CreateInstance(t.GetElementType(), arr.Length);
				map[v] = na;
				for (int i = 0; i < arr.Length; i++) na.SetValue(CopyValue(arr.GetValue(i), map), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList src = (IList)v;
				IList nl = (IList)Activator.CreateInstance(t, src.Count);
				map[v] = nl;
				foreach (object e in src) nl.Add(CopyValue(e, map));
				return nl;
			}
			if (IsSerializableClass(t))
			{
				ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				object copy = ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
				map[v] = copy;
				CopyFields(v, copy, map);
				return copy;
			}
			return v;
		}
	}
}
