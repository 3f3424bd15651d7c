/*
 * Keeps a name label on the HUD canvas above a treasure item's screen position. While the item
 * exists the label tracks it; once the item is destroyed the label stays at the last position,
 * fades and removes itself.
 */
using UnityEngine;
using UnityEngine.UI;
#pragma warning disable 0108

public class TreasureLabel : MonoBehaviour {
  const float EXTRA_TIME = 1f;
  const float FADE_TIME = 1f;
  public Text nameText;
  public CanvasGroup canvasGroup;
  private float canvasScale = 1f;
  private Transform itemObj;
  private Vector3 itemPos;
  private float labelOffset = 60f;
  private float lastObjTime;

  public void Init(Transform itemObj, Item item, float canvasScale) {
    this.itemObj = itemObj;
    this.canvasScale = canvasScale;
    nameText.text = TreasureManager.TreasureName(item);
    TrackItem();
  }

  void Update() {
    TrackItem();
  }

  void TrackItem() {
    if (itemObj != null) {
      itemPos = itemObj.position;
      lastObjTime = Time.time;
    }
    else {
      // For example, 0.5 seconds after the item is gone alpha is 1, at 1.5 seconds it is 0.5, and
      // at 2 seconds the label is destroyed.
      float fadeTime = EXTRA_TIME + FADE_TIME - (Time.time - lastObjTime);
      canvasGroup.alpha = Mathf.Clamp01(fadeTime);
      if (fadeTime <= 0f) {
        Destroy(gameObject);
        return;
      }
    }
    // Dividing by the canvas scale factor turns screen pixels into canvas units before the label
    // is raised 60 units.
    Vector3 pos = Camera.main.WorldToScreenPoint(itemPos)/canvasScale;
    RectTransform rt = transform as RectTransform;
    rt.anchoredPosition = new Vector2(pos.x, pos.y + labelOffset);
  }
}
