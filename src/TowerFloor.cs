/*
 * Shows one tower floor button, labelled with its number, and reports a click by sending
 * FloorClick with that number to this object and its ancestors.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TowerFloor : MonoBehaviour, IPointerClickHandler {
  public Text text;
  int floorNum;

  public void Init(int floorNum, Vector3 p) {
    this.floorNum = floorNum;
    RectTransform rt = (RectTransform)transform;
    rt.anchoredPosition = p;
    rt.localScale = Vector3.one;
    text.text = "Floor " + floorNum;
  }

  public void OnPointerClick(PointerEventData data) {
    SendMessageUpwards("FloorClick", floorNum);
  }
}
