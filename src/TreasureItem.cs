/*
 * Animates a loot icon dropped from a chest. After a 0.3 second pause it arcs out over one second,
 * holds for one second, then destroys itself. ShowItem, called by the chest, sets the icon
 * textures and colours and adds a TreasureLabel on the HUD canvas to follow it.
 */
using UnityEngine;
#pragma warning disable 0108

public class TreasureItem : MonoBehaviour {
  const float WAIT_TIME = 0.3f;
  const float MOVE_TIME = 1f;
  const float DIE_TIME = 1f;
  public Material mainMaterial;
  public GameObject overlayObject;
  public Material overlayMaterial;
  private Vector3 startPos, dropOffset;
  private float startTime;

  private void Start () {
    startPos = transform.position;
    startTime = Time.time;
    float maxAngle = GameManager.stageType == GameManager.StageType.Labyrinth ? 30f : 60f;
    float angle = transform.rotation.eulerAngles.y + Random.Range(-maxAngle, maxAngle);
    // One unit horizontally, behind the chest's facing turned by a random angle up to ±30 degrees
    // in labyrinths and ±60 elsewhere, plus 0.2 up.
    dropOffset = Quaternion.AngleAxis(angle, Vector3.up)*Vector3.back + 0.2f*Vector3.up;
    // Faces the camera once; it is not turned again later.
    transform.rotation = Camera.main.transform.rotation;
  }

  private void Update () {
    float time = Time.time - startTime;
    if (time < WAIT_TIME) return;
    time -= WAIT_TIME;
    if (time < MOVE_TIME) {
      float t = time/MOVE_TIME;
      // drop position is in semi-circle
      // create smooth step to drop quicker at start
      float pos = (1f - Mathf.Cos(t*Mathf.PI))/2f;
      // At t = 0.5, pos is 0.5 and vert is 1, so the icon is halfway out and one unit up; at t = 1
      // it reaches startPos + dropOffset.
      float vert = Mathf.Sin(t*Mathf.PI);
      transform.position = startPos + pos*dropOffset + vert*Vector3.up;
      return;
    }
    time -= MOVE_TIME;
    // The icon holds its final position, and the object is destroyed 2.3 seconds after Start.
    if (time < DIE_TIME) {
      return;
    }
    Destroy(gameObject);
  }

  public void ShowItem(Item item) {
    ItemManager.IconInfo iconInfo = GameManager.im.GetIconInfo(item);
    mainMaterial.mainTexture = iconInfo.sprite != null ? iconInfo.sprite.texture : null;
    mainMaterial.color = iconInfo.color;
    // The overlay is only switched on here, never off.
    if (iconInfo.sprite2 != null) {
      overlayObject.SetActive(true);
      overlayMaterial.mainTexture = iconInfo.sprite2.texture;
      overlayMaterial.color = iconInfo.color2;
    }
    // add label over it
    if (HudController.inst) {
      Canvas canvas = HudController.inst.GetComponent<Canvas>();
      TreasureLabel label = Instantiate<TreasureLabel>(GameManager.tm.treasureLabel);
      label.transform.SetParent(canvas.transform, false);
      label.Init(transform, item, canvas.scaleFactor);
    }
  }
}
