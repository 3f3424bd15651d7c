/*
 * Spawns enemies from Resources prefabs under one shared "_Enemies" root, answers nearest-target
 * queries, applies area hits, and keeps per-run kill tallies in static state. SpawnEnemy creates
 * the root on first use, and the queries, HitCloseEnemies and ActiveCount scan its direct
 * children, returning nothing or zero before it exists. AddedEnemies and KilledEnemy fill the
 * count and kill dictionaries keyed by build, which StarProgress turns into a score of at most 3.
 * ResetCounts reports the kills to the trophy system and then clears all tallies.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyManager : MonoBehaviour {

  const float BOSS_SCALE = 2f;
  const float MINI_BOSS_SCALE = 1.5f;
  const float CRITTER_SCALE = 0.5f;
  const float SPIDER_BOSS_SCALE = 3f;
  const float LICH_BOSS_SCALE = 1.5f;

  public Transform enemyMiniMap, bossMiniMap;

  public HealthBar healthBar;
  public DamageText damageText;
  public ExitPortal exitPortal;
  public PickUpSpawn pickUpSpawn;

  public static GameObject enemyFolder = null;
  public static int totalCount = 0;
  public static int totalKills = 0;
  public static long killsXp = 0;
  public static long killsCoins = 0;
  public static bool showProgress = false;
  public static Dictionary<UnitStats.Build, int> buildCounts = new Dictionary<UnitStats.Build, int>();
  public static Dictionary<UnitStats.Build, int> buildKills = new Dictionary<UnitStats.Build, int>();

  public static bool waveCompleted = false;

  public void CreatePools() {
    damageText.CreatePool();
  }

  /// <summary>
  /// The build is checked first, then the unit type only for Boss; e.g. Boss with LargeSpider gives
  /// 3, Boss with an unlisted type gives 2, and None or any other build keeps 1.
  /// </summary>
  private static float EnemyScale(UnitType type, UnitStats.Build bossBuild) {
    if (bossBuild == UnitStats.Build.Critter) return CRITTER_SCALE;
    if (bossBuild == UnitStats.Build.MiniBoss) return MINI_BOSS_SCALE;
    if (bossBuild == UnitStats.Build.Boss) {
      switch (type) {
        case UnitType.LargeSpider:
        case UnitType.WarriorSpider:
        case UnitType.SpiderBoss: return SPIDER_BOSS_SCALE;
        case UnitType.Lich:
        case UnitType.ChaosLich:
        case UnitType.LichBoss:
        case UnitType.DeathLich: return LICH_BOSS_SCALE;
        default:
          return BOSS_SCALE;
      }
    }
    return 1f;
  }

  /// <summary>
  /// The stage is clamped to 1..8 and multiplied by the difficulty's enum value; e.g. stage 12 at
  /// difficulty 2 gives 10 * 8 * 2 = 160 extra levels.
  /// </summary>
  public static int DifficultyBoost() {
    return 10 * Mathf.Clamp(GameManager.stage, 1, 8) * (int)GameManager.difficulty;
  }
  
  /// <summary>
  /// Returns null when the type has no info or no prefab at "Enemies/&lt;type&gt;". A bossBuild
  /// other than None replaces the info build and also sets the scale; a level of 0 or below falls
  /// back to the info level, and campaign stages add DifficultyBoost to either one.
  /// </summary>
  public static EnemyController SpawnEnemy(UnitType type, Vector3 pos, Quaternion rot, UnitStats.Build bossBuild = UnitStats.Build.None, int level = 0) {
    float scale = EnemyScale(type, bossBuild);
    EnemyInfo info = EnemyInfo.GetInfo(type);
    if (info == null) return null;

    UnitStats.Build build = bossBuild != UnitStats.Build.None ? bossBuild : info.build;
    if (level <= 0) level = info.level;
    if (GameManager.IsCampaignStage()) level += DifficultyBoost();

    UnitStats stats = new UnitStats(build, type, level, info.attackParams);

    // Every scan in this class reads only the direct children of this root, so spawned enemies
    // must stay parented to it.
    if (enemyFolder == null) {
      enemyFolder = new GameObject("_Enemies");
      enemyFolder.transform.localPosition = Vector3.zero;
    }

    EnemyController enemyPrefab = Resources.Load("Enemies/" + type.ToString(), typeof(EnemyController)) as EnemyController;
    if (enemyPrefab == null) return null;

    EnemyController enemy = Object.Instantiate(enemyPrefab, pos, rot);
    // Passing true keeps the world pos and rot given to Instantiate.
    enemy.transform.SetParent(enemyFolder.transform, true);
    enemy.stats = stats;
    enemy.SetScale(scale, info.moveSpeed);
    return enemy;
  }

  /// <summary>
  /// Builds a level-1 unit with no missile type; because SetParent passes false, offset and rot are
  /// applied in newParent's local space.
  /// </summary>
  public static UnitController SpawnUnitObj(Transform newParent, UnitStats.Build build, UnitType type, Vector3 offset, Quaternion rot) {
    UnitStats stats = new UnitStats(build, type, 1, MissileManager.MissileType.None);

    UnitController prefab = Resources.Load("UnitObj/" + type.ToString(), typeof(UnitController)) as UnitController;
    if (prefab == null) return null;

    UnitController obj = Object.Instantiate(prefab);
    obj.transform.SetParent(newParent, false);
    obj.transform.localPosition = offset;
    obj.transform.localRotation = rot;
    obj.stats = stats;
    return obj;
  }

  public static UnitController ClosestEnemy(Vector3 pos, bool bossOnly) {
    if (enemyFolder == null) return null;
    UnitController result = null;
    float closestDist2 = 0;

    foreach (Transform child in enemyFolder.transform) {
      float dist2 = (child.position - pos).sqrMagnitude;
      // Distance is tested before GetComponent, so children no closer than the current best skip
      // the lookup; closestDist2 is compared only once result is set, so the first qualifying
      // child sets the baseline.
      if (result != null && dist2 >= closestDist2) continue;
      UnitController unit = child.GetComponent<UnitController>();
      if (unit == null || unit.health <= 0 || !unit.stats.IsEnemy()) continue;
      if (bossOnly && !unit.stats.IsBossType()) continue;
      result = unit;
      closestDist2 = dist2;
    }
    return result;
  }

  /// <summary>
  /// Checks spawn points under the "Enemies" child of each active map under the "Maps" root,
  /// skipping inactive points and Infinite spawns, with the same distance-first pruning as
  /// ClosestEnemy.
  /// </summary>
  public static EnemySpawn ClosestPendingSpawn(Vector3 pos) {
    GameObject mapFolder = UIUtils.FindRootObj("Maps");
    if (mapFolder == null) return null;
    EnemySpawn result = null;
    float closestDist2 = 0;

    foreach (Transform map in mapFolder.transform) {
      if (!map.gameObject.activeSelf) continue;
      Transform groupsObj = map.Find("Enemies");
      if (groupsObj == null) continue;

      foreach (Transform child in groupsObj) {
        if (!child.gameObject.activeSelf) continue;
        float dist2 = (child.position - pos).sqrMagnitude;
        if (result != null && dist2 >= closestDist2) continue;
        EnemySpawn spawn = child.GetComponent<EnemySpawn>();
        if (spawn == null || spawn.spawnType == EnemySpawn.SpawnType.Infinite) continue;
        result = spawn;
        closestDist2 = dist2;
      }
    }
    return result;
  }

  /// <summary>
  /// Portals are looked for among the children of the enemy root.
  /// </summary>
  public static ExitPortal ClosestPortal(Vector3 pos) {
    if (enemyFolder == null) return null;
    ExitPortal result = null;
    float closestDist2 = 0;

    foreach (Transform child in enemyFolder.transform) {
      float dist2 = (child.position - pos).sqrMagnitude;
      if (result != null && dist2 >= closestDist2) continue;
      ExitPortal portal = child.GetComponent<ExitPortal>();
      if (portal == null) continue;
      result = portal;
      closestDist2 = dist2;
    }
    return result;
  }

  // Central location to decide whether missile hit the enemy and not have multiple raycasts perform it
  public static void HitCloseEnemies(UnitController attacker, UnitStats.Attack attackInfo, Vector3 centerPos, float radius, Vector3 playerPos, float playerDist, Quaternion playerRot, float chargeWidth, int maxHits, UnitController ignoreUnit) {
    if (enemyFolder == null) return;
    UnitController[] topUnits = maxHits > 0 ? new UnitController[maxHits] : null;
    float radius2 = radius * radius;
    float playerRadius2 = playerDist > 0 ? playerDist * playerDist : 0;  // needed only for missiles spawned at the player
    Vector3 chargeForward = chargeWidth > 0 ? playerRot * Vector3.forward : Vector3.zero;  // chargeWidth in mouse spells, i.e. lines towards the mouse position            
    int counter = 0;

    foreach (Transform child in enemyFolder.transform) {
      // A unit must lie within radius of centerPos and, when playerDist is positive, also within
      // playerDist of playerPos.
      if ((child.position - centerPos).sqrMagnitude > radius2) continue;
      if (playerDist > 0) {
        if ((child.position - playerPos).sqrMagnitude > playerRadius2) continue;
      }

      if (chargeWidth > 0) {
        // Projects the unit onto the line through centerPos along the player's facing, then
        // rejects it if its perpendicular distance from that line exceeds chargeWidth.
        float forwardDist = Vector3.Dot(child.position - centerPos, chargeForward);
        Vector3 onLine = centerPos + chargeForward * forwardDist;
        if ((child.position - onLine).magnitude > chargeWidth) continue;
      }
      UnitController unit = child.GetComponent<UnitController>();
      if (unit == null || unit.health <= 0 || unit == ignoreUnit) continue;

      if (maxHits > 0) {
        // Reservoir sampling: the first maxHits eligible units fill the slots in order, and each
        // later unit takes a random slot with chance maxHits / (counter + 1). E.g. with maxHits 2,
        // the third unit draws 0, 1 or 2 and replaces a slot only on 0 or 1, so every eligible
        // unit is equally likely to be hit.
        int randIndex = (counter < maxHits) ? counter : Random.Range(0, counter + 1);
        if (randIndex < maxHits) topUnits[randIndex] = unit;
      }
      else unit.TakeHit(attacker, attackInfo);
      counter++;
    }

    if (maxHits > 0) {
      // Bounding by counter stops the loop before unfilled slots when fewer units qualified than
      // maxHits.
      for (int i = 0; i < maxHits && i < counter; i++) {
        UnitController unit = topUnits[i];
        unit.TakeHit(attacker, attackInfo);
      }
    }
  }

  public static int ActiveCount() {
    // Counts every direct child of the root, whatever components it has.
    return enemyFolder == null ? 0 : enemyFolder.transform.childCount;
  }

  public static void AddedEnemies(UnitStats.Build bossBuild, UnitType enemyType, int num) {
    // A build seen for the first time gets a new entry starting at num.
    totalCount += num;
    if (buildCounts.ContainsKey(bossBuild)) buildCounts[bossBuild] += num;
    else buildCounts.Add(bossBuild, num);
  }

  public static int EnemyCount(UnitStats.Build bossBuild) {
    return buildCounts.ContainsKey(bossBuild) ? buildCounts[bossBuild] : 0;
  }


  public static float StarProgress() {
    // When a boss was registered, the score is 1 once any boss dies and 0 before. Otherwise
    // critters weigh 0.1; e.g. 10 regular and 20 critters with 4 and 10 killed gives 2.5 * 5 / 12
    // ≈ 1.04. With nothing registered the base is 2, and killing any mini boss adds 1.
    if (EnemyCount(UnitStats.Build.Boss) > 0) return EnemyKills(UnitStats.Build.Boss) > 0 ? 1f : 0f;
    float totalEnemies = EnemyCount(UnitStats.Build.None) + EnemyCount(UnitStats.Build.Critter) * 0.1f;
    float weightedKills = EnemyKills(UnitStats.Build.None) + EnemyKills(UnitStats.Build.Critter) * 0.1f;
    float result = Mathf.Clamp(totalEnemies > 0 ? (2.5f * weightedKills / totalEnemies) : 2f, 0f, 2f);
    if (EnemyKills(UnitStats.Build.MiniBoss) > 0) ++result;
    return result;
  }

  public static void KilledEnemy(UnitStats stats, long xp, long coins) {
    totalKills += 1;

    UnitStats.Build build = stats.build;
    // Builds other than boss types, Critter and EnemyObject are counted under None, the key
    // StarProgress reads for regular enemies.
    if (!stats.IsBossType() && build != UnitStats.Build.Critter && build != UnitStats.Build.EnemyObject) build = UnitStats.Build.None;

    if (buildKills.ContainsKey(build)) buildKills[build] += 1;
    else buildKills.Add(build, 1);

    killsXp += xp;
    killsCoins += coins;

    // Campaign stages show the star score, while other modes show raw kills against the registered
    // total.
    if (showProgress && HudController.inst != null) {
      if (GameManager.IsCampaignStage()) HudController.inst.ShowStarProgress(StarProgress());
      else HudController.inst.ShowProgress("Enemies", totalKills, totalCount);
    }

    QuestManager.UpdateQuests(QuestManager.Type.EnemyKills, 1);
  }

  public static int EnemyKills(UnitStats.Build bossBuild) {
    return buildKills.ContainsKey(bossBuild) ? buildKills[bossBuild] : 0;
  }

  public static void ResetCounts() {
    // Kills are reported as trophy gain before the totals are cleared, and only when at least one
    // enemy died.
    if (totalKills > 0) AchManager.AddTrophyGain(AchManager.TrophyType.EnemyKills, totalKills);
    totalCount = 0;
    totalKills = 0;
    killsXp = 0;
    killsCoins = 0;
    showProgress = false;
    buildCounts.Clear();
    buildKills.Clear();
  }
}
