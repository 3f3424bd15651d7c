/*
 * Runs a town shop scene where the camera turns about its vertical axis across a ring of shop
 * counters, and clicking a counter opens its buy or sell menu. Update turns a mouse drag into
 * camera rotation, which keeps coasting after release. A press that barely moves becomes a click
 * raycast instead. A pending scrollDist animates the camera toward a target angle and overrides
 * both. Clicking an unlocked counter sets shopNum, which the buy list, refresh timer and prices
 * all index. Buy and sell share one info box, and many steps finish through message-box buttons
 * that name the method to run next.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using System.Collections;
using TMPro;

public class TownShopController : MonoBehaviour
{
    // Public variables
    public GameObject leftScroll, rightScroll;
    /// <summary>
    /// Counter transforms, matched against a clicked collider's parent. Index n is the shop number
    /// and is gated by unlockStage[n].
    /// </summary>
    public Transform[] counters;
    public GameObject shopOption;
    public GameObject buyMenu;
    public TextMeshProUGUI buyInstr;
    public Text freeText;
    public GameObject buyTOC;
    /// <summary>
    /// Element 0 is the title-page ribbon and uses sprite index 0; the others use sprite index 1
    /// and are lit when their index equals the chosen group.
    /// </summary>
    public Image[] buyRibbons;
    public Sprite[] ribbonActive, ribbonPassive;
    /// <summary>
    /// UpdateBuyList parents buy slots 0-2 to the first list and slots 3-5 to the second.
    /// </summary>
    public RectTransform[] buyLists;
    public TownShopEntry buyEntryPrefab;
    public GameObject sellMenu;
    public Transform invSlotParent, invTabParent;
    public ItemSlot itemSlotPrefab;
    public InvTab invTabPrefab;
    public ItemInfoBox infoBoxPrefab;
    public GameObject coinBar;
    public Text coinText, gemsText;

    // Private variables
    private const float SCROLL_SPEED = 100f, DRAG_INERTIA = 5f, MAX_RAY_LENGTH = 20f;
    /// <summary>
    /// MAX_BUY_SLOTS is the number of entries per catalog page, and only the last one is priced in
    /// gems. RUNE_TAB is the bag id shown by the rune tab, held in invTabs[RUNE_TAB - 1].
    /// </summary>
    private const int MAX_BUY_SLOTS = 6, RUNE_TAB = 6;
    private static Color paidColor = new Color(0.4f, 0f, 0f);
    private static Color freeColor = new Color(0f, 0.4f, 0f);
    /// <summary>
    /// Completed campaign stages each counter needs. Counter 3 needs 4, so its closed message names
    /// STAGE_NAMES[3].
    /// </summary>
    private static int[] unlockStage = new int[] { 0, 1, 2, 4, 7 };
    /// <summary>
    /// Minutes after restocking before a counter's refresh becomes free, per counter.
    /// </summary>
    private static int[] refreshMins = new int[] { 5, 15, 30, 45, 60 };
    /// <summary>
    /// Gem cost of an early refresh per counter; counter 2 costs 40 gems, or nothing after 30
    /// minutes.
    /// </summary>
    private static int[] refreshGems = new int[] { 10, 25, 40, 50, 60 };
    private static WaitForSeconds refreshMonitorWait = new WaitForSeconds(1f);
    /// <summary>
    /// Static so the camera yaw outlives this scene and is restored by Start; TurnCameraY keeps it
    /// near -180..180.
    /// </summary>
    private static float cameraAngle = 0f;
    private int dragThreshold;
    private float mouseDownTime;
    private Vector3 mouseDownPos, cameraDragStart;
    private bool dragging;
    /// <summary>
    /// autoDragSpeed is the coasting speed in degrees per second after a drag is released.
    /// </summary>
    private float autoDragSpeed, pixelsPerDegree;
    /// <summary>
    /// Degrees still to turn in an animated scroll; while nonzero it cancels dragging and coasting.
    /// </summary>
    private float scrollDist;
    /// <summary>
    /// shopNum is -1 until a counter is clicked.
    /// </summary>
    private int rayMask, shopNum = -1;
    private bool freeRefresh;
    /// <summary>
    /// While this menu or message is active, a mouse press is neither dragged nor raycast.
    /// </summary>
    private GameObject activeMenu;
    private ItemSlot[] invSlots;
    private InvTab[] invTabs;
    /// <summary>
    /// Bag and index of the item whose sell info was last opened, read again by ActionInfo and
    /// SellItem.
    /// </summary>
    private int sellBag, sellIdx;
    private int buyGroup;
    private TownShopEntry[] buySlots;
    /// <summary>
    /// 1-based buy slot of the item last opened, matching TownShopEntry slot ids.
    /// </summary>
    private int buyIdx;
    private ItemInfoBox infoBox, compareBox;

    void Start()
    {
        // Doubling the drag threshold keeps small jitter during a click from being read as a drag.
        UIUtils.AdjustThreshold();
        this.dragThreshold = 2 * UIUtils.GoodDragThreshold();

        // Two points 2 units apart at depth 3 are projected, and that pixel span is treated as 30
        // degrees. Dividing a drag's pixel delta by pixelsPerDegree therefore gives degrees.
        Vector3 p1 = Camera.main.WorldToScreenPoint(new Vector3(1, 0, 3));
        Vector3 p2 = Camera.main.WorldToScreenPoint(new Vector3(-1, 0, 3));
        this.pixelsPerDegree = (p1.x - p2.x) / 30f;
        // Captured so TurnCameraY can keep the camera's pitch and roll.
        this.cameraDragStart = Camera.main.transform.rotation.eulerAngles;

        // Counters and doors are found by raycasting only against the Player layer.
        this.rayMask = LayerMask.GetMask(new string[] { "Player" });

        int stages = AchManager.DoneStages();
        int lastOpenIdx = 0;
        // Shows each counter's Open or Closed child by stage progress and remembers the last
        // unlocked counter as the scroll target.
        for (int n = 0; n < counters.Length; n++)
        {
            bool closed = stages < unlockStage[n];
            if (!closed) { lastOpenIdx = n; }
            Transform tf = counters[n].Find("Open");
            if (tf != null) { tf.gameObject.SetActive(!closed); }
            tf = counters[n].Find("Closed");
            if (tf != null) { tf.gameObject.SetActive(closed); }
        }
        // A saved yaw beyond 150 degrees either way is reset to face forward.
        if (Mathf.Abs(cameraAngle) > 150f) { cameraAngle = 0f; }
        this.TurnCameraY(cameraAngle);
        // Starts an animated turn from the restored yaw to the last open counter, taking the
        // shorter way round: a raw difference of 270 becomes -90.
        this.scrollDist = counters[lastOpenIdx].transform.eulerAngles.y - cameraAngle;
        if (this.scrollDist < -180f) { this.scrollDist += 360f; }
        if (this.scrollDist > 180f) { this.scrollDist -= 360f; }

        ShopManager.PrepareShops();
        CheckTutorial();
        StartCoroutine(MonitorFreeRefresh());
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            this.dragging = false;
            this.autoDragSpeed = 0f;
            this.mouseDownTime = Time.time;
            // Zeroing mouseDownTime disables both drag and click handling for this press while a
            // menu is open here or in the side bar.
            if (activeMenu != null && activeMenu.activeSelf) { this.mouseDownTime = 0f; }
            if (GameManager.sideBar.activeMenu != null) { this.mouseDownTime = 0f; }
            this.mouseDownPos = Input.mousePosition;
            this.cameraDragStart = Camera.main.transform.rotation.eulerAngles;
        }
        else if (this.mouseDownTime > 0f && Input.GetMouseButton(0))
        {
            Vector3 delta = Input.mousePosition - mouseDownPos;
            // Once movement passes the threshold on either axis, the press stays a drag until
            // release.
            if (Mathf.Abs(delta.x) > this.dragThreshold || Mathf.Abs(delta.y) > this.dragThreshold)
            {
                this.dragging = true;
            }
            if (this.dragging)
            {
                // Dragging right turns the camera left. 60 pixels at 12 pixels per degree
                // subtracts 5 degrees from the yaw at press time.
                float angle = this.cameraDragStart.y - delta.x / this.pixelsPerDegree;
                this.TurnCameraY(angle);
            }
        }
        else if (this.mouseDownTime > 0f && Input.GetMouseButtonUp(0))
        {
            Vector3 delta = Input.mousePosition - mouseDownPos;
            if (this.dragging)
            {
                // Coasting speed is the average over the whole press: 300 pixels left in 0.5 s at
                // 10 px/degree gives +60 degrees per second.
                this.autoDragSpeed = -delta.x / (Time.time - this.mouseDownTime) / this.pixelsPerDegree;
            }
            else
            {
                // A press that never became a drag is handled as a click on release.
                this.CheckClick();
            }
        }

        if (this.scrollDist != 0f)
        {
            this.dragging = false;
            this.autoDragSpeed = 0f;
            // Steps SCROLL_SPEED degrees per second toward the target and clamps the last step so
            // the turn lands exactly on it.
            float delta = Mathf.Sign(this.scrollDist) * Time.deltaTime * SCROLL_SPEED;
            if (Mathf.Abs(delta) > Mathf.Abs(this.scrollDist)) { delta = this.scrollDist; }
            this.scrollDist -= delta;
            this.TurnCameraY(Camera.main.transform.rotation.eulerAngles.y + delta);
        }
        else if (this.autoDragSpeed != 0f)
        {
            // Coasting decays each frame at a rate set by DRAG_INERTIA and stops outright below 1
            // degree per second.
            this.autoDragSpeed = Mathf.Lerp(this.autoDragSpeed, 0f, Time.deltaTime * DRAG_INERTIA);
            this.TurnCameraY(Camera.main.transform.rotation.eulerAngles.y + this.autoDragSpeed * Time.deltaTime);
            if (Mathf.Abs(this.autoDragSpeed) < 1f) { this.autoDragSpeed = 0f; }
        }
    }

    private void CheckTutorial()
    {
        // The counter hint shows only while the TownShop tutorial step is pending, and is shown
        // again whenever a menu closes.
        if (!TutorialSystem.IsReady(TutorialSystem.ID.TownShop)) { return; }
        GameManager.ts.Show(TutorialTextBox.Position.Low, "To buy items from the shop,\n" +
                "click on the shop merchant.");
    }

    /// <summary>
    /// When the side bar closes, the counter hint is shown again.
    /// </summary>
    public void SideBarMenuClose()
    {
        this.CheckTutorial();
    }

    public void ScrollButton(bool right)
    {
        float currAngle = Camera.main.transform.rotation.eulerAngles.y;
        // Rounds to a 60-degree step, biased so a step within 20 degrees is skipped. At 50
        // degrees, right gives 60*floor(70/60)+60 = 120 and left gives 60*floor(90/60)-60 = 0.
        float toAngle = right ? 60 * Mathf.Floor((currAngle + 20f) / 60f) + 60
                : 60 * Mathf.Floor((currAngle + 40f) / 60f) - 60;
        this.scrollDist = toAngle - currAngle;
    }

    private void TurnCameraY(float angle)
    {
        // Wraps the yaw by one 360-degree turn toward -180..180, then rebuilds the rotation with
        // the pitch and roll from cameraDragStart.
        cameraAngle = angle;
        if (cameraAngle < -180) { cameraAngle += 360f; }
        if (cameraAngle > 180f) { cameraAngle -= 360f; }
        Camera.main.transform.rotation = Quaternion.Euler(this.cameraDragStart.x, cameraAngle, this.cameraDragStart.z);
    }

    /// <summary>
    /// Raycasts from the click point, including trigger colliders, and acts on the hit's parent:
    /// DOORS leaves the scene, and a counter transform selects that shop.
    /// </summary>
    private void CheckClick()
    {
        Vector2 screenPt = Input.mousePosition;
        Ray ray = Camera.main.ScreenPointToRay(screenPt);
        RaycastHit hitInfo;
        if (!Physics.Raycast(ray, out hitInfo, MAX_RAY_LENGTH, rayMask,
                QueryTriggerInteraction.Collide))
        {
            return;
        }
        // A click that also lies over UI is ignored even if the ray hit something.
        if (UIUtils.MouseIsOverUI()) { return; }

        Transform hitTf = hitInfo.collider.transform;
        Transform parentTf = hitTf.parent;
        if (parentTf.name == "DOORS")
        {
            this.ExitShop();
            return;
        }

        // Linear search for the counter whose transform is the hit's parent; shopNum stays -1 when
        // none match.
        this.shopNum = -1;
        for (int i = 0; i < this.counters.Length && this.shopNum < 0; i++)
        {
            if (this.counters[i] == parentTf) { this.shopNum = i; }
        }
        if (this.shopNum >= 0)
        {
            int reqStages = unlockStage[this.shopNum];
            bool closed = reqStages > AchManager.DoneStages();
            if (closed)
            {
                StringBuilder sb = new StringBuilder();
                // Names the stage that unlocks the counter; a counter needing 4 stages shows
                // STAGE_NAMES[3].
                sb.Append("This counter is open after completing the ").Append(GameManager.STAGE_NAMES[reqStages - 1]).Append(" in the Campaign.");
                // Storing the message as activeMenu blocks drags and clicks while it is open.
                this.activeMenu = GameManager.ShowMessage("Counter Closed", sb.ToString()).gameObject;
            }
            else
            {
                GameManager.ts.Hide();
                this.shopOption.SetActive(true);
                this.activeMenu = this.shopOption;
            }
        }
    }

    /// <summary>
    /// Once per second, while the buy menu shows its title page, updates the free-refresh
    /// countdown. It loops until the coroutine stops with its object.
    /// </summary>
    private IEnumerator MonitorFreeRefresh()
    {
        while (true)
        {
            yield return refreshMonitorWait;
            if (this.buyMenu.activeSelf && this.buyGroup == 0)
            {
                this.UpdateFreeRefresh();
            }
        }
    }

    private void UpdateFreeRefresh()
    {
        long time = UnixTime.CurrentTimeSecs();
        // Seconds until a free refresh. Counter 1 (15 minutes) stocked 600 s ago leaves 900 - 600
        // = 300, and zero or less means free.
        long remain = 60 * refreshMins[this.shopNum] - (time - ShopManager.stockTime[this.shopNum]);
        this.freeRefresh = remain <= 0;
        if (this.freeRefresh)
        {
            this.freeText.text = "Refresh is Free";
            this.freeText.color = freeColor;
        }
        else
        {
            this.freeText.text = "Free in " + FormatNum.FormatSecs(remain, 0);
            this.freeText.color = paidColor;
        }
    }

    public void RefreshShop()
    {
        // Minutes left in the five-minute advert cooldown. Integer division floors the elapsed
        // minutes, so 90 s after the last advert leaves 5 - 1 = 4.
        long advertRemain = 5 - ((UnixTime.CurrentTimeSecs() - PlayerManager.shopAdTime) / 60);
        StringBuilder sb = new StringBuilder();
        if (this.freeRefresh) // refreshed for free
        {
            sb.Append("Do you wish to refresh the\nshop contents for free?");
        }
        else if (!AdManager.AllowRewardAd())
        {
            sb.Append("Do you wish to refresh the\nshop contents for ");
            sb.Append(Currency.Format(Currency.Id.gem, refreshGems[this.shopNum], "#330066"));
        }
        else if (advertRemain <= 0)
        {
            sb.Append("Do you wish to refresh the\nshop contents for ");
            sb.Append(Currency.Format(Currency.Id.gem, refreshGems[this.shopNum], "#330066"));
            sb.Append(" or\nby watching a complete advert?");
        }
        else
        {
            sb.Append("Refresh shop contents for ");
            sb.Append(Currency.Format(Currency.Id.gem, refreshGems[this.shopNum], "#330066"));
            sb.Append("?\n\nFor advert, try again in ");
            sb.Append(advertRemain);
            sb.Append(advertRemain == 1 ? " minute." : " minutes.");
        }
        MessageBoxController mb = GameManager.ShowMessage("Refresh Shop", sb.ToString());
        // The first button costs gems unless the refresh is free; RefreshShopOK decides which by
        // reading freeRefresh.
        mb.AddButton(this.freeRefresh ? "Yes" : "Gems", "RefreshShopOK");
        // The advert button appears under the same conditions as the third message branch:
        // cooldown over and reward ads allowed.
        if (!this.freeRefresh && advertRemain <= 0 && AdManager.AllowRewardAd())
        {
            mb.AddButton("Advert", "RefreshShopAdvert");
        }
        mb.SetClose("No");
    }

    public void RefreshShopAdvert()
    {
        // The advert cooldown starts when the advert is requested, before its result is known.
        PlayerManager.shopAdTime = UnixTime.CurrentTimeSecs();
        AdManager.ShowRewardAd("shop_refresh", this.gameObject);
    }

    /// <summary>
    /// Any result other than Skipped grants a free refresh through the same path as the gems
    /// button.
    /// </summary>
    public void RewardAdResult(AdManager.Result result)
    {
        if (result == AdManager.Result.Skipped)
        {
            GameManager.ShowMessage("Advert Skipped", "Skipped watching complete advert.");
            return;
        }
        this.freeRefresh = true;
        this.RefreshShopOK();
    }

    public void RefreshShopOK()
    {
        if (!this.freeRefresh) // refresh costs gems
        {
            // Gems are checked and taken only for a paid refresh; a free one skips straight to
            // restocking.
            if (PlayerManager.gems < refreshGems[this.shopNum])
            {
                GameManager.ShowMessage("Not Enough Gems", "You do not have enough\ngems to refresh the shop.");
                return;
            }
            PlayerManager.gems -= refreshGems[this.shopNum];
        }
        // Shop manager calls take the counter index plus one, here and in every GetBag call.
        ShopManager.RefreshShop(this.shopNum + 1);
        // Saves at once, because gems may have been spent and the stock has changed.
        GameManager.SaveNow();

        GameManager.sm.PlaySound(SoundManager.Sound.MoveItem);
        this.UpdateCoins();
        GameManager.ShowMessage("Shop Refreshed", "The shop contents\nhave been refreshed.");
    }

    // Buy Menu ====================================================================================

    public void ShowBuyMenu()
    {
        if (this.shopOption.activeSelf) { this.shopOption.SetActive(false); }

        // Opens on the title page, which also fills the instructions and the refresh countdown.
        this.RibbonClicked(0);
        UpdateCoins();

        this.buyMenu.SetActive(true);
        this.activeMenu = this.buyMenu;
        this.coinBar.SetActive(true);
    }

    /// <summary>
    /// Group 0 is the title page with instructions and a table of contents; groups above 0 show the
    /// two item lists for that group.
    /// </summary>
    public void RibbonClicked(int num)
    {
        this.buyGroup = num;
        // The title ribbon shows the active sprite whenever a group page is open, and the passive
        // one on the title page itself.
        this.buyRibbons[0].sprite = (num > 0) ? this.ribbonActive[0] : this.ribbonPassive[0];
        for (int i = 1; i < this.buyRibbons.Length; i++)
        {
            this.buyRibbons[i].sprite = (i == num) ? this.ribbonActive[1] : this.ribbonPassive[1];
        }

        this.buyInstr.gameObject.SetActive(this.buyGroup == 0);
        this.buyTOC.SetActive(this.buyGroup == 0);
        for (int i = 0; i < this.buyLists.Length; i++)
        {
            this.buyLists[i].gameObject.SetActive(this.buyGroup > 0);
        }
        if (this.buyGroup == 0)
        {
            this.buyInstr.text = "Select a page to see the available items to buy in that category.\n\n" +
                    "The colored ribbons on the side of the book can be used to change pages.\n\n" +
                    "This shop counter can be refreshed for free every " + refreshMins[this.shopNum] + " minutes, or earlier for " +
                    Currency.Format(Currency.Id.gem, refreshGems[this.shopNum], "#330066") + " or watching an advert.";
            this.UpdateFreeRefresh();
        }
        if (this.buyGroup > 0) { this.UpdateBuyList(); }

        // While the tutorial is pending, the title page points at one catalog section: index 3 for
        // Mage, Summoner and Archer guilds, 1 otherwise. Opening any group page completes the
        // step.
        if (TutorialSystem.IsReady(TutorialSystem.ID.TownShop))
        {
            if (num == 0)   // on title page
            {
                GuildInfo.Id guildId = PlayerGuild.current.info.id;
                int arrowIdx = (guildId == GuildInfo.Id.Mage || guildId == GuildInfo.Id.Summoner || guildId == GuildInfo.Id.Archer) ? 3 : 1;
                GameManager.ts.Show(TutorialTextBox.Position.Low, "Click the section or page ribbon\n" +
                        "to see the catalog page.")
                        .AddArrow(this.buyTOC.transform.GetChild(arrowIdx), true)
                        .AddArrow(this.buyRibbons[arrowIdx].transform, true, -40f);
            }
            else
            {
                GameManager.ts.Show(TutorialTextBox.Position.Low, "Click on an item entry\n" +
                        "to see the details.", true);
                TutorialSystem.SetDone(TutorialSystem.ID.TownShop);
                GameManager.SaveSoon();
            }

        }
    }

    /// <summary>
    /// Creates the six entries on first use, then refills them from the current shop group and
    /// hides slots whose item is null.
    /// </summary>
    private void UpdateBuyList()
    {
        this.CloseInfo();
        if (this.buySlots == null)
        {
            this.buySlots = new TownShopEntry[MAX_BUY_SLOTS];
            for (int i = 0; i < MAX_BUY_SLOTS; i++)
            {
                this.buySlots[i] = Instantiate<TownShopEntry>(this.buyEntryPrefab);
                // i*2/6 puts slots 0-2 in list 0 and slots 3-5 in list 1, with y at 130, 0 and
                // -130 down each column. Slot 4 lands in list 1 at y = 130*(1-1) = 0.
                this.buySlots[i].transform.SetParent(this.buyLists[i * 2 / MAX_BUY_SLOTS], false);
                ((RectTransform)this.buySlots[i].transform).anchoredPosition =
                        new Vector2(0, 130 * (1 - i % (MAX_BUY_SLOTS / 2)));
            }
        }

        // The returned bag must hold at least MAX_BUY_SLOTS entries.
        Item[] bag = ShopManager.GetBag(this.shopNum + 1, this.buyGroup);
        for (int i = 0; i < MAX_BUY_SLOTS; i++)
        {
            // Slot ids are 1-based, and ItemClicked stores them as buyIdx.
            int slotIdx = i + 1;
            bool exists = (bag[i] != null);
            // SetActive is called only when visibility actually changes.
            if (this.buySlots[i].gameObject.activeSelf != exists)
            {
                this.buySlots[i].gameObject.SetActive(exists);
            }
            if (exists)
            {
                this.buySlots[i].Init(slotIdx, bag[i], this.BuyWithGems(slotIdx));
            }
        }
    }

    private bool BuyWithGems(int idx)
    {
        // Only slot id 6, the last on each page, is bought with gems.
        return idx == MAX_BUY_SLOTS;
    }

    // Sell Menu ===================================================================================

    public void ShowSellMenu()
    {
        if (shopOption.activeSelf) { shopOption.SetActive(false); }

        // Builds the bag grid and tabs once. Six columns sit 70 px apart from x = -175 to 175, and
        // rows step down from y = 140; slot 7 sits at (-105, 70).
        if (this.invSlots == null)
        {
            this.invSlots = new ItemSlot[PlayerBags.BAG_SIZE];
            for (int iSlot = 0; iSlot < this.invSlots.Length; iSlot++)
            {
                this.invSlots[iSlot] = this.AddSlot(this.invSlotParent,
                        (iSlot % 6 * 2 - 5) * 35, (4 - (iSlot / 6 * 2)) * 35);
            }

            // Seven tabs 62 px apart, centered on zero.
            this.invTabs = new InvTab[7];
            for (int t = 0; t < this.invTabs.Length; t++)
            {
                this.invTabs[t] = this.AddTab((t % 7 - 3) * 62);
            }
        }
        this.UpdateInvTabs();
        this.UpdateInvItems();
        this.UpdateCoins();

        this.sellMenu.SetActive(true);
        this.activeMenu = this.sellMenu;
        this.coinBar.SetActive(true);
    }

    private ItemSlot AddSlot(Transform slotParent, int x, int y)
    {
        ItemSlot slot = Instantiate<ItemSlot>(this.itemSlotPrefab);
        slot.transform.SetParent(slotParent, false);
        ((RectTransform)slot.transform).anchoredPosition = new Vector2(x, y);
        return slot;
    }

    private InvTab AddTab(int x)
    {
        InvTab tab = Instantiate<InvTab>(this.invTabPrefab);
        tab.transform.SetParent(this.invTabParent, false);
        ((RectTransform)tab.transform).anchoredPosition = new Vector2(x, 0f);
        return tab;
    }

    private void UpdateInvTabs()
    {
        this.CloseInfo();
        // Tab t shows bag t, drawn active when it is the viewed bag.
        for (int t = 1; t <= PlayerManager.numBags; t++)
        {
            InvTab tab = this.invTabs[t - 1];
            tab.gameObject.SetActive(true);
            InvTab.State state = (t == PlayerManager.viewBag) ? InvTab.State.Active : InvTab.State.Passive;
            tab.SetTab(t, state);
        }
        // The rune tab appears only once the TowerSel scene is unlocked.
        if (!GameManager.SceneLocked("TowerSel"))
        {
            // rune tab
            InvTab tab = this.invTabs[RUNE_TAB - 1];
            tab.gameObject.SetActive(true);
            InvTab.State state = (PlayerManager.viewBag == RUNE_TAB) ? InvTab.State.ActRune : InvTab.State.PassRune;
            tab.SetTab(RUNE_TAB, state);
        }
    }

    private void UpdateInvItems()
    {
        this.CloseInfo();
        PlayerBags bags = PlayerManager.bags;
        int viewBag = PlayerManager.viewBag;
        for (int i = 0; i < this.invSlots.Length; i++)
        {
            // Each slot id encodes bag and index as bag*BAG_SIZE + i; ItemClicked decodes it by
            // division and remainder.
            this.invSlots[i].slotId = viewBag * PlayerBags.BAG_SIZE + i;
            this.invSlots[i].SetItem(bags.BagItem(viewBag, i), EquipLocn.NONE);
        }
    }

    private void UpdateCoins()
    {
        this.coinText.text = FormatNum.Format(PlayerManager.coins);
        this.gemsText.text = FormatNum.Format(PlayerManager.gems);
    }

    private void TabClicked(int tabId)
    {
        // Ignored unless the sell menu is open, or when the bag is already being viewed.
        if (!this.sellMenu.activeSelf) { return; }
        if (tabId == PlayerManager.viewBag) { return; }
        PlayerManager.viewBag = tabId;
        this.UpdateInvTabs();
        this.UpdateInvItems();
    }

    /// <summary>
    /// Buy ids are 1..6 from TownShopEntry; sell ids are bag*BAG_SIZE + index. Clicking the slot
    /// whose info is shown closes it, while any other slot opens info for its item.
    /// </summary>
    public void ItemClicked(int slotId)
    {
        // Buy Item
        if (this.buyMenu.activeSelf)
        {
            if (this.infoBox != null && this.infoBox.IsShowing() && slotId == this.buyIdx)
            {
                this.CloseInfo();
                return;
            }
            this.buyIdx = slotId; // slotId 1..6
            this.CloseInfo();

            if (this.infoBox == null)
            {
                this.infoBox = Instantiate<ItemInfoBox>(this.infoBoxPrefab);
                this.infoBox.transform.SetParent(this.transform, false);
            }
            RectTransform tf = (RectTransform)this.infoBox.transform;
            // Slots 1-3 pivot the box on its left edge 20 px right of the anchor; slots 4-6 pivot
            // it on its right edge 20 px left.
            int rightCol = (slotId - 1) / 3;
            tf.pivot = new Vector2(rightCol == 0 ? 0f : 1f, 0.5f);
            tf.anchoredPosition = new Vector2(rightCol == 0 ? 20f : -20f, 0f);

            Item[] bag = ShopManager.GetBag(this.shopNum + 1, this.buyGroup);
            Item item = bag[this.buyIdx - 1];
            EquipLocn locn = PlayerManager.PickEquipLocn(item);
            // An item with no equip location is compared with itself.
            Item comparison = locn != EquipLocn.NONE ? PlayerManager.bags.EquippedItem(locn)
                    : item;
            // compare with off-hand if 2-hands item
            Item comparison2 = item.twoHanded && locn == EquipLocn.MAIN_HAND
                    ? PlayerManager.bags.EquippedItem(EquipLocn.OFF_HAND) : null;
            ItemInfoBox.Mode mode = this.BuyWithGems(this.buyIdx) ? ItemInfoBox.Mode.BuyGems : ItemInfoBox.Mode.BuyCoin;
            this.infoBox.ShowItem(item, EquipLocn.NONE, comparison, comparison2, "Buy", mode);
        }

        // Sell Item
        if (this.sellMenu.activeSelf)
        {
            // Reverses the slot id encoding from UpdateInvItems.
            int bag = slotId / PlayerBags.BAG_SIZE;
            int idx = slotId % PlayerBags.BAG_SIZE;
            if (this.infoBox != null && this.infoBox.IsShowing() && bag == this.sellBag && idx == this.sellIdx)
            {
                this.CloseInfo();
                return;
            }
            this.sellBag = bag;
            this.sellIdx = idx;
            this.CloseInfo();

            PlayerBags bags = PlayerManager.bags;
            Item item = bags.BagItem(this.sellBag, this.sellIdx);
            if (item.type.grpId == ItemGrp.Id.Tome) // tomes cannot be sold
            {
                GameManager.ShowMessage("Tome", "Tomes cannot be sold");
                return;
            }

            if (this.infoBox == null)
            {
                this.infoBox = Instantiate<ItemInfoBox>(this.infoBoxPrefab);
                this.infoBox.transform.SetParent(this.transform, false);
            }
            RectTransform tf = (RectTransform)this.infoBox.transform;
            // Columns 0-2 of the six-wide grid pivot the box left, and columns 3-5 pivot it right.
            int rightCol = (idx % 6) / 3;
            tf.pivot = new Vector2(rightCol == 0 ? 0f : 1f, 0.5f);
            tf.anchoredPosition = new Vector2(rightCol == 0 ? 20f : -20f, 0f);

            EquipLocn locn = PlayerManager.PickEquipLocn(item);
            Item comparison = locn != EquipLocn.NONE ? PlayerManager.bags.EquippedItem(locn) : item;
            // compare with off-hand if 2-hands item
            Item comparison2 = item.twoHanded && locn == EquipLocn.MAIN_HAND
                    ? PlayerManager.bags.EquippedItem(EquipLocn.OFF_HAND) : null;
            this.infoBox.ShowItem(item, EquipLocn.NONE, comparison, comparison2, "Sell",
                    ItemInfoBox.Mode.SellCoin);
        }
    }

    // Buy or Sell button pressed
    public void ActionInfo()
    {
        // Sell Item
        if (this.sellMenu.activeSelf)
        {
            this.CloseInfo();
            // When the sell confirmation option is on, asks first, and Yes calls SellItem;
            // otherwise the item sells at once.
            if (GameManager.confirmations[(int)GameManager.ConfirmOption.SellItem])
            {
                Item item = PlayerManager.bags.BagItem(this.sellBag, this.sellIdx);
                // The quoted price uses one minus the ItemDiscount buff as its factor.
                float discount = 1f - AbilityInfo.CalcBuff(AbilityInfo.Buff.ItemDiscount);
                long price = item.GetPrice(discount, Item.PriceType.Sell);
                // Runes are quoted in dust, other items in coins.
                Currency.Id currency = item.IsRune() ? Currency.Id.dust : Currency.Id.coin;
                string colour = item.IsRune() ? "#003366" : null;

                MessageBoxController mb = GameManager.ShowMessage("Sell Item", "Sell " + item.GetFullName(false)
                        + "\nfor " + Currency.Format(currency, price, colour) + " ?");
                mb.AddButton("Yes", "SellItem");
                mb.SetClose("No");
                mb.SetAskOption(GameManager.ConfirmOption.SellItem);
            }
            else
            {
                this.SellItem();
            }
        }

        // Buy Item
        if (this.buyMenu.activeSelf)
        {
            this.CloseInfo();
            Item[] bag = ShopManager.GetBag(this.shopNum + 1, this.buyGroup);
            Item item = bag[this.buyIdx - 1];
            bool withGems = this.BuyWithGems(this.buyIdx);
            // The same PlayerManager.BuyItem call runs here with true and later in BuyItem with
            // false. A false result here is reported as lacking currency.
            if (PlayerManager.BuyItem(item, withGems, true))
            {
                if (GameManager.confirmations[(int)GameManager.ConfirmOption.BuyItem])
                {
                    float discount = 1f - AbilityInfo.CalcBuff(AbilityInfo.Buff.ItemDiscount);
                    // The gem price is used as is, with no discount.
                    long price = withGems ? item.gemPrice
                            : item.GetPrice(discount, Item.PriceType.Buy);
                    Currency.Id currency = withGems ? Currency.Id.gem : Currency.Id.coin;
                    string colour = withGems ? "#330066" : null;
                    MessageBoxController mb = GameManager.ShowMessage("Buy Item", "Buy " + item.GetFullName(false)
                            + "\nfor " + Currency.Format(currency, price, colour) + " ?");
                    mb.AddButton("Yes", "BuyItem");
                    mb.SetClose("No");
                    mb.SetAskOption(GameManager.ConfirmOption.BuyItem);
                }
                else
                {
                    this.BuyItem();
                }
            }
            else
            {
                GameManager.ShowMessage("Not Enough " + (withGems ? "Gems" : "Gold"), "You do not have enough\n"
                        + (withGems ? "gems" : "gold coins") + " to buy this item.");
            }
        }
    }

    public void SellItem()
    {
        // Runs directly or from the confirmation's Yes button, then refreshes the grid and
        // balances and updates quest progress.
        PlayerManager.SellItem(this.sellBag, this.sellIdx);
        this.UpdateInvItems();
        this.UpdateCoins();
        QuestManager.UpdateQuests(QuestManager.Type.SellItems);
    }

    public void BuyItem()
    {
        Item[] bag = ShopManager.GetBag(this.shopNum + 1, this.buyGroup);
        Item item = bag[this.buyIdx - 1];
        bool withGems = this.BuyWithGems(this.buyIdx);
        // The shop slot is cleared before buying and restored if the purchase fails, so on success
        // the entry vanishes from the page.
        bag[this.buyIdx - 1] = null;
        if (PlayerManager.BuyItem(item, withGems, false))
        {
            this.UpdateBuyList(); // blank slot
            this.UpdateCoins();
            MessageBoxController mb = GameManager.ShowMessage("Equip Item", "Do you wish to equip the\n"
                    + item.GetFullName(false) + " ?");
            // Yes runs EquipItem on the item just bought.
            mb.AddButton("Yes", "EquipItem");
            mb.SetClose("No");
        }
        else
        {
            bag[this.buyIdx - 1] = item; // put back
            GameManager.ShowMessage("Not Enough Space", "You do not have enough space in\n" +
                    "your equipment bags to buy this item.");
        }
    }

    public void EquipItem()
    {
        PlayerBags bags = PlayerManager.bags;
        // Relies on the purchase just made being the last item added to the bags.
        PlayerManager.MoveItem(bags.lastAddBag, bags.lastAddIdx, 0, -1);
    }

    public void CloseInfo()
    {
        if (this.infoBox != null && this.infoBox.IsShowing())
        {
            this.infoBox.HideItem();
        }
        if (this.compareBox != null && this.compareBox.IsShowing())
        {
            this.compareBox.HideItem();
        }
        // Also hides any tutorial text box.
        GameManager.ts.Hide();
    }

    /// <summary>
    /// Toggles a second box showing the equipped item in the viewed item's location; it reads
    /// infoBox's layout, so the main box must already exist.
    /// </summary>
    public void CompareInfo()
    {
        if (this.compareBox == null)
        {
            this.compareBox = Instantiate<ItemInfoBox>(this.infoBoxPrefab);
            this.compareBox.transform.SetParent(this.transform, false);
        }
        if (this.compareBox.IsShowing())
        {
            this.compareBox.HideItem();
            return;
        }

        RectTransform mainTf = (RectTransform)this.infoBox.transform;
        RectTransform cmpTf = (RectTransform)this.compareBox.transform;
        // Mirrors the main box's pivot and position so the two boxes sit on opposite sides.
        cmpTf.pivot = Vector2.one - mainTf.pivot;
        cmpTf.anchoredPosition = -mainTf.anchoredPosition;

        PlayerBags bags = PlayerManager.bags;
        EquipLocn locn = EquipLocn.NONE;
        if (this.buyMenu.activeSelf)
        {
            Item[] bag = ShopManager.GetBag(this.shopNum + 1, this.buyGroup);
            Item item = bag[this.buyIdx - 1];
            if (item != null && item.type != null) { locn = item.type.locns; }
        }
        if (this.sellMenu.activeSelf)
        {
            Item item = bags.BagItem(this.sellBag, this.sellIdx);
            if (item != null && item.type != null) { locn = item.type.locns; }
        }
        // Any negative location falls back to the main hand.
        if (locn < 0) { locn = EquipLocn.MAIN_HAND; } // allow compare on multiple locns by item type
        Item comparison = bags.EquippedItem(locn);
        this.compareBox.ShowItem(comparison, locn, comparison, null, null, ItemInfoBox.Mode.EquipCompare);
    }

    public void CloseMenu()
    {
        this.CloseInfo();
        // Also re-shows the counter hint if the tutorial step is still pending.
        if (this.activeMenu != null) { this.activeMenu.SetActive(false); }
        this.coinBar.SetActive(false);
        this.CheckTutorial();
    }

    public void ExitShop()
    {
        GameManager.LoadScene("MainTown", true);
    }
}
