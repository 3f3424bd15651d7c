/*
 * A town button that reports clicks with its index through TownButtonPressed, draws a cloud over
 * itself while locked, and shows a countdown or Ready in a time label.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TownButton : MonoBehaviour, IPointerClickHandler {
  public Image cloud;
  public RectTransform btnBox;
  public Text btnText;
  public Text timeText;

  int btnIdx;
  bool locked;

  static Color waitColor = new Color(0.4f, 0, 0);
  static Color readyColor = new Color(0, 0.4f, 0);

  public void Init(int idx, string label) {
    btnIdx = idx;
    btnText.text = label;
  }

  public void Move(Vector3 pos, bool locked) {
    RectTransform rt = (RectTransform)transform;
    rt.anchoredPosition = new Vector2(pos.x, pos.y);
    // The cloud is switched only when the state changes, so a first call with false leaves the
    // cloud as the prefab built it.
    if (this.locked != locked) {
      cloud.gameObject.SetActive(locked);
      this.locked = locked;
    }
    // Unlocked buttons lift their box 20 units.
    btnBox.anchoredPosition = new Vector2(0f, locked ? 0 : 20);
  }

  public void ShowTime(long secs) {
    if (secs > 0) {
      // Positive seconds show a countdown in dark red; zero or less shows Ready in dark green.
      timeText.text = FormatNum.FormatSecs(secs, 7200);
      timeText.color = waitColor;
    } else {
      timeText.text = "Ready";
      timeText.color = readyColor;
    }
    GameObject go = timeText.transform.parent.gameObject;
    // The time label's parent starts hidden and is turned on by the first ShowTime call.
    if (!go.activeSelf) {
      go.SetActive(true);
    }
  }

  public bool IsLocked() {
    return locked;
  }

  public void OnPointerClick(PointerEventData data) {
    SendMessageUpwards("TownButtonPressed", btnIdx);
  }
}
