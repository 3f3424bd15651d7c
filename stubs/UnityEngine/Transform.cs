// Stand-in for the Unity engine (UnityEngine): Transform hierarchy and RectTransform.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class Transform : Component, IEnumerable {
		internal Transform parentField;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		internal void CopyFrom(Transform t) {
			localPosition = t.localPosition; localRotation = t.localRotation; localScale = t.localScale;
			parentField = t.parentField;
			if (parentField != null) parentField.children[parentField.children.IndexOf(t)] = this;
			children.AddRange(t.children);
			foreach (Transform c in children) c.parentField = this;
		}

		public Transform parent { get => parentField; set => SetParent(value, true); }
		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays) {
			SetParentRaw(p, worldPositionStays);
			EngineHost.RefreshActive(gameObject);
		}
		internal void SetParentRaw(Transform p, bool worldPositionStays) {
			if (p == parentField) return;
			Vector3 pos = position; Quaternion rot = rotation;
			if (parentField != null) parentField.children.Remove(this);
			if (p == null) gameObject.sceneData = parentField != null ? parentField.root.gameObject.sceneData : gameObject.sceneData;
			parentField = p;
			if (p != null) p.children.Add(this);
			// This stub keeps only world position and rotation; Unity also adjusts localScale so
			// the world scale stays the same.
			if (worldPositionStays) { position = pos; rotation = rot; }
		}

		internal Transform root { get { Transform t = this; while (t.parentField != null) t = t.parentField; return t; } }
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
		public void SetAsLastSibling() {
			if (parentField == null) return;
			parentField.children.Remove(this);
			parentField.children.Add(this);
		}

		public Transform Find(string path) {
			Transform t = this;
			foreach (string part in path.Split('/')) {
				Transform next = null;
				foreach (Transform c in t.children) if (c.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public Vector3 position {
			get => parentField != null ? parentField.TransformPoint(localPosition) : localPosition;
			set => localPosition = parentField != null ? parentField.InverseTransformPoint(value) : value;
		}
		public Quaternion rotation {
			get => parentField != null ? parentField.rotation * localRotation : localRotation;
			set => localRotation = parentField != null ? Quaternion.Inverse(parentField.rotation) * value : value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 forward => rotation * Vector3.forward;

		internal Vector3 TransformPoint(Vector3 p) {
			Vector3 v = localRotation * Vector3.Scale(localScale, p) + localPosition;
			return parentField != null ? parentField.TransformPoint(v) : v;
		}
		internal Vector3 InverseTransformPoint(Vector3 p) {
			Vector3 v = parentField != null ? parentField.InverseTransformPoint(p) : p;
			return Div(Quaternion.Inverse(localRotation) * (v - localPosition), localScale);
		}
		static Vector3 Div(Vector3 a, Vector3 b) =>
			new Vector3(b.x != 0 ? a.x / b.x : 0, b.y != 0 ? a.y / b.y : 0, b.z != 0 ? a.z / b.z : 0);

		public void Translate(Vector3 t) => position += rotation * t;
	}

	public class RectTransform : Transform {
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
		/// <summary>
		/// This stub reads anchoredPosition as localPosition's x and y, whatever the anchors and
		/// the parent's size; Unity measures it from the anchors' reference point in the parent
		/// rect.
		/// </summary>
		public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
		// Offsets of the corners from the anchors, kept through anchoredPosition and sizeDelta as in Unity.
		public Vector2 offsetMin {
			get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
			set { Vector2 d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
		}
		public Vector2 offsetMax {
			get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
			set { Vector2 d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
		}
		/// <summary>
		/// This stub takes the size from sizeDelta alone; Unity adds the anchors' spread times the
		/// parent's size, so with stretched anchors the two differ.
		/// </summary>
		public Rect rect => new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y);
	}
}
