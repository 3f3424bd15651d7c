/*
 * Runs an idle mining scene whose progress lives in static fields: food, wood, hunger, upgrade
 * levels, per-rock research, and accumulated mine yields that LoadState and SaveState convert to
 * and from a semicolon-separated string. On Start the instance wires up map objects, then starts
 * two coroutines: one revives depleted gather items after their timer, and the other turns elapsed
 * real time into whole ticks of mine yield, spending food to feed miners for extra ticks. Player
 * actions reach CheckCarry, StartGather, Gather, HitBlockage and ClickStore, which read the level
 * tables for gains and caps; UpdateStores then refreshes store and cart visuals.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UMA;

public class IdleMineController : MonoBehaviour
{
  public enum GatherType { Trees, Foods, Fish, Animals };
  public enum Upgradables { Pickaxe, Hatchet, Harvest, MineCart, WoodStore, FoodSilo, LAST };

  // Note: 1 = 5 seconds
  public const int TICK_SECS = 5;
  public const float TICK_DAYS = 5.787037e-05f; // = TICK_SECS / 86400
  public const int FOOD_TICKS = 720;

  /// <summary>
  /// Indexed by rock type, then research level minus one; UpdateCollects multiplies an entry by
  /// TICK_DAYS to get one rock's yield per tick. The ten columns match the clamp of research levels
  /// to 1..10 in LoadIntArray.
  /// </summary>
  public static int[][] dailyRate = {
    new int[] { 4800, 9600, 18000, 28800, 48000, 86400, 172800, 345600, 864000, 1728000 },
    new int[] { 24, 36, 48, 72, 96, 120, 144, 196, 240, 300 },
    new int[] { 240, 360, 480, 720, 960, 1440, 2400, 3600, 4800, 7200 },
    new int[] { 7, 8, 10, 12, 14, 17, 21, 28, 35, 42 },
    new int[] { 14, 16, 20, 24, 28, 34, 42, 56, 70, 84 },
    new int[] { 12, 15, 18, 24, 30, 36, 48, 72, 96, 144 },
    new int[] { 12, 15, 18, 24, 30, 36, 48, 72, 96, 144 },
    new int[] { 12, 15, 18, 24, 30, 36, 48, 72, 96, 144 },
    new int[] { 12, 15, 18, 24, 30, 36, 48, 72, 96, 144 }};
  private static int[] pickaxeDamage = { 1, 5, 25, 120, 600, 3000, 15000, 75000, 400000, 2000000 };
  /// <summary>
  /// Indexed by the gathered item's level minus one, where the level is the digit parsed from the
  /// object name in SetupItems.
  /// </summary>
  private static int[] treeValue = { 1, 1, 1, 2, 2, 2, 5, 5, 5 };
  /// <summary>
  /// Indexed by Hatchet level minus one and multiplied by treeValue in Gather.
  /// </summary>
  private static int[] hatchetGain = { 1, 2, 4, 7, 14, 26, 50, 90, 160, 300 };
  private static int[] foodValue = { 2, 3, 4, 5, 6, 7, 8, 10, 12 };
  private static int[] harvestGain = { 1, 2, 3, 5, 8, 12, 18, 25, 35, 50 };
  private static int[] maxFood = { 200, 400, 700, 1200, 2000, 3000, 4000, 6000, 8000, 10000 };
  private static int[] maxWood = { 500, 2000, 7500, 30000, 125000, 500000, 2000000, 6000000, 30000000, 125000000 };
  private static int[] maxGold = { 5000, 12000, 30000, 75000, 200000, 500000, 1200000, 3000000, 7500000, 20000000 };
  private static int[] maxPoints = { 400, 700, 1200, 2000, 3500, 6000, 10000, 17500, 30000, 50000 };
  private static int[] maxShards = { 20, 30, 50, 80, 120, 200, 300, 500, 800, 1200 };

  public static PlayerController.MotionType[] gatherMotion = {
  PlayerController.MotionType.ItemSwing, PlayerController.MotionType.ItemDig, PlayerController.MotionType.ItemDown, PlayerController.MotionType.ItemCarve };
  public static SoundManager.Sound[] gatherSound = {
  SoundManager.Sound.PlayerMelee, SoundManager.Sound.Digging, SoundManager.Sound.Harpoon, SoundManager.Sound.AnimalCarve };

  public static IdleMineController inst = null;
  public static long lastCheckTime = 0;
  public static ObscuredInt food = 0;
  public static ObscuredInt wood = 0;
  /// <summary>
  /// Miner-ticks already charged against the current unit of food; UpdateCollects keeps it below
  /// the food cost per unit.
  /// </summary>
  public static int hunger = 0;
  public static int[] levels = new int[(int)Upgradables.LAST];
  public static int[] research = new int[(int)MineZoneController.RockType.LAST];
  /// <summary>
  /// Whole units waiting to be collected, capped per rock type by MaxCollect.
  /// </summary>
  public static int[] collected = new int[research.Length]; // amounts to collect
  /// <summary>
  /// The fractional part left after flooring a yield, so partial yields carry across ticks instead
  /// of being lost.
  /// </summary>
  public static int[] microCol = new int[research.Length]; // in millionths

  public SwitchController[] carryPrefabs;

  private MineMenuController menuCtrl;
  private MineZoneController zoneCtrl;
  private SwitchController woodStore;
  private SwitchController foodSilo;
  private List<SwitchController> mineCarts = new List<SwitchController>();
  private List<SwitchController> respawns = new List<SwitchController>();
  private WaitForSeconds collectWait = new WaitForSeconds(TICK_SECS);

  public static void ResetState()
  {
    lastCheckTime = 0;
    food = 0;
    wood = 0;
    hunger = 0;
    MineZoneController.ResetState();
    for (int i = 0; i < levels.Length; i++)
      levels[i] = 1;
    for (int i = 0; i < research.Length; i++)
    {
      research[i] = 1;
      collected[i] = 0;
      microCol[i] = 0;
    }
  }

  public static void LoadState(string stateStr)
  {
    // Section 0 is "lastCheckTime,food,wood,hunger", section 1 belongs to the zone controller, and
    // sections 2 to 5 hold levels, research, collected and microCol. Missing sections leave
    // current values alone. An unparsable food, wood or hunger also keeps its value, but a bad
    // lastCheckTime becomes 0, which restarts the clock in UpdateCollects.
    string[] sections = stateStr.Split(';');
    if (sections.Length > 0)
    {
      string[] fields = sections[0].Split(',');
      int value;
      if (fields.Length > 0)
        long.TryParse(fields[0], out lastCheckTime);
      if (fields.Length > 1 && int.TryParse(fields[1], out value))
        food = value;
      if (fields.Length > 2 && int.TryParse(fields[2], out value))
        wood = value;
      if (fields.Length > 3 && int.TryParse(fields[3], out value))
        hunger = value;
    }
    if (sections.Length > 1)
      MineZoneController.LoadState(sections[1]);
    if (sections.Length > 2)
      LoadIntArray(sections[2], ref levels, 10);
    if (sections.Length > 3)
      LoadIntArray(sections[3], ref research, 10);
    if (sections.Length > 4)
      LoadIntArray(sections[4], ref collected, -1);
    if (sections.Length > 5)
      LoadIntArray(sections[5], ref microCol, -1);
  }

  private static void LoadIntArray(string arrayStr, ref int[] arrayRef, int maxVal)
  {
    string[] entries = arrayStr.Split(',');
    // Extra saved entries are ignored, and short lists leave the remaining elements unchanged.
    int count = Mathf.Min(entries.Length, arrayRef.Length);
    for (int i = 0; i < count; i++)
    {
      int value;
      if (!int.TryParse(entries[i], out value))
        continue;
      // For example, a saved level of "15" loads as 10 and "0" loads as 1, keeping level-minus-one
      // lookups inside the ten-entry tables.
      arrayRef[i] = maxVal > 0 ? Mathf.Clamp(value, 1, maxVal) : value; // no limit when maxVal <= 0
    }
  }

  public static StringBuilder SaveState(StringBuilder builder)
  {
    // Writes the same field order that LoadState reads.
    builder.Append(lastCheckTime).Append(',').Append((int)food).Append(',').Append((int)wood).Append(',').Append(hunger).Append(';');
    MineZoneController.SaveState(builder);
    foreach (int[] values in new int[][] { levels, research, collected, microCol })
    {
      for (int i = 0; i < values.Length; i++)
        builder.Append(i == 0 ? ';' : ',').Append(values[i]);
    }
    return builder;
  }

  void Awake()
  {
    inst = this;
    GameManager.stageType = GameManager.StageType.IdleMine;
  }
  void Start()
  {
    UIUtils.AdjustThreshold();
    menuCtrl = UIUtils.FindRootObj("MenuCanvas").GetComponent<MineMenuController>();
    Transform map = UIUtils.FindRootObj("Map").transform;
    zoneCtrl = map.Find("Zones").GetComponent<MineZoneController>();
    // Walks Trees through Animals in enum order, the same order SetupItems relies on when
    // offsetting from UnitType.MineTree.
    for (GatherType gatherType = GatherType.Trees; gatherType <= GatherType.Animals; gatherType++)
      SetupItems(map, gatherType);
    woodStore = map.Find("WoodStore").GetComponent<SwitchController>();
    woodStore.stats = new UnitStats(UnitStats.Build.SwitchObj, UnitType.WoodStore, 1, MissileManager.MissileType.None);
    woodStore.health = woodStore.stats.maxHealth;
    foodSilo = map.Find("FoodSilo").GetComponent<SwitchController>();
    foodSilo.stats = new UnitStats(UnitStats.Build.SwitchObj, UnitType.FoodSilo, 1, MissileManager.MissileType.None);
    foodSilo.health = foodSilo.stats.maxHealth;
    Transform carts = map.Find("MineCarts");
    for (int i = 0; i < carts.childCount; i++)
    {
      SwitchController switchCtrl = carts.GetChild(i).GetComponent<SwitchController>();
      // Carts get levels 1, 2, 3 and so on by child order; ClickStore treats levels above 10 as
      // transport-only. UpdateStores reads mineCarts[0..9], so at least ten children are needed.
      switchCtrl.stats = new UnitStats(UnitStats.Build.SwitchObj, UnitType.MineCart, i + 1, MissileManager.MissileType.None);
      switchCtrl.health = switchCtrl.stats.maxHealth;
      mineCarts.Add(switchCtrl);
    }
    CheckTutorial();
    StartCoroutine(UpdateRespawns());
    StartCoroutine(CheckCollects());
    UpdateStores();
  }

  void CheckTutorial()
  {
    if (TutorialSystem.IsReady(TutorialSystem.ID.GoldMine))
    {
      int[] actRocks = zoneCtrl.GetActiveRocks();
      // The tutorial stays on this step until at least one gold rock is active, meaning the
      // blockage has been cleared.
      if (actRocks[(int)MineZoneController.RockType.Gold] == 0)
      {
        GameManager.ts.Show(TutorialTextBox.Position.Low, "Destroy the rocks that are\nblocking access to the mine.", true);
        return;
      }
      else // rocks done
      {
        TutorialSystem.SetDone(TutorialSystem.ID.GoldMine);
        GameManager.SaveSoon();
      }
    }
    if (TutorialSystem.IsReady(TutorialSystem.ID.GatherFood))
    {
      GameManager.ts.Show(TutorialTextBox.Position.Low, "Gather food for the miners to\nmake them more productive.", true);
    }
    else if (TutorialSystem.IsReady(TutorialSystem.ID.MineCollect))
    {
      // The hint depends on whether any gold has accrued yet.
      if (collected[(int)MineZoneController.RockType.Gold] == 0)
        GameManager.ts.Show(TutorialTextBox.Position.Low, "Come back later to collect\nrewards from the mine cart.", true);
      else
        GameManager.ts.Show(TutorialTextBox.Position.Low, "Collect the mining rewards\nfrom the mine cart.", true);
    }
  }

  void SetupItems(Transform map, GatherType gatherType)
  {
    Transform tfItems = map.Find(gatherType.ToString());
    if (tfItems == null)
      return;
    // Maps GatherType onto UnitType by offset from MineTree, which relies on the UnitType values
    // for the four gather kinds following GatherType's order.
    UnitType unitType = (UnitType)((int)gatherType + (int)UnitType.MineTree);
    foreach (Transform tfItem in tfItems)
    {
      string objName = tfItem.name;
      // The level digit is the character just before the first underscore, or the last character
      // when there is none. For example, "Tree3_a" yields '3' and level 3, and "Fish5" yields
      // level 5.
      int lvlIndex = objName.IndexOf('_') - 1;
      if (lvlIndex < 0)
        lvlIndex = objName.Length - 1; // last character
      int level = objName[lvlIndex] - '0';
      UnitStats stats = new UnitStats(UnitStats.Build.SwitchObj, unitType, level, MissileManager.MissileType.None);
      // Health counts the remaining gathers, because each Gather call removes one.
      stats.maxHealth = level + 2;
      SwitchController switchCtrl = tfItem.GetComponent<SwitchController>();
      if (switchCtrl == null)
        continue;
      switchCtrl.stats = stats;
      switchCtrl.health = stats.maxHealth;
      // A random yaw so repeated items do not all face the same way.
      switchCtrl.transform.localRotation = Quaternion.AngleAxis(Random.Range(-180f, 180f), Vector3.up);
      respawns.Add(switchCtrl);
    }
  }

  public void UpdateStores()
  {
    woodStore.Value = levels[(int)Upgradables.WoodStore] - 1;
    foodSilo.Value = levels[(int)Upgradables.FoodSilo] - 1;
    menuCtrl.SetCounts(wood, food);
    int level = levels[(int)Upgradables.MineCart];
    // Lights a share of the active carts in proportion to how full the gold store is. For example,
    // at cart level 3 with a cap of 30000 and 12000 gold collected, ceil(3 * 12000 / 30000) =
    // ceil(1.2) = 2 carts are lit.
    int litCarts = Mathf.CeilToInt(level * (float)collected[(int)MineZoneController.RockType.Gold] / maxGold[level - 1]);
    for (int i = 0; i < 10; i++)
    {
      SwitchController cart = mineCarts[i];
      if (i >= level)
      {
        if (cart.gameObject.activeSelf) // important to check (flashing effect with animation)
          cart.gameObject.SetActive(false);
      }
      else
      {
        if (!cart.gameObject.activeSelf)
          cart.gameObject.SetActive(true);
        // Cart Value 1 marks a lit cart and 0 an unlit one.
        cart.Value = i < litCarts ? 1 : 0;
      }
    }
  }

  IEnumerator UpdateRespawns()
  {
    WaitForSeconds respawnWait = new WaitForSeconds(0.5f);
    while (true)
    {
      yield return respawnWait;
      for (int i = 0; i < respawns.Count; i++)
      {
        SwitchController respawn = respawns[i];
        // A depleted item holds -(depletion time + 20) as its health. For example, an item
        // depleted at 100 s holds -120; at 119.5 s, 119.5 - 120 < 0, so it waits, and from 120 s
        // it respawns.
        if (respawn.health > 0 || Time.time + respawn.health < 0f) // not dead OR not ready to respawn
          continue;
        // Restores the same health SetupItems gave it (level + 2) and resets Value, which Gather
        // set to 1.
        respawn.health = respawn.stats.level + 2;
        respawn.Value = 0;
        if(respawn.stats.type == UnitType.MineAnimal)
          respawn.SetDead(false);
      }
    }
  }

  IEnumerator CheckCollects()
  {
    while (true)
    {
      UpdateCollects();
      // Runs once at start, then once per tick.
      yield return collectWait;
    }
  }

  public static bool Weekly(MineZoneController.RockType rockType)
  {
    // These rock types yield at one seventh of the daily rate in UpdateCollects.
    return rockType == MineZoneController.RockType.EventTicket || rockType == MineZoneController.RockType.ChestKey;
  }
  public static int[] MaxStorage(Upgradables upgradable)
  {
    if (upgradable == Upgradables.FoodSilo)
      return maxFood;
    if (upgradable == Upgradables.WoodStore)
      return maxWood;
    return maxGold; // MineCart
  }
  public static int MaxCollect(MineZoneController.RockType rockType)
  {
    // Every cap scales with the MineCart level. For example, at level 1 Premium caps at 40, and
    // EventTicket or ChestKey at 20 / 10 = 2 by integer division.
    int level = levels[(int)Upgradables.MineCart];
    if (rockType == MineZoneController.RockType.Gold)
      return maxGold[level - 1];
    if (rockType == MineZoneController.RockType.Premium)
      return 2 * maxShards[level - 1];
    if (rockType == MineZoneController.RockType.GuildPoint)
      return maxPoints[level - 1];
    if (rockType == MineZoneController.RockType.EventTicket || rockType == MineZoneController.RockType.ChestKey)
      return maxShards[level - 1] / 10;
    return maxShards[level - 1];
  }
  public static int AverageUpgrade(bool storage)
  {
    int sum = 0;
    int num = 0;
    for (int i = 0; i < (int)Upgradables.LAST; i++)
    {
      // Pickaxe, Hatchet and Harvest count as tools; MineCart, WoodStore and FoodSilo count as
      // storage.
      bool isStorage = i >= (int)Upgradables.MineCart;
      if (isStorage != storage)
        continue;
      sum += levels[i];
      num++;
    }
    // Rounded to the nearest level, so for example levels 2, 3 and 5 give 10 / 3 = 3.33, which
    // rounds to 3.
    return Mathf.RoundToInt((float)sum / num);
  }
  public static int AverageResearch()
  {
    int sum = 0;
    int num = 0;
    for (int i = 0; i < (int)MineZoneController.RockType.LAST; i++)
    {
      sum += research[i];
      num++;
    }
    return Mathf.RoundToInt((float) sum / num);
  }

  public static int[] GetActiveRocks()
  {
    // Returns null when no scene instance exists.
    return inst != null ? inst.zoneCtrl.GetActiveRocks() : null; // need Zone since other rock types
  }

  void UpdateCollects()
  {
    int[] actRocks = zoneCtrl.GetActiveRocks();
    // Returns before touching lastCheckTime, so once that time is set, the time passed while no
    // gold rock is active is still counted when one becomes active.
    if (actRocks[(int)MineZoneController.RockType.Gold] == 0) // no active gold rocks
      return;
    if (lastCheckTime == 0)
    {
      // The first check only starts the clock and saves it, so no yield is granted for the time
      // before it.
      lastCheckTime = UnixTime.CurrentTimeSecs();
      GameManager.SaveNow();
      return;
    }
    long timeElapsed = UnixTime.CurrentTimeSecs() - lastCheckTime;
    int numTicks = (int)(timeElapsed / TICK_SECS);
    if (numTicks <= 0)
      return;
    // Only whole ticks are consumed and any leftover seconds stay pending. For example, 23 s
    // elapsed gives 4 ticks, moves lastCheckTime forward 20 s and keeps 3 s for the next check.
    lastCheckTime += numTicks * TICK_SECS;
    bool storesChanged = false;
    int numMiners = MineZoneController.GetNumMiners();
    int miningTicks = numTicks * numMiners;
    // Miner-ticks that one unit of food covers. A LessFoodCost buff of 0.2 raises it from 720 to
    // 720 / 0.8 = 900.
    int needed = Mathf.RoundToInt(FOOD_TICKS / (1f - AbilityInfo.CalcBuff(AbilityInfo.Buff.LessFoodCost)));
    // The miner-ticks the stock can still pay for, limited to the ticks actually worked. For
    // example, with food 2, needed 720, hunger 100, 3 miners and 10 ticks, numFed is min(2 * 720 -
    // 100, 30) = 30. Hunger becomes 130, no whole unit is used, and food stays 2.
    int numFed = Mathf.Min((int)food * needed - hunger, miningTicks);
    hunger += numFed;
    food -= hunger / needed;
    if (hunger >= needed)
      storesChanged = true;
    hunger %= needed;
    if (numFed > 0)
      numTicks += numFed / numMiners;

    Item totalEquip = PlayerManager.bags.totalEquip;

    for (int rockNum=0; rockNum<actRocks.Length; rockNum++)
    {
      int numRock = actRocks[rockNum];
      if (numRock <= 0)
        continue;
      MineZoneController.RockType rockType = (MineZoneController.RockType)rockNum;
      int level = research[rockNum];
      float dayMod = dailyRate[rockNum][level - 1] * TICK_DAYS;
      dayMod *= 1f + totalEquip.goldMineBoost;
      if (Weekly(rockType))
        dayMod /= 7f;
      int maxCollect = MaxCollect(rockType);
      // Each tick accrues half the per-rock rate unless bonus ticks double it. For example, gold
      // at research 1 gives 4800 * TICK_DAYS, about 0.278 per tick; 2 rocks over 10 unfed ticks
      // give 2 * 0.278 * 10 / 2, about 2.78. That adds 2 whole units and carries about 0.78
      // forward.
      float exactVal = microCol[rockNum] * 1e-6f + numRock * dayMod * numTicks / 2;
      // The first whole gold unit lights a cart, so the store visuals need refreshing.
      if (rockNum == (int)MineZoneController.RockType.Gold && exactVal >= 1f && collected[rockNum] == 0) // first gold
        storesChanged = true;
      collected[rockNum] += Mathf.FloorToInt(exactVal);
      microCol[rockNum] = Mathf.RoundToInt((exactVal - Mathf.FloorToInt(exactVal)) * 1000000);
      if (collected[rockNum] >= maxCollect)
      {
        // At the cap the fraction is discarded, so no yield builds up beyond the limit.
        collected[rockNum] = maxCollect;
        microCol[rockNum] = 0;
      }
    }
    if (storesChanged) // gold
      UpdateStores(); // cart model update
  }

  public bool CheckCarry(UnitController target)
  {
    // Returns whether the player may act on the target, and attaches the matching carry prop.
    if (target == null || target.stats == null)
      return false;
    UnitType unitType = target.stats.type;
    int carryIdx = -1;
    switch(EnemyInfo.GetGrp(unitType))
    {
      case UnitType.MineBlockage: carryIdx = 0; break;
      case UnitType.MineGold: carryIdx = 0; break;
      case UnitType.MineTree:
        // Trees check the Hatchet level; the other gather kinds in the MineTree group check the
        // Harvest level.
        int toolLevel = levels[unitType == UnitType.MineTree ? (int)Upgradables.Hatchet : (int)Upgradables.Harvest];
        int reqLevel = target.stats.level;
        if (reqLevel > toolLevel)
        {
          if (unitType == UnitType.MineTree)
            GameManager.ShowMessage("Woodcutting Hatchet", "You need a level " + reqLevel + " hatchet\nto cut wood from that tree.");
          else
            GameManager.ShowMessage("Harvesting Tools", "You need a level " + reqLevel + " tool\nto harvest that food.");
          return false;
        }
        // Prefab 0 is shared by blockages and gold, so each gather kind uses its offset from
        // MineTree plus one.
        carryIdx = (int)unitType - (int)UnitType.MineTree + 1;
        break;
    }
    // Groups without a case attach no prop but still return true.
    SwitchController carryItem = carryIdx >= 0 ? Instantiate(carryPrefabs[carryIdx]) : null;
    PlayerManager.current.SetCarryUnit(carryItem);
    return true;
  }

  public PlayerController.MotionType StartGather(UnitController target)
  {
    UnitType unitType = target.stats.type;
    PlayerController.MotionType gatherTo = PlayerController.MotionType.None;
    // Only the gather group gets a motion; everything else returns None.
    if (EnemyInfo.GetGrp(unitType) == UnitType.MineTree)
      gatherTo = gatherMotion[(int)unitType - (int)UnitType.MineTree];
    return gatherTo;
  }

  public void Gather(SwitchController item)
  {
    PlayerController player = PlayerManager.current;
    UnitType unitType = item.stats.type;
    int level = item.stats.level;
    Item totalEquip = PlayerManager.bags.totalEquip;
    float boostMod = 1f + totalEquip.gatherBoost;

    if (unitType == UnitType.MineTree)
    {
      int hatchetLevel = levels[(int)Upgradables.Hatchet];
      // For example, a level 4 tree (treeValue 2) cut with a level 3 hatchet (gain 4) under a 0.1
      // gather boost gives round(2 * 4 * 1.1) = round(8.8) = 9 wood.
      int numWood = Mathf.RoundToInt(treeValue[level - 1] * hatchetGain[hatchetLevel - 1] * boostMod);
      int upgLevel = levels[(int)Upgradables.WoodStore];
      int storeLimit = maxWood[upgLevel - 1];
      wood += numWood;
      // Caps wood at the store limit and clears the player's target, so gathering stops once the
      // store is full.
      if ((int)wood >= storeLimit)
      {
        wood = storeLimit;
        GameManager.ShowMessage("Wood Store Full", "The wood store is full.");
        player.SetTarget(null);
      }
      QuestManager.UpdateQuests(QuestManager.Type.GatherWood, numWood);
      AchManager.AddTrophyGain(AchManager.TrophyType.Lumberjack, numWood);
      player.ShowReward(DamageText.Type.Wood, numWood);
    }
    else
    {
      // Animals are marked dead at once; UpdateRespawns revives them once their timer runs out.
      if (unitType == UnitType.MineAnimal)
        item.SetDead(true);
      int harvestLevel = levels[(int)Upgradables.Harvest];
      int numFood = Mathf.RoundToInt(foodValue[level - 1] * harvestGain[harvestLevel - 1] * boostMod);
      int upgLevel = levels[(int)Upgradables.FoodSilo];
      int storeLimit = maxFood[upgLevel - 1];
      food += numFood;
      if ((int)food >= storeLimit)
      {
        food = storeLimit;
        GameManager.ShowMessage("Food Silo Full", "The food silo is full.");
        player.SetTarget(null);
      }
      QuestManager.UpdateQuests(QuestManager.Type.GatherFood, numFood);
      player.ShowReward(DamageText.Type.Food, numFood);

      // Finishing this step lets CheckTutorial move on to the next hint.
      if (TutorialSystem.IsReady(TutorialSystem.ID.GatherFood) && (int)food >= 10)
      {
        GameManager.ts.Hide();
        TutorialSystem.SetDone(TutorialSystem.ID.GatherFood);
        CheckTutorial();
      }

    }
    // Sounds use the same offset from MineTree as gatherMotion.
    GameManager.sm.PlaySound(gatherSound[(int)unitType - (int)UnitType.MineTree]);
    item.health--;
    if (item.health <= 0)
    {
      // Stores the respawn time, 20 s from now, as negative health for UpdateRespawns to compare
      // against Time.time.
      item.health = (long)-(Time.time + 20);
      item.Value = 1;
    }
    UpdateStores();
    GameManager.SaveSoon();
  }

  public void HitBlockage(SwitchController blockage)
  {
    int level = levels[(int)Upgradables.Pickaxe];
    Item totalEquip = PlayerManager.bags.totalEquip;
    float boostMod = 1f + totalEquip.boulderBoost;
    // Damage is the pickaxe table entry scaled by the boulder boost. For example, pickaxe level 2
    // (5 damage) with a 0.2 boost deals round(6.0) = 6.
    zoneCtrl.HitBlockage(blockage, Mathf.RoundToInt(pickaxeDamage[level - 1] * boostMod));
  }

  public void ClickStore(SwitchController store)
  {
    switch(store.stats.type)
    {
      case UnitType.MineCart:
        // Carts past level 10 exist only as transport and have no collect screen.
        if (store.stats.level <= 10)
          menuCtrl.ShowCollect();
        else
          GameManager.ShowMessage("Transport Cart", "That mine cart is used for\ntransport only, not storage.");
        break;
      case UnitType.WoodStore: menuCtrl.ShowUpgrades(); break;
      case UnitType.FoodSilo: menuCtrl.ShowStatus(); break;
    }
  }
}
