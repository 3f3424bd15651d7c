// Displays in-app purchase catalog and item details.

using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class PurchaseMenu : MonoBehaviour
{
    private const bool SHOW_ALL_SPECS = false;

    /// <summary>
    /// Set in Start; PurchaseManager uses it to report finished purchases.
    /// </summary>
    public static PurchaseMenu inst = null;

    private static Color tabPassive = new Color (.0f, .2f, .4f);
    private static Color tabActive =  new Color(.2f, .5f, .8f);

    public Text gemsText;
    public Text pointsText;
    public Button[] tabButtons;
    public RectTransform listParent;
    public PurchaseEntry entryPrefab;
    public GameObject connectFail;
    public Sprite[] iconSprites;
    public GameObject detailsReport;
    public Text detailsTitle;
    public Text detailsPrice;
    public Text detailsTemplate;

    /// <summary>
    /// While this is None, ShowItems only records the requested group and Start displays it later,
    /// so a caller can pick the tab before Start runs.
    /// </summary>
    private PurchaseManager.Grp startGrp;
    private PurchaseEntry specialEntry;
    /// <summary>
    /// Item shown in the details panel, which PurchaseDetails buys.
    /// </summary>
    private int detailsNum = -1;

	void Start ()
    {
        inst = this;

        UpdateGems();

        if (PurchaseManager.inst != null)
        {
            if (!PurchaseManager.inst.IsInitialized())
            {
                NoStoreAccess();
            }
            else
            {
                // HaveNewSpecial must be checked before ShowItems, since GetCurrSpecial inside
                // ShowItems raises purSpecLevel and the offer would no longer count as new.
                if (startGrp == PurchaseManager.Grp.None)
                {
                    startGrp = PurchaseManager.HaveNewSpecial() ? PurchaseManager.Grp.Bundles : PurchaseManager.Grp.Gems;
                }
                ShowItems(startGrp);
            }
        }
    }

    void UpdateGems()
    {
        gemsText.text = FormatNum.Format (PlayerManager.gems, false);
        pointsText.text = FormatNum.Format (PlayerGuild.guildPoints, false);
    }

    /// <summary>
    /// grpNum comes from the tab button: 1 Gems, 2 Points, 3 Bundles.
    /// </summary>
    public void ButtonPressed (int grpNum)
    {
        ShowItems ((PurchaseManager.Grp) grpNum);
    }

    public void ShowItems (PurchaseManager.Grp grp)
    {
        if (startGrp == PurchaseManager.Grp.None)
        {
            startGrp = grp;
            return;
        }

        for (int i = 0; i < tabButtons.Length; i++)
        {
            // Tab i belongs to group i + 1 because Grp.None takes 0.
            tabButtons[i].GetComponent<Image>().color = (i == (int) grp - 1) ? tabActive : tabPassive;
        }

        foreach (Transform child in listParent)
        {
            Destroy (child.gameObject);
        }

        // Only the bundles tab asks for the special level, which also records a newly unlocked
        // one; the other tabs hold no specials.
        int currentSpecial = grp == PurchaseManager.Grp.Bundles ? PurchaseManager.inst.GetCurrSpecial() : 0;

        foreach (PurchaseManager.Info info in PurchaseManager.allInfo)
        {
            if (info.grp != grp) continue;
            // This index is the product id registered by PurchaseManager.
            int itemNum = System.Array.IndexOf(PurchaseManager.allInfo, info);

            // A special shows only when it matches the current level; after expiry the level is 0
            // and every special is hidden.
            if (info.specialNum > 0 && info.specialNum != currentSpecial)
            {
                continue;
            }

            string text = PurchaseManager.inst.GetPriceString(itemNum);
            if (text == null)
            {
                // Items the store gives no price for are left out.
                continue;
            }

            PurchaseEntry entry = Instantiate (entryPrefab, listParent);
            entry.SetItem (itemNum, info);

            // Based on array length, not on nonzero amounts: the Beginners offer with three
            // amounts draws plus signs, the two-part bundles do not.
            bool usePlus = info.parts.Length > 2;  // Draw + between multiple icons
            for (int i = 0; i < info.parts.Length; i++)
            {
                if (info.parts[i] > 0)
                {
                    entry.SetIcon (iconSprites[i], info.parts[i], usePlus);
                }
            }

            if (info.specialNum > 0)  // Calculate time remaining for this offer:
            {
                int today = UnixTime.LocalTimeDays();
                // Days left, e.g. expiry day 107 seen on day 100 gives 7.
                int expire = PlayerManager.purSpecExpire - today;
                entry.SetExpire(expire);
                specialEntry = entry;  // Remember this entry for later removal upon purchase.
            }
        }
    }

    public void ShowDetails (int itemNum)
    {
        detailsNum = itemNum;
        PurchaseManager.Info info = PurchaseManager.allInfo[itemNum];

        string desc = info.desc;  // Strip off markup to get flat title:
        // Removes tags, then turns line breaks into spaces, e.g. the Beginners offer becomes
        // "Special Offer for Beginners".
        desc = Regex.Replace (desc, "<[^<]*>", string.Empty).Replace ('\n', ' ');
        detailsTitle.text = desc;
        detailsReport.SetActive (true);

        string text = PurchaseManager.inst.GetPriceString(itemNum);
        // Without a price the previous text stays.
        if (text != null)
        {
            detailsPrice.text = text;
        }

        Transform parent = detailsTemplate.transform.parent;
        for (int i = 4; i < parent.childCount; i++) // Remove old messages (0-3 are constant):
        {
            Destroy (parent.GetChild(i).gameObject);
        }

        int[] parts = info.parts;
        Sprite[] icons = inst.iconSprites;
        for (int i = 0; i < parts.Length; i++)
        {
            if (parts[i] <= 0) continue;
            Text msg = Instantiate (detailsTemplate);
            msg.text = FormatNum.Format (parts[i], false) + " " + PurchaseManager.partNames [i];
            msg.transform.SetParent (parent);
            // SetParent keeps world scale, so the local scale is reset to match the siblings.
            msg.transform.localScale = Vector3.one;
            Image img = msg.GetComponentInChildren<Image>();
            if (icons[i] != null)
            {
                img.sprite = icons[i];
            }
            else
            {
                img.gameObject.SetActive (false);
            }
            // The clone copies the template's active state, so it is switched on explicitly.
            msg.gameObject.SetActive (true);
        }
    }

    public void CloseDetails()
    {
        detailsReport.SetActive (false);
    }

    public void PurchaseDetails()
    {
        CloseDetails();
        // Buys the item last opened by ShowDetails.
        PurchaseItem (detailsNum);
    }

    public void PurchaseItem (int itemNum)
    {
        if (!PurchaseManager.inst.IsInitialized())
        {
            NoStoreAccess();
        }
        else if (!PurchaseManager.inst.PurchaseItem(itemNum))
        {
            GameManager.ShowMessage("Item Not Available", "That item is not\ncurrently available.");
        }
    }

    // Invoked by PurchaseManager upon the conclusion of a purchase transaction.
    public void PurchaseDone (int itemNum, PurchaseManager.Info info)
    {
        if (info.specialNum > 0)  // Remove special offer entry caused by this purchase:
        {
            // specialEntry is the offer row that ShowItems remembered.
            specialEntry.gameObject.SetActive (false);
        }

        UpdateGems();  // Display gems and guild points correctly.
    }

    private void NoStoreAccess()
    {
        connectFail.SetActive (true);
    }

    public void ExitPurchases()
    {
        Destroy (gameObject);
    }
}
