// Stands in for UnityEngine.Events (UnityEvent, UnityEvent<T0>, UnityAction): listener lists that Invoke calls in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
		internal readonly List<Delegate> listeners = new List<Delegate>();

		/// <summary>
		/// This clears every listener because the stub has no inspector-set persistent calls;
		/// Unity's RemoveAllListeners would keep those.
		/// </summary>
		public void RemoveAllListeners()
		{
			listeners.Clear();
		}

		internal Delegate[] Snapshot()
		{
			return listeners.ToArray();
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call)
		{
			listeners.Add(call);
		}

		public void RemoveListener(UnityAction call)
		{
			listeners.Remove(call);
		}

		public void Invoke()
		{
			foreach (var d in Snapshot())
			{
				((UnityAction)d)();
			}
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call)
		{
			listeners.Add(call);
		}

		public void RemoveListener(UnityAction<T0> call)
		{
			listeners.Remove(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach (var d in Snapshot())
			{
				((UnityAction<T0>)d)(arg0);
			}
		}
	}
}
