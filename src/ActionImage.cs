/*
 * One action-bar slot that shows an icon, a cooldown fill overlay and a colored highlight, and
 * turns pointer input into messages. A press sends the configured method name and value to the
 * listener set by SetListener. A drop while an AbilitySelect drag is active sends AbilityDragged
 * up the hierarchy with the dragged index and this slot's value.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ActionImage : MonoBehaviour, IPointerDownHandler, IDropHandler {

    public enum Highlight { None, NoItem, NeedRes, Selected };

    public Image icon;
    public Image cool;
    public Image highlight;

    GameObject messageListener;
    string messageMethod;
    int messageValue;
    bool showDuration;

    Highlight hl;

    public void ShowDuration(bool show) {
        showDuration = show;
        // Duration mode reverses the fill direction and, in SetCoolFill, inverts the value.
        cool.fillClockwise = showDuration;
    }

    public void SetIcon(Sprite sprite) {
        bool hasIcon = sprite != null;
        if (hasIcon) {
            icon.sprite = sprite;
        }
        // A null sprite hides the icon but keeps the old sprite; SetActive is called only on a
        // change.
        if (icon.gameObject.activeSelf != hasIcon) {
            icon.gameObject.SetActive(hasIcon);
        }
    }

    public void SetCoolFill(float val) {
        // In duration mode 0.25 becomes a fill of 0.75.
        cool.fillAmount = Mathf.Clamp01(showDuration ? 1f - val : val);
    }

    public void SetHighlight(Highlight hl) {
        // The last state is cached so repeated calls do no work.
        if (hl == this.hl) {
            return;
        }
        this.hl = hl;

        if (hl == Highlight.None) {
            if (highlight.gameObject.activeSelf) {
                highlight.gameObject.SetActive(false);
            }
            return;
        }
        if (hl == Highlight.Selected) {
            highlight.color = new Color(1f,1f,1f,0.5f);
        } else {
            // NoItem and NeedRes share the same 75% red.
            highlight.color = new Color(1f,0f,0f,0.75f);
        }
        if (!highlight.gameObject.activeSelf) {
            highlight.gameObject.SetActive(true);
        }
    }

    public void SetListener(GameObject listener, string method, int value) {
        messageListener = listener;
        messageMethod = method;
        messageValue = value;
    }

    public void OnPointerDown(PointerEventData eventData) {
        if (messageListener != null) {
            messageListener.SendMessage(messageMethod, messageValue);
        }
    }

    public void OnDrop(PointerEventData data) {
        // Ignores drops that do not come from an ability being dragged.
        if (AbilitySelect.dragIcon == null) {
            return;
        }
        SendMessageUpwards("AbilityDragged", new Vector2(AbilitySelect.dragValue, messageValue), SendMessageOptions.DontRequireReceiver);
    }
}
