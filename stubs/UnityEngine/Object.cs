// Stand-in for the Unity engine (UnityEngine): Object base, null semantics, Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
#pragma warning disable SYSLIB0050

namespace UnityEngine {
	public class Object {
		static int nextId;
		int id = ++nextId;
		internal bool destroyed;
		string objName = "";

		public virtual string name { get => objName; set => objName = value; }

		public override int GetHashCode() => id;
		public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
		public override string ToString() => name + " (" + GetType().FullName + ")";

		static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
		public static bool operator ==(Object a, Object b) {
			if (ReferenceEquals(a, b)) return true;
			if (ReferenceEquals(b, null)) return !Alive(a);
			if (ReferenceEquals(a, null)) return !Alive(b);
			return false;
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => Alive(o);

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t) {
			if (Alive(obj)) EngineHost.QueueDestroy(obj, t);
		}
		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go) go.transform.root.gameObject.sceneData = SceneManagement.SceneManager.dontDestroyScene;
		}

		internal static Object[] FindObjectsOfType(Type type) {
			var found = new List<Object>();
			foreach (GameObject go in EngineHost.objects.ToArray()) {
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.components)
					if (type.IsInstanceOfType(c)) found.Add(c);
			}
			return found.ToArray();
		}

		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
			(T)Cloner.Clone(original, parent, worldPositionStays, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
			(T)Cloner.Clone(original, null, true, position, rotation);

		internal Object ShallowCopy() {
			var copy = (Object)MemberwiseClone();
			copy.id = ++nextId;
			copy.destroyed = false;
			return copy;
		}
	}

	// Copies a hierarchy the way Unity's Instantiate does: fields are copied and references into the
	// copied hierarchy are pointed at the copy's own parts.
	static class Cloner {
		public static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot) {
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			// Assets and other objects not on a GameObject get a MemberwiseClone in this stub, so
			// their arrays, lists and other reference fields stay shared with the original, and
			// the name gets no (Clone) suffix; Unity copies them through serialization and appends
			// (Clone).
			if (srcGo == null) return original.ShallowCopy();

			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<(Component src, Component dst)>();
			GameObject root = CopyTree(srcGo, map, pairs);
			root.name = srcGo.name + "(Clone)";
			foreach (var (src, dst) in pairs) CopyFields(src, dst, map);

			Transform t = root.transform;
			if (pos.HasValue) { t.localPosition = pos.Value; t.localRotation = rot.Value; }
			if (parent != null) t.SetParentRaw(parent, pos.HasValue || worldStays);
			else root.sceneData = SceneManagement.SceneManager.activeData;
			EngineHost.Activate(root);
			return original is GameObject ? root : (Object)map[original];
		}

		static GameObject CopyTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs) {
			var dst = new GameObject(src.name, true);
			dst.tag = src.tag;
			dst.layer = src.layer;
			dst.activeSelfField = src.activeSelf;
			map[src] = dst;
			foreach (Component c in src.components) {
				Component copy;
				if (c is Transform st) {
					if (st is RectTransform) dst.ReplaceTransform(new RectTransform());
					copy = dst.transform;
					copy.gameObject = dst;
					((Transform)copy).localPosition = st.localPosition;
					((Transform)copy).localRotation = st.localRotation;
					((Transform)copy).localScale = st.localScale;
				} else {
					copy = (Component)Create(c.GetType());
					copy.gameObject = dst;
					dst.components.Add(copy);
					if (copy is Behaviour nb) { nb.enabledField = ((Behaviour)c).enabledField; EngineHost.behaviours.Add(nb); }
				}
				map[c] = copy;
				pairs.Add((c, copy));
			}
			foreach (Transform child in src.transform.children.ToArray()) {
				GameObject cc = CopyTree(child.gameObject, map, pairs);
				cc.transform.parentField = dst.transform;
				dst.transform.children.Add(cc.transform);
			}
			return dst;
		}

		internal static object Create(Type t) {
			try { return Activator.CreateInstance(t, true); } catch { return RuntimeHelpers.GetUninitializedObject(t); }
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map) {
			for (Type t = src.GetType(); t != null && t != typeof(Transform) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					// Private fields without SerializeField are copied in this stub too, and only
					// NonSerialized ones are skipped; Unity's Instantiate copies only serialized
					// fields and leaves the rest at their initial values.
					if ((f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
					object v = f.GetValue(src);
					if (v != null && !f.FieldType.IsValueType && !(v is Object) && !(v is string) && !Copyable(v.GetType())) continue;
					f.SetValue(dst, CopyValue(v, map));
				}
		}

		static bool Copyable(Type t) =>
			t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ||
			(t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t) && !typeof(IEnumerable).IsAssignableFrom(t) && !t.IsPrimitive;

		static object CopyValue(object v, Dictionary<object, object> map) {
			if (v == null || v is string || v.GetType().IsValueType) return v;
			if (map.TryGetValue(v, out object m)) return m;
			if (v is Object) return v;
			Type t = v.GetType();
			if (v is Array a) {
				Array na = Array.CreateInstance(t.GetElementType(), a.Length);
				map[v] = na;
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
				return na;
			}
			if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				var nl = (IList)Activator.CreateInstance(t);
				map[v] = nl;
				foreach (object e in list) nl.Add(CopyValue(e, map));
				return nl;
			}
			if (!Copyable(t)) return v;
			object copy = Create(t);
			// Recording the copy makes two fields that held one object share one copy, while
			// Unity's plain serialization gives each field its own copy of a [Serializable] class.
			map[v] = copy;
			CopyFields(v, copy, map);
			return copy;
		}
	}
}
