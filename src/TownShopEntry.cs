/*
 * Fills one row of the shop catalog with an item's icon, name and type-and-location text, plus
 * either its gem price or its discounted coin price. When the row is clicked, it sends its 1-based
 * slot id upward as an ItemClicked message.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TownShopEntry : MonoBehaviour, IPointerClickHandler
{
    // public fields
    public ItemSlot itemSlot;
    public Text titleText, locnText, coinText, gemText;

    // public methods

    public void Init(int idx, Item item, bool gems)
    {
        this.itemSlot.slotId = idx;
        this.itemSlot.SetItem(item, EquipLocn.NONE);
        this.titleText.text = item.GetFullName(true);
        this.locnText.text = this.GetLocnText(item);

        // Shows only one price panel, hiding the other by toggling each text's parent.
        if (gems)
        {
            this.coinText.transform.parent.gameObject.SetActive(false);
            this.gemText.transform.parent.gameObject.SetActive(true);
            this.gemText.text = FormatNum.Format(item.gemPrice);
        }
        else
        {
            this.gemText.transform.parent.gameObject.SetActive(false);
            this.coinText.transform.parent.gameObject.SetActive(true);
            // Uses the same discount as the controller's confirmation, so the listed and confirmed
            // coin prices match.
            float discount = 1f - AbilityInfo.CalcBuff(AbilityInfo.Buff.ItemDiscount);
            long coins = item.GetPrice(discount, Item.PriceType.Buy);
            this.coinText.text = FormatNum.Format(coins);
        }
    }

    private string GetLocnText(Item item)
    {
        // An item missing its type or group gets empty location text.
        if (item.type == null || item.grp == null) { return string.Empty; }
        StringBuilder sb = new StringBuilder();
        sb.Append("Type: ").Append(item.grp.name).Append("\nLocn: ");
        // Only single location codes are named; any other value leaves the text ending in "Locn:
        // ".
        switch (item.type.locns)
        {
            case EquipLocn.HEAD: sb.Append("Head"); break;
            case EquipLocn.TORSO: sb.Append("Torso"); break;
            case EquipLocn.GLOVES: sb.Append("Gloves"); break;
            case EquipLocn.LEGS: sb.Append("Legs"); break;
            case EquipLocn.FEET: sb.Append("Feet"); break;
            case EquipLocn.MAIN_HAND: sb.Append("Main Hand"); break;
            case EquipLocn.OFF_HAND: sb.Append("Off-Hand"); break;
            case EquipLocn.ATK_RUNE: sb.Append("Attack"); break;
            case EquipLocn.DEF_RUNE: sb.Append("Defense"); break;
            case EquipLocn.UTL_RUNE: sb.Append("Utility"); break;
            case EquipLocn.EITHER_HAND: sb.Append("1-Hand"); break;
            case EquipLocn.TWO_HANDS: sb.Append("2-Hand"); break;
        }
        return sb.ToString();
    }

    public void OnPointerClick(PointerEventData data)
    {
        // Reaches ItemClicked on a parent component, and finding no receiver is not an error.
        this.SendMessageUpwards("ItemClicked", this.itemSlot.slotId, SendMessageOptions.DontRequireReceiver);
    }
}
