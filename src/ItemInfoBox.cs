/*
 * Shows a popup describing one item: its name, slot type, efficiency, a stat list compared against
 * a given item and its requirements, plus a price or cost line that depends on the mode. ShowItem
 * fills every field and sets the open flag, and Update then fades and scales the box in or out on
 * real time and deactivates it once fully hidden. HideItem only clears the flag, so the fade-out
 * runs over the next frames. The button handlers send messages up the hierarchy for a parent to
 * handle.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class ItemInfoBox : MonoBehaviour {

  /// <summary>
  /// Chooses which price or cost line is shown and whether the stat list is read as a compare view.
  /// </summary>
  public enum Mode {
    None = 0,
    SellCoin = 1,
    BuyCoin = 2,
    BuyGems = 3,
    EquipCompare = 4,
    ImproveStar = 5,
    ImproveCompare = 6,
    ImprovePlus = 7,
    Reduce = 8,
  }

  /// <summary>
  /// Indexed by ImproveShards.shardIdx and kept in the same order as the shard item ids that follow
  /// SmallShard. That means four entries, indexes 0 to 3.
  /// </summary>
  private static Color[] shardTextColors = {
    new Color(0.4f, 1f, 0.4f), new Color(0.4f, 0.8f, 1f),
    new Color(0.8f, 0.6f, 1f), new Color(1f, 0.6f, 0.4f)
  };

  public Text title;
  public ItemSlot slot;
  public Text profText;
  public Text locnText;
  public Text desc;
  public Text actionText;
  public GameObject trashBtn;
  public GameObject compareBtn;
  public Text compareLabel;
  public Text gemText;
  public Text coinText;
  public Text dustText;
  public Text shardText;
  public Image shardIcon;
  public Text shardCoins;

  private CanvasGroup canvasGroup;
  private bool open;
  /// <summary>
  /// Current fade level from 0 to 1, changed only in Update; it drives the opacity, the scale and
  /// whether clicks are caught.
  /// </summary>
  private float alpha;
  /// <summary>
  /// Set by ShowItem for the two compare modes; CloseClicked reads it to pick which message to
  /// send.
  /// </summary>
  private bool isCompare;
  /// <summary>
  /// Real time of the previous Update, so the fade keeps moving even when the game's time scale is
  /// zero.
  /// </summary>
  private float lastRealTime;

  /// <summary>
  /// Starts fully transparent and not catching clicks, whatever the fade level is, until Update
  /// raises it.
  /// </summary>
  void Start () {
    canvasGroup = GetComponent<CanvasGroup>();
    canvasGroup.alpha = alpha;
    canvasGroup.blocksRaycasts = false;
    lastRealTime = Time.realtimeSinceStartup;
  }

  /// <summary>
  /// Resets the clock on reactivation; otherwise the first delta would include all the time the box
  /// was inactive and the fade would jump straight to its end.
  /// </summary>
  void OnEnable () {
    lastRealTime = Time.realtimeSinceStartup;
  }

  void Update () {
    float now = Time.realtimeSinceStartup;
    float delta = now - lastRealTime;
    lastRealTime = now;
    // Once fully open there is nothing left to animate. A closed box never reaches this state
    // because it deactivates itself at zero.
    if (open && alpha == 1f) {
      return;
    }
    // Fades at 5 units per second, so a full fade takes 0.2 seconds. For example, a 0.05 second
    // frame while opening moves alpha from 0.5 to 0.75.
    alpha = Mathf.Clamp01(alpha + delta * (open ? 5 : -5));
    // Width follows alpha while height goes from half to full, so at alpha 0.5 the scale is 0.5 by
    // 0.75.
    canvasGroup.transform.localScale = new Vector3(alpha, (1f + alpha) / 2f, 0f);
    canvasGroup.alpha = alpha;
    // Clicks pass through the box until it is fully opaque, and again as soon as it starts to fade
    // out.
    canvasGroup.blocksRaycasts = alpha == 1f;
    if (!open && alpha == 0f) {
      canvasGroup.gameObject.SetActive(false);
    }
  }

  public bool IsShowing() {
    return open;
  }

  /// <summary>
  /// cmpItem is the item the stats are compared against, and cmpOffHand adds its damage and spell
  /// power to that comparison for weapons. A null item shows "Nothing" with empty text fields.
  /// </summary>
  public void ShowItem(Item item, EquipLocn locn, Item cmpItem, Item cmpOffHand,
      string actionLabel, Mode mode) {
    open = true;
    gameObject.SetActive(true);
    slot.SetItem(item, locn, false);
    if (item != null) {
      title.text = item.GetFullName(true);
      locnText.text = GetLocnText(item);
      profText.text = GetProfText(item, locn);
      desc.text = GetDesc(item, locn, cmpItem, cmpOffHand, mode);
    } else {
      title.text = "<color=#cccccc>Nothing</color>";
      locnText.text = string.Empty;
      profText.text = string.Empty;
      desc.text = string.Empty;
    }
    bool isRune = item != null && item.IsRune();
    // In compare mode the action button is hidden, and a label says whether the box shows the
    // equipped item or the improved result.
    isCompare = mode == Mode.EquipCompare || mode == Mode.ImproveCompare;
    if (actionLabel != null && !isCompare) {
      actionText.text = actionLabel;
      actionText.transform.parent.gameObject.SetActive(true);
    } else {
      actionText.transform.parent.gameObject.SetActive(false);
    }
    trashBtn.SetActive(false);
    // The scales button appears only for an item that is not in an equipment slot, not already
    // compared and not a tome.
    compareBtn.SetActive(locn == EquipLocn.NONE && !isCompare && item != null &&
        item.type.grpId != ItemGrp.Id.Tome);
    compareLabel.gameObject.SetActive(isCompare);
    if (isCompare) {
      compareLabel.text = mode == Mode.EquipCompare ? "Currently Equipped" :
          (isRune ? "Improved Rune Stats" : "Improved Item Stats");
    }

    // Turns the item discount buff into a price multiplier; a buff of 0.1 gives 0.9.
    float priceFactor = 1f - AbilityInfo.CalcBuff(AbilityInfo.Buff.ItemDiscount);
    long price = 0;
    // All four price panels start hidden, and each case below turns on the one it uses.
    gemText.transform.parent.gameObject.SetActive(false);
    dustText.transform.parent.gameObject.SetActive(false);
    coinText.transform.parent.gameObject.SetActive(false);
    shardText.transform.parent.gameObject.SetActive(false);
    switch (mode) {
      case Mode.SellCoin:
      case Mode.BuyCoin:
      case Mode.EquipCompare:
        // Tomes and empty slots show no price in these modes. Runes are priced in dust, other
        // items in coins.
        if (item == null || item.type.grpId == ItemGrp.Id.Tome) {
          coinText.transform.parent.gameObject.SetActive(false);
          dustText.transform.parent.gameObject.SetActive(false);
        } else {
          price = item.GetPrice(priceFactor, mode == Mode.BuyCoin ?
              Item.PriceType.Buy : Item.PriceType.Sell);
          if (isRune) {
            dustText.transform.parent.gameObject.SetActive(true);
            dustText.text = FormatNum.Format(price, false);
          } else {
            coinText.transform.parent.gameObject.SetActive(true);
            coinText.text = FormatNum.Format(price, false);
          }
        }
        break;
      // The improve cost takes the item discount in GetPrice and then a second discount that
      // depends on whether the item is a rune. For example, 1000 with a 0.25 buff becomes 750.
      // Non-rune items that need shards show the shard panel with the coin cost instead of the
      // plain coin line.
      case Mode.ImproveStar:
        price = item.GetPrice(priceFactor, Item.PriceType.ImproveStar);
        float improveDiscount = AbilityInfo.CalcBuff(item.IsRune() ?
            AbilityInfo.Buff.LessUpgradeDust : AbilityInfo.Buff.LessUpgradeCoins);
        price = (long)Mathf.Round(price * (1f - improveDiscount));
        ItemManager.ImproveShards shards = GameManager.im.GetImproveShards(item);
        if (isRune) {
          dustText.transform.parent.gameObject.SetActive(true);
          dustText.text = "Improve quality for " + FormatNum.Format(price, false);
        } else if (shards.numShards > 0) {
          shardText.transform.parent.gameObject.SetActive(true);
          shardText.color = shardTextColors[shards.shardIdx];
          shardText.text = "+ " + shards.numShards;
          // The shard item id is worked out as SmallShard plus an offset, so the shard ids must
          // stay consecutive.
          Item shardItem = new Item(ItemType.Id.SmallShard + shards.shardIdx, 0, 0, 0, 0);
          shardIcon.sprite = GameManager.im.GetIconInfo(shardItem).sprite;
          shardCoins.text = "Improve for  " + FormatNum.Format(price, false);
        } else {
          coinText.transform.parent.gameObject.SetActive(true);
          coinText.text = "Improve quality for " + FormatNum.Format(price, false);
        }
        break;
      case Mode.ImprovePlus:
        dustText.transform.parent.gameObject.SetActive(true);
        price = item.GetPrice(priceFactor, Item.PriceType.ImprovePlus);
        price = (long)Mathf.Round(price *
            (1f - AbilityInfo.CalcBuff(AbilityInfo.Buff.LessUpgradeDust)));
        dustText.text = "Add +1 boost for " + FormatNum.Format(price, false);
        break;
      // Reducing a rune shows its sell price as the dust it gives back.
      case Mode.Reduce:
        dustText.transform.parent.gameObject.SetActive(true);
        price = item.GetPrice(priceFactor, Item.PriceType.Sell);
        dustText.text = "Reduce rune to " + FormatNum.Format(price, false);
        break;
      case Mode.BuyGems:
        gemText.transform.parent.gameObject.SetActive(true);
        gemText.text = FormatNum.Format(item.gemPrice, false);
        break;
    }

    // Buying an unequipped item points the compare tutorial at the scales button. Opening the
    // compare view while that tutorial is still pending hides it, marks it done and schedules a
    // save.
    if (locn == EquipLocn.NONE) {
      if (mode == Mode.BuyCoin || mode == Mode.BuyGems) {
        if (TutorialSystem.IsReady(TutorialSystem.ID.CompareItem)) {
          GameManager.ts.Show(TutorialTextBox.Position.Middle,
              "To compare the item with the\nequipped item, click the scales.",
              false).AddArrow(compareBtn.transform, false, 180f);
        }
      }
    }
    if (mode == Mode.EquipCompare &&
        TutorialSystem.IsReady(TutorialSystem.ID.CompareItem)) {
      GameManager.ts.Hide();
      TutorialSystem.SetDone(TutorialSystem.ID.CompareItem);
      GameManager.SaveSoon(60f);
    }
  }

  /// <summary>
  /// ShowItem always hides the trash button, so this must be called after ShowItem to show it.
  /// </summary>
  public void AllowTrash() {
    trashBtn.SetActive(true);
  }

  public void HideItem() {
    open = false;
  }

  /// <summary>
  /// Gives the item group name on one line and its slot type on the next. A locns value without a
  /// case leaves only the group name and a trailing newline.
  /// </summary>
  private string GetLocnText(Item item) {
    if (item.type == null || item.grp == null) {
      return string.Empty;
    }
    StringBuilder builder = new StringBuilder();
    builder.Append(item.grp.name).Append("\n");
    switch (item.type.locns) {
      case EquipLocn.HEAD:
        builder.Append("Head");
        break;
      case EquipLocn.TORSO:
        builder.Append("Torso");
        break;
      case EquipLocn.GLOVES:
        builder.Append("Gloves");
        break;
      case EquipLocn.LEGS:
        builder.Append("Legs");
        break;
      case EquipLocn.FEET:
        builder.Append("Feet");
        break;
      case EquipLocn.MAIN_HAND:
        builder.Append("Main Hand");
        break;
      case EquipLocn.OFF_HAND:
        builder.Append("Off-Hand");
        break;
      case EquipLocn.ATK_RUNE:
        builder.Append("Attack");
        break;
      case EquipLocn.DEF_RUNE:
        builder.Append("Defense");
        break;
      case EquipLocn.UTL_RUNE:
        builder.Append("Utility");
        break;
      case EquipLocn.EITHER_HAND:
        builder.Append("1-Hand");
        break;
      case EquipLocn.TWO_HANDS:
        builder.Append("2-Hand");
        break;
    }
    return builder.ToString();
  }

  /// <summary>
  /// Exactly 100% is shown in green. Below that the value is red with more decimals the smaller it
  /// is: 45.67 shows as 45.7, 5.678 as 5.68 and 0.1234 as 0.123.
  /// </summary>
  private string GetProfText(Item item, EquipLocn locn) {
    float percent = item.efficiency * 100f;
    if (percent == 100f) {
      return "<color=#00cc00>100% efficiency</color>";
    }
    string format = percent >= 9.95f ? "0.#" : (percent >= 0.995f ? "0.##" : "0.###");
    StringBuilder builder = new StringBuilder();
    builder.Append("<color=#ff3333>").Append(percent.ToString(format))
        .Append("% efficiency").Append("\nRequirements not met").Append("</color>");
    return builder.ToString();
  }

  /// <summary>
  /// Builds the stat block for the item's kind, then a requirements block and, for some slot types,
  /// a damage dependency block. Each stat's arrow compares the item's value scaled by efficiency
  /// with the compared item's value scaled by its own efficiency.
  /// </summary>
  private string GetDesc(Item item, EquipLocn locn, Item cmpItem, Item cmpOffHand,
      Mode mode) {
    ItemType type = item.type;
    if (type == null) {
      return "No information available";
    }
    StringBuilder builder = new StringBuilder();
    // Armor, shields and orbs list every stat that is nonzero on either item, so a stat only the
    // compared item has appears as 0 with a red arrow.
    if (item.IsArmor() || type.id == ItemType.Id.Shield || type.id == ItemType.Id.Orb) {
      float eff = item.efficiency;
      AppendStat(builder, item.plusHealth, eff,
          cmpItem != null ? cmpItem.plusHealth * cmpItem.efficiency : 0f, "Health");
      AppendStatPercent(builder, item.physicalRes, eff,
          cmpItem != null ? cmpItem.physicalRes * cmpItem.efficiency : 0f, "Physical defense");
      AppendStatPercent(builder, item.magicRes, eff,
          cmpItem != null ? cmpItem.magicRes * cmpItem.efficiency : 0f, "Magic defense");
      AppendStat(builder, item.plusWeaponDmg, eff,
          cmpItem != null ? cmpItem.plusWeaponDmg * cmpItem.efficiency : 0f, "Weapon damage");
      AppendStatPercent(builder, item.spellPower, eff,
          cmpItem != null ? cmpItem.spellPower * cmpItem.efficiency : 0f, "Spell power");
      AppendStatPercent(builder, item.manaRegen, eff,
          cmpItem != null ? cmpItem.manaRegen * cmpItem.efficiency : 0f, "Mana regeneration");
      AppendStatPercent(builder, item.movementBoost, eff,
          cmpItem != null ? cmpItem.movementBoost * cmpItem.efficiency : 0f, "Movement speed");
      AppendStatPercent(builder, item.attackSpeedBoost, eff,
          cmpItem != null ? cmpItem.attackSpeedBoost * cmpItem.efficiency : 0f, "Attack speed");
      AppendStatPercent(builder, item.critChance, eff,
          cmpItem != null ? cmpItem.critChance * cmpItem.efficiency : 0f, "Critical chance");
      AppendStatPercent(builder, item.blockChance, eff,
          cmpItem != null ? cmpItem.blockChance * cmpItem.efficiency : 0f, "Block chance");
      AppendStat(builder, item.blockValue, eff,
          cmpItem != null ? cmpItem.blockValue * cmpItem.efficiency : 0f, "Block value");
      AppendStatPercent(builder, item.bonusExp, eff,
          cmpItem != null ? cmpItem.bonusExp * cmpItem.efficiency : 0f, "Bonus experience");
      AppendStatPercent(builder, item.bonusCoins, eff,
          cmpItem != null ? cmpItem.bonusCoins * cmpItem.efficiency : 0f, "Bonus gold coins");
      AppendStatPercent(builder, item.gatherBoost, eff,
          cmpItem != null ? cmpItem.gatherBoost * cmpItem.efficiency : 0f, "Food and wood harvest");
      AppendStatPercent(builder, item.boulderBoost, eff,
          cmpItem != null ? cmpItem.boulderBoost * cmpItem.efficiency : 0f, "Mine boulder damage");
      AppendStatPercent(builder, item.goldMineBoost, eff,
          cmpItem != null ? cmpItem.goldMineBoost * cmpItem.efficiency : 0f, "Gold mine collect");
    } else if (item.IsWeapon()) {
      builder.Append(EquipCompareIcon(item.attacksPerSec,
          cmpItem != null ? cmpItem.attacksPerSec : 0f));
      builder.Append(item.attacksPerSec.ToString("0.##")).Append(" Attacks per second");
      builder.Append("\n");
      float cmpDamage = (cmpItem != null ?
          (cmpItem.minDamage + cmpItem.maxDamage) * cmpItem.efficiency : 0f) +
          (cmpOffHand != null ?
          (cmpOffHand.minDamage + cmpOffHand.maxDamage) * cmpOffHand.efficiency : 0f);
      builder.Append(EquipCompareIcon((item.minDamage + item.maxDamage) * item.efficiency,
          cmpDamage));
      builder.Append(item.minDamage);
      // Below full efficiency the raw damage is followed by the effective value in red, so 10 at
      // 0.5 efficiency reads "10 (5)".
      if (item.efficiency < 1f) {
        builder.Append(" <color=#ff3333>(")
            .Append(Mathf.RoundToInt(item.minDamage * item.efficiency)).Append(")</color>");
      }
      builder.Append(" - ");
      builder.Append(item.maxDamage);
      if (item.efficiency < 1f) {
        builder.Append(" <color=#ff3333>(")
            .Append(Mathf.RoundToInt(item.maxDamage * item.efficiency)).Append(")</color>");
      }
      builder.Append(" Damage");
      AppendStatPercent(builder, item.spellPower, item.efficiency,
          (cmpItem != null ? cmpItem.spellPower * cmpItem.efficiency : 0f) +
          (cmpOffHand != null ? cmpOffHand.spellPower * cmpOffHand.efficiency : 0f),
          "Spell power");
    } else if (item.IsRune()) {
      bool improved = mode == Mode.ImproveCompare && item.stars > cmpItem.stars;
      foreach (RuneManager.Stat stat in RuneManager.StatIterator(item, cmpItem, improved)) {
        AppendStatPercent(builder, stat.val, 1f, stat.cmpVal, stat.label);
      }
      if (improved && item.stars % 2 == 0) {
        builder.Append("\n <color=#00cc00>▲</color>Additional random bonus");
      }
    } else if (type.grpId == ItemGrp.Id.Tome) {
      builder.Append("<i><color=#cc9933>Stats:</color></i>");
      builder.Append("\n►").Append(FormatNum.Format(item.GetTomeXp(), false))
          .Append(" experience points when used");
    } else {
      builder.Append("<i><color=#cc9933>Stats:</color></i>");
      builder.Append("\nNone");
    }

    // Special2 items have no requirements. Tomes need a guild level and show it green once it is
    // reached. Other non-rune items list proficiency and attributes.
    if (item.grp.id == ItemGrp.Id.Special2) {
      builder.Append("\n\n<i><color=#cc9933>Requirements:</color></i>");
      builder.Append("\n• <color=#00cc00>None</color>");
    } else if (type.grpId == ItemGrp.Id.Tome) {
      builder.Append("\n\n<i><color=#cc9933>Requirements:</color></i>");
      int tomeLevel = item.GetTomeLevel();
      builder.Append("\n• <color=")
          .Append((int)PlayerGuild.current.level >= tomeLevel ? "#00cc00" : "#ff3333")
          .Append(">Guild level ").Append(tomeLevel).Append("</color>");
    } else if (!item.IsRune()) {
      PlayerAttribs req = item.reqAttribs;
      builder.Append("\n\n<i><color=#cc9933>Requirements:</color></i>");
      builder.Append("\n• <color=").Append(!item.itemTypeFail ? "#00cc00" : "#ff3333")
          .Append(">Item proficiency</color>");
      // The dual wielding line appears only when the item sits in the off-hand but its type is not
      // an off-hand type.
      if (locn == EquipLocn.OFF_HAND && type.locns != EquipLocn.OFF_HAND) {
        builder.Append("\n• <color=").Append(!item.dualWieldFail ? "#00cc00" : "#ff3333")
            .Append(">Dual wielding proficiency</color>");
      }
      PlayerAttribs have = PlayerGuild.current.attribs;
      AppendAttribReq(builder, req.strength, have.strength, "Strength");
      AppendAttribReq(builder, req.agility, have.agility, "Agility");
      AppendAttribReq(builder, req.intell, have.intell, "Intelligence");
      AppendAttribReq(builder, req.stamina, have.stamina, "Stamina");
      // "None" is added only when no attribute is required; the proficiency line above is always
      // shown.
      if (req.IsZero()) {
        builder.Append("\n• <color=#00cc00>None</color>");
      }
    }

    // Shown for main-hand types and for any type whose locns value is negative when cast to int.
    if (type.locns == EquipLocn.MAIN_HAND || (int)type.locns < 0) {
      PlayerAttribs factors = item.attribFactors;
      builder.Append("\n\n<i><color=#cc9933>Damage dependency:</color></i>");
      AppendDamageDep(builder, factors.strength, "Strength");
      AppendDamageDep(builder, factors.agility, "Agility");
      AppendDamageDep(builder, factors.intell, "Intelligence");
      AppendDamageDep(builder, factors.stamina, "Stamina");
      if (factors.IsZero()) {
        builder.Append("\n• <color=#00cc00>None</color>");
      }
    }
    return builder.ToString();
  }

  /// <summary>
  /// Skips the stat when neither item has it. A newline goes before it only when text already
  /// exists, so the block never starts with a blank line. The raw value is shown, followed by the
  /// efficiency-scaled value in red when efficiency is below 1.
  /// </summary>
  private void AppendStat(StringBuilder builder, int val, float prof, float equipped,
      string label) {
    if (val > 0 || equipped > 0f) {
      if (builder.Length > 0) {
        builder.Append("\n");
      }
      builder.Append(EquipCompareIcon(val * prof, equipped)).Append("+").Append(val);
      if (prof < 1f) {
        builder.Append(" <color=#ff3333>(").Append(Mathf.RoundToInt(val * prof))
            .Append(")</color>");
      }
      builder.Append(' ').Append(label);
    }
  }

  /// <summary>
  /// Values are fractions shown as percentages with one decimal; 0.125 becomes "12.5%", and at 0.5
  /// efficiency " (6.3%)" is added in red.
  /// </summary>
  private void AppendStatPercent(StringBuilder builder, float val, float prof,
      float equipped, string label) {
    if (val > 0f || equipped > 0f) {
      if (builder.Length > 0) {
        builder.Append("\n");
      }
      builder.Append(EquipCompareIcon(val * prof, equipped))
          .Append((val * 100f).ToString("0.#")).Append("%");
      if (prof < 1f) {
        builder.Append(" <color=#ff3333>(").Append((val * prof * 100f).ToString("0.#"))
            .Append("%)</color>");
      }
      builder.Append(' ').Append(label);
    }
  }

  /// <summary>
  /// Green when the player's current attribute meets the requirement; zero requirements are left
  /// out.
  /// </summary>
  private void AppendAttribReq(StringBuilder builder, int req, int have, string label) {
    if (req > 0) {
      builder.Append("\n• <color=").Append(have >= req ? "#00cc00" : "#ff3333")
          .Append(">").Append(label).Append(": ").Append(req).Append("</color>");
    }
  }

  private void AppendDamageDep(StringBuilder builder, int val, string label) {
    if (val > 0) {
      builder.Append("\n• ").Append(label).Append(": ").Append(val).Append("%");
    }
  }

  /// <summary>
  /// With nothing to compare against, the compared value is 0, so any positive stat gets a green up
  /// arrow and equal values get a white neutral arrow.
  /// </summary>
  private string EquipCompareIcon(float val1, float val2) {
    if (val1 > val2) {
      return " <color=#00cc00>▲</color>";
    }
    if (val1 < val2) {
      return " <color=#ff3333>▼</color>";
    }
    return " <color=#ffffff>►</color>";
  }

  /// <summary>
  /// Closing a compare view sends the same message as the compare button rather than CloseInfo. No
  /// error is raised if no parent handles the message.
  /// </summary>
  public void CloseClicked() {
    if (isCompare) {
      SendMessageUpwards("CompareInfo", SendMessageOptions.DontRequireReceiver);
    } else {
      SendMessageUpwards("CloseInfo", SendMessageOptions.DontRequireReceiver);
    }
  }

  public void ActionClicked() {
    SendMessageUpwards("ActionInfo", SendMessageOptions.DontRequireReceiver);
  }

  public void CompareClicked() {
    SendMessageUpwards("CompareInfo", SendMessageOptions.DontRequireReceiver);
  }

  public void TrashClicked() {
    SendMessageUpwards("TrashItemCheck", SendMessageOptions.DontRequireReceiver);
  }
}
