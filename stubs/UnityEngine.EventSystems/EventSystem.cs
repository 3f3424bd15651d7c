// Stand-in for the Unity engine (UnityEngine.EventSystems): UIBehaviour, EventSystem and raycast results.
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
	public abstract class UIBehaviour : MonoBehaviour {
		public virtual bool IsActive() {
			return isActiveAndEnabled;
		}
	}

	public struct RaycastResult {
		public GameObject gameObject;
	}

	public class EventSystem : UIBehaviour {
		static readonly List<EventSystem> systems = new List<EventSystem>();

		// The first enabled event system, as in Unity.
		public static EventSystem current {
			get { return systems.Count > 0 ? systems[0] : null; }
		}

		public int pixelDragThreshold = 10;

		// Set by the host: the UI object under the pointer, or null.
		public GameObject pointerOverObject;

		void OnEnable() {
			systems.Add(this);
		}

		void OnDisable() {
			systems.Remove(this);
		}

		public bool IsPointerOverGameObject() {
			return pointerOverObject != null && pointerOverObject.activeInHierarchy;
		}

		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) {
			raycastResults.Clear();
			if (IsPointerOverGameObject()) {
				raycastResults.Add(new RaycastResult { gameObject = pointerOverObject });
			}
		}
	}
}
