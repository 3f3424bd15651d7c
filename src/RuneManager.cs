/*
 * Packs up to four rune attributes into one int, six bits each, and turns them into stat values on
 * an Item. InitAttrs fills runeAttrs once. UpdateValues then reads as many attributes as the
 * item's stars allow and writes each value by reflection into the Item field named in infoList.
 * StatIterator reads the same fields back for display beside an optional compared item. Packed
 * attribute numbers are 1-based indexes into infoList.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class RuneManager {
  public class Stat {
    public float val, cmpVal;
    public string label;
  }

  public class Info {
    public Info(string field, float baseVal, string label, GuildInfo.ResType resType) {
      this.field = field;
      this.baseVal = baseVal;
      this.label = label;
      this.resType = resType;
    }
    public string field; 
    public float baseVal;
    public string label;
    public GuildInfo.ResType resType;
  }

  /// <summary>
  /// attrMask keeps the low six bits, which hold one packed attribute number, and attrShift is both
  /// that bit width and the count of candidate attributes per rune type.
  /// </summary>
  private const int attrMask = 0x3f, attrShift = 6, maxAttrs = 4;
  private const float primaryMulti = 1.2f, secondaryMulti = 0.8f;
  private const float starFactor = 1.2f, plusFactor = 0.25f;

  public static Info[] infoList = new Info[] {
    new Info("attackSpeedBoost", 0.01f, "Attack speed", GuildInfo.ResType.Both),
    new Info("pctWeaponDmg", 0.03f, "Weapon damage", GuildInfo.ResType.Both),
    new Info("spellPower", 0.03f, "Spell power", GuildInfo.ResType.Mana),
    new Info("critChance", 0.005f, "Critical chance", GuildInfo.ResType.Both),
    new Info("critDamage", 0.05f, "Critical damage", GuildInfo.ResType.Both),
    new Info("energyRegen", 0.012f, "Energy regeneration", GuildInfo.ResType.Energy),
    new Info("physicalRes", 0.02f, "Physical defense", GuildInfo.ResType.Both),
    new Info("magicRes", 0.02f, "Magic defense", GuildInfo.ResType.Both),
    new Info("healthBoost", 0.017f, "Max health", GuildInfo.ResType.Both),
    new Info("healthRegen", 0.008f, "Health regeneration", GuildInfo.ResType.Both),
    new Info("healingBoost", 0.012f, "Healing received", GuildInfo.ResType.Both),
    new Info("dodgeChance", 0.004f, "Dodge chance", GuildInfo.ResType.Both),
    new Info("bonusCoins", 0.028f, "Bonus gold coins", GuildInfo.ResType.Both),
    new Info("bonusExp", 0.028f, "Bonus experience", GuildInfo.ResType.Both),
    new Info("royalDragonBoost", 0.018f, "Royal dragon passives", GuildInfo.ResType.Both),
    new Info("goldMineBoost", 0.043f, "Gold mine rewards", GuildInfo.ResType.Both),
    new Info("movementBoost", 0.007f, "Movement speed", GuildInfo.ResType.Both),
    new Info("energyLessCost", 0.003f, "Energy cost reduction", GuildInfo.ResType.Energy),
  };

  /// <summary>
  /// Draws up to ten random tiers and returns the first whose infoList entry suits the player's
  /// guild resource type, else 1. Integer Random.Range excludes its top, so draws run from 1 to 17.
  /// </summary>
  public static int PrefTier() {
    GuildInfo.ResType myResType = PlayerGuild.current.info.resType;
    // try a few times to see if we can get a match
    for (int i = 0; i < 10; i++) {
      int tier = Random.Range(1, 18);
      GuildInfo.ResType resType = infoList[tier-1].resType;
      if (myResType == GuildInfo.ResType.Both ||
          resType == GuildInfo.ResType.Both ||
          myResType == resType) return tier;
    }
    return 1;
  }

  public static void UpdateValues(Item item) {
    item.goldPrice = (long)Mathf.Floor(item.CalcStat(100));
    // Attributes are rolled only on first use, while nothing is packed yet.
    if (item.runeAttrs == 0) InitAttrs(item);
    // One more attribute every two stars: 0 or 1 star gives 1, 2 or 3 give 2, and 6 gives 4.
    int numAttrs = 1 + item.stars/2;
    try {
      int attrs = item.runeAttrs;
      for (int i = 0; i < numAttrs; i++) {
        int attr = attrs & attrMask;
        attrs >>= attrShift;
        // Any exception in the loop, such as from an index outside infoList, is logged below and
        // ends the loop, leaving later fields unchanged.
        Info info = infoList[attr-1];
        if (info.field == null) continue;
        float val = item.CalcRuneStat(info.baseVal, starFactor, plusFactor);
        // The attribute in the lowest bits is the primary one and gets 1.2 times the value; the
        // others get 0.8 times.
        val *= i == 0 ? primaryMulti : secondaryMulti;
        // Every field string in infoList must name a public float field of Item for the value to
        // be set.
        FieldInfo field = typeof(Item).GetField(info.field);
        if (field != null) field.SetValue(item, val);
      }
    } catch (System.Exception err) {
      Debug.Log("RuneManager.UpdateValues exception: " + err);
    }
  }

  private static void InitAttrs(Item item) {
    // first make a list of valid attrs, excluding the same tier id
    List<int> list = new List<int>();
    // Each rune type owns six consecutive attribute numbers counted from AtkRune, so the type one
    // after AtkRune gets 7 to 12; removing the tier leaves five when it falls among them.
    int min = ((int)item.typeId - (int)ItemType.Id.AtkRune)*attrShift + 1;
    for (int i = 0; i < attrShift; i++) list.Add(min + i);
    list.Remove(item.tier);
    // Three distinct picks are ORed in and shifted up six bits each time, then the tier fills the
    // low bits, so from high to low it reads pick1, pick2, pick3, tier. UpdateValues therefore
    // treats the tier as primary. This relies on runeAttrs starting at zero.
    for (int i = 0; i < 3; i++) {
      int j = Random.Range(0,list.Count);
      item.runeAttrs |= list[j];
      item.runeAttrs <<= attrShift;
      list.RemoveAt(j);
    }
    item.runeAttrs |= item.tier;
  }

  /// <summary>
  /// Yields the label, item value and compared value for each shown attribute; one Stat object is
  /// overwritten on every step, so callers must copy values before advancing.
  /// </summary>
  public static IEnumerable StatIterator(Item item, Item cmpItem, bool previewStar) {
    int numAttrs = 1 + item.stars/2;
    // For example, 2 stars normally show 2 attributes but 1 when previewing.
    if (previewStar && item.stars%2 == 0) numAttrs--;
    Stat stat = new Stat();
    int tempAttrs = item.runeAttrs;
    for (int i = 0; i < numAttrs; i++) {
      int attrNum = tempAttrs & attrMask;
      tempAttrs >>= attrShift;
      Info info = infoList[attrNum-1];
      if (info.field == null) {
        // Entries without a field show stars*2 + pluses instead, e.g. 3 stars and 1 plus give 7.
        stat.val = item.stars*2 + item.pluses;
        stat.cmpVal = cmpItem != null ? cmpItem.stars*2 + cmpItem.pluses : 0;
      }
      else {
        FieldInfo field = typeof(Item).GetField(info.field);
        // The unboxing cast needs a float field; the compared value is 0 without a compare item.
        stat.val = (float)field.GetValue(item);
        stat.cmpVal = cmpItem != null ? (float)field.GetValue(cmpItem) : 0;
      }
      stat.label = info.label;
      yield return stat;
    }
  }
}
