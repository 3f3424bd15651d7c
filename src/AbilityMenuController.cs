/*
 * Drives the ability menu: a grid of ability icons filtered by cost type, a four-slot action bar
 * and one reused info box. UpdateList rebuilds abilityRefs and the grid together, and each grid
 * item reports its list index through AbilityClicked, so the order of abilityRefs must match the
 * order of the items. The fields abilityIdx and actionIdx record whether the info box was opened
 * from the grid or from an action slot, and the box's action button calls ActionInfo, which uses
 * them to add or remove. Every change writes an AbilityManager.managed slot through
 * SetManagedInfo, requests a save, plays a sound and refreshes the slot icons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AbilityMenuController : MonoBehaviour {

    public Text listTitle;
    public Text listDesc;
    public Button[] listButtons;
    public RectTransform abilityList;
    public AbilitySelect abilSelPrefab;
    public Scrollbar scrollbar;
    public AbilityInfoBox infoBoxPrefab;
    public RectTransform actionBar;
    public ActionImage actionPrefab;
    public RectTransform fullBar;
    public RectTransform fullList;

    /// <summary>
    /// Index i here is also the listener value of grid item i.
    /// </summary>
    List<AbilityRef> abilityRefs = new List<AbilityRef>();
    AbilityInfo.CostType costType;
    /// <summary>
    /// Written by UpdateList and read by AbilityClicked to choose the side the info box opens on.
    /// </summary>
    int numRows = 1;
    int numCols = 1;
    ActionImage[] actionImages;
    AbilityInfoBox infoBox;
    /// <summary>
    /// -1 means none; the click handlers set at most one of these two to a valid index.
    /// </summary>
    int abilityIdx = -1;
    int actionIdx = -1;
    ActionImage[] fullImages;

    void Start() {
        PlayerGuild pg = PlayerGuild.current;
        costType = pg.info.resType == GuildInfo.ResType.Mana ? AbilityInfo.CostType.Mana : AbilityInfo.CostType.Energy;
        // guild row params depend on mana vs energy (but same for each list button):
        listButtons[0].GetComponentInChildren<Text>().text = (pg.info.resType == GuildInfo.ResType.Mana ? "Mana" : "Energy") + " Abilities";
        // The second list button is only shown to the Hero guild.
        listButtons[1].gameObject.SetActive(pg.info.id == GuildInfo.Id.Hero);

        UpdateList();

        int numActionImages = 4;
        actionImages = new ActionImage[numActionImages];
        for (int i = 0; i < numActionImages; i++) {
            actionImages[i] = Instantiate(actionPrefab);
            actionImages[i].transform.SetParent(actionBar, false);
            // Slots land at x = -120, -40, 40 and 120, centered on the bar.
            actionImages[i].transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(-120 + i*80, 0);
            actionImages[i].SetListener(gameObject, "ActionImageClick", i);
        }
        UpdateActionImages(actionImages);

        if (TutorialSystem.IsReady(TutorialSystem.ID.ChangeAbility)) {
            GameManager.ts.Show(TutorialTextBox.Position.Middle,
                "Click abilities to see the details,\nand possibly add to action bar.\n\nSome require particular weapons.",
                true);
            // Marked done and saved at once so the tutorial text appears only one time.
            TutorialSystem.SetDone(TutorialSystem.ID.ChangeAbility);
            GameManager.SaveNow();
        }
    }

    public void UpdateList() {
        scrollbar.value = 1f;
        // Closing here matters because the stored indices point into abilityRefs, which is about
        // to be rebuilt.
        CloseInfo();

        PlayerGuild pg = PlayerGuild.current;
        string costTypeStr = costType == AbilityInfo.CostType.None ? "Passive" : costType.ToString();
        listTitle.text = costTypeStr + " Abilities";
        listDesc.text = costTypeStr + " abilities usable by the " + pg.info.name + " guild.";
        bool isHeroMana = pg.info.id == GuildInfo.Id.Hero && costType == AbilityInfo.CostType.Mana;
        // Disable buttons as filters:
        listButtons[0].interactable = costType == AbilityInfo.CostType.None || isHeroMana;
        listButtons[1].interactable = !isHeroMana;
        listButtons[2].interactable = costType != AbilityInfo.CostType.None;

        abilityRefs.Clear();
        AbilityManager am = GameManager.am;
        // Relies on the enum values from Nomad to Hero being contiguous; each guild is checked at
        // levels 1 to 12.
        for (GuildInfo.Id guildId = GuildInfo.Id.Nomad; guildId <= GuildInfo.Id.Hero; guildId++) {
            for (int level=1; level<=12; level++) {
                AbilityInfo info = AbilityInfo.GetInfo(guildId, level);
                if (info == null || info.costType != costType) {
                    continue;
                }
                // Abilities from other guilds are listed only if they are shared.
                if (guildId != pg.info.id && !info.shared) {
                    continue;
                }
                if (!AbilityManager.HaveResource(info)) {
                    // Exclude unusable resource abilities. Passive is always ok.
                    continue;
                }
                abilityRefs.Add(new AbilityRef(false, guildId, level, info));
            }
        }

        // If passive, then include royal dragon abilities:
        if (costType == AbilityInfo.CostType.None) {
            // Rounds up to the next multiple of 16 above the hatched count: 0 or 15 hatched gives
            // 16, and 16 hatched gives 32.
            int maxDrgNum = (RoyalDragonController.hatched / 16 + 1) * 16;
            for (int drgNum = 1; drgNum <= maxDrgNum; drgNum++) {
                AbilityInfo info = AbilityInfo.GetRoyalInfo(drgNum);
                if (info == null) {
                    continue;
                }
                abilityRefs.Add(new AbilityRef(true, GuildInfo.Id.None, drgNum, info));
            }
        }

        // Delete abilities currently in the list:
        foreach (Transform child in abilityList) {
            // Destroy is deferred to the end of the frame, so removing children while enumerating
            // them is fine.
            Destroy(child.gameObject);
        }

        // Add ability instances based on abilityRefs:
        int total = abilityRefs.Count;
        // Passives use as many rows as needed for up to 7 per row, so 20 give 3 rows and 7
        // columns; other types always use 3 rows, so 10 give 4 columns.
        numRows = costType == AbilityInfo.CostType.None ? (total + 6) / 7 : 3;
        numCols = (total + numRows - 1) / numRows;
        // Narrower spacing once there are more than 8 columns.
        int dx = numCols > 8 ? 80 : 90;
        int dy = 125;
        // Extends the content rect downward by 125 per row so the scroll area fits the grid.
        abilityList.offsetMin = new Vector2(0f,dy*-numRows);
        // Centers the columns: 4 columns at dx 90 gives x0 = -135, so the columns sit at -135,
        // -45, 45 and 135.
        int x0 = -(dx/2) * (numCols - 1);

        for (int i = 0; i < total; i++) {
            AbilityRef aref = abilityRefs[i];
            AbilitySelect select = Instantiate(abilSelPrefab);
            select.transform.SetParent(abilityList, false);
            (select.transform as RectTransform).anchoredPosition = new Vector2(x0 + (i % numCols) * dx, -dy * (i / numCols));
            if (aref.royal) {
                Sprite icon = am.GetRoyalSprite(aref.level);
                bool hatched = RoyalDragonController.hatched >= aref.level;
                // Royal entries are locked until hatched and are never offered for the action bar.
                select.SetAbility(aref.info.abbrev, icon, !hatched, false);
            } else {
                Sprite icon = am.GetSprite(aref.guildId, aref.level);
                bool haveLevel = AbilityManager.HaveLevel(aref.guildId, aref.level);
                // Only learned abilities that have a cost can go on the action bar.
                bool inAction = haveLevel && costType != AbilityInfo.CostType.None;
                select.SetAbility(aref.info.abbrev, icon, !haveLevel, inAction);
            }
            select.SetListener(gameObject, "AbilityClicked", i);
        }
    }

    void UpdateActionImages(ActionImage[] images) {
        // Refreshes each slot's reqState before it is read below.
        AbilityManager.SetManagedReqs();
        for (int i = 0; i < images.Length; i++) {
            AbilityManager.Managed managed = AbilityManager.managed[i];
            Sprite icon = null;
            // A slot holding another guild's ability is drawn empty, which matches ActionInfo
            // treating it as free.
            if (managed.abilityLevel > 0 && managed.reqState != AbilityManager.ReqState.NotGuild) {
                icon = GameManager.am.GetSprite(managed.guildId, managed.abilityLevel);
            }
            bool noItem = managed.abilityLevel > 0 && managed.reqState == AbilityManager.ReqState.NotItem;
            images[i].SetIcon(icon);
            images[i].SetHighlight(noItem ? ActionImage.Highlight.NoItem : ActionImage.Highlight.None);
        }
    }

    /// <summary>
    /// An unknown button number keeps the current cost type but still rebuilds the list.
    /// </summary>
    public void SwitchType(int btnNum) {
        switch (btnNum) {
            case 0:
                // Primary guild Mana or Energy abilities:
                PlayerGuild pg = PlayerGuild.current;
                costType = pg.info.resType == GuildInfo.ResType.Mana ? AbilityInfo.CostType.Mana : AbilityInfo.CostType.Energy;
                break;
            case 1:
                // Hero Mana abilities:
                costType = AbilityInfo.CostType.Mana;
                break;
            case 2:
                // Passive and other none-Cost types:
                costType = AbilityInfo.CostType.None;
                break;
        }
        UpdateList();
    }

    public void AbilityClicked(int idx) {
        // Clicking the ability that is already shown closes its box.
        if (infoBox != null && infoBox.IsShowing() && idx == abilityIdx) {
            CloseInfo();
        } else {
            abilityIdx = idx;
            actionIdx = -1;
            CloseInfo();
            if (infoBox == null) {
                infoBox = Instantiate(infoBoxPrefab);
                infoBox.transform.SetParent(transform, false);
            }
            // Horizontal position and pivot determined by column:
            RectTransform rt = infoBox.transform as RectTransform;
            // Columns below half the count, rounded up, count as left: with 7 columns, 0 to 3
            // pivot on the left edge and 4 to 6 on the right.
            bool leftHalf = abilityIdx % numCols < (numCols + 1) / 2;
            rt.pivot = new Vector2(leftHalf ? 0f : 1f, 0.5f);
            rt.anchoredPosition = new Vector2(leftHalf ? 20f : -20f, 20f);

            AbilityRef aref = abilityRefs[abilityIdx];
            bool haveLevel = AbilityManager.HaveLevel(aref.guildId, aref.level);
            // The Add button appears only when ActionInfo can place the ability; royal entries
            // never get one.
            bool inAction = haveLevel && costType != AbilityInfo.CostType.None;
            if (aref.royal) {
                infoBox.ShowRoyalAbility(aref.level, aref.info);
            } else {
                infoBox.ShowAbility(aref.guildId, aref.level, aref.info, inAction ? "Add" : null);
            }
        }
    }

    public void ActionImageClick(int idx) {
        if (infoBox != null && infoBox.IsShowing() && idx == actionIdx) {
            CloseInfo();
        } else {
            abilityIdx = -1;
            actionIdx = idx;
            CloseInfo();
            AbilityManager.Managed managed = AbilityManager.managed[actionIdx];
            // For an empty slot the box stays closed, but actionIdx remains set.
            if (managed.abilityLevel <= 0) {
                return;
            }
            if (infoBox == null) {
                infoBox = Instantiate(infoBoxPrefab);
                infoBox.transform.SetParent(transform, false);
            }
            RectTransform rt = infoBox.transform as RectTransform;
            rt.pivot = new Vector2(0.5f, 0f);
            rt.anchoredPosition = new Vector2(0f, -205f);

            AbilityInfo info = AbilityInfo.GetInfo(managed.guildId, managed.abilityLevel);
            infoBox.ShowAbility(managed.guildId, managed.abilityLevel, info, "Remove");
        }
    }

    // Add ability to the first empty or unusable action slot, else show the full action bar to pick one:
    public void ActionInfo() {
        if (abilityIdx >= 0) {
            AbilityRef aref = abilityRefs[abilityIdx];
            for (int i = 0; i < actionImages.Length; i++) {
                AbilityManager.Managed managed = AbilityManager.managed[i];
                // A slot is free when it is empty or holds an ability from another guild.
                if (managed.abilityLevel <= 0 || managed.reqState == AbilityManager.ReqState.NotGuild) {
                    AbilityManager.SetManagedInfo(i, aref.guildId, aref.level);
                    GameManager.SaveSoon(60f);
                    GameManager.sm.PlaySound(SoundManager.Sound.ChangeAbility);
                    UpdateActionImages(actionImages);
                    CloseInfo();
                    return;
                }
            }
            // Show full action bar to select a slot:
            fullBar.gameObject.SetActive(true);
            // Moving it to the last sibling draws the bar above the menu's other children.
            fullBar.SetAsLastSibling();
            // Created once and reused, with the same layout as the main action bar.
            if (fullImages == null) {
                int numActionImages = actionImages.Length;
                fullImages = new ActionImage[numActionImages];
                for (int i = 0; i < numActionImages; i++) {
                    fullImages[i] = Instantiate(actionPrefab);
                    fullImages[i].transform.SetParent(fullList, false);
                    fullImages[i].transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(-120 + i*80, 0);
                    fullImages[i].SetListener(gameObject, "FullImageClick", i);
                }
            }
            // Refreshed so the current assignments are visible before the player picks a slot.
            UpdateActionImages(fullImages);
        } else if (actionIdx >= 0) {
            // Remove ability from action bar:
            AbilityManager.SetManagedInfo(actionIdx, GuildInfo.Id.None, 0);
            GameManager.SaveSoon(60f);
            GameManager.sm.PlaySound(SoundManager.Sound.ChangeAbility);
            UpdateActionImages(actionImages);
            CloseInfo();
        }
    }

    public void FullImageClick(int idx) {
        // Depends on abilityIdx still holding the grid selection; CloseInfo does not reset it.
        AbilityRef aref = abilityRefs[abilityIdx];
        AbilityManager.SetManagedInfo(idx, aref.guildId, aref.level);
        GameManager.SaveSoon(60f);
        GameManager.sm.PlaySound(SoundManager.Sound.ChangeAbility);
        UpdateActionImages(actionImages);
        CloseInfo();
    }

    public void AbilityStartDrag() {
        CloseInfo();
    }

    /// <summary>
    /// The grid index and the slot index travel as x and y of a Vector2 because SendMessage carries
    /// one argument. The local actionIdx shadows the field, which is left unchanged.
    /// </summary>
    public void AbilityDragged(Vector2 idxs) {
        int aIdx = (int)idxs.x;
        int actionIdx = (int)idxs.y;
        AbilityRef aref = abilityRefs[aIdx];
        AbilityManager.SetManagedInfo(actionIdx, aref.guildId, aref.level);
        GameManager.SaveSoon(60f);
        GameManager.sm.PlaySound(SoundManager.Sound.ChangeAbility);
        UpdateActionImages(actionImages);
    }

    public void CloseInfo() {
        if (infoBox != null && infoBox.IsShowing()) {
            infoBox.HideAbility();
        }
        // Also hides the slot picker, so any close cancels a pending placement.
        if (fullBar.gameObject.activeSelf) {
            fullBar.gameObject.SetActive(false);
        }
    }

    public void CloseMenu() {
        CloseInfo();
        if (HudController.inst != null) {
            HudController.inst.ResumeScene();
        }
        // The scene is resumed before the menu destroys itself.
        Destroy(gameObject);
    }

    /// <summary>
    /// For royal entries, level holds the dragon number and guildId is None.
    /// </summary>
    public class AbilityRef {
        public bool royal;
        public GuildInfo.Id guildId;
        public int level;
        public AbilityInfo info;
        public AbilityRef(bool royal, GuildInfo.Id guildId, int level, AbilityInfo info) {
            this.royal = royal;
            this.guildId = guildId;
            this.level = level;
            this.info = info;
        }
    }
}
