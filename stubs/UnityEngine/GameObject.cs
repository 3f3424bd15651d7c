// Stand-in for the Unity engine (UnityEngine): GameObject, its components and activation.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfField = true;
		internal SceneManagement.SceneData sceneData;

		/// <summary>
		/// Any string is accepted here, whereas Unity throws for a tag that is not defined in the
		/// project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) {
			sceneData = SceneManagement.SceneManager.activeData;
		}
		internal GameObject(string name, bool raw) {
			this.name = name;
			components.Add(new Transform { gameObject = this });
			EngineHost.objects.Add(this);
		}

		internal void ReplaceTransform(Transform t) {
			t.gameObject = this;
			components[0] = t;
		}

		public Transform transform => (Transform)components[0];
		public bool activeSelf => activeSelfField;
		public bool activeInHierarchy => activeSelfField && (transform.parentField == null || transform.parentField.gameObject.activeInHierarchy);

		public void SetActive(bool value) {
			if (activeSelfField == value) return;
			activeSelfField = value;
			EngineHost.RefreshActive(this);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type) {
			if (type == typeof(RectTransform)) {
				if (!(transform is RectTransform)) {
					var rt = new RectTransform();
					rt.CopyFrom(transform);
					ReplaceTransform(rt);
				}
				return transform;
			}
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			EngineHost.Added(c);
			return c;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		internal Component GetComponent(Type type) {
			foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		Component GetComponentInChildren(Type type, bool includeInactive) {
			var all = Collect(type, 1, includeInactive);
			return all.Count > 0 ? all[0] : null;
		}
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => Cast<T>(Collect(typeof(T), 1, includeInactive));
		public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
		Component GetComponentInParent(Type type) {
			var all = Collect(type, -1, false);
			return all.Count > 0 ? all[0] : null;
		}

		// dir 1: this and descendants (depth first), -1: this and its active ancestors.
		internal List<Component> Collect(Type type, int dir, bool includeInactive) {
			var list = new List<Component>();
			if (dir == 1) CollectDown(this, type, includeInactive, list);
			else for (GameObject g = this; g != null; g = g.transform.parentField?.gameObject) {
				if (!includeInactive && !g.activeInHierarchy) continue;
				foreach (Component c in g.components) if (type.IsInstanceOfType(c)) list.Add(c);
			}
			return list;
		}
		static void CollectDown(GameObject g, Type type, bool includeInactive, List<Component> list) {
			if (!includeInactive && !g.activeInHierarchy) return;
			foreach (Component c in g.components) if (type.IsInstanceOfType(c)) list.Add(c);
			foreach (Transform t in g.transform.children) CollectDown(t.gameObject, type, includeInactive, list);
		}
		static T[] Cast<T>(List<Component> list) {
			var a = new T[list.Count];
			for (int i = 0; i < a.Length; i++) a[i] = (T)(object)list[i];
			return a;
		}

		public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options) =>
			Messages.Send(new[] { this }, methodName, value, options);
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
			var list = new List<GameObject>();
			for (Transform t = transform; t != null; t = t.parentField) list.Add(t.gameObject);
			Messages.Send(list, methodName, value, options);
		}
		public void SendMessageUpwards(string methodName, SendMessageOptions options) => SendMessageUpwards(methodName, null, options);
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
			var list = new List<GameObject>();
			Gather(this, list);
			Messages.Send(list, methodName, parameter, options);
		}
		public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
		static void Gather(GameObject g, List<GameObject> list) {
			list.Add(g);
			foreach (Transform t in g.transform.children) if (t.gameObject.activeInHierarchy) Gather(t.gameObject, list);
		}

		public static GameObject Find(string name) {
			bool rooted = name.StartsWith("/");
			string[] parts = name.TrimStart('/').Split('/', 2);
			foreach (GameObject go in EngineHost.objects.ToArray()) {
				if (!go.activeInHierarchy || go.name != parts[0] || rooted && go.transform.parentField != null) continue;
				if (parts.Length == 1) return go;
				Transform t = go.transform.Find(parts[1]);
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
