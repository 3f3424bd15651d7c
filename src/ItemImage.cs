using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The icon of an item in an ItemSlot. A click sends ItemClicked with the slot's id up the parents;
/// a drag carries the icon under the pointer, and the ItemSlot or InvTab it is dropped on reads
/// dragItemImage and dragFromSlot.
/// </summary>
public class ItemImage : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler {

	public static ItemImage dragItemImage;
	public static ItemSlot dragFromSlot;

	public Image icon;
	public Image icon2;
	public Text starText;
	public Text plusText;

	private bool canDrag;

	public void SetItem(Item item, EquipLocn locn = EquipLocn.NONE, bool canDrag = false) {
		this.canDrag = canDrag;
		ItemManager.IconInfo info = GameManager.im.GetIconInfo(item);
		// A two-hander shown again in the off-hand slot is drawn faded.
		float alpha = locn == EquipLocn.OFF_HAND && item.twoHanded ? 0.5f : 1f;
		Color color = info.color;
		color.a *= alpha;
		icon.sprite = info.sprite;
		icon.color = color;
		icon2.gameObject.SetActive(info.sprite2 != null);
		if (info.sprite2 != null) {
			color = info.color2;
			color.a *= alpha;
			icon2.sprite = info.sprite2;
			icon2.color = color;
		}
		starText.text = item.stars > 0 ? new string('★', item.stars) : string.Empty;
		plusText.text = item.pluses > 0 ? "+" + item.pluses : string.Empty;
	}

	// The picture inside an ItemInfoBox is not a slot of a grid, so it reports no click.
	public void OnPointerClick(PointerEventData data) {
		ItemSlot slot = GetComponentInParent<ItemSlot>();
		if (slot != null && GetComponentInParent<ItemInfoBox>() == null) {
			SendMessageUpwards("ItemClicked", slot.slotId, SendMessageOptions.DontRequireReceiver);
		}
	}

	public void OnBeginDrag(PointerEventData data) {
		if (!canDrag) {
			return;
		}
		dragItemImage = this;
		dragFromSlot = GetComponentInParent<ItemSlot>();
		SendMessageUpwards("ItemStartDrag", SendMessageOptions.DontRequireReceiver);
		// The icon must let the pointer reach the slot or tab under it, and is drawn above them.
		CanvasGroup group = GetComponent<CanvasGroup>();
		if (group == null) {
			group = gameObject.AddComponent<CanvasGroup>();
		}
		group.blocksRaycasts = false;
		Canvas canvas = GetComponentInParent<Canvas>();
		if (canvas != null) {
			transform.SetParent(canvas.transform, true);
		}
	}

	public void OnDrag(PointerEventData data) {
		if (dragItemImage == this) {
			transform.position = data.position;
		}
	}

	// Drops are handled before this, so the icon goes back to its own slot afterwards.
	public void OnEndDrag(PointerEventData data) {
		if (dragItemImage != this) {
			return;
		}
		if (dragFromSlot != null) {
			transform.SetParent(dragFromSlot.transform, false);
		}
		transform.localPosition = Vector3.zero;
		GetComponent<CanvasGroup>().blocksRaycasts = true;
		dragItemImage = null;
		dragFromSlot = null;
	}
}
