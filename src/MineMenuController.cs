/*
 * Drives the mine panel. One shared report list is cleared and refilled with status lines,
 * collected amounts, upgrade buttons or cost details, while the title and action label change for
 * each view. The action label text also serves as the pending command: ActionReport switches on it
 * to collect, buy an upgrade, buy research or just close. upgradeId remembers which details page
 * is open, so ActionReport knows what to buy and CloseReport knows whether to return to the
 * upgrade list, the research list or hide the panel. Per-level tables supply the costs, ShowCost
 * checks them and PayCost deducts them.
 */
using UnityEngine;
using UnityEngine.UI;

public class MineMenuController : MonoBehaviour {
  /// <summary>
  /// Order follows IdleMineController.Upgradables, because ShowUpgrades and UpgradeDetails index
  /// this array with that enum's value.
  /// </summary>
  private static string[] upgradeNames = new string[] { "mining pickaxe", "woodcutting hatchet", "harvesting food tools", "mining cart storage", "wood mill storage", "food silo storage" };
  // Wood, Coins (negative for gems), Shards, Shard type
  private static int[] upgradeWood =   new int[] {  100, 400,  1500, 6000, 25000, 100000, 400000, 1500000, 6000000 };
  /// <summary>
  /// Each column is one level step: index lvl - 1 holds the cost of raising an item that is
  /// currently at level lvl, so the nine columns cover levels 1 through 9. Example: a level 3
  /// upgrade costs 1500 wood (before the wood buff), 1500 coins and 10 MineShard1.
  /// </summary>
  private static int[] upgradeCoins =  new int[] {  100,  400,  1500, 6000, 25000, 100000, 400000,    -1000,    -4000 };
  private static int[] upgradeShards = new int[] {    0,    0,     10,   40,   15,     60,     20,       80,       40 };
  private static UnitType[] upgradeShType = new UnitType[] { UnitType.None, UnitType.None, UnitType.MineShard1, UnitType.MineShard1, UnitType.MineShard2, UnitType.MineShard2, UnitType.MineShard3, UnitType.MineShard3, UnitType.MineShard4 };

  // Research Defines
  private static int[] researchCoins =  new int[] { 100,  400,  1500, 6000, 25000, 100000, 400000, -1000, -4000 };
  /// <summary>
  /// Research uses the same lvl - 1 indexing against IdleMineController.research, and negative
  /// coins again mean gems. A level 8 research therefore costs 1000 premium gems plus 120
  /// MineShard4.
  /// </summary>
  private static int[] researchShards = new int[] { 0,    30,   120,  50,   200,   80,   300,    120,   500 };
  private static UnitType[] researchShType = new UnitType[] { UnitType.None, UnitType.MineShard1, UnitType.MineShard1, UnitType.MineShard2, UnitType.MineShard2, UnitType.MineShard3, UnitType.MineShard3, UnitType.MineShard4, UnitType.MineShard4 };

  public Text woodText;
  public Text foodText;
  public GameObject report;
  public Text title;
  public Text actionText;
  public Text reportTemplate;
  public RectTransform upgradeTemplate;
  public Sprite[] resourceSprites;
  public Sprite[] upgradeSprites;

  /// <summary>
  /// The row currently being filled with upgrade buttons; null means the next AddUpgrade starts a
  /// new row.
  /// </summary>
  private RectTransform upgradeGrp;
  /// <summary>
  /// Holds -1 while a list or status view is open. Otherwise it holds the id passed to
  /// UpgradeDetails, with research ids at RESEARCH_OFFSET and above.
  /// </summary>
  private int upgradeId = -1;

  public void SetCounts(int wood, int food) {
    woodText.text = FormatNum.Format(wood);
    foodText.text = FormatNum.Format(food);
  }

  private void ClearReport() {
    // Remove prior report
    upgradeGrp = null;
    var parent = reportTemplate.transform.parent;
    // Children before index 5 are kept; only rows added after them are removed. Unity's Destroy
    // takes effect at the end of the frame, so childCount does not shrink while this loop runs.
    for (int i = 5; i < parent.childCount; i++) {
      Destroy(parent.GetChild(i).gameObject);
    }
  }

  private void AddReport(Sprite sprite, string text) {
    var parent = reportTemplate.transform.parent;
    // Rows are clones of the hidden template and are activated only after their text and icon are
    // set.
    var row = Instantiate(reportTemplate);
    row.text = text;
    row.transform.SetParent(parent);
    row.transform.localScale = Vector3.one;

    var img = row.GetComponentInChildren<Image>();
    // A null sprite hides the icon, so text-only rows such as cost headers show no blank image.
    if (sprite != null) {
      img.sprite = sprite;
    } else {
      img.gameObject.SetActive(false);
    }

    row.gameObject.SetActive(true);
  }

  private void AddUpgrade(int id, Sprite sprite, string label, int level) {

    MineUpgradeButton button = null;
    // Each row holds three buttons. The first comes with the cloned row and the next two are
    // copies of it; once the row reaches three, the reference is cleared. Six tool and storage
    // upgrades therefore fill two rows.
    if (upgradeGrp == null) {
      // Create upgrade row on demand
      var parent = upgradeTemplate.parent;
      upgradeGrp = Instantiate(upgradeTemplate);
      upgradeGrp.SetParent(parent);
      upgradeGrp.localScale = Vector3.one;
      upgradeGrp.gameObject.SetActive(true);
      button = upgradeGrp.GetChild(0).GetComponent<MineUpgradeButton>();
    } else {
      // Clone Upgrade object to fill row
      button = upgradeGrp.GetChild(0).GetComponent<MineUpgradeButton>();
      button = Instantiate(button);
      button.transform.SetParent(upgradeGrp);
      button.transform.localScale = Vector3.one;
    }

    button.SetUpgrade(id, sprite, label, level);
    if (upgradeGrp.childCount >= 3) {
      upgradeGrp = null;   // Force another one on demand
    }
  }

  public void ShowStatus() {
    upgradeId = -1;
    report.SetActive(true);
    title.text = "Mine Status";
    actionText.text = "OK";

    // Remove prior report
    ClearReport();

    // Show Mining Workers
    int miners = MineZoneController.GetNumMiners();
    // A miner count of zero or less is reported as a mine that has not been opened yet.
    if (miners <= 0) {
      var sp = upgradeSprites[(int)IdleMineController.Upgradables.Pickaxe];
      AddReport(sp, "The mine has not been unblocked yet.");
    } else {
      // Simulate every consumption
      int foodLeft = (int)IdleMineController.food;
      var builder = new System.Text.StringBuilder();
      if (foodLeft <= 0) {
        builder.Append("There is no food for the ").Append(miners).Append(" miners,\nso they mine at half the rate.");
      } else {
        // This is integer division. For example, 30 food for 20 miners gives 1, shown as about 1
        // hour, while 10 food gives 0, shown as less than 1 hour.
        int hours = foodLeft / miners;
        builder.Append("The ").Append(FormatNum.Format(foodLeft)).Append(" food in the silo will feed\nthe ").Append(miners).Append(" miners for ");
        if (hours < 2) {
          builder.Append((hours < 1) ? "less than" : "about");
          builder.Append(" 1 hour.");
        } else {
          builder.Append("about ").Append(hours).Append(" hours.");
        }
      }

      var sp = upgradeSprites[(int)IdleMineController.Upgradables.FoodSilo];
      AddReport(sp, builder.ToString());
    }

    // For list, either purchased results, or half the 1st tier
    Item eqp = PlayerManager.bags.totalEquip;
    float eqpBoost = (1.0f + eqp.goldMineBoost);
    bool slowFood = (IdleMineController.food <= 0);
    int[] rocks = IdleMineController.GetActiveRocks();
    for (int i = 0; i < IdleMineController.dailyRate.Length; i++) {
      if (rocks[i] <= 0) { continue; }                          // Only show resources found in this mine

      MineZoneController.RockType rt = (MineZoneController.RockType)i;
      int level = IdleMineController.research[i];
      int[] rates = IdleMineController.dailyRate[i];
      // Takes the first-tier rate for the current research level. It is halved when there is no
      // food, passed through FormatNum.Floor2SD, then multiplied by the number of active rocks of
      // this type and by one plus the equipment gold mine boost.
      long val = (long)(rates[level - 1]);   // Just daily 1st tier rate, before ore count
      if (slowFood) {
        val /= 2;
      }
      //                             Adjust for Rock Production      * Tool Level * MineZone Boosts
      val = (long)Mathf.Round(rocks[i] * FormatNum.Floor2SD(val) * eqpBoost);
      var builder = new System.Text.StringBuilder();
      builder.Append("Mining ");
      if (slowFood) {
        builder.Append("<color=#660000>");
      }
      builder.Append(FormatNum.Format(val));
      if (slowFood) {
        builder.Append("</color>");
      }
      // IdleMineController.Weekly decides whether this rock type's yield is quoted per week or per
      // day.
      builder.Append(' ').Append(MineZoneController.rockYields[i]).Append(IdleMineController.Weekly(rt) ? " per week" : " per day");

      AddReport(resourceSprites[i], builder.ToString());
    }
  }

  public void ShowCollect() {
    upgradeId = -1;
    report.SetActive(true);
    title.text = "Mined Resources";
    actionText.text = "OK";

    // Remove prior report
    ClearReport();

    // Build report
    var collect = IdleMineController.collected;
    bool hasValue = false;
    for (int i = 0; i < collect.Length; i++) {
      // Index 0 is always listed, even at zero, so the report is never empty. Other rock types
      // appear only when something was collected.
      if (i > 0 && collect[i] == 0) { continue; }                // Don't list finds without resources
      int max = IdleMineController.MaxCollect((MineZoneController.RockType)i);
      var builder = new System.Text.StringBuilder();
      builder.Append("Collected ").Append(FormatNum.Format(collect[i])).Append(" / ").Append(FormatNum.Format(max));
      builder.Append(' ').Append(MineZoneController.rockYields[i]);

      AddReport(resourceSprites[i], builder.ToString());

      if (collect[i] > 0) {
        hasValue = true;
      }
    }

    // Show confirmation only if something collected
    if (hasValue) {
      // Switching the label is what arms the Collect case in ActionReport. With nothing collected
      // the label stays OK, which ActionReport treats as a plain close.
      actionText.text = "Collect";
    }

    // The collect tutorial's prompt is hidden while this report is up; it is only marked done
    // after an actual collect in ActionReport.
    if (TutorialSystem.IsReady(TutorialSystem.ID.MineCollect)) {
      GameManager.ts.Hide();
    }
  }

  public void ShowUpgrades() {
    upgradeId = -1;
    report.SetActive(true);
    title.text = "Tool & Store Upgrades";
    actionText.text = "Close";

    // Remove prior report
    ClearReport();

    // Build upgrades
    for (int i = 0; i < (int)IdleMineController.Upgradables.LAST; i++) {
      AddUpgrade(i, upgradeSprites[i], upgradeNames[i], IdleMineController.levels[i]);
    }
  }

  public void ShowResearch() {
    upgradeId = -1;
    report.SetActive(true);
    title.text = "Mining Research";
    actionText.text = "Close";

    // Remove prior report
    ClearReport();

    // Build upgrades
    int[] rocks = IdleMineController.GetActiveRocks();
    for (int i = 0; i < (int)MineZoneController.RockType.LAST; i++) {
      // Rock types absent from this mine pass level 0, which MineUpgradeButton shows as
      // Undiscovered with no action button.
      int lvl = (rocks[i] > 0) ? IdleMineController.research[i] : 0;
      // Research ids are offset by RESEARCH_OFFSET, which lets the single UpgradeDetails entry
      // point tell them apart from tool and storage ids.
      AddUpgrade(MineUpgradeButton.RESEARCH_OFFSET + i, resourceSprites[i], "mining " + MineZoneController.rockYields[i], lvl);
    }
  }

  public void UpgradeDetails(int id) {
    // Show requirements
    upgradeId = id;
    report.SetActive(true);

    // Remove prior report
    ClearReport();

    if (id >= MineUpgradeButton.RESEARCH_OFFSET) {
      // Research
      int ore = id - MineUpgradeButton.RESEARCH_OFFSET;
      title.text = "Research Mining";
      AddReport(null, "<color=#000066>Research mining " + MineZoneController.rockYields[ore] + " will cost:</color>");
      int lvl = IdleMineController.research[ore];     // Current, not next (what we do not accept)
      bool canUpgrade = ShowCost(0, researchCoins[lvl - 1], researchShards[lvl - 1], researchShType[lvl - 1]);
      actionText.text = (canUpgrade == true) ? "Research" : "Close";
    } else {
      // Upgrades
      var upgd = (IdleMineController.Upgradables)id;
      // Relies on enum order: MineCart and every value after it count as storage upgrades, and
      // earlier values count as tools.
      bool storage = upgd >= IdleMineController.Upgradables.MineCart;
      title.text = storage ? "Update Storage" : "Upgrade Tools";
      AddReport(null, "<color=#000066>Upgrading " + upgradeNames[id] + " will cost:</color>");
      int lvl = IdleMineController.levels[id];                 // Current, not next (what we do not accept)
      // The wood cost shrinks by the LessWoodCost buff fraction, so 1500 wood with a 0.2 buff
      // becomes 1200. ActionReport repeats this formula, so the amount paid matches the amount
      // shown.
      int wood = Mathf.RoundToInt(upgradeWood[lvl - 1] * (1.0f - AbilityInfo.CalcBuff(AbilityInfo.Buff.LessWoodCost)));
      bool canUpgrade = ShowCost(wood, upgradeCoins[lvl - 1], upgradeShards[lvl - 1], upgradeShType[lvl - 1]);

      // Storage also gets a new MAX report
      if (storage) {
        int[] maxStore = IdleMineController.MaxStorage(upgd);
        // maxStore[lvl] is the next level's capacity, the same one-step shift used by the cost
        // tables.
        AddReport(null, "<color=#000066>This will increase storage from " + FormatNum.Format(maxStore[lvl - 1]) + " to " + FormatNum.Format(maxStore[lvl]) + "</color>");
      }

      // The label stays Close when any cost line is short, and ActionReport has no Close case for
      // buying.
      actionText.text = (canUpgrade == true) ? "Upgrade" : "Close";
    }
  }

  // Amounts in negative wood, coin, and/or gems
  private bool ShowCost(int wood, int coins, int shards, UnitType shardType) {
    // The compound &= still evaluates every ShowCostLine call, so all cost lines are listed even
    // after one is found short.
    bool can = true;
    if (wood > 0) {
      can &= ShowCostLine(upgradeSprites[(int)IdleMineController.Upgradables.WoodStore], wood, (int)IdleMineController.wood, "wood");
    }
    if (coins < 0) {
      // Convert negative coins to Gems at sprite 1
      can &= ShowCostLine(resourceSprites[(int)MineZoneController.RockType.Premium], -coins, (long)PlayerManager.gems, "premium gems");
    }
    if (coins > 0) {
      can &= ShowCostLine(resourceSprites[(int)MineZoneController.RockType.Gold], coins, (long)PlayerManager.coins, "gold coins");
    }
    if (shards > 0) {
      // MineShard2, for example, gives index 1, which selects RockType.Shard1 + 1 for the sprite
      // and PlayerManager.shards[1] for the balance.
      int shardIdx = (int)shardType - (int)UnitType.MineShard1;
      // Shard rock types from Shard1 are in the same order as MineShard1..4, so one offset
      // serves both.
      MineZoneController.RockType rt = (MineZoneController.RockType)((int)MineZoneController.RockType.Shard1 + shardIdx);
      can &= ShowCostLine(resourceSprites[(int)rt], shards, (int)PlayerManager.shards[shardIdx], MineZoneController.rockYields[(int)rt]);
    }
    return can;
  }

  private bool ShowCostLine(Sprite sprite, int num, long have, string itemName) {
    // Example: needing 40 while holding 12 prints the line in dark red, followed by (12 / 40).
    bool can = (num <= have);
    var builder = new System.Text.StringBuilder();
    if (can == false) {
      builder.Append("<color=#660000>");
    }
    builder.Append(num).Append(' ').Append(itemName);
    if (can == false) {
      builder.Append(" (").Append(have).Append(" / ").Append(num).Append(")</color>");
    }
    AddReport(sprite, builder.ToString());
    return can;
  }

  private void PayCost(int wood, int coins, int shards, UnitType shardType) {
    if (wood > 0) {
      // Each balance is clamped at zero. The sign rules match ShowCost, so negative coins are
      // taken from gems.
      IdleMineController.wood = Mathf.Max((int)IdleMineController.wood - wood, 0);  // Never negative
    }
    if (coins < 0) {
      PlayerManager.gems = System.Math.Max((long)PlayerManager.gems - (-coins), 0L);
    }
    if (coins > 0) {
      PlayerManager.coins = System.Math.Max((long)PlayerManager.coins - coins, 0L);
    }
    if (shards > 0) {
      int shardIdx = (int)shardType - (int)UnitType.MineShard1;
      PlayerManager.shards[shardIdx] = Mathf.Max((int)PlayerManager.shards[shardIdx] - shards, 0);
    }
  }

  // Get rid of Report, No action, may need to come back if error being read
  public void CloseReport() {
    // Returns to the list the details page came from, or hides the panel when no details page was
    // open.
    if (upgradeId >= MineUpgradeButton.RESEARCH_OFFSET) {
      ShowResearch();
    } else if (upgradeId >= 0) {
      ShowUpgrades();
    } else {
      report.SetActive(false);
    }
  }

  // Stream Collected contents to inventory, Perform research upgrade purchase, mining, purchase, discontinue
  public void ActionReport() {
    // Dispatches on the visible label, so these case strings must match the ones the Show methods
    // set; OK and Close both fall to the default.
    switch(actionText.text) {
      case "Collect":
        // Stream Collected contents to inventory
        var collect = IdleMineController.collected;
        // Each collected slot is added to the player balance it feeds, and shards are also
        // reported to quests for each shard type.
        PlayerManager.coins += collect[(int)MineZoneController.RockType.Gold];
        PlayerManager.gems += collect[(int)MineZoneController.RockType.Premium];
        PlayerGuild.guildPoints += collect[(int)MineZoneController.RockType.GuildPoint];
        PlayerManager.tickets += collect[(int)MineZoneController.RockType.EventTicket];
        PlayerManager.keys += collect[(int)MineZoneController.RockType.ChestKey];
        for (int i = 0; i < PlayerManager.shards.Length; i++) {
          int shCount = collect[(int)MineZoneController.RockType.Shard1 + i];
          PlayerManager.shards[i] += shCount;     // Instant add shards
          QuestManager.UpdateQuests(QuestManager.Type.CollectShards, shCount);
        }

        // Empty the buffer
        for (int i = 0; i < collect.Length; i++) {
          collect[i] = 0;
        }

        if (TutorialSystem.IsReady(TutorialSystem.ID.MineCollect)) {
          TutorialSystem.SetDone(TutorialSystem.ID.MineCollect);
        }

        // Save state
        GameManager.SaveNow();
        IdleMineController.inst.UpdateStores();
        GameManager.sm.PlaySound(SoundManager.Sound.Coins);

        // Close Report
        CloseReport();
        break;
      case "Upgrade":
        // Perform upgrade purchase
        int lvl = IdleMineController.levels[upgradeId];                 // Current, not next (what we do not accept)
        int wood = Mathf.RoundToInt(upgradeWood[lvl - 1] * (1.0f - AbilityInfo.CalcBuff(AbilityInfo.Buff.LessWoodCost)));
        PayCost(wood, upgradeCoins[lvl - 1], upgradeShards[lvl - 1], upgradeShType[lvl - 1]);
        // The level is raised only after paying, so both the cost and the analytics label use the
        // right level.
        IdleMineController.levels[upgradeId] += 1;

        // Update quests
        bool storage = upgradeId >= (int)IdleMineController.Upgradables.MineCart;
        QuestManager.UpdateQuests(storage ? QuestManager.Type.UpgradeStorage : QuestManager.Type.UpgradeTools, 1);

        // Save state
        GameManager.SaveNow();
        string txt = ((IdleMineController.Upgradables)upgradeId).ToString();
        Analytics.LogMines("upgrade_" + txt + '_' + IdleMineController.levels[upgradeId]);
        IdleMineController.inst.UpdateStores();
        GameManager.sm.PlaySound(SoundManager.Sound.Coins);

        // Run Upgrade and Show as well
        CloseReport();
        break;
      case "Research":
        // Perform research upgrade purchase
        int ore = upgradeId - MineUpgradeButton.RESEARCH_OFFSET;
        // Research uses the research table, offset back from RESEARCH_OFFSET, and pays no wood.
        lvl = IdleMineController.research[ore];                 // Current, not next (what we do not accept)
        PayCost(0, researchCoins[lvl - 1], researchShards[lvl - 1], researchShType[lvl - 1]);
        IdleMineController.research[ore] += 1;

        // Update quests
        QuestManager.UpdateQuests(QuestManager.Type.ResearchMine, 1);

        // Save state
        GameManager.SaveNow();
        txt = ((MineZoneController.RockType)ore).ToString();
        Analytics.LogMines("research_" + txt + '_' + IdleMineController.research[ore]);
        IdleMineController.inst.UpdateStores();
        GameManager.sm.PlaySound(SoundManager.Sound.Coins);

        // Run Upgrade and Show as well
        CloseReport();
        break;
      default:
        CloseReport();
        break;
    }
  }
}
