using System.Text;
using UnityEngine;

/// <summary>
/// An item of any type, held in a bag, a shop or a chest. Its stats, prices and requirements follow
/// from its type, group, tier, stars and pluses. With Id.None it serves as a total of stats
/// (PlayerBags.totalEquip). Float stats are fractions, e.g. 0.05 is 5%.
/// </summary>
public class Item {
	public enum PriceType { Buy, Sell, ImproveStar, ImprovePlus }

	private const float STAR_FACTOR = 1.2f;		// stats per star; two stars is the plain quality
	private const float RUNE_PLUS_FACTOR = 0.25f;
	private const float PRICE_BASE = 100f;
	private const float TYPE_FAIL_EFFICIENCY = 0.1f;	// non-proficient item type
	private const float DUAL_FAIL_EFFICIENCY = 0.5f;	// off-hand weapon without dual wielding

	// Armor stat weight per location HEAD..FEET (the guild shop prices the parts alike).
	private static float[] locnWeights = { 0.8f, 1.5f, 0.6f, 1.2f, 0.6f };
	// Guild level needed for a tome of each guild shop level.
	private static int[] tomeLevels = { 1, 10, 30, 50, 70, 90 };

	public ItemType.Id typeId;
	public ItemType type;
	public ItemGrp grp;
	public int tier;
	public int stars;
	public int pluses;
	public int runeAttrs;

	public bool twoHanded;
	public float efficiency = 1f;
	public bool itemTypeFail;
	public bool dualWieldFail;
	public long goldPrice;
	public long gemPrice;
	public PlayerAttribs reqAttribs = new PlayerAttribs();
	public PlayerAttribs attribFactors = new PlayerAttribs();	// percent weights of the attributes

	public int minDamage, maxDamage;
	public float attacksPerSec;
	public int plusHealth, plusWeaponDmg, blockValue;
	public float manaRegen, energyRegen, energyLessCost, healthBoost, healthRegen, healingBoost;
	public float spellPower, physicalRes, magicRes, critChance, critDamage, dodgeChance, blockChance;
	public float movementBoost, attackSpeedBoost, pctWeaponDmg, bonusExp, bonusCoins;
	public float royalDragonBoost, goldMineBoost, gatherBoost, boulderBoost;

	public Item(ItemType.Id typeId, int tier, int stars, int pluses = 0, int runeAttrs = 0) {
		this.typeId = typeId;
		this.tier = tier;
		this.stars = stars;
		this.pluses = pluses;
		this.runeAttrs = runeAttrs;
		Init();
	}

	// Reads the token written by SaveState: "typeId:tier:stars:pluses:runeAttrs".
	public Item(string saved) {
		string[] parts = saved.Split(':');
		int[] vals = new int[5];
		for (int i = 0; i < vals.Length && i < parts.Length; i++) {
			int.TryParse(parts[i], out vals[i]);
		}
		typeId = (ItemType.Id)vals[0];
		tier = vals[1];
		stars = vals[2];
		pluses = vals[3];
		runeAttrs = vals[4];
		Init();
	}

	private void Init() {
		type = ItemType.GetType(typeId);
		grp = type != null ? ItemGrp.GetGrp(type.grpId) : null;
		twoHanded = type != null && type.locns == EquipLocn.TWO_HANDS;
		UpdateValues();
	}

	// One token with no commas, as bags, shops and the save label are split on commas.
	public StringBuilder SaveState(StringBuilder builder) {
		return builder.Append((int)typeId).Append(':').Append(tier).Append(':').Append(stars)
			.Append(':').Append(pluses).Append(':').Append(runeAttrs);
	}

	public bool IsRune() {
		return type != null && type.grpId == ItemGrp.Id.Rune;
	}

	public bool IsArmor() {
		return type != null && type.locns >= EquipLocn.HEAD && type.locns <= EquipLocn.FEET;
	}

	public bool IsWeapon() {
		return type != null && (type.locns == EquipLocn.EITHER_HAND || type.locns == EquipLocn.TWO_HANDS);
	}

	public string GetFullName(bool withQuality = false) {
		StringBuilder builder = new StringBuilder();
		if (withQuality && grp != null && grp.starNames != null && stars >= 1 &&
				stars <= grp.starNames.Length && grp.starNames[stars - 1] != null) {
			builder.Append(grp.starNames[stars - 1]).Append(' ');
		}
		string[] names = grp != null ? grp.tierNames : null;
		int idx = (type != null && type.grpId == ItemGrp.Id.Tome) ? typeId - ItemType.Id.XpTome : tier - 1;
		if (names == null || idx < 0 || idx >= names.Length) {
			builder.Append(FormatNum.CamelSpace(typeId.ToString()));
		} else if (grp.armorParts == null || !IsArmor()) {
			builder.Append(names[idx]);
		} else if (names[idx].StartsWith("of ")) {
			builder.Append(grp.armorParts[(int)type.locns - 1]).Append(' ').Append(names[idx]);
		} else {
			builder.Append(names[idx]).Append(' ').Append(grp.armorParts[(int)type.locns - 1]);
		}
		if (pluses > 0 && type != null && type.grpId != ItemGrp.Id.Tome) {
			builder.Append(" +").Append(pluses);
		}
		return builder.ToString();
	}

	public long GetPrice(float factor, PriceType priceType) {
		float price = goldPrice * factor;
		switch (priceType) {
			case PriceType.Sell:
				price /= 4f;
				break;
			case PriceType.ImproveStar:
				price *= (stars + 1) / 2f;
				break;
			case PriceType.ImprovePlus:
				price /= 2f;
				break;
		}
		return (long)Mathf.Ceil(price);
	}

	// Rune stats grow by starFactor for each star and by plusFactor for each plus.
	public float CalcRuneStat(float baseVal, float starFactor, float plusFactor) {
		return baseVal * Mathf.Pow(starFactor, stars) * (1f + plusFactor * pluses);
	}

	// A stat that grows with quality and with the item's power (the guild level it suits).
	public float CalcStat(float baseVal) {
		if (IsRune()) {
			return CalcRuneStat(baseVal, STAR_FACTOR, RUNE_PLUS_FACTOR);
		}
		return baseVal * Mathf.Pow(STAR_FACTOR, stars - 2) * (1f + Power() / 100f);
	}

	/// <summary>
	/// The guild level an item suits, about 0..100. Armor tiers hold pluses 1..10 each, so tier 3
	/// +4 is 24 steps, counted twice; other items scale their tier to the group's tier count.
	/// </summary>
	private float Power() {
		if (IsArmor()) {
			return 2f * ((tier - 1) * 10 + pluses);
		}
		int maxTier = grp != null && grp.tierNames != null ? grp.tierNames.Length : 1;
		return Mathf.Max(0f, 100f * (tier - 1) / maxTier) + pluses;
	}

	public int GetTomeLevel() {
		return tomeLevels[Mathf.Clamp(tier, 1, tomeLevels.Length) - 1];
	}

	public long GetTomeXp() {
		return GetTomeXp(typeId, tier);
	}

	// Half a level of a basic guild at the tome's level; a super tome is worth five normal ones.
	public static long GetTomeXp(ItemType.Id typeId, int shopLevel) {
		int level = tomeLevels[Mathf.Clamp(shopLevel, 1, tomeLevels.Length) - 1];
		long xp = GuildInfo.GetInfo(GuildInfo.Id.Nomad).NextLevelXp(level) / 2;
		return typeId == ItemType.Id.XpTome2 ? xp * 5 : xp;
	}

	public void UpdateValues() {
		ClearStats();
		if (type == null || grp == null) {
			return;
		}
		if (IsRune()) {
			RuneManager.UpdateValues(this);
		} else if (grp.id != ItemGrp.Id.Tome && grp.id != ItemGrp.Id.Currency) {
			float power = Power();
			float quality = Mathf.Pow(STAR_FACTOR, stars - 2);
			float scale = (power + 5f) * (power + 5f);
			float weight = IsArmor() ? locnWeights[(int)type.locns - 1] : (twoHanded ? 1.2f : 1f);
			if (IsArmor()) {
				UpdateArmor(weight, scale, quality);
			} else {
				UpdateHandItem(scale, quality);
			}
			// Requirements follow the attribute weights: 4 × (power + 5) in all, so a basic
			// guild meets them near the same level.
			reqAttribs = new PlayerAttribs(ReqAttrib(attribFactors.strength, power),
				ReqAttrib(attribFactors.agility, power), ReqAttrib(attribFactors.intell, power),
				ReqAttrib(attribFactors.stamina, power));
			goldPrice = (long)Mathf.Round(PRICE_BASE * Mathf.Pow(1f + 0.06f * power, 4f) * quality * weight);
			gemPrice = (long)Mathf.Max(10f, Mathf.Round(goldPrice / 50f));
		}
		UpdateProficiency();
	}

	private static int ReqAttrib(int factor, float power) {
		return factor > 0 ? Mathf.CeilToInt(factor * 4f * (power + 5f) / 100f) : 0;
	}

	private void UpdateArmor(float weight, float scale, float quality) {
		float grow = CalcStat(weight);
		switch (grp.id) {
			case ItemGrp.Id.Cloth1:
			case ItemGrp.Id.Cloth2:
				attribFactors = new PlayerAttribs(0, 0, 70, 30);
				plusHealth = Mathf.RoundToInt(0.06f * scale * weight * quality);
				magicRes = 0.03f * grow;
				if (grp.id == ItemGrp.Id.Cloth1) spellPower = 0.02f * grow;
				else manaRegen = 0.02f * grow;
				break;
			case ItemGrp.Id.Leather1:
			case ItemGrp.Id.Leather2:
				attribFactors = new PlayerAttribs(20, 50, 0, 30);
				plusHealth = Mathf.RoundToInt(0.12f * scale * weight * quality);
				physicalRes = 0.02f * grow;
				magicRes = 0.01f * grow;
				if (grp.id == ItemGrp.Id.Leather1) {
					movementBoost = 0.01f * grow;
				} else {
					attackSpeedBoost = 0.01f * grow;
					critChance = 0.005f * grow;
				}
				break;
			case ItemGrp.Id.Plate1:
			case ItemGrp.Id.Plate2:
				attribFactors = new PlayerAttribs(50, 0, 0, 50);
				plusHealth = Mathf.RoundToInt(0.2f * scale * weight * quality);
				physicalRes = 0.03f * grow;
				if (grp.id == ItemGrp.Id.Plate2) {
					magicRes = 0.015f * grow;
					plusWeaponDmg = Mathf.RoundToInt(0.01f * scale * weight * quality);
				}
				break;
			case ItemGrp.Id.Special1:
				plusHealth = Mathf.RoundToInt(0.03f * scale * weight);
				break;
			case ItemGrp.Id.Special2:
				// No requirements: tier 1 helps the gold mine, tier 2 enemy rewards, later tiers xp.
				float special = weight * (1f + 0.1f * pluses);
				if (tier <= 1) {
					goldMineBoost = 0.06f * special;
					gatherBoost = 0.06f * special;
					boulderBoost = 0.06f * special;
				} else if (tier == 2) {
					bonusCoins = 0.04f * special;
				} else {
					bonusExp = 0.03f * (tier - 2) * special;
				}
				break;
			case ItemGrp.Id.Special3:
				attribFactors = new PlayerAttribs(40, 20, 20, 20);
				plusHealth = Mathf.RoundToInt(0.15f * scale * weight * quality);
				physicalRes = 0.02f * grow;
				magicRes = 0.02f * grow;
				critChance = 0.005f * grow;
				break;
		}
	}

	private void UpdateHandItem(float scale, float quality) {
		float grow = CalcStat(1f);
		switch (typeId) {
			case ItemType.Id.Shield:
				attribFactors = new PlayerAttribs(50, 0, 0, 50);
				blockChance = 0.1f * grow;
				blockValue = Mathf.RoundToInt(0.3f * scale * quality);
				physicalRes = 0.02f * grow;
				return;
			case ItemType.Id.Orb:
				attribFactors = new PlayerAttribs(0, 0, 100, 0);
				spellPower = 0.1f * grow;
				manaRegen = 0.05f * grow;
				magicRes = 0.02f * grow;
				return;
			case ItemType.Id.Sword:		SetWeapon(50, 50, 0, 0, 1.2f); break;
			case ItemType.Id.Axe:		SetWeapon(70, 30, 0, 0, 1.1f); break;
			case ItemType.Id.Mace:		SetWeapon(80, 0, 0, 20, 1f); break;
			case ItemType.Id.Dagger:	SetWeapon(20, 80, 0, 0, 1.6f); break;
			case ItemType.Id.Wand:		SetWeapon(0, 0, 100, 0, 1f); break;
			case ItemType.Id.Polearm:	SetWeapon(50, 50, 0, 0, 0.9f); break;
			case ItemType.Id.Sword2H:	SetWeapon(60, 40, 0, 0, 0.8f); break;
			case ItemType.Id.Axe2H:		SetWeapon(80, 20, 0, 0, 0.75f); break;
			case ItemType.Id.Mace2H:	SetWeapon(80, 0, 0, 20, 0.7f); break;
			case ItemType.Id.Staff:		SetWeapon(20, 0, 80, 0, 0.8f); break;
			case ItemType.Id.Bow:		SetWeapon(10, 90, 0, 0, 0.9f); break;
			default: return;
		}
		// The same damage per second at any speed; two-handers hit 30% harder, magic weapons trade
		// half their damage for spell power.
		float average = scale / 12f / attacksPerSec * quality * (twoHanded ? 1.3f : 1f);
		if (typeId == ItemType.Id.Wand || typeId == ItemType.Id.Staff) {
			average *= 0.5f;
			spellPower = (twoHanded ? 0.2f : 0.1f) * grow;
		}
		minDamage = Mathf.Max(1, Mathf.RoundToInt(average * 0.8f));
		maxDamage = Mathf.Max(minDamage + 1, Mathf.RoundToInt(average * 1.2f));
	}

	private void SetWeapon(int strength, int agility, int intell, int stamina, float speed) {
		attribFactors = new PlayerAttribs(strength, agility, intell, stamina);
		attacksPerSec = speed;
	}

	private void ClearStats() {
		goldPrice = gemPrice = 0;
		reqAttribs = new PlayerAttribs();
		attribFactors = new PlayerAttribs();
		minDamage = maxDamage = plusHealth = plusWeaponDmg = blockValue = 0;
		attacksPerSec = 0f;
		manaRegen = energyRegen = energyLessCost = healthBoost = healthRegen = healingBoost = 0f;
		spellPower = physicalRes = magicRes = critChance = critDamage = dodgeChance = blockChance = 0f;
		movementBoost = attackSpeedBoost = pctWeaponDmg = bonusExp = bonusCoins = 0f;
		royalDragonBoost = goldMineBoost = gatherBoost = boulderBoost = 0f;
	}

	/// <summary>
	/// Efficiency against the current guild: the share of the weighted attribute requirements met,
	/// cut for an item type the guild is not proficient in, and for a weapon in the off-hand slot
	/// without dual wielding.
	/// </summary>
	public void UpdateProficiency() {
		itemTypeFail = false;
		dualWieldFail = false;
		efficiency = 1f;
		if (type == null || grp == null || IsRune() || PlayerGuild.current == null) {
			return;
		}
		itemTypeFail = !PlayerGuild.IsProficient(grp.reqProf);
		dualWieldFail = type.locns == EquipLocn.EITHER_HAND && PlayerManager.bags != null &&
			PlayerManager.bags.EquippedItem(EquipLocn.OFF_HAND) == this &&
			!PlayerGuild.IsProficient(Proficiency.DualWield);
		if (PlayerGuild.current.attribs != null) {
			efficiency = PlayerGuild.current.attribs.Fraction(reqAttribs, attribFactors);
		}
		if (itemTypeFail) efficiency *= TYPE_FAIL_EFFICIENCY;
		if (dualWieldFail) efficiency *= DUAL_FAIL_EFFICIENCY;
	}
}
