using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns treasure chests, rolls what they hold and keeps what was collected until a report pays
/// it out.
/// </summary>
public class TreasureManager : MonoBehaviour {
  const int MAX_LEVEL = 250;
  const int MAX_ARMOR_PLUSES = 50;

  public TreasureController treasurePrefab;
  public TreasureItem treasureItem;
  public TreasureLabel treasureLabel;
  public Transform treasureMiniMap;

  public static string[] shardNames = { "Small Shard", "Medium Shard", "Large Shard", "Huge Shard" };
  // Bag contents by tier - 1; a chest's difficulty, plus two for a royal chest, picks the tier.
  public static long[] tierPoints = { 20, 40, 80, 150, 300, 600 };
  public static long[] tierGems = { 1, 2, 3, 5, 8, 12 };

  public static int collectedChests = 0;
  public static List<Item> collectedItems = new List<Item>();

  static GameObject treasureFolder = null;

  public static void ResetCounts() {
    collectedChests = 0;
    collectedItems.Clear();
  }

  public static TreasureController SpawnTreasure(Vector3 pos, Quaternion rot, int level) {
    // Chests share one root folder per scene, which ClosestChest scans.
    if (treasureFolder == null) {
      treasureFolder = new GameObject("_Treasure");
    }
    TreasureController chest = Instantiate(GameManager.tm.treasurePrefab, pos, rot);
    chest.transform.SetParent(treasureFolder.transform, true);
    chest.level = level;
    return chest;
  }

  public static TreasureController ClosestChest(Vector3 pos) {
    if (treasureFolder == null) return null;
    TreasureController result = null;
    float closestDist2 = 0;

    foreach (Transform child in treasureFolder.transform) {
      float dist2 = (child.position - pos).sqrMagnitude;
      if (result != null && dist2 >= closestDist2) continue;
      TreasureController chest = child.GetComponent<TreasureController>();
      if (chest == null || chest.IsOpen()) continue;
      result = chest;
      closestDist2 = dist2;
    }
    return result;
  }

  public static Item CreateTreasure(bool isRoyal, int level, GameManager.Difficulty difficulty) {
    int boost = (int)difficulty + (isRoyal ? 2 : 0);
    int tier = Mathf.Min(1 + boost, tierPoints.Length);
    Item item = null;
    int roll = Random.Range(0, 100);
    if (roll < 30) {
      // ChestReportController pays a coin bag by the chest level kept in its pluses.
      item = new Item(ItemType.Id.BagOfCoins, tier, 0, level, 0);
    } else if (roll < 42) {
      item = new Item(ItemType.Id.BagOfPoints, tier, 0, 0, 0);
    } else if (roll < 50 + 2 * boost) {
      item = new Item(ItemType.Id.BagOfGems, tier, 0, 0, 0);
    } else if (roll < 60 + 2 * boost) {
      item = new Item(ItemType.Id.RuneDust, tier, 0, 0, 0);
    } else if (roll < 65 + 2 * boost) {
      item = new Item(ItemType.Id.ChestKey, tier, 0, 0, 0);
    } else {
      return CreateGear(level, boost);
    }
    item.stars = 0;   // so that no star image is shown
    return item;
  }

  static Item CreateGear(int level, int boost) {
    // Any armour piece or weapon except the special armour sets.
    List<ItemType> poss = new List<ItemType>();
    foreach (ItemType type in ItemType.allTypes) {
      if (type.id >= ItemType.Id.BagOfCoins || type.grpId == ItemGrp.Id.Special1 ||
          type.grpId == ItemGrp.Id.Special2 || type.grpId == ItemGrp.Id.Special3) continue;
      poss.Add(type);
    }
    ItemType t = poss[Random.Range(0, poss.Count)];

    // The chest level, out of the top level 250, sets how far up the tiers the item is.
    float frac = Mathf.Clamp01((float)level / MAX_LEVEL);
    int tier, pluses = 0;
    if (t.locns >= EquipLocn.HEAD && t.locns <= EquipLocn.FEET) {
      // Armour counts tiers of ten pluses, e.g. 23 of 50 is tier 3 with +3.
      int total = Mathf.Clamp(Mathf.RoundToInt(frac * MAX_ARMOR_PLUSES), 1, MAX_ARMOR_PLUSES);
      tier = (total - 1) / 10 + 1;
      pluses = (total - 1) % 10 + 1;
    } else {
      int maxTier = GameManager.im.GetMaxTier(t.id);
      tier = Mathf.Clamp(Mathf.RoundToInt(frac * maxTier), 1, maxTier);
    }

    // Each boost step makes every further star more likely.
    int stars = 1;
    while (stars < 6 && Random.Range(0, 100) < 20 + 10 * boost) {
      stars++;
    }
    return new Item(t.id, tier, stars, pluses, 0);
  }

  public static string TreasureName(Item item, long num = 0) {
    string name;
    switch (item.typeId) {
    case ItemType.Id.BagOfCoins: name = "Gold Coin"; break;
    case ItemType.Id.BagOfPoints: name = "Guild Point"; break;
    case ItemType.Id.BagOfGems: name = "Premium Gem"; break;
    case ItemType.Id.ChestKey: name = "Chest Key"; break;
    case ItemType.Id.RuneDust: return num > 0 ? FormatNum.Format(num, false) + " rune dust" : "Rune Dust";
    default: return item.GetFullName();
    }
    // Over the chest the amount is not known yet; the report shows it, e.g. "1200 gold coins".
    if (num <= 0) return name + "s";
    return FormatNum.Format(num, false) + " " + name.ToLower() + (num != 1 ? "s" : "");
  }
}
