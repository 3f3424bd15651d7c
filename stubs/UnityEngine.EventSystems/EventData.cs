// Stand-in for the Unity engine (UnityEngine.EventSystems): pointer event data and the handler interfaces.
namespace UnityEngine.EventSystems {
	public class BaseEventData {
		/// <summary>
		/// The event system argument is ignored here, unlike Unity, which keeps it on the event
		/// data.
		/// </summary>
		public BaseEventData(EventSystem eventSystem) {
		}
	}

	public class PointerEventData : BaseEventData {
		public Vector2 position;

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) {
		}
	}

	public interface IEventSystemHandler {
	}

	public interface IPointerClickHandler : IEventSystemHandler {
		void OnPointerClick(PointerEventData eventData);
	}

	public interface IPointerDownHandler : IEventSystemHandler {
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IDropHandler : IEventSystemHandler {
		void OnDrop(PointerEventData eventData);
	}

	public interface IBeginDragHandler : IEventSystemHandler {
		void OnBeginDrag(PointerEventData eventData);
	}

	public interface IDragHandler : IEventSystemHandler {
		void OnDrag(PointerEventData eventData);
	}

	public interface IEndDragHandler : IEventSystemHandler {
		void OnEndDrag(PointerEventData eventData);
	}
}
