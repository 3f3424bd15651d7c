// Stand-in for the Unity engine (UnityEngine): Component and Behaviour.
using System;

namespace UnityEngine {
	public class Component : Object {
		internal GameObject go;

		public GameObject gameObject { get => go; internal set => go = value; }
		public Transform transform => go.transform;
		public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
		public string tag { get => go.tag; set => go.tag = value; }
		/// <summary>
		/// Only compares strings here and never checks the tag, whereas Unity raises an error for a
		/// tag that is not defined.
		/// </summary>
		public bool CompareTag(string t) => go.tag == t;

		public T GetComponent<T>() => go.GetComponent<T>();
		public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
		public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
		public T GetComponentInParent<T>() => go.GetComponentInParent<T>();

		public void SendMessage(string methodName) => go.SendMessage(methodName);
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
			go.SendMessageUpwards(methodName, value, options);
		public void SendMessageUpwards(string methodName, SendMessageOptions options) => go.SendMessageUpwards(methodName, options);
	}

	public class Behaviour : Component {
		internal bool enabledField = true;
		internal bool awoken, enableCalled, started;

		public bool enabled {
			get => enabledField;
			set {
				if (enabledField == value) return;
				enabledField = value;
				if (go != null) EngineHost.RefreshEnabled(this);
			}
		}
		public bool isActiveAndEnabled => enabledField && go != null && go.activeInHierarchy;
	}
}
