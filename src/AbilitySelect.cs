using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// One cell of the ability menu's list. A click sends its message to the listener. A draggable
/// cell can be dragged onto an action slot: while it is dragged, dragIcon follows the pointer and
/// dragValue holds the cell's value for ActionImage.OnDrop.
/// </summary>
public class AbilitySelect : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler {

    public static Image dragIcon = null;
    public static int dragValue = -1;

    public Image icon;
    public Text abbrevText;

    GameObject messageListener;
    string messageMethod;
    int messageValue;
    bool draggable;

    public void SetAbility(string abbrev, Sprite sprite, bool locked, bool draggable) {
        abbrevText.text = abbrev;
        icon.sprite = sprite;
        // Locked abilities are shown greyed out.
        icon.color = locked ? new Color(0.4f, 0.4f, 0.4f) : Color.white;
        this.draggable = draggable;
    }

    public void SetListener(GameObject listener, string method, int value) {
        messageListener = listener;
        messageMethod = method;
        messageValue = value;
    }

    public void OnPointerClick(PointerEventData eventData) {
        // A drag released over its own cell is not a click.
        if (dragIcon == null && messageListener != null) {
            messageListener.SendMessage(messageMethod, messageValue);
        }
    }

    public void OnBeginDrag(PointerEventData eventData) {
        if (!draggable) {
            return;
        }
        dragValue = messageValue;
        dragIcon = Instantiate(icon);
        dragIcon.transform.SetParent(GetComponentInParent<Canvas>().transform, false);
        // The icon must not catch the drop meant for the slot under it.
        dragIcon.gameObject.AddComponent<CanvasGroup>().blocksRaycasts = false;
        dragIcon.transform.position = eventData.position;
        SendMessageUpwards("AbilityStartDrag", SendMessageOptions.DontRequireReceiver);
    }

    public void OnDrag(PointerEventData eventData) {
        if (dragIcon != null) {
            dragIcon.transform.position = eventData.position;
        }
    }

    // Runs after the drop, so ActionImage.OnDrop still sees dragIcon.
    public void OnEndDrag(PointerEventData eventData) {
        if (dragIcon != null) {
            Destroy(dragIcon.gameObject);
            dragIcon = null;
        }
    }
}
