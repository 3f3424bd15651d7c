using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Displays a single item to purchase in a guild store
public class GuildShopEntry : MonoBehaviour, IPointerClickHandler {
	/// <summary>
	/// Must match GuildShopController's offset; the click sends back the full offset index so the
	/// shop can tell premium purchases apart.
	/// </summary>
	public const int PREMIUM_IDX_OFFSET = 100;  // Index in shop is premium (mythic) instead of common if >= 100
	private static Color commonColor = new Color (1.0f, 1.0f, 0.0f);
	private static Color premiumColor = new Color (1.0f, 0.4f, 1.0f);
	
	public Image itemImage;
	public Image questionImage;
	public Text labelText;
	public RectTransform detailsBox;
	public TextMeshProUGUI descText;
	public TextMeshProUGUI priceText;
	
	public Sprite[] itemSprites;
	
	private int itemIdx;
	
	// Show the details of the item to purchase, including name, price, and description if present
	public void Init (int idx, string label, string desc, bool premium, string price) {
		itemIdx = idx;
		// Remove the premium offset to determine which purchase to show
		int pureIdx = idx % PREMIUM_IDX_OFFSET;
		
		// Expand the details box if the description is present
		detailsBox.offsetMin = new Vector2 (0, desc != null ? -250 : 0);
		
		// Select one of the available item sprites, wrapping if needed
		itemImage.sprite = itemSprites[pureIdx % itemSprites.Length];
		// Display either "premium"/mythic or "common" versions
		questionImage.color = premium ? premiumColor : commonColor;
		labelText.text = (premium ? "<color=#660099>Mythic</color>\n" : "Common\n") + PlayerGuild.current.info.name + "\n" + label;
		
		// Old text is kept when desc is null, but the text object is hidden, so the old text never
		// shows.
		if (desc != null) {
			descText.text = desc;
		}
		descText.gameObject.SetActive (desc != null);
		
		priceText.text = price;
	}
	
	// Called when the player clicks on one of the buy entries, passing it up to the manager
	public void OnPointerClick (PointerEventData data) {
		SendMessageUpwards ("ShopEntryClicked", itemIdx, SendMessageOptions.DontRequireReceiver);
	}
}
