/*
 * Shows one tower stage button named after its 1-based stage and reports a click by sending
 * StageClick with the stage number upward.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TowerStage : MonoBehaviour, IPointerClickHandler {
  public Text text;
  int stage;

  public void Init(int stage, Vector3 p) {
    this.stage = stage;
    RectTransform rt = (RectTransform)transform;
    rt.anchoredPosition = p;
    rt.localScale = Vector3.one;
    text.text = GameManager.STAGE_NAMES[stage-1] + " Floors";
  }

  public void OnPointerClick(PointerEventData data) {
    SendMessageUpwards("StageClick", stage);
  }
}
