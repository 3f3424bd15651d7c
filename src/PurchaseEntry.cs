/*
 * One row of a purchase list: SetItem fills the description, help button and price, SetExpire
 * writes expiry text, and SetIcon clones the icon template and spreads all clones horizontally.
 * The button handlers forward the stored item number to ancestors through SendMessageUpwards.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PurchaseEntry : MonoBehaviour
{
    public TextMeshProUGUI desc;
    public RectTransform iconArea;
    public Image iconTemplate;
    public Text expire;
    public GameObject helpButton;
    public Text price;

    /// <summary>
    /// Stays -1 until SetItem runs.
    /// </summary>
    int itemNum = -1;

    public void SetItem(int itemNum, PurchaseManager.Info info)
    {
        this.itemNum = itemNum;
        desc.text = info.desc;
        // The help button is only ever switched on here, for bundles.
        if (info.grp == PurchaseManager.Grp.Bundles)
            helpButton.SetActive(true);
        string priceString = PurchaseManager.inst.GetPriceString(itemNum);
        // A null price string leaves the existing price text in place.
        if (priceString != null)
            price.text = priceString;
    }

    public void SetExpire(int days)
    {
        // 3 gives "Expires in 3 days", 1 gives "Expires in 1 day", and zero or less gives "Expires
        // Today".
        expire.text = (days > 1) ? "Expires in " + days + " days" : ((days == 1) ? "Expires in 1 day" : "Expires Today");
    }

    public void SetIcon(Sprite sprite, int val, bool manyParts)
    {
        // Each call adds one clone, then repositions every child after child 0 relative to the
        // template's rect.
        RectTransform area = iconTemplate.transform.parent as RectTransform;
        RectTransform reference = iconTemplate.transform as RectTransform;
        // Add the correct parts for the item.
        Image image = GameObject.Instantiate(iconTemplate, area);
        image.sprite = sprite;
        // For purely coin items (no shard pieces), show the amount on top of the coin.
        if (manyParts)
            image.transform.GetChild(0).gameObject.SetActive(false);
        else
            image.GetComponentInChildren<Text>().text = FormatNum.Format(val, false);
        image.gameObject.SetActive(true);
        // Add the correct shard-pieces (two-by-two by default, but can be just one part).
        int numParts = area.childCount - 1;
        for (int ii = 0; ii < numParts; ii++)
        {
            RectTransform next = area.GetChild(ii + 1) as RectTransform;
            // Spread centres the parts: 2 parts give -1 and 1, and 3 give -2, 0 and 2. With
            // manyParts and 2 parts the spacing is 80/2 = 40, so offsets are -40 and +40.
            int spread = 1 - numParts + 2 * ii;
            int dist = manyParts ? (80 / numParts) : 48;
            Vector2 off = spread * new Vector2(dist, 0.0f);
            if (manyParts) // many smaller parts at main part vertical level
            {
                // Parts alternate down and up by 20, and a part whose sprite is named "key" shifts
                // a further 20 left and down.
                off += new Vector2(0, ((ii % 2 == 0) ? -20 : 20));
                Sprite nextSprite = next.GetComponent<Image>().sprite;
                if (nextSprite != null && nextSprite.name == "key") // but offset the key pieces
                    off += new Vector2(-20, -20);
            }            
            next.offsetMin = reference.offsetMin + off;
            next.offsetMax = reference.offsetMax + off;
        }
    }

    public void ShowHelp()
    {
        SendMessageUpwards("ShowDetails", itemNum);
    }

    public void BuyItem()
    {
        SendMessageUpwards("PurchaseItem", itemNum);
    }
}
