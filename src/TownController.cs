/*
 * Runs a side-scrolling town screen in which each building gets a screen-space button that opens
 * another scene. The static controls table is indexed by CtrlID and paired by index with the
 * controlItems building transforms. Start measures the camera limits, shows open or closed
 * building models and starts two coroutines. Update turns mouse drags and scroll-button requests
 * into clamped camera moves with inertia, then repositions the buttons and shows tutorial hints
 * once the camera settles. A pressed button explains its lock, loads its scene, or, for recharging
 * controls, opens a permit box that UpdateTimes keeps current until EnterScene spends a permit or
 * ticket.
 */
using System.Collections;
using System.Text;

using UnityEngine;
using UnityEngine.UI;

public class TownController : MonoBehaviour
{
    /// <summary>
    /// Casts such as (int)CtrlID.TownShop index controls directly, and controls[i] is paired with
    /// controlItems[i], so inserting a value shifts all three.
    /// </summary>
    public enum CtrlID      // MUST match order of 'controls' array below
    {   Campaign, GuildHall, TownShop, TrophyRoom, Library, Blacksmith, GoldMine, Labyrinth, RoyalDragons, TheTower
    };

    /// <summary>
    /// IsLocked interprets these: None never locks, Tutorial locks until the tutorial step is ready
    /// or done, Campaign defers to GameManager.SceneLocked.
    /// </summary>
    public enum LockType
    {   None, Tutorial, Campaign
    };

    /// <summary>
    /// Holds one town destination's fixed settings plus its runtime button.
    /// </summary>
    public class Control
    {
        public CtrlID id;
        public string label;
        public string scene;
        public LockType lockType;
        public int chargeSecs;      // 0 if no recharge
        public int maxCharges;
        public TutorialSystem.ID tutorial;
        /// <summary>
        /// Used as the angle of the tutorial arrow that points at this button.
        /// </summary>
        public int arrowDir;
        /// <summary>
        /// Completes the tutorial sentence "Click on ... to &lt;reason&gt;."
        /// </summary>
        public string reason;
        /// <summary>
        /// Stays null until UpdateButtons instantiates the prefab.
        /// </summary>
        public TownButton button;

        public Control (CtrlID id, string label, string scene, LockType lockType, int chargeHours, TutorialSystem.ID tutorial, int arrowDir, string reason)
        {
            this.id = id;
            this.label = label;
            this.scene = scene;
            this.lockType = lockType;
            this.chargeSecs = chargeHours * 3600;
            // Integer division caps the backlog at about 12 hours: Labyrinth's 2 hours gives 7200
            // seconds and 6 charges. A value of 0 gives no charges, so TownButtonPressed loads the
            // scene directly.
            this.maxCharges = (chargeHours > 0) ? 12 / chargeHours : 0;
            this.tutorial = tutorial;
            this.arrowDir = arrowDir;
            this.reason = reason;
            this.button = null;
        }

        /// <summary>
        /// Timestamp from which charges accrue, with count = (now - start) / chargeSecs. It is
        /// stored in PlayerManager so it persists. Other ids read 0 and ignore writes.
        /// </summary>
        public long chargeStartTime
        {   get
            {   switch (id)
                {
                    case CtrlID.Labyrinth:      return PlayerManager.labyrinthTime;
                    case CtrlID.RoyalDragons:   return PlayerManager.royalDragonsTime;
                    default:                    return 0;
                }
            }
            set
            {   switch (id)
                {
                    case CtrlID.Labyrinth:      PlayerManager.labyrinthTime = value;     break;
                    case CtrlID.RoyalDragons:   PlayerManager.royalDragonsTime = value;  break;
                    default:                                                        break;
                }
            }
        }
    };

    public static Control[] controls = new Control[]                  // must match order of labels above
    {
        new Control(CtrlID.Campaign,     "Campaign",     "CampSel",      LockType.None,      0, TutorialSystem.ID.Campaign,     0, "find some enemies to kill"),
        new Control(CtrlID.GuildHall,    "Guild Hall",   "GuildHall",    LockType.Tutorial,  0, TutorialSystem.ID.GuildHall,    0, "find out about guilds"),
        new Control(CtrlID.TownShop,     "Town Shop",    "TownShop",     LockType.Tutorial,  0, TutorialSystem.ID.TownShop,   135, "find new equipment to buy"),
        new Control(CtrlID.TrophyRoom,   "Trophy Room",  "TrophyRoom",   LockType.Tutorial,  0, TutorialSystem.ID.TrophyRoom, 180, "see your trophies"),
        new Control(CtrlID.Library,      "Library",      "TownLibrary",  LockType.Tutorial,  0, TutorialSystem.ID.Library,      0, "look up more information"),
        new Control(CtrlID.Blacksmith,   "Blacksmith",   "Blacksmith",   LockType.Campaign,  0, TutorialSystem.ID.Blacksmith, 180, "improve the quality of equipment"),
        new Control(CtrlID.GoldMine,     "Gold Mine",    "IdleMine",     LockType.Campaign,  0, TutorialSystem.ID.GoldMine,     0, "access the idle gold mining"),
        new Control(CtrlID.Labyrinth,    "Labyrinth",    "Labyrinth",    LockType.Campaign,  2, TutorialSystem.ID.Labyrinth,  180, "search for treasure chests"),
        new Control(CtrlID.RoyalDragons, "Royal Dragons","RoyalDragons", LockType.Campaign,  0, TutorialSystem.ID.RoyalDragons,  0, "fight the royal dragons"),
        new Control(CtrlID.TheTower,     "The Tower",    "TowerSel",     LockType.Campaign,  0, TutorialSystem.ID.TheTower,    0, "complete the tower floors"),
    };

    public Text levelText;
    public Text rankText;
    public Text coinsText;
    public Text gemsText;
    public Text pointsText;

    public GameObject leftScroll;
    public GameObject rightScroll;
    public RectTransform controlButtons;
    public TownButton buttonPrefab;

    /// <summary>
    /// Building roots in world space, matched to controls by index. The optional children "Open",
    /// "Closed", "Static" and "Label" are looked up by name.
    /// </summary>
    [HideInInspector] public Transform[] controlItems;
    public GameObject closeButton;

    private Canvas mainCanvas;

    /// <summary>
    /// Screen pixels a press must travel on either axis before it counts as a drag.
    /// </summary>
    private int dragThreshold;
    /// <summary>
    /// Zero means the current press is ignored because a side-bar menu was open when it began.
    /// </summary>
    private float mouseDownTime;
    private Vector3 mouseDownPos;
    private Vector3 cameraDragStart;
    private bool dragging;
    /// <summary>
    /// Camera velocity in world units per second, decaying after a fling or at the end of a button
    /// scroll.
    /// </summary>
    private float autoDragSpeed;

    /// <summary>
    /// Screen pixels per world unit along x at depth 30, used to turn pointer deltas into camera
    /// moves.
    /// </summary>
    private float pixelsPerMeter;
    private float minCameraX;
    private float maxCameraX;
    private const float SCROLL_SPEED = 100f;  // px/sec

    /// <summary>
    /// Remaining world-unit distance of a button-triggered scroll, signed by direction.
    /// </summary>
    private float scrollDist;    // amount to scroll when button clicked
    private const float DRAG_INERTIA = 5f;  // 1/sec

    private MessageBoxController entryMsgBox;
    private Control entryCtrl;
    private int entryCharges;

    /// <summary>
    /// Static, so the camera position is restored when the town scene loads again. Zero is treated
    /// as unset.
    /// </summary>
    private static float startCameraX = 0f;

    // Start is called before the first frame update

    void Start()
    {
        UIUtils.AdjustThreshold();
        mainCanvas = GetComponent<Canvas>();
        dragThreshold = 2 * UIUtils.GoodDragThreshold();

        // Projects two points 10 units apart to measure the horizontal scale of the screen.
        pixelsPerMeter = (Camera.main.WorldToScreenPoint(new Vector3(50f, 0f, 30f)).x -
                                    Camera.main.WorldToScreenPoint(new Vector3(40f, 0f, 30f)).x) / 10f;

        // Set camera movement bounds based on extremes of buildings

        for (int i = 0; i < controlItems.Length; ++i)
        {
            // Both bounds start at 0, which these tests treat as unset, so the first building
            // seeds them.
            float x = controlItems[i].position.x;
            if (minCameraX == 0f || x < minCameraX) minCameraX = x;
            if (maxCameraX == 0f || x > maxCameraX) maxCameraX = x;
        }
        // Pulls each bound inward by half a screen width in world units, less 15 units. At 1920 px
        // and 20 px per unit that is 48 - 15 = 33 units.
        minCameraX += Screen.width * 0.5f / pixelsPerMeter - 15f;
        maxCameraX -= Screen.width * 0.5f / pixelsPerMeter - 15f;
        // Grows with the aspect ratio: 16:9 gives 2 * (1.778 - 1) ≈ 1.56, and a square screen
        // gives 0.
        float extra = 2f * ((float)Screen.width / Screen.height - 1f);
        // Extends the left bound by a width-dependent amount of canvas pixels, converted to world
        // units.
        minCameraX -= 80f * extra * mainCanvas.scaleFactor / pixelsPerMeter / 2f;

        // MoveCameraX clamps this to the bounds just computed.
        MoveCameraX((startCameraX > 0) ? startCameraX : Camera.main.transform.position.x);

        // Show / hide open & closed buildings

        for (int i = 0; i < controls.Length; ++i)
        {
            bool closed = IsLocked(controls[i]);

            Transform openBuilding = controlItems[i].Find("Open");
            if (openBuilding != null) openBuilding.gameObject.SetActive(!closed);

            Transform closedBuilding = controlItems[i].Find("Closed");
            if (closedBuilding != null) closedBuilding.gameObject.SetActive(closed);
        }

        // UpdateButtons must run before CheckTutorial and UpdateTimes, because both dereference
        // ctrl.button.
        UpdateCoins();
        UpdateButtons();
        CheckTutorial();
        StartCoroutine(BatchItems());
        StartCoroutine(UpdateTimes());

        // Warn if bags full

        if (PlayerManager.bags.BagsFull(1, PlayerManager.numBags) && !IsLocked(controls[(int)CtrlID.TownShop]))
        {
            // Only offered while the town shop is unlocked. "Yes" calls EnterTownShop by name.
            string msg = "Your equipment bags are full. Do you want\nto go to the town shop to sell some items?";
            MessageBoxController box = GameManager.ShowMessage("Equipment Bags Full", msg);
            box.AddButton("Yes", "EnterTownShop");
            box.SetClose("No");
        }

        if (PlayerManager.bags.BagsFull(PlayerBags.RUNE_BAG, PlayerBags.RUNE_BAG))
        {
            string msg = "Your rune bag is full. Do you want to\ngo to the town shop to sell some runes?";
            MessageBoxController box = GameManager.ShowMessage("Rune Bag Full", msg);
            box.AddButton("Yes", "EnterTownShop");
            box.SetClose("No");
        }
    }

    // Update is called once per frame

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {   dragging = false;
            autoDragSpeed = 0f;
            // A press that starts while a side-bar menu is open leaves mouseDownTime at 0, so the
            // drag and release branches skip it.
            mouseDownTime = (GameManager.sideBar.activeMenu == null) ? Time.time : 0f;
            mouseDownPos = Input.mousePosition;
            cameraDragStart = Camera.main.transform.position;
        }

        else if (mouseDownTime > 0f && Input.GetMouseButton(0))     // dragging move
        {   Vector3 delta = Input.mousePosition - mouseDownPos;
            // Once the threshold is crossed, dragging stays true until the next press.
            if (Mathf.Abs(delta.x) > dragThreshold || Mathf.Abs(delta.y) > dragThreshold) dragging = true;
            if (dragging)
            {
                GameManager.ts.Hide();
                // Offsets from the camera position at press time, so the camera follows the
                // pointer without drift.
                MoveCameraX(cameraDragStart.x - delta.x / pixelsPerMeter);
                UpdateButtons();
            }
        }

        else if (mouseDownTime > 0f && Input.GetMouseButtonUp(0))    // dragging up
        {   Vector3 delta = Input.mousePosition - mouseDownPos;
            // dragging stays true after release, so TownButtonPressed ignores the click that ends
            // a drag. The fling speed is the average over the whole gesture: 300 px left in 0.5 s
            // at 20 px per unit gives +30 units per second.
            if (dragging)
            {   autoDragSpeed = -delta.x / (Time.time - mouseDownTime) / pixelsPerMeter;
            }
        }

        // Adjust camera movement (this is AFTER interpret input to avoid flickering)

        if (scrollDist != 0f)       // scrolling
        {   dragging = false;
            // Steps at SCROLL_SPEED units per second and never overshoots the remaining distance.
            float amount = Mathf.Sign(scrollDist) * Time.deltaTime * SCROLL_SPEED;
            if (Mathf.Abs(amount) > Mathf.Abs(scrollDist)) amount = scrollDist;
            scrollDist -= amount;
            if (MoveCameraX(Camera.main.transform.position.x + amount))
            {
                // Midway the fling is cleared. On the last step it hands over to inertia at full
                // scroll speed, so the move eases out.
                autoDragSpeed = (scrollDist != 0f) ? 0f : Mathf.Sign(amount) * SCROLL_SPEED;
            }
            else
            {
                scrollDist = 0;             // stop if at end of movement
                CheckTutorial();    // check tutorial now camera reached end of movement
            }
            UpdateButtons();
        }
        else if (autoDragSpeed != 0f)
        {   autoDragSpeed = Mathf.Lerp(autoDragSpeed, 0f, Time.deltaTime * DRAG_INERTIA);
            if (!MoveCameraX(Camera.main.transform.position.x + autoDragSpeed * Time.deltaTime) || Mathf.Abs(autoDragSpeed) < 1f)
            {   autoDragSpeed = 0f;
            }
            UpdateButtons();
            if (autoDragSpeed == 0f)
            {
                CheckTutorial();    // check tutorial now camera final destination
            }
        }
    }

    private void UpdateCoins()
    {
        PlayerGuild guild = PlayerGuild.current;
        levelText.text = guild.level.ToString();
        rankText.text = guild.info.RankName((int)guild.rank);
        coinsText.text = FormatNum.Format(PlayerManager.coins);
        gemsText.text = FormatNum.Format(PlayerManager.gems);
        pointsText.text = FormatNum.Format(PlayerGuild.guildPoints);
    }

    /// <summary>
    /// Shows at most one building hint per call, for the first unlocked control in table order
    /// whose tutorial step is ready. The side-bar and MainDone hints only run when no building hint
    /// was shown.
    /// </summary>
    private void CheckTutorial()
    {
        // Can't reveal tutorial buildings until camera end of movement
        // because button position is wrong while camera moving

        for (int i = 0; i < controls.Length; ++i)
        {
            Control ctrl = controls[i];
            if (!TutorialSystem.IsReady(ctrl.tutorial)) continue;
            if (IsLocked(ctrl)) continue;

            RectTransform box = ctrl.button.btnBox;
            StringBuilder sb = new StringBuilder();
            // Builds phrases such as "the 'Guild Hall' building", "the 'Campaign' label", "'The
            // Tower' building" and "the 'Royal Dragons'".
            if (ctrl.scene != "TowerSel") sb.Append("the ");
            sb.Append("'").Append(ctrl.label).Append("'");
            if (ctrl.scene == "CampSel")                sb.Append(" label");
            else if (ctrl.scene != "RoyalDragons")      sb.Append(" building");

            // When the button lies beyond a scroll arrow, the hint points at that arrow instead of
            // the off-screen button.
            if (box.position.x >= rightScroll.transform.position.x)
            {   GameManager.ts.Show(TutorialTextBox.Position.Middle, "Click the blue arrow button to scroll\n" + sb + " into view.")
                    .AddArrow(rightScroll.transform, false, -90);
            }
            else if (box.position.x <= leftScroll.transform.position.x)
            {   GameManager.ts.Show(TutorialTextBox.Position.Middle, "Click the blue arrow button to scroll\n" + sb + " into view.")
                    .AddArrow(leftScroll.transform, false, 90);
            }
            else
            {
                TutorialTextBox.Position pos = (ctrl.scene == "TownLibrary") ?
                            TutorialTextBox.Position.High : TutorialTextBox.Position.Middle;
                GameManager.ts.Show(pos, "Click on " + sb + "\nto " + ctrl.reason + ".")
                    .AddArrow(box, false, ctrl.arrowDir);
            }

            return;
        }

        if (TutorialSystem.IsReady(TutorialSystem.ID.OtherSideBar))
        {   GameManager.ts.Show(TutorialTextBox.Position.Middle, "Click the premium gem icon\nto get more premium gems.\n\nClick the crown icon\nto see the leaderboards.\n\nClick the cog wheel icon\nto alter your preferences.")
                .AddArrow(GameManager.sideBar.transform.Find("ShopButton"), true, 80)
                .AddArrow(GameManager.sideBar.transform.Find("LeaderButton"), true, 100)
                .AddArrow(GameManager.sideBar.transform.Find("SettingsButton"), true, 120);

            // Marked done as soon as it is shown. Building steps are not marked done here.
            TutorialSystem.SetDone(TutorialSystem.ID.OtherSideBar);
            GameManager.SaveSoon();
        }

        if (TutorialSystem.IsReady(TutorialSystem.ID.MainDone))
        {   Control ctrl = controls[(int)CtrlID.Campaign];
            GameManager.ts.Show(TutorialTextBox.Position.Middle, "You have completed the main tutorial!\n\nClick on the campaign to play more.", true)
                .AddArrow(ctrl.button.btnBox, false, ctrl.arrowDir);

            TutorialSystem.SetDone(TutorialSystem.ID.MainDone);
            GameManager.SaveSoon();
        }
    }

    // An event comes up to show some item purchase options

    public void ShowPurchaseMenu(bool showPoints)
    {
        // SendMessage asks the opened menu to show the Points purchase group.
        SideBarController sideBar = GameManager.sideBar;
        sideBar.ShowMenu((int)SideBarController.Menu.Purchase);
        if (showPoints)
        {   sideBar.activeMenu.gameObject.SendMessage("ShowItems", PurchaseManager.Grp.Points);
        }
    }

    // An event comes up from the side bar menu to say it closed

    public void SideBarMenuClose()
    {
        // A side-bar menu may have changed currency or tutorial state, so the header, buttons and
        // hints are refreshed.
        UpdateCoins();
        UpdateButtons();
        CheckTutorial();
    }

    // ============ internal methods ============

    private IEnumerator BatchItems()
    {
        // Static-batches one building per frame to spread the cost. The close button appears 2
        // seconds after the last one.
        for (int i = 0; i < controls.Length; ++i)
        {
            yield return null;            // spread out the processing
            Transform staticPart = controlItems[i].Find("Static");
            if (staticPart != null) StaticBatchingUtility.Combine(staticPart.gameObject);
        }

        yield return new WaitForSeconds(2f);    // allow time for all building animations to finish
        closeButton.SetActive(true);
    }

    /// <summary>
    /// Cached so the polling loop allocates no new wait objects.
    /// </summary>
    private static WaitForSeconds timeDisplayWait = new WaitForSeconds(0.2f);

    private IEnumerator UpdateTimes()
    {   long now = UnixTime.CurrentTimeSecs();

        // Refreshes once per wall-clock second, polling every 0.2 s until UnixTime.CurrentTimeSecs
        // advances.
        while (true)
        {
            for (int i = 0; i < controls.Length; ++i)
            {   Control ctrl = controls[i];
                if (ctrl.chargeSecs <= 0 || IsLocked(ctrl)) continue;

                // Seconds until one period after chargeStartTime. With start 1000, 7200-second
                // periods and now 5000, this is 3200. It goes negative once a charge is available.
                long time = ctrl.chargeStartTime + ctrl.chargeSecs - now;
                ctrl.button.ShowTime(time);
                // Keeps an open permit box's count and countdown current every second.
                if (entryMsgBox != null) CheckEntry(now);
            }

            long prev = now;
            while (now == prev)
            {   yield return timeDisplayWait;
                now = UnixTime.CurrentTimeSecs();
            }
        }
    }

    public void ScrollButton(bool right)
    {
        GameManager.ts.Hide();
        // Scrolls 70% of a screen width less 20 units, at least 1 unit. At 1920 px and 20 px per
        // unit that is 47.2 units.
        scrollDist = ((right) ? 1 : -1) * Mathf.Max(Screen.width * 0.7f / pixelsPerMeter - 20f, 1f);
    }

    /// <summary>
    /// Records the clamped position for the next visit. It returns true only when x was already
    /// within the bounds.
    /// </summary>
    private bool MoveCameraX(float x)           // returns false if camera can't move to x
    {   Vector3 pos = Camera.main.transform.position;
        pos.x = Mathf.Clamp(x, minCameraX, maxCameraX);
        Camera.main.transform.position = pos;
        startCameraX = pos.x;
        return pos.x == x;
    }

    private void UpdateButtons()
    {   float cameraX = Camera.main.transform.position.x;
        // A 0.1 tolerance hides each arrow once the camera sits at that bound.
        leftScroll.SetActive(cameraX > minCameraX + 0.1f);
        rightScroll.SetActive(cameraX < maxCameraX - 0.1f);

        for (int i = 0; i < controls.Length; ++i)
        {   Control ctrl = controls[i];
            if (ctrl.button == null)
            {   ctrl.button = Instantiate(buttonPrefab);
                ctrl.button.transform.SetParent(controlButtons, false);
                ctrl.button.Init(i, ctrl.label);
            }

            // Falls back to the building root when there is no "Label" child.
            Transform label = controlItems[i].Find("Label");
            if (label == null) label = controlItems[i].transform;
            // Dividing by scaleFactor converts screen pixels into canvas units for the button.
            Vector3 screenPos = Camera.main.WorldToScreenPoint(label.position) / mainCanvas.scaleFactor;

            ctrl.button.Move(screenPos, IsLocked(ctrl));
        }
    }

    private bool IsLocked(Control ctrl)
    {
        switch (ctrl.lockType)
        {
            case LockType.None:     return false;
            // The lock lifts when the step becomes ready, so the building opens as the tutorial
            // points at it.
            case LockType.Tutorial: return !TutorialSystem.IsDone(ctrl.tutorial) && !TutorialSystem.IsReady(ctrl.tutorial);
            case LockType.Campaign: return GameManager.SceneLocked(ctrl.scene);
            default:                return true;
        }
    }

    // This is called from the message box shown when the bags are full
    public void EnterTownShop()
    {
        TownButtonPressed((int)CtrlID.TownShop);
    }

    public void TownButtonPressed(int idx)
    {   if (dragging) return;

        Control ctrl = controls[idx];

        if (IsLocked(ctrl))
        {   StringBuilder msg = new StringBuilder();
            if (ctrl.lockType == LockType.Tutorial)
            {   msg.Append("This is revealed later in the tutorial.");
            }
            else    // LockType.Campaign
            {   msg.Append("This can be accessed after completing ");
                // A positive stage names STAGE_NAMES[stage - 1]; for example, stage 2 reads
                // STAGE_NAMES[1]. Otherwise a wave of the first stage is named.
                int stage = GameManager.SceneReqStage(ctrl.scene);
                if (stage > 0) msg.Append(GameManager.STAGE_NAMES[stage - 1]);
                else           msg.Append("wave ").Append(GameManager.SceneReqWave(ctrl.scene)).Append(" of ").Append(GameManager.STAGE_NAMES[0]);
                msg.Append(" in the Campaign.");
            }

            GameManager.ShowMessage(ctrl.label, msg.ToString());
            return;
        }

        // If entry charges are required, check whether enough are available

        if (ctrl.maxCharges > 0)
        {   entryCtrl = ctrl;
            long now = UnixTime.CurrentTimeSecs();
            CheckEntry(now);
            if (ctrl.id == CtrlID.Labyrinth && TutorialSystem.IsReady(TutorialSystem.ID.Labyrinth))
            {   GameManager.ts.Show(TutorialTextBox.Position.Middle, "Search around the labyrinth to\nfind chests within two minutes.\nLarge chests require keys.\n\nEntry permits are limited and\none is given every two hours.", true);
                TutorialSystem.SetDone(TutorialSystem.ID.Labyrinth);
                GameManager.SaveSoon();
            }
        }
        else            // no entry charges required
        {   GameManager.LoadScene(ctrl.scene, true);
        }
    }

    /// <summary>
    /// Creates or refreshes the permit box for entryCtrl. Its text is rebuilt only when the charge
    /// count changes, while the countdown updates on every call.
    /// </summary>
    private void CheckEntry(long now)
    {   // Calculate number of charges available and time to next one or -1 if no more charges

        long secsPerCharge = entryCtrl.chargeSecs;
        // With start = now - 15000 and 7200-second periods, charges = 2 and time = start + 21600 -
        // now = 6600. At or above maxCharges, the count is capped and time is set to -1.
        int charges = (int)((now - entryCtrl.chargeStartTime) / secsPerCharge);
        long time = entryCtrl.chargeStartTime + (charges + 1) * secsPerCharge - now;
        if (charges >= entryCtrl.maxCharges)
        {   charges = entryCtrl.maxCharges;
            time = -1;
        }

        // Create message box if it doesn't exist yet

        if (entryMsgBox == null)
        {   entryMsgBox = GameManager.ShowMessage(string.Empty, string.Empty);          // placeholder
            // -1 never equals a real count, so the first pass always writes the text.
            entryCharges = -1;      // make sure it gets updated
        }

        // Set message box text if it needs updating

        if (charges != entryCharges)
        {   entryCharges = charges;
            string name = "Labyrinth";

            StringBuilder msg = new StringBuilder();
            msg.Append("Entry permits: ").Append(entryCharges).Append('/').Append(entryCtrl.maxCharges);
            msg.Append("        \n\n");
            if (entryCharges > 0)           msg.Append("Use an entry permit to visit now?");
            else if ((int)PlayerManager.tickets > 0)
                msg.Append("No entry permits. Use an event ticket ").Append(Currency.Format(Currency.Id.ticket)).Append("?");
            else                            msg.Append("No entry permits. Try again later.");

            if (entryCharges > 0 || (int)PlayerManager.tickets > 0)
            {   if (entryMsgBox.NumButtons() == 1)
                {   entryMsgBox.SetMsgObj(gameObject);
                    entryMsgBox.AddButton("Yes", "EnterScene");
                    entryMsgBox.SetClose("No");
                }
            }

            entryMsgBox.SetMessage("Visit " + name, msg.ToString());
        }

        // Update countdown time
        entryMsgBox.ShowTime(time);
    }

    /// <summary>
    /// Reached from the permit box's "Yes" button; it spends a permit or ticket, saves, then loads
    /// entryCtrl.scene.
    /// </summary>
    public void EnterScene()
    {   long now = UnixTime.CurrentTimeSecs();
        if (entryCtrl.maxCharges > 0)
        {   // Use a charge to enter the labryinth, if one is available

            int charges = (int)((now - entryCtrl.chargeStartTime) / entryCtrl.chargeSecs);
            // At the cap, the start is reset so that maxCharges - 1 remain and accrual restarts
            // from there. For example, with 6 max and 7200 seconds, start = now - 36000, which
            // leaves 5. Otherwise one period is consumed, or a ticket when no charge is available.
            if (charges >= entryCtrl.maxCharges)    entryCtrl.chargeStartTime = now - (entryCtrl.maxCharges - 1) * entryCtrl.chargeSecs;
            else if (charges > 0)                   entryCtrl.chargeStartTime += entryCtrl.chargeSecs;
            else if ((int)PlayerManager.tickets > 0) PlayerManager.tickets--;

            // Saves the spent permit or ticket before the scene changes.
            GameManager.SaveNow();
        }

        GameManager.LoadScene(entryCtrl.scene, true);
    }

    public void ExitTown()
    {
        // Leaves the town by loading the "LoadGame" scene.
        GameManager.LoadScene("LoadGame", true);
    }
}
