using System.Collections.Generic;
using UnityEngine;

public abstract class MapController : MonoBehaviour {
  private const int ITEM_ROT_ANGLE = 117;
  private const int ENEMY_LOW_RANGE = 2;
  private const int ENEMY_HIGH_RANGE = 3;

  protected void SetupMapItems(Transform map, Names.MapItems mapItems, Transform[] prefabList, Vector3 adjPos) {
    Transform root = map.Find(mapItems.ToString());
    if (root == null) { return; }    // skip map with no items

    // Store all set children
    var itemList = new List<Transform>();
    foreach (Transform child in root) {
      itemList.Add(child);
    }

    // Replace marks with chosen items
    foreach (Transform child in itemList) {
      // Adding the stage makes the same marker pick a different prefab and rotation on each stage.
      int itemNum = GetItemNum(mapItems, child.name) + GameManager.stage;
      Vector3 adjP = child.localPosition + adjPos;
      // Scale is never below 1, so a marker shrunk in the editor still yields a full-size item.
      float scale = Mathf.Max(child.localScale.x, 1f);

      // Destroy temporary marker
      Destroy(child.gameObject);

      if (prefabList == null || prefabList.Length <= 0) { continue; }

      // Locate prefab to use
      int prefabIdx = GetPrefabIdx(itemNum, prefabList.Length);
      // An empty slot in the prefab list leaves that marker with nothing in its place.
      if (prefabList[prefabIdx] == null) { continue; }

      Quaternion rot;
      if (mapItems == Names.MapItems.Decos) {
        // Decorations face the camera and only turn within -90..+89 degrees, e.g. itemNum 3 gives
        // 351 % 180 - 90 = 81.
        rot = GameManager.cameraDir * Quaternion.AngleAxis(((itemNum * ITEM_ROT_ANGLE) % 180) - 90, Vector3.up);
      } else {
        // A negative itemNum gives a negative remainder here, which is still a valid angle.
        rot = Quaternion.AngleAxis((itemNum * ITEM_ROT_ANGLE) % 360, Vector3.up);
      }

      Transform obj = Instantiate(prefabList[prefabIdx]);
      obj.SetParent(root, false);
      obj.localPosition = adjP;
      obj.localScale = Vector3.one * scale;
      obj.localRotation = rot;
    }
  }

  /// <summary>
  /// Treasure ignores the marker name and gets a random 0..255; other markers use the number after
  /// the first '_', e.g. "Rock_12" gives 12.
  /// </summary>
  private int GetItemNum(Names.MapItems mapItems, string itemName) {
    if (mapItems == Names.MapItems.Treasures) {
      return Random.Range(0, 256);
    }

    int idx = itemName.IndexOf('_');
    if (idx >= 0) {
      return FormatNum.ParseInt(itemName.Substring(idx + 1));
    }

    return 0;   // Default, shouldn't happen, but prevents a bug from ejecting the player (e.g. a null item)
  }

  /// <summary>
  /// Each trailing zero bit of itemNum moves one prefab further, so later prefabs are rarer: odd
  /// numbers use 0, 2 uses 1, 4 uses 2, capped at max - 1. Zero has unlimited trailing zeros and
  /// always gets the last prefab.
  /// </summary>
  private int GetPrefabIdx(int itemNum, int max) {
    int ret = 0;
    while (ret + 1 < max && itemNum % 2 == 0) {
      ret++;
      itemNum >>= 1;
    }
    return ret;
  }

  protected void SetupTreasure(Transform map, Names.MapItems mapItems, int treasurePercent, int maxWave) {
    Transform root = map.Find(mapItems.ToString());
    if (root == null) { return; }    // skip map with no items

    // Store all set children
    var itemList = new List<Transform>();
    foreach (Transform child in root) {
      itemList.Add(child);
    }

    // Setup Treasure randomness
    EnemyInfo.SetWaveRange(maxWave);
    var checkType = EnemyInfo.GetWaveEnemy(0.0f);
    int lvl = EnemyInfo.GetInfo(checkType).level;

    // Replace marks with chosen items
    foreach (Transform child in itemList) {
      // Treasure is dropped one unit below its marker.
      Vector3 adjP = child.localPosition + Vector3.down;

      // Destroy temporary marker
      Destroy(child.gameObject);

      // See if spawning treasure
      if (Random.Range(0, 100) < treasurePercent) {
        Quaternion dir = GameManager.cameraDir;
        // Treasure comes from TreasureManager rather than being parented under root, so its scale
        // is reset explicitly.
        var tc = TreasureManager.SpawnTreasure(adjP, dir, lvl);
        tc.transform.localScale = Vector3.one;
      }
    }
  }

  protected void SetupEnemies(Transform map, Names.MapItems mapItems, int maxWave, int enemyLevel, int numCritters) {
    Transform root = map.Find(mapItems.ToString());
    if (root == null) { return; }    // skip map with no items

    // Store all set children
    var itemList = new List<Transform>();
    foreach (Transform child in root) {
      itemList.Add(child);
    }

    // Setup Enemy randomness
    EnemyInfo.SetWaveRange(maxWave);
    int worldStage = GameManager.stage;
    UnitType checkType = EnemyInfo.GetWaveEnemy(0.0f);   // Check what the world sould have for Critters
    int gameLevel = (enemyLevel > 0) ? enemyLevel : EnemyInfo.GetInfo(checkType).level;   // Critter Level takes priority

    // Replace marks with chosen items
    float extraCritters = (float)numCritters / itemList.Count;
    float critterMod = 0.0f;
    foreach (Transform child in itemList) {
      if (child.gameObject.activeSelf == false) { continue; }  // Skip if not visible
      bool speciesAssigned = false;
      int itemNum = GetItemNum(mapItems, child.name) + worldStage;
      EnemySpawn es = child.GetComponent<EnemySpawn>();
      if (es != null) {
        if (es.enemyLevel <= 0) { es.enemyLevel = enemyLevel; }        // chest's enemyLevel from critter's enemyLevel
        if (es.critterLevel <= 0) { es.critterLevel = gameLevel; }     // chest's level logic

        // For regions, chosen is always enemy.  For worlds, choice is weighted.
        if (mapItems == Names.MapItems.Enemies && es.chosenEnemy == UnitType.None) {
          // Two hashes of itemNum each lie in 0..63, so their difference over 64 falls between
          // -63/64 and +63/64.
          float ratio = ((((37 * itemNum) % 64) - ((23 * itemNum) % 64)) / 64.0f);
          es.chosenEnemy = EnemyInfo.GetWaveEnemy(ratio);   // EnemySpawn chosenEnemy from world wave having an enemy, & within wave
        }

        if (es.numCritters < 0) {
          // Spread out extra critters over the range (ex. 1.25 -> 1, 1, 2, 1)
          critterMod += extraCritters;
          // The fractional remainder carries over, so over many spawns the total matches
          // numCritters, e.g. 1.25 each gives 1, 1, 2, 1.
          es.numCritters = Mathf.RoundToInt(critterMod);
          critterMod -= es.numCritters;
        }

        // For generic spawns
        UnitStats.Build tags = (es.enemyState == EnemySpawn.EnemyState.Critter) ? UnitStats.Build.Critter : UnitStats.Build.None;
        if (es.spawnType == EnemySpawn.SpawnType.Once) {
          if (es.chosenEnemy != UnitType.None) {
            EnemyManager.AddedEnemies(tags, es.chosenEnemy, 1);
          }
          if (es.numCritters > 0) {
            EnemyManager.AddedEnemies(UnitStats.Build.Critter, UnitType.None, es.numCritters);
          }
          speciesAssigned = true;
        }

        // For limited spawns
        if (es.spawnType == EnemySpawn.SpawnType.Limited) {
          if (es.chosenEnemy != UnitType.None) {
            // Limited spawns register spawnLimit enemies, and critters are scaled by the same
            // limit.
            EnemyManager.AddedEnemies(tags, es.chosenEnemy, es.spawnLimit);
          }
          if (es.numCritters > 0) {
            EnemyManager.AddedEnemies(UnitStats.Build.Critter, UnitType.None, es.spawnLimit * es.numCritters);
          }
        }
      }

      // Limited spawns leave speciesAssigned false, so a UnitController on the same marker is
      // still set up below.
      if (speciesAssigned == false) {                                       // No species set, it's part of the Path
        UnitController uc = child.GetComponent<UnitController>();          // Need to do this for unit spawns without EnemySpawn
        if (uc != null) {
          // worldStage is used as a 1-based row of stageLevels, so stage 0 would index out of
          // range.
          int objLevel = (EnemyInfo.stageLevels[worldStage - 1, (int)EnemyInfo.StageData.MinLevel] + EnemyInfo.stageLevels[worldStage - 1, (int)EnemyInfo.StageData.MaxLevel]) / 2 + EnemyManager.DifficultyBoost();

          UnitType unitType = UnitType.EnemyObject;
          try {
		          string unitName = uc.name;
		          int idx = unitName.IndexOf("_");
		          // Only the part before the first '_' names the unit type, e.g. "FireSpawn_2"
		          // becomes FireSpawn; a name starting with '_' is left whole.
		          if (idx > 0) {
		          	unitName = unitName.Substring(0, idx);
		          }
              unitType = (UnitType)System.Enum.Parse(typeof(UnitType), unitName);
          } catch {
          	// Do nothing, if unitType cannot be parsed it was removed, so ignore spawner and enemy
          }
          MissileManager.MissileType theMissile = MissileManager.MissileType.Bolt;
          if (unitType == UnitType.LavaPiller) { theMissile = MissileManager.MissileType.FireBall; }
          if (unitType == UnitType.FireSpawn) { theMissile = MissileManager.MissileType.FlameArea; }
          if (unitType == UnitType.IceSpawn) { theMissile = MissileManager.MissileType.FrostNova; }
          if (unitType == UnitType.DarkSpawn) { theMissile = MissileManager.MissileType.DarkPrison; }
          uc.stats = new UnitStats(UnitStats.Build.EnemyObject, unitType, objLevel, theMissile);
          // Elemental spawners hit an area around themselves at half attack speed and cannot be
          // killed.
          if (unitType == UnitType.FireSpawn || unitType == UnitType.IceSpawn || unitType == UnitType.DarkSpawn) {
            uc.stats.attacks[0].aoe = UnitStats.AoE.SelfMedium;
            if (unitType == UnitType.IceSpawn) { uc.stats.attacks[0].effect = UnitStats.Effect.Slow; }
            if (unitType == UnitType.DarkSpawn) { uc.stats.attacks[0].effect = UnitStats.Effect.VerySlow; }
            uc.stats.attackSpeedFactor = 0.5f;
            uc.unkillable = true;
          }

          // If added spawner is not yet active, it won't start moving
          uc.StartPlaying();
        }
      }
    }
  }
}
