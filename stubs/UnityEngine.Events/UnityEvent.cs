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
	}

	[Serializable]
	public class UnityEvent : UnityEventBase {
		public void Invoke() {
			foreach (Delegate d in listeners.ToArray()) {
				((UnityAction)d)();
			}
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase {
		public void Invoke(T0 arg0) {
			foreach (Delegate d in listeners.ToArray()) {
				((UnityAction<T0>)d)(arg0);
			}
		}
	}
}
