/*
 * Runs the inventory and equipment menu. Start scales both windows on narrow screens, builds ten
 * equipment slots, a six-column grid of bag slots and seven tabs, and parents a freshly spawned
 * player model to a booth. Every slot id packs bag and index as bag * BAG_SIZE + index, with bag 0
 * holding equipment. Clicks and drags are decoded from those ids and passed to PlayerManager,
 * after which UpdateItems redraws from PlayerBags. ItemClicked stores clickedBag and clickedIdx,
 * and ActionInfo, TrashItem and CompareInfo act on that stored slot, so they rely on an earlier
 * ItemClicked.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InvMenuController : MonoBehaviour
{
    public RectTransform equipWindow;
    public Transform equipSlotParent1;
    public Transform equipSlotParent2;

    public RectTransform invWindow;
    public Transform invSlotParent;
    public Transform invTabParent;

    public ItemSlot itemSlotPrefab;
    public InvTab invTabPrefab;
    public ItemInfoBox infoBoxPrefab;
    public Transform boothPrefab;

    public GameObject playerInfo;
    public Image xpMask;
    public Text xpVal;
    public Text playerText1;
    public Text playerText2;

    public Text[] suppliesText;


    /// <summary>
    /// Tab ids double as bag numbers in PlayerManager calls, and tab id N lives at invTabs[N - 1],
    /// so the rune tab is invTabs[5] and the supplies tab is invTabs[6].
    /// </summary>
    private const int RUNE_TAB = 6;
    private const int SUPP_TAB = 7;

    private ItemSlot[] equipSlots;      // 0 = head, 1 = torso, 2 = gloves, 3 = legs, 4 = feet, 5 = weapon, 6 = shield, 7 = attkrune, 8 = defrune, 9 = helprune
    private ItemSlot[] invSlots;
    private InvTab[] invTabs;

    private PlayerController player;
    private int clickedBag;
    /// <summary>
    /// The slot picked by the last ItemClicked, after any off-hand redirect; later button callbacks
    /// read these instead of taking arguments.
    /// </summary>
    private int clickedIdx;
    private ItemInfoBox infoBox;
    private ItemInfoBox compareBox;
    private Transform booth;
    /// <summary>
    /// True while the supplies panel replaces the bag grid; it decides which tab is drawn as
    /// active.
    /// </summary>
    private bool viewSupplies;


    // Start is called before the first frame update
    void Start()
    {
        UIUtils.AdjustThreshold();
        // Scaling only happens when the screen is narrower than about 1.5:1. At 1440x1080, 0.667 *
        // 1.333 gives about 0.889, so both windows shrink to 89% and their offsets move toward the
        // anchor by the same factor. At 1920x1080 the ratio is about 1.19 and nothing changes.
        float ratio = 0.667f * Screen.width / Screen.height;
        if (ratio < 1f)
        {
            Vector2 pos;
            
            pos = equipWindow.anchoredPosition;
            pos *= ratio;
            equipWindow.anchoredPosition = pos;
            equipWindow.localScale = new Vector3(ratio, ratio, 1f);

            pos = invWindow.anchoredPosition;
            pos *= ratio;
            invWindow.anchoredPosition = pos;
            invWindow.localScale = new Vector3(ratio, ratio, 1f);
        }

        // Equipment index i is drawn for EquipLocn i + 1 (see UpdateItems), so the order here must
        // match that enum.
        equipSlots = new ItemSlot[10];
        equipSlots[0] = AddSlot(equipSlotParent1, 0, 160, "Head");
        equipSlots[1] = AddSlot(equipSlotParent1, 0, 80, "Torso");
        equipSlots[2] = AddSlot(equipSlotParent1, 0, 0, "Gloves");
        equipSlots[3] = AddSlot(equipSlotParent2, 0, 160, "Legs");
        equipSlots[4] = AddSlot(equipSlotParent2, 0, 80, "Feet");
        equipSlots[5] = AddSlot(equipSlotParent1, 0, -160, "Main\nHand");
        equipSlots[6] = AddSlot(equipSlotParent2, 0, -160, "Off\nHand");
        equipSlots[7] = AddSlot(equipSlotParent2, 0, 0, "Attack\nRune");
        equipSlots[8] = AddSlot(equipSlotParent2, 0, -80, "Defense\nRune");
        equipSlots[9] = AddSlot(equipSlotParent1, 0, -80, "Utility\nRune");

        invSlots = new ItemSlot[PlayerBags.BAG_SIZE];
        for (int i = 0; i < invSlots.Length; i++)
        {
            // Six columns 70 apart: x = (i % 6 * 2 - 5) * 35 gives -175, -105, -35, 35, 105, 175.
            // Each row drops 70 from y = 140. For example, i = 7 lands at column 1, row 1, which
            // is (-105, 70).
            invSlots[i] = AddSlot(invSlotParent, (i % 6 * 2 - 5) * 35, (4 - i / 6 * 2) * 35, null);
        }

        invTabs = new InvTab[7];     // bags, then rune, supplies
        for (int i = 0; i < invTabs.Length; i++)
        {
            // Tabs are spaced 62 apart and centred, from -186 for i = 0 to 186 for i = 6.
            invTabs[i] = AddTab((i % 7 - 3) * 62);
        }

        booth = Instantiate(boothPrefab);
        player = GameManager.pm.SpawnAnotherPlayer(Vector3.zero, Quaternion.identity);
        // Parenting the model to the booth means destroying the booth in CloseMenu removes the
        // model too.
        player.transform.SetParent(booth, false);
        player.transform.localPosition = new Vector3(0f, -0.85f, 0f);

        // The tabs, slots and supplies must all exist before this first refresh, because each
        // update indexes the arrays built above.
        UpdateInvTabs();
        UpdateItems();
        UpdateSupplies();

        CheckTutorial();
    }

    /// <summary>
    /// Bag slots pass a null label and keep the prefab's own. SetParent with false keeps the
    /// prefab's local layout, so anchoredPosition is relative to slotParent.
    /// </summary>
    private ItemSlot AddSlot(Transform slotParent, int x, int y, string label)
    {
        ItemSlot newSlot = Instantiate(itemSlotPrefab);
        if(label != null)
        {
            newSlot.SetLabel(label);
        }
        newSlot.transform.SetParent(slotParent, false);

        RectTransform rectT = (RectTransform)newSlot.transform;
        rectT.anchoredPosition = new Vector2(x, y);
        return newSlot;
    }

    private InvTab AddTab(int x)
    {
        InvTab newTab = Instantiate(invTabPrefab);
        newTab.transform.SetParent(invTabParent, false);

        RectTransform rectT = (RectTransform)newTab.transform;
        rectT.anchoredPosition = new Vector2(x, 0f);
        return newTab;
    }

    /// <summary>
    /// Shows only the first ready tutorial step, in a fixed order. Only DragItem is marked done
    /// here; the other steps are marked done by the action they point at, in ItemClicked,
    /// ShowPlayerStats and TabClicked. When no step is ready, any tutorial box is hidden.
    /// </summary>
    private void CheckTutorial()
    {
        if(TutorialSystem.IsReady(TutorialSystem.ID.EquipView))
        {
            GameManager.ts.Show(TutorialTextBox.Position.Middle,
                "The items shown around the\nplayer are the equipped items.\n\nClick on an item icon\nto see the item details.", false).AddArrow(equipSlots[5].transform, true, 120f);
        }
        else if(TutorialSystem.IsReady(TutorialSystem.ID.EquipPlayer))
        {
            GameManager.ts.Show(TutorialTextBox.Position.Low,
                "Click on the player image to see\nplayer proficiencies and stats.", false).AddArrow(equipWindow, true, 45f);
        }
        else if(TutorialSystem.IsReady(TutorialSystem.ID.EquipCoins))
        {
            GameManager.ts.Show(TutorialTextBox.Position.Middle,
                "Click on the currency tab to see\ninventory of all currencies.", false).AddArrow(invTabs[SUPP_TAB - 1].transform, true, -45f);
        }
        else if(TutorialSystem.IsReady(TutorialSystem.ID.DragItem))
        {
            GameManager.ts.Show(TutorialTextBox.Position.Middle, "Items can be dragged to\nmove them, equip them\nor unequip them.", true);
            TutorialSystem.SetDone(TutorialSystem.ID.DragItem);
            GameManager.SaveSoon();
        }
        else
        {
            GameManager.ts.Hide();
        }

    }

    public void ItemClicked(int slotId)
    {
        // For example, id 2 * BAG_SIZE + 5 decodes to bag 2, index 5.
        int bag = slotId / PlayerBags.BAG_SIZE;
        int idx = slotId % PlayerBags.BAG_SIZE;
        PlayerBags bags = PlayerManager.bags;

        // empty offhand shows the two-handed main hand item
        if (bag == 0 && idx == (int)EquipLocn.OFF_HAND)
        {
            Item offItem = bags.BagItem(bag, idx);
            if (offItem == null)
            {
                Item mainItem = bags.BagItem(bag, (int)EquipLocn.MAIN_HAND);
                // A two-handed weapon is shown in both hand slots, so clicking the empty off-hand
                // opens the main-hand item instead.
                if(mainItem.twoHanded)
                {
                    idx = (int)EquipLocn.MAIN_HAND;
                }
            }
        }

        // restore original view
        if (infoBox != null && infoBox.IsShowing() && bag == clickedBag && idx == clickedIdx)
        {
            // Clicking the slot that is already open acts as a toggle and closes it.
            CloseInfo();
            return;
        }
        // instantiate if req, position, set info
        clickedBag = bag;
        clickedIdx = idx;
        // This variant skips CheckTutorial, so the step being closed isn't shown again before
        // EquipView is handled below.
        CloseInfoNoTut();
        if (TutorialSystem.IsReady(TutorialSystem.ID.EquipView))    // done here after close hides it
        {
            GameManager.ts.Hide();
            TutorialSystem.SetDone(TutorialSystem.ID.EquipView);
            GameManager.SaveSoon();
        }

        if (infoBox == null)
        {
            infoBox = Instantiate(infoBoxPrefab);
            infoBox.transform.SetParent(transform, false);
        }

        RectTransform rectT = (RectTransform)infoBox.transform;
        // Equipment boxes pivot on their left edge at x 0. Bag boxes pivot on their right edge at
        // -24, so they open toward the left of the bag grid.
        rectT.pivot = new Vector2(clickedBag == 0 ? 0f : 1f, 0.5f);
        rectT.anchoredPosition = new Vector2(clickedBag == 0 ? 0f : -24f, 0f);

        Item item = bags.BagItem(clickedBag, clickedIdx);
        if (item == null)
        {
            // For an empty slot any earlier box is already hidden and nothing new is shown.
            return;
        }

        if (clickedBag == 0)
        {
            // Bag 0 indexes equal EquipLocn values, because UpdateItems sets equipment slot ids to
            // (int)locn, so the index casts straight to a location.
            infoBox.ShowItem(item, (EquipLocn)clickedIdx, item, null, "Unequip", ItemInfoBox.Mode.SellCoin);
        }
        else if(item.type.grpId == ItemGrp.Id.Tome)
        {
            infoBox.ShowItem(item, EquipLocn.NONE, item, null, "Use", ItemInfoBox.Mode.SellCoin);
            infoBox.AllowTrash();
        }
        else
        {
            // Compares against whatever equipping would displace: the item at its chosen location,
            // plus the off-hand item when a two-handed main-hand weapon would free both hands.
            EquipLocn equipType = PlayerManager.PickEquipLocn(item);
            Item currMainItem = equipType == EquipLocn.NONE ? null : bags.EquippedItem(equipType);
            Item currOffItem = item.twoHanded && equipType == EquipLocn.MAIN_HAND ? bags.EquippedItem(EquipLocn.OFF_HAND) : null;
            infoBox.ShowItem(item, EquipLocn.NONE, currMainItem, currOffItem, "Equip", ItemInfoBox.Mode.SellCoin);
            infoBox.AllowTrash();
        }
    }

    /// <summary>
    /// Runs the info box's button for the stored slot. A tome is used if the guild level allows it;
    /// otherwise the item moves, unequipping into a bag or equipping into bag 0.
    /// </summary>
    public void ActionInfo()
    {
        CloseInfo();
        PlayerBags bags = PlayerManager.bags;
 
        Item item = bags.BagItem(clickedBag, clickedIdx);
        if(item.type.grpId == ItemGrp.Id.Tome)
        {
            int req = item.GetTomeLevel();
            // For example, a tome that needs level 5 is refused at guild level 4 and only a
            // message is shown.
            if((int)PlayerGuild.current.level < req)
            {
                GameManager.ShowMessage("Tome Level " + req, "You need a guild level of " + req + "\nbefore you can use this tome.");
                return;
            }
            else if (PlayerManager.UseTome(clickedBag, clickedIdx))
            {
                UpdateItems();
            }
            return;
        }

        int toBag = 0;
        if (clickedBag == 0)
        {
            // Runes go to the rune tab and other items to the bag being viewed. If that tab number
            // is higher than numBags, as with the rune tab open while unequipping a non-rune, the
            // move is refused.
            toBag = item.IsRune() ? RUNE_TAB : PlayerManager.viewBag;
            if (!item.IsRune() && toBag > PlayerManager.numBags)
            {
                GameManager.ShowMessage("Open Item Bag", "You need to open an item bag\nbefore you can unequip items.");
                return;
            }
        }
        // The -1 target index is also what ItemDraggedToTab passes for a drop on a tab.
        if (PlayerManager.MoveItem(clickedBag, clickedIdx, toBag, -1))
        {
            UpdateItems();
        }
    }

    public void TrashItemCheck()
    {
        Item item = PlayerManager.bags.BagItem(clickedBag, clickedIdx);
        // When confirmation is on, the Yes button names TrashItem with this object as its message
        // target, so confirming reaches TrashItem with the same stored slot.
        if (GameManager.confirmations[(int)GameManager.ConfirmOption.TrashItem])
        {
            MessageBoxController ask = GameManager.ShowMessage("Trash Item", "Do you wish to trash the\n" + item.GetFullName() + " ?");
            ask.SetMsgObj(gameObject);
            ask.AddButton("Yes", "TrashItem");
            ask.SetClose("No", null);
            ask.SetAskOption(GameManager.ConfirmOption.TrashItem);
        }
        else
        {
            TrashItem();
        }
    }

    public void TrashItem()
    {
        CloseInfo();
        if (PlayerManager.TrashItem(clickedBag, clickedIdx))
        {
            UpdateItems();
        }
    }

    /// <summary>
    /// Hides both info boxes and the player stats panel without touching the tutorial; CloseInfo
    /// does the same and then re-runs CheckTutorial.
    /// </summary>
    public void CloseInfoNoTut()
    {
        if (infoBox != null && infoBox.IsShowing())
        {
            infoBox.HideItem();
        }
        if (compareBox != null && compareBox.IsShowing())
        {
            compareBox.HideItem();
        }
        if (playerInfo.activeSelf)
        {
            playerInfo.SetActive(false);
        }
    }

    public void CloseInfo()
    {
        CloseInfoNoTut();
        CheckTutorial();
    }

    /// <summary>
    /// Toggles a second box showing the equipped item that matches the stored slot's item type. It
    /// reads infoBox, so it expects ItemClicked to have created it.
    /// </summary>
    public void CompareInfo()
    {
        if (compareBox == null)
        {
            compareBox = Instantiate(infoBoxPrefab);
            compareBox.transform.SetParent(transform, false);
        }

        if (compareBox.IsShowing())
        {
            compareBox.HideItem();
            return;
        }

        RectTransform mainRectT = (RectTransform)infoBox.transform;
        RectTransform compRectT = (RectTransform)compareBox.transform;

        // Mirrors the main box. An equipment box with pivot (0, 0.5) at (0, 0) gets a compare box
        // with pivot (1, 0.5) at (0, 0), and a bag box at (-24, 0) gets one at (24, 0) with a left
        // pivot.
        compRectT.pivot = Vector2.one - mainRectT.pivot;
        compRectT.anchoredPosition = -mainRectT.anchoredPosition;

        PlayerBags bags = PlayerManager.bags;
        Item item = bags.BagItem(clickedBag, clickedIdx);
        EquipLocn equipType = EquipLocn.NONE;
        if (item != null && item.type != null)
        {
            equipType = item.type.locns;
        }
        // Any negative location falls back to the main hand so EquippedItem gets a concrete slot.
        if (equipType < 0)
        {
            equipType = EquipLocn.MAIN_HAND;
        }
        Item currItem = bags.EquippedItem(equipType);
        compareBox.ShowItem(currItem, equipType, currItem, null, null, ItemInfoBox.Mode.EquipCompare);
    }

    public void ItemStartDrag()
    {
        // hide item box, in case they want to drag an item onto currently viewed item
        CloseInfo();
    }

    public void ItemDragged(Vector2 slotIds)
    {
        // Both ids come packed in a Vector2, so they are cast from float before the bag and index
        // are split out.
        int fromIdx = (int)slotIds.x % PlayerBags.BAG_SIZE;
        int fromBag = (int)slotIds.x / PlayerBags.BAG_SIZE;
        int toIdx = (int)slotIds.y % PlayerBags.BAG_SIZE;
        int toBag = (int)slotIds.y / PlayerBags.BAG_SIZE;

        // a two-handed item dropped onto offhand implies mainhand target
        PlayerBags bags = PlayerManager.bags;
        if (toBag == 0 && toIdx == (int)EquipLocn.OFF_HAND)
        {
            Item fromItem = bags.BagItem(fromBag, fromIdx);
            if (fromItem.twoHanded)
            {
                toIdx = (int)EquipLocn.MAIN_HAND;
            }
        }

        // and dragging from offhand while a two-handed item is held implies mainhand source
        if (fromBag == 0 && fromIdx == (int)EquipLocn.OFF_HAND)
        {
            Item mainItem = bags.BagItem(0, (int)EquipLocn.MAIN_HAND);
            if (mainItem != null && mainItem.twoHanded)
            {
                fromIdx = (int)EquipLocn.MAIN_HAND;
            }
        }

        if (PlayerManager.MoveItem(fromBag, fromIdx, toBag, toIdx))
        {
            UpdateItems();
        }
    }

    /// <summary>
    /// Reached by message from InvTab, which is why it can stay private. The supplies panel is
    /// found as the parent of the first supply text.
    /// </summary>
    private void TabClicked(int tabId)
    {
        Transform supplies = suppliesText[0].transform.parent;
        if(tabId == SUPP_TAB)
        {
            viewSupplies = true;
            invSlotParent.gameObject.SetActive(false);
            supplies.gameObject.SetActive(true);
            UpdateInvTabs();
            if (TutorialSystem.IsReady(TutorialSystem.ID.EquipCoins))
            {
                GameManager.ts.Hide();
                TutorialSystem.SetDone(TutorialSystem.ID.EquipCoins);
                GameManager.SaveSoon();
            }
            return;
        }
        // Only the add-new tab can carry an id above numBags. Bags 1 and 2 cost coins and later
        // bags cost gems. For example, with numBags 2, clicking tab 3 prices BAG_COSTS[2] in gems.
        if(tabId != RUNE_TAB && tabId > PlayerManager.numBags)
        {
            int cost = PlayerBags.BAG_COSTS[tabId - 1];
            bool usingGems = tabId > 2;
            if((usingGems ? PlayerManager.gems : PlayerManager.coins) >= cost)
            {
                System.Text.StringBuilder query = new System.Text.StringBuilder();
                query.Append("Do you wish to pay ");
                if (usingGems)
                {
                    query.Append(Currency.Format(Currency.Id.gem, cost, "#330066"));
                }
                else
                {
                    query.Append(Currency.Format(Currency.Id.coin, cost));
                }
                query.Append("\nto add a new equipment bag?");
                MessageBoxController ask = GameManager.ShowMessage("Add New Bag", query.ToString());
                ask.SetMsgObj(gameObject);
                // Yes calls AddNewBag by name on this object, which charges again for bag numBags
                // + 1.
                ask.AddButton("Yes", "AddNewBag");
                ask.SetClose("No", null);
            }
            else
            {
                System.Text.StringBuilder msg = new System.Text.StringBuilder();
                msg.Append("Adding a new equipment bag\nwill cost ");
                if (usingGems)
                {
                    msg.Append(Currency.Format(Currency.Id.gem, cost, "#330066"));
                }
                else
                {
                    msg.Append(Currency.Format(Currency.Id.coin, cost));
                }
                GameManager.ShowMessage("Add New Bag", msg.ToString());
            }
            return;
        }

        // Re-clicking the bag already shown does nothing, unless the supplies panel is covering
        // it.
        if(viewSupplies || tabId != PlayerManager.viewBag)
        {
            viewSupplies = false;
            invSlotParent.gameObject.SetActive(true);
            supplies.gameObject.SetActive(false);
            PlayerManager.viewBag = tabId;
            UpdateInvTabs();
            UpdateItems();
        }
    }

    public void AddNewBag()
    {
        int bag = PlayerManager.numBags + 1;
        int cost = PlayerBags.BAG_COSTS[bag - 1];
        bool usingGems = bag > 2;

        // the cost was already checked, so no need to verify again
        if(usingGems)
        {
            // Saved right away with SaveNow, rather than SaveSoon, once the currency has been
            // spent.
            PlayerManager.gems -= cost;
        }
        else
        {
            PlayerManager.coins -= cost;
        }
        PlayerManager.numBags++;

        UpdateInvTabs();
        UpdateSupplies();
        GameManager.SaveNow();
    }

    public void ItemDraggedToTab(Vector2 slotAndTabIds)
    {
        int fromIdx = (int)slotAndTabIds.x % PlayerBags.BAG_SIZE;
        int fromBag = (int)slotAndTabIds.x / PlayerBags.BAG_SIZE;
        // Here y is a tab id, not a packed slot id, and it is used directly as the destination bag
        // number.
        int toBag = (int)slotAndTabIds.y;
        int toIdx = -1;

        if (toBag == fromBag)
        {
            // can't drag onto yourself
            return;
        }
        if (PlayerManager.MoveItem(fromBag, fromIdx, toBag, toIdx))
        {
            UpdateItems();
        }
    }

    private void UpdateInvTabs()
    {
        CloseInfoNoTut();
        // first point of consideration: the tab for a missing bag only shows the add new option, not a live link,
        // onto which an item can be dragged or clicked; technically the new bag doesn't exist yet
        for (int i = 1; i <= PlayerManager.numBags; i ++)
        {
            InvTab tab = invTabs[i - 1];
            tab.gameObject.SetActive(true);
            // A bag tab is drawn active only while the grid is visible, not the supplies panel.
            tab.SetTab(i, !viewSupplies && i == PlayerManager.viewBag ? InvTab.State.Active : InvTab.State.Passive);
        }
        if(PlayerManager.numBags < PlayerBags.MAX_ITEM_BAG)
        {
            // The add-new tab sits right after the last opened bag, and is the only tab whose
            // click can buy one.
            InvTab tab = invTabs[PlayerManager.numBags];
            tab.gameObject.SetActive(true);
            tab.SetTab(PlayerManager.numBags + 1, InvTab.State.AddNew);
        }
        // The rune tab appears only once the TowerSel scene is unlocked.
        if (!GameManager.SceneLocked("TowerSel"))
        {
            InvTab runeTab = invTabs[RUNE_TAB - 1];
            runeTab.gameObject.SetActive(true);
            runeTab.SetTab(RUNE_TAB, PlayerManager.viewBag == RUNE_TAB ? InvTab.State.ActRune : InvTab.State.PassRune);
        }
        InvTab supTab = invTabs[SUPP_TAB - 1];
        supTab.gameObject.SetActive(true);
        supTab.SetTab(SUPP_TAB, viewSupplies ? InvTab.State.ActSupp : InvTab.State.PassSupp);
    }

    private void UpdateItems()
    {
        PlayerBags bags = PlayerManager.bags;
        for (int i = 0; i < equipSlots.Length; i ++)
        {
            // Equipment slot i shows EquipLocn i + 1, and its slotId is that location value inside
            // bag 0.
            EquipLocn locn = (EquipLocn)(i + 1);
            equipSlots[i].slotId = (int)locn;
            Item item = bags.EquippedItem(locn);
            equipSlots[i].SetItem(item, locn);
            if(locn == EquipLocn.OFF_HAND && item == null)
            {
                item = bags.EquippedItem(EquipLocn.MAIN_HAND);
                if(item != null && item.twoHanded)
                {
                    // The off-hand slot mirrors a two-handed main-hand item, matching the
                    // redirects in ItemClicked and ItemDragged.
                    equipSlots[i].SetItem(item, locn);
                }
            }
        }
        int bagId = PlayerManager.viewBag;
        for (int i = 0; i < invSlots.Length; i ++)
        {
            // Bag slot ids are rewritten on every refresh, so a drag from the grid always names
            // the bag being viewed.
            invSlots[i].slotId = bagId * PlayerBags.BAG_SIZE + i;
            invSlots[i].SetItem(bags.BagItem(bagId, i));
        }
    }

    private void UpdateSupplies()
    {
        suppliesText[0].text = SupplyText(PlayerManager.coins, "gold coin");
        suppliesText[1].text = SupplyText(PlayerManager.gems, "premium gem");
        suppliesText[2].text = SupplyText(PlayerGuild.guildPoints, "guild point");
        for (int i = 0; i < PlayerManager.shards.Length; i ++)
        {
            // Shard lines start at entry 3, after coins, gems and guild points.
            suppliesText[i + 3].text = SupplyText(PlayerManager.shards[i], TreasureManager.shardNames[i].ToLower());
        }
        suppliesText[7].text = SupplyText(PlayerManager.keys, "chest key");
        suppliesText[8].text = SupplyText(PlayerManager.tickets, "event ticket");
        suppliesText[9].text = SupplyText(PlayerManager.dust, "rune dust");
    }

    private string SupplyText(long val, string name)
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append(FormatNum.Format(val)).Append(' ').Append(name);
        // Every value except exactly 1 gets a plural: 1 gives "gold coin", while 0 and 2 give
        // "gold coins".
        if (val != 1)
        {
            sb.Append("s");
        }
        return sb.ToString();
    }

    public void ShowPlayerStats()
    {
        CloseInfoNoTut();
        GameManager.ts.Hide();
        if (TutorialSystem.IsReady(TutorialSystem.ID.EquipPlayer))
        {
            TutorialSystem.SetDone(TutorialSystem.ID.EquipPlayer);
            GameManager.SaveSoon();
        }

        playerInfo.SetActive(true);
        PlayerGuild guild = PlayerGuild.current;
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append("In ").Append(guild.info.name).Append(" guild");
        sb.Append("\n• Level ").Append((int)guild.level).Append(' ').Append(guild.info.RankName((int)guild.rank));
        
        sb.Append("\n\n\n<i><color=#000099>Proficiencies:</color></i>");
        sb.Append(PlayerGuild.GetProfSummary());
        playerText1.text = sb.ToString();

        // Fills the bar by level progress. For example, 250 of 1000 xp gives a fill of 0.25.
        xpMask.fillAmount = guild.levelXp / (float)guild.nextXp;
        xpVal.text = FormatNum.Format(guild.levelXp) + " / " + FormatNum.Format(guild.nextXp);

        // The same builder is cleared and reused for the second text column.
        sb.Length = 0;
        sb.Append("<i><color=#000099>Main attributes:</color></i>");
        sb.Append(PlayerGuild.GetAttribSummary());
        sb.Append("\n\n<i><color=#000099>Combat stats:</color></i>");
        sb.Append(PlayerManager.GetCombatSummary());
        playerText2.text = sb.ToString();
    }

    public void CloseMenu()
    {
        if(HudController.inst != null)
        {
            HudController.inst.ResumeScene();
        }
        // Destroying the booth also removes the player model parented to it in Start.
        Destroy(booth.gameObject);
        Destroy(gameObject);
    }
}
