/*
 * Runs a guild hall scene in which the camera turns in place or travels between node paths, and
 * clicks on hall objects open the guild, summary or shop menus or leave the scene. Update turns
 * mouse input into drags, fling inertia or clicks. AutoNav then moves the camera along a chosen
 * path or toward a target yaw, and ManualNav runs in any frame where AutoNav is not following a
 * path. The static zone table links each of four camera zones to guild facing angles, up-button
 * paths and routes to other zones, and CalcZone must refresh the zone before that table is read.
 * The guild menu keeps the chosen guild, action and costs in fields, so ShowStats must run before
 * PerformAction spends them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GuildHallController : MonoBehaviour
{
    /// <summary>
    /// Sentinel meaning no target yaw is pending. eulerAngles.y and the table angles are never
    /// negative, so -1 cannot clash with a real angle.
    /// </summary>
    private const float NO_AUTO_ANGLE = -1f;
    private const float SCROLL_SPEED = 100f;
    /// <summary>
    /// Decay rate for a released drag's speed, used as a Lerp factor per second in ManualNav.
    /// </summary>
    private const float DRAG_INERTIA = 5f;
    private const float MAX_RAY_LENGTH = 10f;
    /// <summary>
    /// Camera travel speed along path nodes in units per second, halved between nodes at different
    /// heights.
    /// </summary>
    private const float PATH_SPEED = 10f;
    /// <summary>
    /// Lerp factor per second for turning toward a path node; the final turn to autoAngle uses half
    /// of it.
    /// </summary>
    private const float PATH_TURN_SPEED = 10f;
    private const int MAX_ABILITY_SLOTS = 6;
    /// <summary>
    /// Number of joined guilds needed before the shop shows as open and its buy menu can be opened.
    /// </summary>
    private const int SHOP_JOIN_REQ = 5;

    /// <summary>
    /// One row of the zone table. rotAngles, rotPaths and rotGuilds are parallel arrays indexed by
    /// facing direction. rotPaths holds a 1-based index into paths (0 means no up path at that
    /// angle), and rotGuilds holds the guild number that GotoGuild searches for. zonePaths is
    /// indexed by target zone and gives the 1-based path that leads from this zone toward it.
    /// </summary>
    private class ZoneInfo
    {
        public float[] rotAngles;
        public int[] rotPaths;
        public int[] rotGuilds;
        public int[] zonePaths;

        public ZoneInfo(float[] rotAngles, int[] rotPaths, int[] rotGuilds, int[] zonePaths)
        {
            this.rotAngles = rotAngles;
            this.rotPaths = rotPaths;
            this.rotGuilds = rotGuilds;
            this.zonePaths = zonePaths;
        }   
    }

    public GameObject      leftScroll;
    public GameObject      rightScroll;
    public GameObject      upButton;
    /// <summary>
    /// Order must match GuildInfo.Id starting at 1, because CheckClick maps index i to Id i+1.
    /// </summary>
    public Transform[]     guilds;
    /// <summary>
    /// Indexed as paths[n-1] by the 1-based path numbers in the zone table; each path's children
    /// are the nodes visited in order.
    /// </summary>
    public Transform[]     paths;
    public Transform       guildShop;

    public RectTransform           summaryButton;
    public GameObject              summaryMenu;
    public RectTransform           summaryList;
    public GuildHallSummary        summaryPrefab;

    public GameObject      guildMenu;
    public GameObject      guildStats;
    public GameObject      guildTOC;
    public Image[]         ribbons;
    public Sprite[]        ribbonActive;
    public Sprite[]        ribbonPassive;
    public Text            guildPoints;
    public Image           guildIcon;
    public Text            guildTitle;
    public Text            statsText;
    public GameObject      xpBar;
    public Image           xpMask;
    public Text            xpVal;
    public Text            actionText;
    public GameObject      genInfo;
    public Text[]          genText;
    public Text            abilityHeading;
    public RectTransform[] abilityLists;
    public AbilityEntry    abilityPrefab;
    public AbilityInfoBox  infoBoxPrefab;

    public GameObject      buyMenu;
    public RectTransform   closeButton;

    /// <summary>
    /// Indexed by the zone number from CalcZone. Example: travelling from zone 0 to a guild in zone
    /// 3 reads zoneInfo[0].zonePaths[3], which is 3, so paths[2] is followed first. An entry for
    /// the camera's own zone is never read, because AutoNav cancels the trip when the zones match.
    /// </summary>
    static ZoneInfo[] zoneInfo = new ZoneInfo[]
    {
        new ZoneInfo
        (
            new float[] { 25, 80, 130, 180, 230, 300 },
            new int[]   { 0, 1,   0,   0,   0,   3   },
            new int[]   { 1, 0,   3,   0,   4,   0   },
            new int[]   { 0, 1, 3, 3 }
        ),
        new ZoneInfo
        (
            new float[] {   0,  60, 130, 180,  230, 270, 310 },
            new int[]   {   0,   0,   0,   0,    0,   2,   0 },
            new int[]   {   6,   7,   2,   0,    5,   0,  -1 },
            new int[]   {   2,   0,   2,   2 }
        ),
        new ZoneInfo
        (
            new float[] {  80, 130, 200, 260, 330 },
            new int[]   {   5,   0,   0,   0,   4 },
            new int[]   {   0,   9,   8,  10,   0 },
            new int[]   {   4,   4,   0,   5 }
        ),
        new ZoneInfo
        (
            new float[] {  50, 140, 220, 280, 340 },
            new int[]   {   0,   0,   0,   6,   0 },
            new int[]   {  13,  14,  12,   0,  11 },
            new int[]   {   6,   6,   6,   0 }
        )
    };

    /// <summary>
    /// Action offered by the guild menu button; ShowStats chooses it and PerformAction carries it
    /// out.
    /// </summary>
    private enum Action
    {
        None,
        Switch,
        Join,
        Promote,
    }

    private int      zone;
    /// <summary>
    /// Target zone for automatic travel, or -1 for none. AutoNav keeps choosing paths until
    /// CalcZone reports this zone.
    /// </summary>
    private int      autoZone = -1;
    private float    autoAngle = NO_AUTO_ANGLE;
    /// <summary>
    /// Pixel distance the pointer must move in x or y before a press counts as a drag rather than a
    /// click.
    /// </summary>
    private int      dragThreshold;
    /// <summary>
    /// Time of the current press. Setting it to 0 makes Update ignore the rest of that press.
    /// </summary>
    private float    mouseDownTime;

    private Vector3  mouseDownPos;
    private Vector3  cameraDragStart;
    private bool     dragging;
    /// <summary>
    /// Degrees per second left over from a released drag; ManualNav decays it.
    /// </summary>
    private float    autoDragSpeed;
    private float    pixelsPerDegree;
    /// <summary>
    /// Degrees of yaw still to turn after a scroll button press; a positive value raises the yaw.
    /// </summary>
    private float    scrollDist;
    private int      rayMask;
    /// <summary>
    /// Path being followed, or null. Its children are the nodes, and autoPathIdx is the node
    /// currently being approached.
    /// </summary>
    private Transform autoPath;
    private int      autoPathIdx;
    /// <summary>
    /// Path offered by the up button. UpdateUpButton sets it and ClickUpButton follows it.
    /// </summary>
    private Transform upPath;

    /// <summary>
    /// Last menu opened here. CloseMenu and DoChangeAbilities hide it, and while it is active a
    /// press starts no drag or click.
    /// </summary>
    private GameObject activeMenu;
    private GuildInfo.Id guildId;
    private Action       action;
    /// <summary>
    /// Computed in ShowStats and spent in PerformAction, so the amount charged is whatever the last
    /// stats refresh computed.
    /// </summary>
    private int          joinCost;
    private int          rankCost;
    private int          pageNum;
    /// <summary>
    /// Created on the first visit to an ability page and reused after that.
    /// </summary>
    private AbilityEntry[] abilitySlots;

    /// <summary>
    /// Level of the ability shown in the info box, so a second click on the same ability closes the
    /// box.
    /// </summary>
    private int              abilityLevel;
    private AbilityInfoBox   infoBox;

    void Start()
    {
        UIUtils.AdjustThreshold();
        dragThreshold = UIUtils.GoodDragThreshold() * 2;
        // Measures the screen distance between two points 2 units apart at depth 3 and divides it
        // by 30 to convert drag pixels into yaw degrees. For example, a 300-pixel span gives 10
        // pixels per degree.
        pixelsPerDegree = (Camera.main.WorldToScreenPoint(new Vector3(1f, 0f, 3f)).x - Camera.main.WorldToScreenPoint(new Vector3(-1f, 0f, 3f)).x) / 30;
        // TurnCameraY reuses the pitch and roll stored here and changes only the yaw.
        cameraDragStart = Camera.main.transform.rotation.eulerAngles;
        // Click raycasts hit only objects on the "Player" layer.
        rayMask = LayerMask.GetMask(new string[] { "Player" });

        CheckShopOpen();

        // Sets autoZone and autoAngle for the current guild, so during the first frames the camera
        // travels to that guild.
        GotoGuild((int)PlayerGuild.current.info.id);
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            dragging = false;
            autoDragSpeed = 0f;
            mouseDownTime = Time.time;
            // Zeroing mouseDownTime turns off both later branches for this press. Drags and clicks
            // are therefore ignored while a hall menu, a side bar menu or automatic travel is
            // active, and any one of these checks is enough.
            if (activeMenu != null && activeMenu.activeSelf)
            {
                mouseDownTime = 0;
            }
            if (GameManager.sideBar.activeMenu != null)
            {
                mouseDownTime = 0;
            }
            if (autoPath != null || autoAngle != NO_AUTO_ANGLE)
            {
                mouseDownTime = 0;
            }
            mouseDownPos = Input.mousePosition;
            // Each drag is measured from the yaw at the moment of the press.
            cameraDragStart = Camera.main.transform.rotation.eulerAngles;
        }
        else if (mouseDownTime > 0 && Input.GetMouseButton(0))
        {
            Vector3 delta = Input.mousePosition - mouseDownPos;
            // Once the threshold is passed on either axis, dragging stays true for the rest of the
            // press, even if the pointer moves back.
            if (Mathf.Abs(delta.x) > dragThreshold || Mathf.Abs(delta.y) > dragThreshold)
            {
                dragging = true;
            }
            if (dragging)
            {
                // Dragging right lowers the yaw. With 10 pixels per degree, a 200-pixel drag to
                // the right sets the yaw 20 degrees below the start yaw.
                TurnCameraY(cameraDragStart.y - delta.x / pixelsPerDegree);
                UpdateUpButton(true);
            }
        }
        else if (mouseDownTime > 0 && Input.GetMouseButtonUp(0))
        {
            Vector3 delta = Input.mousePosition - mouseDownPos;
            if (dragging)
            {
                // Fling speed is averaged over the whole press. For example, 300 pixels to the
                // right in 0.5 s at 10 pixels per degree gives -60 degrees per second, which
                // ManualNav then decays.
                autoDragSpeed = -delta.x / (Time.time - mouseDownTime) / pixelsPerDegree;
            } 
            else
            {
                // A release without a drag counts as a click on the scene.
                CheckClick();
            }
        }
        // AutoNav returns true only while following a path. During the final turn to autoAngle it
        // returns false, so ManualNav also runs in those frames.
        if (!AutoNav())
        {
            ManualNav();
        }
    }

    private bool AutoNav()
    {
        //Determine auto path
        if (autoPath == null && autoZone >= 0)
        {
            // Refreshes the zone from the camera position, so the route starts from where the
            // camera is now.
            CalcZone();
            if (autoZone == zone)
            {
                autoZone = -1;      //cancel auto zone change
            } 
            else 
            {
                ZoneInfo info = zoneInfo[zone];
                int pathNum = info.zonePaths[autoZone];  //path from current zone to target zone
                // Path numbers in the table are 1-based.
                autoPath = paths[pathNum - 1];
                autoPathIdx = 0;
            }
        }

        //auto path
        if (autoPath != null)
        {
            Vector3 from = Camera.main.transform.position;
            Vector3 to = autoPath.GetChild(autoPathIdx).transform.position;

            //turn to face path node
            Quaternion targetRot = Quaternion.LookRotation(to - from, Vector3.up);
            // A Lerp by 10 times deltaTime eases the turn toward the node. Only the yaw is
            // applied, because TurnCameraY keeps the stored pitch and roll.
            targetRot = Quaternion.Lerp(Camera.main.transform.rotation, targetRot, PATH_TURN_SPEED * Time.deltaTime);
            TurnCameraY(targetRot.eulerAngles.y);

            //move towards path node
            float pathSpeed = to.y != from.y ? PATH_SPEED / 2 : PATH_SPEED;
            // MoveTowards never overshoots and returns the node position exactly on the last step,
            // so the equality test below succeeds on arrival.
            Camera.main.transform.position = Vector3.MoveTowards(from, to, pathSpeed * Time.deltaTime);

            //advance to next path node
            if (Camera.main.transform.position == to)
            {
                // Updating the zone at each node keeps UpdateUpButton and ScrollButton reading the
                // zone the camera is actually in.
                CalcZone();
                autoPathIdx++;
                // The camera never travels to the last child. For a path with four children, it
                // visits nodes 0 to 2, and child 3 only sets the final facing.
                if (autoPathIdx >= autoPath.childCount - 1)
                {
                    //reached end of path
                    Vector3 lookAhead = autoPath.GetChild(autoPathIdx).transform.position;
                    // A target yaw already set, such as one from GotoGuild, takes priority over
                    // the path's own facing.
                    if (autoAngle == NO_AUTO_ANGLE)
                    {
                        autoAngle = Quaternion.LookRotation(lookAhead - to, Vector3.up).eulerAngles.y;
                    }
                    // Clearing the path lets the next frame choose the next leg if autoZone has
                    // not been reached yet.
                    autoPath = null;
                }
            }

            return true;    //handled
        }
        else if (autoAngle != NO_AUTO_ANGLE)
        {
            Quaternion targetRot = Quaternion.AngleAxis(autoAngle, Vector3.up);
            // Turns at half the path turn rate.
            targetRot = Quaternion.Lerp(Camera.main.transform.rotation, targetRot, PATH_TURN_SPEED * Time.deltaTime / 2);
            TurnCameraY(targetRot.eulerAngles.y);

            // Tests both ends of the 0–360 range, so a yaw of 359.5 against a target of 0 counts
            // as arrived.
            float delta = Mathf.Abs(Camera.main.transform.rotation.eulerAngles.y - autoAngle);
            if (delta < 1f || delta > 359f)
            {
                autoAngle = NO_AUTO_ANGLE;
                // Re-evaluates the up button at the new facing.
                UpdateUpButton(true);
            }
        }
        return false;
    }

    private void ManualNav()
    {
        // A pending scroll takes priority over fling inertia and cancels it.
        if (scrollDist != 0)
        {
            dragging = false;
            autoDragSpeed = 0f;
            // Turns at 100 degrees per second toward the remaining distance, clamped so it ends at
            // exactly zero. For example, 30 degrees left at 0.02-second frames turns 2 degrees per
            // frame for 15 frames.
            float scrollDelta = Mathf.Sign(scrollDist) * Time.deltaTime * SCROLL_SPEED;
            if (Mathf.Abs(scrollDelta) > Mathf.Abs(scrollDist))
            {
                scrollDelta = scrollDist;
            }
            scrollDist -= scrollDelta;
            TurnCameraY(Camera.main.transform.rotation.eulerAngles.y + scrollDelta);
            if (scrollDist == 0)
            {
                UpdateUpButton(true);
            }
        }
        else if (autoDragSpeed != 0f)
        {
            // Each frame keeps about 1 minus 5 times deltaTime of the speed. Below 1 degree per
            // second the speed snaps to zero and the up button is re-evaluated.
            autoDragSpeed = Mathf.Lerp(autoDragSpeed, 0f, Time.deltaTime * DRAG_INERTIA);
            TurnCameraY(Camera.main.transform.rotation.eulerAngles.y + autoDragSpeed * Time.deltaTime);
            if (Mathf.Abs(autoDragSpeed) < 1f)
            {
                autoDragSpeed = 0f;
            }
            if (autoDragSpeed == 0f)
            {
                UpdateUpButton(true);
            }
        }
    }

    /// <summary>
    /// A y of at least 3 adds 2 and an x of at least 10 adds 1. For example, position (12, 4, 0) is
    /// zone 3 and (2, 0, 5) is zone 0.
    /// </summary>
    private void CalcZone()
    {
        Vector3 pos = Camera.main.transform.position;
        this.zone = (pos.y >= 3) ? 2 : 0;
        this.zone += (pos.x >= 10) ? 1 : 0;
    }

    /// <summary>
    /// Closes any menu and sets the travel target to the first zone and angle whose rotGuilds entry
    /// equals guildNum. If none matches, nothing changes. The movement itself happens in later
    /// AutoNav frames.
    /// </summary>
    public void GotoGuild(int guildNum)
    {
        CloseMenu();
        for (int zoneNum = 0; zoneNum < zoneInfo.Length; zoneNum++)
        {
            ZoneInfo info = zoneInfo[zoneNum];
            for (int angIdx = 0; angIdx < info.rotGuilds.Length; angIdx++)
            {
                if (info.rotGuilds[angIdx] == guildNum)
                {
                    autoZone = zoneNum;
                    autoAngle = info.rotAngles[angIdx];
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Shows the first pending tutorial hint in a fixed order. The GuildHall step is marked done
    /// here instead of hinted once two guilds have been joined.
    /// </summary>
    private void CheckTutorial()
    {
        if (TutorialSystem.IsReady(TutorialSystem.ID.GuildMaster))
        {
            GameManager.ts.Show(TutorialTextBox.Position.Low, "To see the guild details,\nclick on the guild master.");
        }
        else if (TutorialSystem.IsReady(TutorialSystem.ID.GuildSummary))
        {
            GameManager.ts.Show(TutorialTextBox.Position.Low, "To see a summary of the guilds,\nclick on the Guild Summary button.").AddArrow(summaryButton, false, 180);
        }
        else if (TutorialSystem.IsReady(TutorialSystem.ID.GuildHall))
        {
            if (PlayerGuild.JoinCount() >= 2)
            {
                TutorialSystem.SetDone(TutorialSystem.ID.GuildHall);
                GameManager.SaveSoon();
                GameManager.sideBar.CheckTutorial();
            }
            else
            {
                GameManager.ts.Show(TutorialTextBox.Position.Low, "To join a different available guild,\nfind and click on its guild master,\nthen click the join button.");
            }
        }
        else if (TutorialSystem.IsReady(TutorialSystem.ID.TownShop))
        {
            GameManager.ts.Show(TutorialTextBox.Position.Middle, "To exit the guild hall,\nclick the exit button.").AddArrow(closeButton, false, -45);
        }
    }

    public void SideBarMenuClose()
    {
        // Lets a pending hint reappear once the side bar menu closes.
        CheckTutorial();
    }

    /// <summary>
    /// Sets scrollDist to reach the nearest guild angle in the current zone that lies at least 20
    /// degrees away in the chosen direction, so the guild currently faced is skipped.
    /// </summary>
    public void ScrollButton(bool right)
    {
        // Hides the up button while scrolling; ManualNav re-evaluates it when the scroll ends.
        UpdateUpButton(false);
        float rot = Camera.main.transform.rotation.eulerAngles.y;
        float[] zoneRotAngles = zoneInfo[zone].rotAngles;
        float guildAng = right ? rot + 20 : rot - 20;
        float nearGuildAngDelta = 360f;
        for (int i = 0; i < zoneRotAngles.Length; i++)
        {
            float delta = zoneRotAngles[i] - guildAng;
            // C# % keeps the sign of the dividend, so right offsets are zero or positive and left
            // offsets are zero or negative. For example, at yaw 100 in zone 0, right tests from
            // 120 and finds offset 10 (angle 130), giving scrollDist 30. Left tests from 80 and
            // finds offset 0, giving -20.
            delta = right ? (delta + 360f) % 360f : (delta - 360f) % 360f;
            if (Mathf.Abs(delta) < Mathf.Abs(nearGuildAngDelta))
            {
                nearGuildAngDelta = delta;
            }
        }
        scrollDist = guildAng - rot + nearGuildAngDelta;
    }

    void TurnCameraY(float angle)
    {
        // Rebuilds the rotation from the stored pitch and roll with the new yaw.
        Camera.main.transform.rotation = Quaternion.Euler(cameraDragStart.x, angle, cameraDragStart.z);
    }

    public void ClickUpButton()
    {
        // Follows the offered up path from its first node. autoZone is left as it is.
        autoPath = upPath;
        autoPathIdx = 0;
        UpdateUpButton(false);
    }
    
    /// <summary>
    /// With allow, offers the path of any table direction within 20 degrees of the current yaw in
    /// the current zone; if several match, the last one wins. Without allow, it hides the button.
    /// SetActive is called only when the visibility changes.
    /// </summary>
    private void UpdateUpButton(bool allow)
    {
        upPath = null;
        if (allow)
        {
            float camang = Camera.main.transform.rotation.eulerAngles.y;
            float[] zoneRotAngles = zoneInfo[zone].rotAngles;
            int[] zoneRotPaths = zoneInfo[zone].rotPaths;
            for (int i = 0; i < zoneRotPaths.Length; i++)
            {
                int pathNum = zoneRotPaths[i];
                if (pathNum == 0)
                {
                    continue;
                }
                if (Mathf.Abs(camang - zoneRotAngles[i]) < 20)
                {
                    upPath = paths[pathNum - 1];
                }
            }
        }
        bool setActive = upPath != null;
        if (upButton.activeSelf != setActive)
        {
            upButton.SetActive(setActive);
        }
    }

    private void CheckClick()
    {
        Vector2 pos = Input.mousePosition;
        Ray ray = Camera.main.ScreenPointToRay(pos);
        RaycastHit hit;
        // Casts up to 10 units against the Player layer, including trigger colliders.
        if (!Physics.Raycast(ray, out hit, MAX_RAY_LENGTH, rayMask, QueryTriggerInteraction.Collide))
        {
            return;
        }
        //check on same level
        if (Mathf.FloorToInt(hit.collider.transform.position.y / 3f) != Mathf.FloorToInt(Camera.main.transform.position.y / 3f))
        {
            return;
        }
        if (UIUtils.MouseIsOverUI())
        {
            return;
        }
        // The name of the hit collider's parent decides the action, so the DOORS, PATHS and SHOP
        // names in the scene hierarchy must stay as they are.
        Transform parent = hit.collider.transform.parent;
        if (parent.name == "DOORS")
        {
            ExitHall();
        }
        else if (parent.name == "PATHS")
        {
            // The clicked path object itself becomes the route, and its children are the nodes.
            autoPath = hit.collider.transform;
            autoPathIdx = 0;
            UpdateUpButton(false);
        }
        else if (parent.name == "SHOP")
        {
            ShowShop();
        }
        else
        {
            int idx = -1;
            for (int i = 0; i < guilds.Length && idx < 0; i++)
            {
                if (guilds[i] == parent)
                {
                    idx = i;
                }
            }
            if (idx >= 0)
            {
                // Index 0 in guilds is Id 1.
                guildId = (GuildInfo.Id)(idx + 1);
                ShowGuildMenu();
            }
        }
    }

    public void ShowGuildMenu()
    {
        GameManager.ts.Hide();

        GuildInfo info = GuildInfo.GetInfo(guildId);
        // The sprite list is 0-based while guild ids start at 1.
        guildIcon.sprite = GameManager.pm.guildSprites[(int)guildId - 1];
        guildTitle.text = info.name + " Guild";

        // Every open starts on the stats page.
        RibbonClicked(0);
        UpdateGuildPoints();
        guildMenu.SetActive(true);
        activeMenu = guildMenu;

        if (TutorialSystem.IsReady(TutorialSystem.ID.GuildMaster))
        {
            // On the first visit, tops up guild points to the cost of a first join, then marks the
            // step done and saves at once.
            int joinCost = GuildInfo.JoinCost(1);
            if (PlayerGuild.guildPoints < joinCost)
            {
                PlayerGuild.guildPoints = joinCost;
                GameManager.ts.Show(TutorialTextBox.Position.Middle, "You have been given a starting\nbonus of " + joinCost + " guild points.", true);
                UpdateGuildPoints();
            }
            TutorialSystem.SetDone(TutorialSystem.ID.GuildMaster);
            GameManager.SaveNow();
        }
    }

    private void UpdateGuildPoints()
    {
        guildPoints.text = FormatNum.Format(PlayerGuild.guildPoints);
    }

    public void ShowSummary()
    {
        GameManager.ts.Hide();

        summaryMenu.SetActive(true);
        activeMenu = summaryMenu;
        // Reuses existing rows under summaryList and creates more only when there are fewer rows
        // than guilds. Row i shows guild Id i+1.
        for (int i = 0; i < PlayerGuild.allGuilds.Length; i++)
        {
            GuildHallSummary summary = null;
            if (i < summaryList.childCount)
            {
                summary = summaryList.GetChild(i).GetComponent<GuildHallSummary>();
            }
            else
            {
                summary = Instantiate(summaryPrefab);
                summary.transform.SetParent(summaryList, false);
            }
            summary.Init((GuildInfo.Id)(i + 1));
        }

        if (TutorialSystem.IsReady(TutorialSystem.ID.GuildSummary))
        {
            GameManager.ts.Show(TutorialTextBox.Position.Low, "You are currently active in\nthe " + PlayerGuild.current.info.name + " guild.\n\nClick on any guild in the list\nto go to that particular guild.");
            TutorialSystem.SetDone(TutorialSystem.ID.GuildSummary);
            GameManager.SaveSoon();
        }
    }

    public void RibbonClicked(int num)
    {
        // Pages: 0 is stats with contents, 1 is general info, 2 is active abilities, 3 is passive
        // abilities. Any open ability box is closed first.
        pageNum = num;
        CloseInfo();

        // The first ribbon uses sprite pair 0 and shows its active sprite whenever a page other
        // than 0 is chosen; the other ribbons use pair 1.
        ribbons[0].sprite = num > 0 ? ribbonActive[0] : ribbonPassive[0];
        for (int i = 1; i < ribbons.Length; i++)
        {
            ribbons[i].sprite = i == num ? ribbonActive[1] : ribbonPassive[1];
        }
        guildStats.SetActive(pageNum == 0);
        guildTOC.SetActive(pageNum == 0);
        genInfo.SetActive(pageNum == 1);
        bool showAbilities = pageNum == 2 || pageNum == 3;
        for (int i = 0; i < abilityLists.Length; i++)
        {
            abilityLists[i].gameObject.SetActive(showAbilities);
        }
        switch (pageNum)
        {
            case 0:
                ShowStats();
                break;
            case 1:
                ShowGenInfo();
                break;
            case 2:
                UpdateAbilities(false);
                break;
            case 3:
                UpdateAbilities(true);
                break;
        }
    }

    private void ShowStats()
    {
        // Builds the rich-text stats. Members see their level, rank, XP and promotion cost;
        // non-members see requirements and join cost. Either way the menu action is set.
        PlayerGuild guild = PlayerGuild.GetGuild(guildId);

        bool reqMet = true;
        System.Text.StringBuilder str = new System.Text.StringBuilder();
        if (guild.level > 0)
        {
            str.Append("<i><color=#000099>Membership:</color></i>");
            str.Append("\n• Level in guild: ").Append(guild.level);
            str.Append("\n\n\n• Rank: ").Append(guild.info.RankName(guild.rank));
            xpBar.SetActive(true);
            xpMask.fillAmount = (float)guild.levelXp / (float)guild.nextXp;
            xpVal.text = FormatNum.Format(guild.levelXp) + " / " + FormatNum.Format(guild.nextXp);
            // The next rank opens at rank times 30, so rank 2 needs level 60. At MAX_RANK the
            // value is 0, which hides the promotion line.
            int nextRankLevel = guild.rank < GuildInfo.MAX_RANK ? (guild.rank * 30) : 0;
            // The guild-point buff reduces the cost before rounding. A cost of 1000 with a 0.2
            // buff becomes 800.
            rankCost = Mathf.RoundToInt(guild.info.RankCost(guild.rank) * (1f - AbilityInfo.CalcBuff(AbilityInfo.Buff.LessGuildPoints)));
            if (nextRankLevel > 0)
            {
                if (guild.level < nextRankLevel)
                {
                    str.Append("\n<color=#660000>Next rank is available at level\u00A0").Append(nextRankLevel).Append(" and will cost " + FormatNum.Format(rankCost) + "\u00A0guild points</color>");
                }
                else
                {
                    str.Append("\n<color=").Append(PlayerGuild.guildPoints < rankCost ? "#660000" : "#663300").Append(">Next rank costs " + FormatNum.Format(rankCost) + "\u00A0guild points</color>");
                }
            }
            // A member guild that is not the current one offers Switch. Promote appears only when
            // the level and the points are both enough.
            if (guild != PlayerGuild.current)
            {
                ShowAction(Action.Switch, "Switch");
            }
            else if (nextRankLevel == 0 || guild.level < nextRankLevel || PlayerGuild.guildPoints < rankCost)
            {
                ShowAction(Action.None, null);
            }
            else
            {
                ShowAction(Action.Promote, "Promote");
            }
        }
        else
        {
            str.Append("<i><color=#000099>Requirements:</color></i>");
            xpBar.SetActive(false);
            GuildInfo.Id[] requires = guild.info.requires;
            if (requires != null)
            {
                // The first pass decides reqMet. The second pass lists every requirement, coloured
                // by whether it is met.
                for (int i = 0; i < requires.Length; i++)
                {
                    PlayerGuild req = PlayerGuild.GetGuild(requires[i]);
                    int reqRank = guild.info.ReqRank(req.info);
                    if (req.rank < reqRank)
                    {
                        reqMet = false;
                    }
                }
                if (!reqMet)
                {
                    for (int i = 0; i < requires.Length; i++)
                    {
                        PlayerGuild req = PlayerGuild.GetGuild(requires[i]);
                        int reqRank = guild.info.ReqRank(req.info);
                        str.Append("\n• <color=").Append(req.rank < reqRank ? "#660000" : "#006600").Append(">Rank ").Append(req.info.RankName(reqRank));
                        if (reqRank != 4)
                        {
                            str.Append(" in\n     ").Append(req.info.name).Append(" guild");
                        }
                        str.Append("</color>");
                    }
                }
                else
                {
                    str.Append("\n• <color=#006600>All requirements met</color>");
                }
            }
            else
            {
                str.Append("\n• <color=#006600>No special requirements</color>");
            }
            // The join cost depends on how many guilds have already been joined and is reduced by
            // the same buff.
            joinCost = Mathf.RoundToInt(GuildInfo.JoinCost(PlayerGuild.JoinCount()) * (1f - AbilityInfo.CalcBuff(AbilityInfo.Buff.LessGuildPoints)));
            str.Append("\n<color=").Append(PlayerGuild.guildPoints < joinCost ? "#660000" : "#663300").Append(">Join costs ").Append(FormatNum.Format(joinCost)).Append(" guild points</color>");
            if (reqMet && PlayerGuild.guildPoints >= joinCost)
            {
                ShowAction(Action.Join, "Join");
            }
            else
            {
                ShowAction(Action.None, null);
            }
        }

        // Member stats are hidden for guilds above Expert tier until their requirements are met.
        if (reqMet || guild.info.tier <= GuildInfo.Tier.Expert)
        {
            str.Append("\n\n<i><color=#000099>Member stats:</color></i>");
            PlayerAttribs bonus = new PlayerAttribs();
            bonus.Add(guild.attribs).Subtract(guild.guildAttribs);
            str.Append("\n• Strength: ").Append(guild.guildAttribs.strength).Append(" (+").Append(bonus.strength).Append(")");
            str.Append("\n• Agility: ").Append(guild.guildAttribs.agility).Append(" (+").Append(bonus.agility).Append(")");
            str.Append("\n• Intelligence: ").Append(guild.guildAttribs.intell).Append(" (+").Append(bonus.intell).Append(")");
            str.Append("\n• Stamina: ").Append(guild.guildAttribs.stamina).Append(" (+").Append(bonus.stamina).Append(")");
        }

        int fontSize = 20;
        // Shrinks the font when a Master-or-higher guild lists unmet requirements: 16 for Elite
        // and 18 otherwise.
        if (!reqMet && guild.info.tier >= GuildInfo.Tier.Master)
        {
            fontSize = guild.info.tier == GuildInfo.Tier.Elite ? 16 : 18;
        }
        statsText.fontSize = fontSize;
        statsText.text = str.ToString();
    }

    private void ShowAction(Action action, string label)
    {
        // The button is the parent of actionText and is hidden for None.
        this.action = action;
        if (action != Action.None)
        {
            actionText.text = label;
            actionText.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            actionText.transform.parent.gameObject.SetActive(false);
        }
    }

    public void PerformAction()
    {
        // Uses the action and costs cached by the last ShowStats. Each branch redraws the stats,
        // plays a sound and saves at once.
        switch (action)
        {
            case Action.Join:
                PlayerGuild.guildPoints -= joinCost;
                PlayerGuild.SetCurrent(guildId);
                PlayerGuild.UpdateStats();
                QuestManager.UpdateQuests(QuestManager.Type.JoinGuild, 1);
                UpdateGuildPoints();
                ShowStats();
                GameManager.sm.PlaySound(SoundManager.Sound.ChangeGuild);
                GameManager.SaveNow();
                // The join count has changed, so the shop may now open.
                CheckShopOpen();
                AskChangeAbilities();
                AbilityManager.ReportUnlocked(false);
                Analytics.LogRank();
                break;
            case Action.Switch:
                PlayerGuild.SetCurrent(guildId);
                PlayerGuild.UpdateStats();
                ShowStats();
                GameManager.sm.PlaySound(SoundManager.Sound.ChangeGuild);
                GameManager.SaveNow();
                AskChangeAbilities();
                break;
            case Action.Promote:
                PlayerGuild.guildPoints -= rankCost;
                PlayerGuild.IncRank();
                PlayerGuild.UpdateStats();
                UpdateGuildPoints();
                ShowStats();
                GameManager.sm.PlaySound(SoundManager.Sound.PromoteRank);
                GameManager.SaveNow();
                AbilityManager.ReportUnlocked(true);
                Analytics.LogRank();
                break;
        }
    }

    private void AskChangeAbilities()
    {
        if (TutorialSystem.IsReady(TutorialSystem.ID.GuildHall))
        {
            // Changing guild completes the GuildHall tutorial step.
            TutorialSystem.SetDone(TutorialSystem.ID.GuildHall);
            GameManager.SaveSoon();
        }
        if (GameManager.confirmations[(int)GameManager.ConfirmOption.Abilities])
        {
            MessageBoxController msg = GameManager.ShowMessage("Change Abilities", "You have changed active guild.\nDo you wish to alter abilities?");
            msg.SetMsgObj(gameObject);
            // The handler is given by name, so this string must match the DoChangeAbilities
            // method.
            msg.AddButton("Yes", "DoChangeAbilities");
            msg.SetClose("No");
            msg.SetAskOption(GameManager.ConfirmOption.Abilities);
        }
    }

    private void DoChangeAbilities()
    {
        if (activeMenu != null)
        {
            // Hides the hall menu before the side bar opens its abilities menu.
            activeMenu.SetActive(false);
        }
        GameManager.sideBar.ShowMenu((int)SideBarController.Menu.Abilities);
    }

    private void ShowGenInfo()
    {
        GuildInfo guild = GuildInfo.GetInfo(guildId);

        System.Text.StringBuilder str = new System.Text.StringBuilder();
        str.Append(guild.desc);
        str.Append("\n\nThis guild has ");
        str.Append(guild.resType == GuildInfo.ResType.Both ? "both Mana and Energy" : guild.resType.ToString());
        str.Append(" for special abilities.");
        genText[0].text = str.ToString();

        str = new System.Text.StringBuilder();
        str.Append("<i><color=#000099>Proficiencies:</color></i>");
        str.Append("\nMembers who are currently active in this guild will have the following proficiencies.\n");
        // Hero lists a fixed set; other guilds test each Proficiency flag in their mask.
        if (guildId == GuildInfo.Id.Hero)
        {
            str.Append("\n• All armor types");
            str.Append("\n• All weapon types");
            str.Append("\n• ").Append(GuildInfo.ProficiencyName(Proficiency.DualWield));
            str.Append("\n• ").Append(GuildInfo.ProficiencyName(Proficiency.Shield));
            str.Append("\n• ").Append(GuildInfo.ProficiencyName(Proficiency.Orb));
        }
        else
        {
            foreach (Proficiency test in Enum.GetValues(typeof(Proficiency)))
            {
                // None is skipped because a zero flag always passes the mask test.
                if (test != Proficiency.None && (guild.proficient & test) == test)
                {
                    str.Append("\n• ").Append(GuildInfo.ProficiencyName(test));
                }
            }
        }
        genText[1].text = str.ToString();
    }

    private void UpdateAbilities(bool passive)
    {
        abilityHeading.text = passive ? "Passive Abilities" : "Active Abilities";

        if (abilitySlots == null)
        {
            abilitySlots = new AbilityEntry[MAX_ABILITY_SLOTS];
            for (int i = 0; i < MAX_ABILITY_SLOTS; i++)
            {
                abilitySlots[i] = Instantiate(abilityPrefab);
                // i*2/6 puts slots 0–2 in list 0 and slots 3–5 in list 1. i%3 sets the y offsets
                // to 110, -15 and -140.
                abilitySlots[i].transform.SetParent(abilityLists[i * 2 / MAX_ABILITY_SLOTS], false);
                ((RectTransform)abilitySlots[i].transform).anchoredPosition = new Vector2(0, 125 * (1 - (i % 3)) - 15);
            }
        }

        for (int i = 0; i < MAX_ABILITY_SLOTS; i++)
        {
            // Active pages show levels 1, 3, …, 11, and passive pages show levels 2, 4, …, 12.
            int level = i * 2 + (passive ? 2 : 1);
            AbilityInfo ability = AbilityInfo.GetInfo(guildId, level);
            abilitySlots[i].Init(guildId, level, ability, false);
        }
    }
	
    public void AbilityClicked(int level)
    {
        // Ignored while a side bar menu is open. Clicking the ability already shown closes the
        // box.
        if (GameManager.sideBar.activeMenu != null)
        {
            return;
        }

        if (infoBox != null && infoBox.IsShowing() && level == abilityLevel)
        {
            CloseInfo();
            return;
        }
        else
        {
            abilityLevel = level;
            CloseInfo();
        }

        if (infoBox == null)
        {
            infoBox = Instantiate(infoBoxPrefab);
            infoBox.transform.SetParent(transform, false);
        }
        RectTransform tip = (RectTransform)infoBox.transform;
        // Levels 1–6 fall in column 0 and levels 7–12 in column 1, matching the two lists. The box
        // pivots and offsets by 20 toward its column's side.
        int col = (level - 1) / MAX_ABILITY_SLOTS;
        tip.pivot = new Vector2(col == 0 ? 0 : 1, 0.5f);
        tip.anchoredPosition = new Vector2(col == 0 ? 20 : -20, 20);

        AbilityInfo ability = AbilityInfo.GetInfo(guildId, abilityLevel);
        infoBox.ShowAbility(guildId, abilityLevel, ability);
    }

    private void CheckShopOpen()
    {
        // Shows the shop's "Open" or "Closed" child depending on the join count.
        bool shopOpen = PlayerGuild.JoinCount() >= SHOP_JOIN_REQ;
        guildShop.Find("Open").gameObject.SetActive(shopOpen);
        guildShop.Find("Closed").gameObject.SetActive(!shopOpen);
    }

    public void ShowShop()
    {
        // Below the join requirement, a message explains the rule; otherwise the buy menu opens
        // and becomes the active menu.
        if (PlayerGuild.JoinCount() < SHOP_JOIN_REQ)
        {
            GameManager.ShowMessage("Guild Shop", "The guild shop opens after\nyou have joined " + SHOP_JOIN_REQ + " guilds.");
        }
        else
        {
            buyMenu.SetActive(true);
            activeMenu = buyMenu;
        }
    }

    public void CloseInfo()
    {
        // Hides the ability box only if it exists and is showing.
        if (infoBox != null && infoBox.IsShowing())
        {
            infoBox.HideAbility();
        }
    }

    public void CloseMenu()
    {
        // Closing a menu also re-checks for a pending tutorial hint.
        CloseInfo();
        if (activeMenu != null)
        {
            activeMenu.SetActive(false);
        }
        CheckTutorial();
    }
    
    public void ExitHall()
    {
        // Leaves the hall by loading the MainTown scene.
        GameManager.LoadScene("MainTown");
    }
}
