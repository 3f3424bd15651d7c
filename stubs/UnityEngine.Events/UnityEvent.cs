// Stand-in for the Unity engine (UnityEngine.Events): UnityAction and UnityEvent, with listeners that run on Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase {
		// Runtime listeners: not copied by Instantiate, as in Unity.
		[NonSerialized]
		protected readonly List<Delegate> listeners = new List<Delegate>();

		public void RemoveAllListeners() {
			listeners.Clear();
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase {
		public void AddListener(UnityAction call) {
			listeners.Add(call);
		}

		public void RemoveListener(UnityAction call) {
			listeners.Remove(call);
		}

		public void Invoke() {
			foreach (Delegate d in listeners.ToArray()) {
				((UnityAction)d)();
			}
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase {
		public void AddListener(UnityAction<T0> call) {
			listeners.Add(call);
		}

		public void RemoveListener(UnityAction<T0> call) {
			listeners.Remove(call);
		}

		public void Invoke(T0 arg0) {
			foreach (Delegate d in listeners.ToArray()) {
				((UnityAction<T0>)d)(arg0);
			}
		}
	}
}
