// Stand-in for UnityEngine.Events: events call their listeners in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {

	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public abstract class UnityEventBase {
		internal List<Delegate> calls = new List<Delegate>();
		public void RemoveAllListeners() { calls.Clear(); }
		/// <summary>
		/// This is always 0 here, unlike Unity, which counts listeners set up in the Inspector.
		/// </summary>
		public int GetPersistentEventCount() { return 0; }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase {
		public void AddListener(UnityAction call) { calls.Add(call); }
		public void RemoveListener(UnityAction call) { calls.Remove(call); }
		public void Invoke() { foreach (UnityAction call in calls.ToArray()) call(); }
	}

	public class UnityEvent<T0> : UnityEventBase {
		public void AddListener(UnityAction<T0> call) { calls.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { calls.Remove(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in calls.ToArray()) call(arg0); }
	}

	public class UnityEvent<T0, T1> : UnityEventBase {
		public void AddListener(UnityAction<T0, T1> call) { calls.Add(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { calls.Remove(call); }
		public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> call in calls.ToArray()) call(arg0, arg1); }
	}
}
