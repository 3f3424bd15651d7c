/*
 * Holds one item picture in a UI slot and reports drops onto it. SetItem creates, reuses or
 * destroys a single child image, and OnDrop passes the source and target slot ids up the
 * hierarchy.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ItemSlot : MonoBehaviour, IDropHandler {

  public int slotId;

  public ItemImage itemPrefab;
  public Text placeholder;

  private ItemImage itemImage;

  public void SetLabel(string label) {
    placeholder.text = label;
  }

  /// <summary>
  /// A null item destroys the image. Otherwise the one image is created on first use and then
  /// updated in place.
  /// </summary>
  public void SetItem(Item item, EquipLocn locn = EquipLocn.NONE, bool canDrag = true) {
    if (item == null) {
      if (itemImage != null) {
        Destroy(itemImage.gameObject);
      }
      itemImage = null;
      return;
    }
    if (itemImage == null) {
      itemImage = Instantiate<ItemImage>(itemPrefab);
      itemImage.transform.SetParent(transform, false);
    }
    itemImage.SetItem(item, locn, canDrag);
  }

  public void OnDrop(PointerEventData data) {
    ItemImage dragItemImage = ItemImage.dragItemImage;
    if (dragItemImage == null) {
      return;
    }
    ItemSlot dragFromSlot = ItemImage.dragFromSlot;
    if (dragFromSlot != null) {
      // The two ids travel as one Vector2, x for the source and y for the target; dragging from
      // slot 3 to slot 7 sends (3, 7).
      SendMessageUpwards("ItemDragged", new Vector2(dragFromSlot.slotId,
          slotId), SendMessageOptions.DontRequireReceiver);
    }
  }
}
