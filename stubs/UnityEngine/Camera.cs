// Stand-in for the Unity engine (UnityEngine): Camera (screen and world points map one to one) and Physics.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Camera : Behaviour {
		// The active camera tagged "MainCamera", else any active camera.
		public static Camera main {
			get {
				Object[] all = FindObjectsOfType(typeof(Camera));
				foreach (Object o in all) if (((Camera)o).CompareTag("MainCamera")) return (Camera)o;
				return all.Length > 0 ? (Camera)all[0] : null;
			}
		}
		public float orthographicSize { get; set; } = 5f;
		public float farClipPlane { get; set; } = 1000f;
		public Vector3 WorldToScreenPoint(Vector3 position) => position;
		public Ray ScreenPointToRay(Vector3 position) => new Ray(position, transform.forward);
	}

	public struct Ray {
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
	}

	public struct RaycastHit {
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
		public float distance { get; internal set; }
	}

	public class Collider : Component {
		public bool enabled { get; set; } = true;
	}

	public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

	public static class Physics {
		// Hits the object that the host put under the pointer, if it has a Collider, at the
		// pointer's position (screen and world points are one).
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction query) {
			hitInfo = default;
			GameObject g = EngineHost.pointerObject;
			Collider c = g ? g.GetComponent<Collider>() : null;
			if (c == null || !g.activeInHierarchy || !c.enabled) return false;
			Vector3 point = EngineHost.mousePosition;
			hitInfo = new RaycastHit { collider = c, point = point, distance = Vector3.Distance(ray.origin, point) };
			return true;
		}

		// Triggers (no shapes are simulated): a behaviour with OnTriggerEnter(Collider) on an object with a
		// Collider gets it once each time another object's Collider comes within TriggerRange of it.
		public const float TriggerRange = 1f;
		static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
		internal static void Triggers() {
			var receivers = EngineHost.behaviours.FindAll(b => b is MonoBehaviour && b.enableCalled && !b.destroyed &&
				b.GetType().GetMethod("OnTriggerEnter", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic) != null);
			if (receivers.Count == 0) { touching.Clear(); return; }
			var cols = new List<Collider>();
			foreach (GameObject g in EngineHost.objects) {
				Collider c = g.activeInHierarchy ? g.GetComponent<Collider>() : null;
				if (c != null && c.enabled) cols.Add(c);
			}
			var now = new HashSet<(Collider, Collider)>();
			foreach (Behaviour b in receivers) {
				Collider own = b.GetComponent<Collider>();
				if (own == null || !own.enabled) continue;
				foreach (Collider other in cols)
					if (other.gameObject != own.gameObject && Vector3.Distance(own.transform.position, other.transform.position) <= TriggerRange) {
						now.Add((own, other));
						if (!touching.Contains((own, other)) && !b.destroyed) Messages.Invoke(b, "OnTriggerEnter", other, true, out _);
					}
			}
			touching.Clear();
			touching.UnionWith(now);
		}
	}

	public struct LayerMask {
		static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
		// Layers named in the project settings get the next free number on first use.
		public static int NameToLayer(string layerName) {
			int i = names.IndexOf(layerName);
			if (i < 0 && names.Count < 32) { names.Add(layerName); i = names.Count - 1; }
			return i;
		}
		public static int GetMask(params string[] layerNames) {
			int mask = 0;
			foreach (string n in layerNames) { int i = NameToLayer(n); if (i >= 0) mask |= 1 << i; }
			return mask;
		}
	}
}
