/*
 * Holds the catalogue of player abilities and the code that turns one entry into game effects. The
 * catalogue covers a health potion, six active skills and four passive perks per guild row, two
 * shared-knowledge perks, and royal dragon hatchling buffs built on demand from sixteen templates.
 * GetInfo and GetRoyalInfo look up or build entries. CalcBuff merges equipment, passive, royal,
 * trophy and active buff totals, and CalcCost, CalcCooldown, FullDesc and SummonFollowers read
 * that merged value. StartAction applies an entry's action, and EndAction reverses buff and flag
 * actions by subtracting from AbilityManager.activeBuffs and clearing AbilityManager.flags, so
 * every started buff or flag needs a matching end.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;

/// <summary>
/// One ability entry, used both for the static tables below and for cloned royal dragon entries.
/// The meaning of actionVal depends on action, and each consumer casts it directly.
/// </summary>
public class AbilityInfo {
    
    /// <summary>
    /// In StartAction, Targeted attacks aim at the passed target position and the rest aim at the
    /// player's position. Immediate and Targeted attacks resolve at once; every other type starts a
    /// numbered attack animation instead.
    /// </summary>
    public enum Type {
        /// <summary>
        /// No passive entry in this class has a cost or cooldown, because the constructor used for
        /// passive entries leaves them at zero.
        /// </summary>
        Passive,
        Immediate,
        /// <summary>
        /// Queued and QueuedMulti attacks always go through player.StartAttackNum in StartAction,
        /// so their hit comes from the animation rather than from this class.
        /// </summary>
        Queued,
        QueuedMulti,
        Targeted,
    }

    /// <summary>
    /// CalcCost applies LessEnergyCost only for Energy and LessManaCost for everything else.
    /// CheckCost spends mana only for Mana and uses the energy branch for both None and Energy.
    /// </summary>
    public enum CostType {
        None,
        Mana,
        Energy,
    }

    /// <summary>
    /// Each value is used as an index into float arrays such as AbilityManager.activeBuffs, through
    /// (int)buff in BuffSet.Add and Remove, so reordering members changes which array slot every
    /// buff touches.
    /// </summary>
    public enum Buff {
        None,
        /// <summary>
        /// Used only by the two shared-knowledge entries, with fractional amounts such as 0.005 and
        /// 0.01.
        /// </summary>
        Attribs,
        MoveSpeed,
        AttackSpeed,
        WeaponCrit,
        MagicCrit,
        WeaponCritDmg,
        /// <summary>
        /// A flat amount, not a fraction. CalcBuff sums it across sources instead of compounding
        /// it, so Warrior Master's 30 and an item's 20 give 50.
        /// </summary>
        PlusWeaponDamage,
        WeaponDamage,
        SpellPower,
        Health,
        Dodge,
        ReduceDamage,
        Healing,
        HealthRegen,
        ManaRegen,
        EnergyRegen,
        SummonHealth,
        SummonDamage,
        LessManaCost,
        LessEnergyCost,
        LessCooldown,
        ItemDiscount,
        WaveCoins,
        ChestCoins,
        WaveExp,
        MagicRes,
        PhysRes,
        BlockChance,
        BlockValue,

        // Indicator buffs, cannot be applied
        LessUpgradeCoins,
        /// <summary>
        /// Like LessUpgradeCoins, these entries sit after BlockValue and before LAST, and none of
        /// the tables in this class put them in a BuffSet.
        /// </summary>
        LessUpgradeDust,
        LessFoodCost,
        LessWoodCost,
        LessGuildPoints,
        
        /// <summary>
        /// Because LAST comes after every real member, its integer value equals the number of buffs
        /// declared before it.
        /// </summary>
        LAST,
    }

    /// <summary>
    /// Values index AbilityManager.flags through (int)flag in StartAction and EndAction, so the
    /// member order must stay matched to that array's slots.
    /// </summary>
    public enum Flag {
        DoubleStrike,
        MultiShot,
        DoubleShot,
        /// <summary>
        /// Hidden and Invisible together decide player visibility: StartAction and EndAction make
        /// the player visible only when neither flag is set.
        /// </summary>
        Hidden,
        Invisible,
        BlessedWeapon,
        Block3,
        ImbueWeapon,
        /// <summary>
        /// AstralBlades is the only flag here that spawns a missile when it starts, and FullDesc
        /// rates its damage at 20 instead of the 15 used for other flags.
        /// </summary>
        AstralBlades,
        BlazingStrikes,
        LAST,
    }

    /// <summary>
    /// Chooses both the StartAction branch and the runtime type actionVal must hold. Heal expects a
    /// boxed float, Buff a BuffSet, Flag a Flag value, Summon a SummonInfo and Attack an
    /// AttackInfo.
    /// </summary>
    public enum Action {
        Heal,
        Buff,
        Flag,
        Summon,
        Attack,
    }

    /// <summary>
    /// Base navigation speed for summoned followers, multiplied by 1 plus the merged MoveSpeed
    /// buff. For example, a 0.25 MoveSpeed total gives 8 × 1.25 = 10.
    /// </summary>
    private const float SUMMON_NAV_SPEED = 8f;
    /// <summary>
    /// CalcCooldown returns this instead of zero for abilities whose cooldown is 0, such as Jab or
    /// Fireball, so they still get a short gap between uses.
    /// </summary>
    private const float MIN_ACTIVE_COOLDOWN = 0.3f;

    public string         label;
    /// <summary>
    /// Short label for tight spaces. It falls back to label when the first constructor gets null,
    /// and always equals label for entries made by the second constructor.
    /// </summary>
    public string         abbrev;
    public string         desc;
    public Type           type;
    public bool           shared;  // Cannot have 2 abilities of same guild active
    /// <summary>
    /// Bit flags built with |, such as Sword | Dagger | Polearm. ReqItemList lists each group whose
    /// bits are all present.
    /// </summary>
    public ItemGrp.Id     reqItems;
    /// <summary>
    /// Base mana or energy cost before the LessManaCost or LessEnergyCost reduction in CalcCost.
    /// </summary>
    public int            cost;
    public CostType       costType;
    public int            cooldown;  // In seconds
    public int            duration;  // In seconds
    public Action         action;
    /// <summary>
    /// Payload whose type is set by action. A wrong pairing throws an invalid-cast exception the
    /// first time StartAction, EndAction or FullDesc reads it.
    /// </summary>
    public object         actionVal;
    /// <summary>
    /// Set to 0 by the first constructor and left at its default by the second. Nothing in this
    /// class reads it afterwards.
    /// </summary>
    public float          savedCoolExpire;
    

    /// <summary>
    /// Builds entries with no cost, no cooldown, no duration and no item requirement. Passive
    /// perks, shared knowledge and royal templates use it.
    /// </summary>
    private AbilityInfo(bool shared, string label, string abbrev, string desc, 
    Type type, Action action, object actionVal)
    {
        this.shared = shared;
        this.reqItems = ItemGrp.Id.None;
        this.label = label;
        // A null abbrev means the full label is shown wherever the short form is used.
        this.abbrev = abbrev != null ? abbrev : label;
        this.desc = desc;
        this.type = type;
        this.cost = 0;
        this.costType = CostType.None;
        this.cooldown = 0;
        this.duration = 0;
        this.action = action;
        this.actionVal = actionVal;
        savedCoolExpire = 0;
    }

    /// <summary>
    /// Builds priced entries: the potion and every active skill. Its argument order is shared,
    /// label, desc, reqItems, type, cost, costType, cooldown, duration, action, actionVal, and it
    /// copies the label into abbrev.
    /// </summary>
    private AbilityInfo(bool shared, string label, string desc, ItemGrp.Id reqItems, 
    Type type, int cost, CostType costType, 
    int cooldown, int duration, Action action, object actionVal)
    {
        this.shared = shared;
        this.reqItems = reqItems;
        this.label = label;
        this.abbrev = label;
        this.desc = desc;
        this.type = type;
        this.cost = cost;
        this.costType = costType;
        this.cooldown = cooldown;
        this.duration = duration;
        this.action = action;
        this.actionVal = actionVal;
    }

    /// <summary>
    /// Maps a guild and a 1-based level to an entry. Zero or negative levels give null, and the
    /// None guild gives the potion. Odd levels 1–11 select active columns 0–5. Levels 4 and 10 give
    /// shared knowledge. Levels 2, 6, 8 and 12 select passive columns 0–3 through (level-2)/3; for
    /// example, 8 gives 6/3 = 2 and 12 gives 10/3 = 3.
    /// </summary>
    public static AbilityInfo GetInfo(GuildInfo.Id guildId, int level) {
        // Checked before the guild test, so level 0 gives null even for the None guild.
        if (level <= 0) {
            return null;
        } else if (guildId == GuildInfo.Id.None) {
            return potionInfo;
        } else {
            // None is handled above, so the guild enum's value minus one is the row index. The
            // rows of passiveInfo and activeInfo must follow the same guild order as the enum.
            int gi = (int)guildId - 1;
            // Odd levels are actives; for example, level 7 gives column (7-1)/2 = 3. Even levels
            // alternate between the shared perk (level % 6 == 4) and the guild's own passives.
            if (level % 2 == 1) {
                // Active ability
                return activeInfo[gi, (level-1)/2];
            } else if (level % 6 == 4) {
                // Shared knowledge
                return guildId == GuildInfo.Id.Hero ? imprShKnowInfo : sharedKnowInfo;
            } else {
                // Passive knowledge
                return passiveInfo[gi, (level-2)/3];
            }
        }
    }

    public static AbilityInfo GetRoyalInfo(int drgNum) {
        // Create any infos up to this dragon number that don't exist yet
        while (drgNum > royalInfo.Count) {
            // Create a new info from the next template, cycling through all 16 templates

            int cycle = royalInfo.Count / royalTmpl.Length; // Which cycle through the templates
            // Adding or removing a template changes which buff every later dragon number gets.
            int type = royalInfo.Count % royalTmpl.Length; // What type we're targeting
            // Examples: dragon number 1 gives type 0 and dragon 1. Number 7 gives type 6 and
            // dragon 2. Number 17 gives type 0 and dragon 1 + 2 = 3.
            int dragon = (type == 6 || type >= 9 ? 2 : 1) + 2 * cycle; // Types 6 and 9 onwards are 2 level jumps
            // Example: dragon number 17 falls in cycle 1, so multi is 2 and every buff amount in the set
            // is doubled.
            int multi = cycle + 1; // Every 16 drgNum increase the multi
                                       
            // MemberwiseClone makes a shallow copy, so the clone starts out sharing the template's
            // BuffSet. The next lines swap in a new BuffSet so that changing multi leaves the
            // template alone.
            AbilityInfo newInfo = royalTmpl[type].MemberwiseClone() as AbilityInfo;
            
            BuffSet newBuffSet = newInfo.actionVal as BuffSet;
            // The new BuffSet reuses the template's list array without copying it. Changing an
            // element of that array would change every hatchling built from the same template.
            newBuffSet = new BuffSet(newBuffSet.list);
            // BuffSet.Add and Remove scale each amount by multi, so a second-cycle hatchling
            // applies twice the template amounts.
            newBuffSet.multi = multi;

            newInfo.actionVal = newBuffSet;   
            
            // The template label, such as "Purple", is kept before overwriting so it can start
            // both the long and the short name.
            string oldLabel = newInfo.label;
            // For example, drgNum 10 gives cycle 0, type 9 and dragon 2, so the label becomes
            // "Purple Dragon 2 Hatchling" and the abbrev "Purple 2 Hatchling".
            newInfo.label = oldLabel + " Dragon " + dragon + " Hatchling";
            newInfo.abbrev = oldLabel + ' ' + dragon + " Hatchling";

            // Only the first amount in the template list is used, which suits templates that each
            // hold one buff pair. For drgNum 10 this is 1 × 0.12 = 0.12.
            float buffscale = multi * (float)newBuffSet.list[1];
            // Continuing the drgNum 10 example, RoundToInt(0.12 × 100) turns "%PC%" into "12%".
            // Replace returns a new string, so the template's desc keeps its placeholder for later
            // clones.
            newInfo.desc = newInfo.desc.Replace("%PC%", Mathf.RoundToInt(buffscale * 100f).ToString() + "%");            

            // Entries are appended in order, so royalInfo[k] holds the entry for dragon number k +
            // 1. Later calls reuse it instead of cloning again.
            royalInfo.Add(newInfo);
        }

        // drgNum must be 1 or more, because the list is indexed with drgNum - 1. A repeated number
        // returns the same cached object.
        return royalInfo[drgNum-1];
    }
    /// <summary>
    /// Gives the equipment and character-stat part of a buff, which CalcBuff uses as its starting
    /// term. Some buffs come from the summed equipment in PlayerManager.bags.totalEquip and others
    /// from PlayerManager.GetStats().
    /// </summary>
    public static float ItemBuff(Buff buff) {
        if (buff == Buff.MoveSpeed) {
            return PlayerManager.bags.totalEquip.movementBoost;
        } else if (buff == Buff.AttackSpeed) {
            return PlayerManager.bags.totalEquip.attackSpeedBoost;
        } else if (buff == Buff.WeaponCrit) {
            // Crit, dodge, spell power, regeneration, resistances and block come from the computed
            // stats. Movement, attack speed, weapon damage, health and wave rewards come from the
            // equipment totals.
            return PlayerManager.GetStats().critChance;
        } else if (buff == Buff.WeaponCritDmg) {
            return PlayerManager.GetStats().critDamage;
        } else if (buff == Buff.PlusWeaponDamage) {
            return PlayerManager.bags.totalEquip.plusWeaponDmg;
        } else if (buff == Buff.WeaponDamage) {
            return PlayerManager.bags.totalEquip.pctWeaponDmg;
        } else if (buff == Buff.SpellPower) {
            return PlayerManager.GetStats().spellPower;
        } else if (buff == Buff.Health) {
            return PlayerManager.bags.totalEquip.healthBoost;
        } else if (buff == Buff.Dodge) {
            return PlayerManager.GetStats().dodgeChance;
        } else if (buff == Buff.Healing) {
            return PlayerManager.GetStats().healingBoost;
        } else if (buff == Buff.HealthRegen) {
            return PlayerManager.GetStats().healthRegen;
        } else if (buff == Buff.ManaRegen) {
            return PlayerManager.GetStats().manaRegen;
        } else if (buff == Buff.EnergyRegen) {
            return PlayerManager.GetStats().energyRegen;
        } else if (buff == Buff.LessEnergyCost) {
            return PlayerManager.GetStats().energyLessCost;
        } else if (buff == Buff.WaveCoins) {
            return PlayerManager.bags.totalEquip.bonusCoins;
        } else if (buff == Buff.WaveExp) {
            return PlayerManager.bags.totalEquip.bonusExp;
        } else if (buff == Buff.MagicRes) {
            return PlayerManager.GetStats().magicRes;
        } else if (buff == Buff.PhysRes) {
            return PlayerManager.GetStats().physicalRes;
        } else if (buff == Buff.BlockChance) {
            return PlayerManager.GetStats().blockChance;
        } else if (buff == Buff.BlockValue) {
            return PlayerManager.GetStats().blockValue;
        } else {
            // Buffs with no branch above, such as MagicCrit, ReduceDamage, LessManaCost,
            // LessCooldown, SummonHealth and Attribs, get no item contribution. CalcBuff then
            // builds their value from the other sources alone.
            return 0;
        }
    }

    // Get combined totals from all sources
    public static float CalcBuff(Buff buff) {
        // Start with item buff
        float total = ItemBuff(buff);
        
        // Add to it passive skill buffs
        float passive = AbilityManager.GetPassiveBuff(buff);
        
        // Add to it royal dragon buffs (note there's boosting happening there that we need to account for)
        float royal = RoyalDragonController.GetRoyalBuff(buff) * (1f + PlayerManager.bags.totalEquip.royalDragonBoost);
        
        // Add any achievement trophy buffs
        float trophy = AchManager.GetTrophyBuff(buff);

        // Add in active skill buffs
        float active = AbilityManager.GetActiveBuff(buff);

        // Handle calculations differently for additional buffs vs multiplicative buffs
        if (buff == Buff.PlusWeaponDamage)
            total += passive + royal + trophy + active;
        // Special cases that can never go above 100%, so each buff only applies to the remainder up to 100%
        // eg: 50% and 10% gives 50% + (100% - 50%) * 10% = 55% total
        // and 95% and 10% gives 95% + (100% - 95%) * 10% = 95.5% total
        else if (buff == Buff.WeaponCrit || buff == Buff.MagicCrit || buff == Buff.Dodge || buff == Buff.ReduceDamage || buff == Buff.LessManaCost || buff == Buff.LessCooldown)
            total = 1 - (1 - total) * (1 - passive) * (1 - royal) * (1 - trophy) * (1 - active);
        else
            total = (1 + total) * (1 + passive) * (1 + royal) * (1 + trophy) * (1 + active) - 1;

        // Outside the capped and flat cases, sources compound. For example, items 0.1 and a
        // passive 0.2 give 1.1 × 1.2 − 1 = 0.32, not 0.3. The royal term is scaled first, so a
        // royal 0.05 with a royalDragonBoost of 0.2 counts as 0.06. With every source at zero the
        // result is 0 in all three rules.
        return total;
    }

    // Full ability description template (for showing on face sheet)
    public string FullDesc() {
        // Starts from the stored template. Entries whose action is Buff have no branch below and
        // return desc unchanged. Royal entries already had %PC% filled in by GetRoyalInfo.
        string result = desc;
        if (action == Action.Heal) {
            // The potion's text has no %HEAL% placeholder, so it is returned as written.
            if (result.Contains("%HEAL%")) {
                // Heal entries store a boxed float. For the Paladin heal this is 3, shown as
                // PlayerManager.SpellPower(3).
                float heal = (float)actionVal;
                result = result.Replace("%HEAL%", FormatNum.Format(PlayerManager.SpellPower(heal)));
            }
        } else if (action == Action.Attack) {
            // The cast runs for every Attack entry, even one whose text has no placeholder, so an
            // Attack entry needs an AttackInfo payload.
            AttackInfo atkInfo = (AttackInfo)actionVal;
            if (result.Contains("%MD%")) {
                float dmg = atkInfo.damageFactor;
                // The 40% variant is replaced only when %MD% is also present. For Infernal Blast
                // with factor 50, %MD% shows SpellPower(50) and %MD_40% shows SpellPower(20).
                result = result.Replace("%MD%", FormatNum.Format(PlayerManager.SpellPower(dmg)))
                    .Replace("%MD_40%", FormatNum.Format(PlayerManager.SpellPower(dmg * 0.4f)));
            }
            if (result.Contains("%HEAL%")) {
                // Healing text includes the merged Healing buff before spell power. For example,
                // Healing Mist's factor 1.5 with Healing at 0.2 becomes 1.8 before SpellPower.
                float heal = atkInfo.damageFactor * (1 + CalcBuff(Buff.Healing));
                result = result.Replace("%HEAL%", FormatNum.Format(PlayerManager.SpellPower(heal)));
            }
        } else if (action == Action.Flag) {
            // The flag's own value decides the damage figure; none of the flag payloads carries an
            // amount of its own.
            Flag flag = (Flag)actionVal;
            // Flag abilities scale their described magic damage off spell power
            if(result.Contains("%MD%")) {
                // Astral Blades shows SpellPower(20). Other flag texts with %MD%, such as Imbue
                // Weapon, show SpellPower(15).
                float dmg = flag == Flag.AstralBlades ? 20 : 15;
                result = result.Replace("%MD%", FormatNum.Format(PlayerManager.SpellPower(dmg)));
            }
        } else if (action == Action.Summon) {
            // The test looks only for %SD%, so a text holding %SH% without %SD% would keep %SH%
            // unreplaced.
            if(result.Contains("%SD%")) {
                SummonInfo summonInfo = (SummonInfo)actionVal;
                // Health is ten times the summon level, scaled by SummonHealth. The Slime at level
                // 15 with SummonHealth 0.2 gives 10 × 15 × 1.2 = 180 before SpellPower.
                float maxHealth = 10f * summonInfo.level * (1 + CalcBuff(Buff.SummonHealth));
                // Damage equals the level scaled by SummonDamage. The same Slime with SummonDamage
                // 0.2 gives 15 × 1.2 = 18 before SpellPower.
                float damage = summonInfo.level * (1 + CalcBuff(Buff.SummonDamage));
                result = result.Replace("%SH%", FormatNum.Format(PlayerManager.SpellPower(maxHealth))).Replace("%SD%", FormatNum.Format(PlayerManager.SpellPower(damage)));
            }
        }
        return result;
    }

    /// <summary>
    /// Builds a readable list of the item groups this ability needs, in the order of
    /// ItemGrp.allGrps. It returns an empty string when no group matches.
    /// </summary>
    public string ReqItemList() {
        var sb = new System.Text.StringBuilder();

        foreach (ItemGrp grp in ItemGrp.allGrps) {
            // A group counts only when all of its bits are present in reqItems, so a multi-bit
            // group id is not matched by a partial overlap.
            if ((reqItems & grp.id) == grp.id) {
                // The separator goes in only after the first name, so there is no leading or
                // trailing comma.
                if (sb.Length > 0) sb.Append(", ");
                sb.Append(grp.name);
            }
        }
        
        return sb.ToString();
    }

    // Calculate ability cost in mana or energy
    public int CalcCost() {
        // Anything that is not Energy, including None, is reduced by LessManaCost.
        Buff reduceCostBuff = costType == CostType.Energy ? Buff.LessEnergyCost : Buff.LessManaCost;

        // Flooring rounds the discount in the player's favour. A 145 mana cost with LessManaCost
        // at 0.1 gives floor(130.5) = 130.
        return Mathf.FloorToInt(cost * (1 - CalcBuff(reduceCostBuff)));
    }


    // Check if player can afford this
    public bool CheckCost(bool apply) {
        // With no current player there is nothing to charge, so the check passes.
        PlayerController player = PlayerManager.current;

        if (player == null) {
            return true;
        }

        if (costType == CostType.Mana) {
            if (player.mana < CalcCost()) {
                return false;
            }

            if (apply) {
                // CalcCost runs again here, but nothing changes between the test and the
                // deduction, so the amount tested and the amount spent match.
                player.mana -= CalcCost();
            }
        } else {
            // CostType.None entries also land here. The potion's cost is 0, so the check passes
            // whenever energy is not negative, and subtracting 0 changes nothing.
            if (player.energy < CalcCost()) {
                return false;
            }

            if (apply) {
                player.energy -= CalcCost();
            }
        }

        return true;
    }

    // Calculate ability cool down time in seconds after less cool down buffs are applied
    public float CalcCooldown() {
        // Cooldowns above zero shrink by the capped LessCooldown total and are rounded to whole
        // seconds. For example, 8 seconds with LessCooldown at 0.15 gives round(6.8) = 7. A
        // cooldown of 0 becomes MIN_ACTIVE_COOLDOWN.
        return cooldown > 0 ? 
            Mathf.Round(cooldown * (1 - CalcBuff(Buff.LessCooldown))) 
            : MIN_ACTIVE_COOLDOWN;
    }

    /// <summary>
    /// Carries out the entry's action for the player and returns whether it went off. It returns
    /// false when the heal had no effect, the player cannot attack, or a single-target or direct
    /// missile has no target. Mana and energy are not spent here; CheckCost does that.
    /// </summary>
    public bool StartAction(PlayerController player, int actionIdx, Vector3 targetPos) {
        switch (action) {
            case Action.Heal: {
                float amount = (float)actionVal;
                // Amounts below 1 are read as a fraction of max health; otherwise they are
                // multiplied by intellect. The potion's 0.4 heals 40% of max health, and the
                // Paladin heal's 3 heals three times intellect.
                bool percent = amount < 1;
                amount *= percent ? player.stats.maxHealth : PlayerGuild.current.attribs.intell;
                bool healed = player.Heal(amount);
                if (healed) {
                    // The potion sound goes with fraction-based heals and the heal sound with
                    // intellect-based ones. Neither plays when Heal reports no effect.
                    GameManager.sm.PlaySound(percent ? SoundManager.Sound.Potion : SoundManager.Sound.Heal);
                }

                // A heal that does nothing returns false, which lets a caller avoid treating the
                // use as successful.
                return healed;
            }
            
            case Action.Buff: {
                BuffSet buffSet = (BuffSet)actionVal;
                // Adds each amount, scaled by the set's multi, into AbilityManager.activeBuffs.
                // Nothing here tracks duration, so the buff lasts until EndAction runs Remove with
                // the same BuffSet.
                buffSet.Add(AbilityManager.activeBuffs);
                GameManager.sm.PlaySound(SoundManager.Sound.BuffUp);
                return true;
            }

            case Action.Flag: {
                Flag flag = (Flag)actionVal;
                // Sets the flag slot, which stays set until EndAction clears it. Visibility is
                // recalculated every time, so starting any flag also restores visibility if
                // neither Hidden nor Invisible is set.
                AbilityManager.flags[(int)flag] = true;
                player.SetVisible(!AbilityManager.GetFlag(Flag.Hidden) && !AbilityManager.GetFlag(Flag.Invisible));

                if (flag == Flag.AstralBlades) {
                    var atk = new UnitStats.Attack();
                    atk.missile = MissileManager.MissileType.AstralBlades;
                    atk.aoe = UnitStats.AoE.Direct;
                    // The Astral Blades effect is spawned as a missile at the player, with the
                    // player passed as its target.
                    MissileController spell = MissileManager.SpawnMissile(player.transform.position, player, atk, player, 0);
                    // Parenting the effect to the player makes it follow the player, half a unit
                    // up and at double scale.
                    spell.transform.SetParent(player.transform);
                    spell.transform.localPosition = new Vector3(0, 0.5f, 0);
                    spell.transform.localScale = Vector3.one * 2f;
                }

                GameManager.sm.PlaySound(SoundManager.Sound.BuffUp);
                return true;
            }
        
            case Action.Summon: {
                // Any existing followers of the same unit type are removed before new ones spawn,
                // so recasting replaces them rather than adding more.
                SummonFollowers();
                GameManager.sm.PlaySound(SoundManager.Sound.Summon);
                return true;
            }
            

            case Action.Attack: {
                // Checked before any attack path, so an attack ability used while the player
                // cannot attack returns false.
                if (player.CannotAttack()) {
                    return false;
                }

                // Ability slot actionIdx maps to attack number actionIdx + 3 and to array index
                // actionIdx + 2. For example, slot 0 uses attack number 3 and
                // player.stats.attacks[2].
                int attackNum = actionIdx + 3;

                // Only Targeted abilities use the passed position. All others strike from where
                // the player stands.
                Vector3 attackPos = type == Type.Targeted ? targetPos : player.transform.position;

                // The next lines read the missile type from player.stats.attacks, not from this
                // entry's AttackInfo, so that array must already hold this ability's attack at the
                // slot computed above.
                if (type == Type.Immediate || type == Type.Targeted) {
                    // Do the attack
                    UnitStats.Attack atk = player.stats.attacks[attackNum-1];

                    // It's a missile
                    if (atk.missile != MissileManager.MissileType.None) {
                        // The target is read only on the missile path. The melee paths below
                        // neither read the current target nor require one.
                        UnitController target = player.GetTarget();

                        // From player/enemy
                        if (atk.aoe == UnitStats.AoE.Single || atk.aoe == UnitStats.AoE.Direct) {
                            // Single and Direct missiles need an enemy to hit, so the ability
                            // fails without one. Other area types can fire with no target.
                            if (target == null) {
                                return false;
                            }
                        } 
                                                
                        // When there is no target, the player stands in as the missile's target,
                        // which lets area missiles still spawn.
                        MissileController spell = MissileManager.SpawnMissile(attackPos, player, atk, target != null ? target : player, 0);
                        
                        // Direct targeting, add to target
                        if (atk.aoe == UnitStats.AoE.Direct) {
                            // Direct missiles attach to the target so they move with it. target
                            // cannot be null here, because the Direct case returned false above
                            // when it was.
                            spell.transform.SetParent(target.transform);
                            spell.transform.localPosition = new Vector3(0, 0.5f, 0);
                            spell.transform.localScale = Vector3.one * 2f;
                        }
                    } else if (((AttackInfo)actionVal).animId == 0) {
                        
                        // No animation, execute immediately
                        player.DoHit(atk, attackPos);
                    } else {
                        
                        // Start play a custom attack action on the player, actual execution will be from an animation event
                        player.StartAttackNum(attackNum, attackPos);
                    }

                } else {

                    // Start play a custom attack action on the player, actual execution will be from an animation event
                    player.StartAttackNum(attackNum, attackPos);
                }

                // Non-missile attacks, including those left to animation events, count as
                // successful as soon as they are started.
                return true;
            }

            // The five named actions all return above, so only a value outside the Action members
            // reaches this line.
            default:
                return false;
        }
    }

    /// <summary>
    /// Undoes the lasting part of a buff or flag action. It must run once for each StartAction of
    /// the same entry, or the buff totals and flag slots stay changed.
    /// </summary>
    public void EndAction(PlayerController player) {
        switch (action) {
            case Action.Buff: {

                // The active MoveSpeed total is read before removal so the code can tell whether
                // this set changed it.
                float originalMoveSpeed = AbilityManager.GetActiveBuff(Buff.MoveSpeed);
                BuffSet buffSet = (BuffSet)actionVal;
                // Subtracts the same multi-scaled amounts that Add put in, so multi must not
                // change between the two calls.
                buffSet.Remove(AbilityManager.activeBuffs);

                // Check if an animation speed change is needed
                float newMoveSpeed = AbilityManager.GetActiveBuff(Buff.MoveSpeed);
                // The animator is updated only when the active MoveSpeed actually moved, so
                // removing sets without a movement buff leaves it untouched.
                if (newMoveSpeed != originalMoveSpeed) {
                    float moveSpeed = 1 + CalcBuff(Buff.MoveSpeed);
                    // Only half of the speed change reaches the animation. For example, a merged
                    // MoveSpeed of 0.2 gives 1.2, and the animator gets (1.2 + 1) / 2 = 1.1.
                    player.GetAnimator().SetFloat("movespeed", (moveSpeed + 1) / 2f);
                }
                
            } break;

            case Action.Flag: {         
                Flag flag = (Flag)actionVal;
                // The flag is cleared outright rather than counted, so ending one ability clears
                // the slot even if another ability set the same flag.
                AbilityManager.flags[(int)flag] = false;
                player.SetVisible(!AbilityManager.GetFlag(Flag.Hidden) && !AbilityManager.GetFlag(Flag.Invisible));      
            } break;

            // Heals and attacks have no lasting state here. Summons are removed by their own
            // expiry or by the next summon of the same type.
            default:
                // Nothing needs to be done
                break;
        }
    }

    // Replace any existing followers of this type with freshly summoned ones near the player
    private void SummonFollowers() {
        // Existing followers of this unit type are destroyed first, so the count after summoning
        // is num rather than growing with each cast.
        SummonInfo summonInfo = (SummonInfo)actionVal;
        PlayerManager.DestroyFollowers(summonInfo.type);

        // Spawns summonInfo.num followers; for example, Call to Arms makes 3 and Summon Undead
        // makes 5. A num of zero or less spawns nothing and only removes the old followers.
        for (int i = 0; i < summonInfo.num; i++) {
            // Read inside the loop, but nothing between iterations changes it, so every follower
            // in one cast gets the same speed.
            float moveSpeed = 1 + CalcBuff(Buff.MoveSpeed);
            // The spawn position is chosen separately for each follower from
            // PlayerManager.NearPlayer with the arguments 2 and 4.
            Vector3 spawnPos = GameManager.pm.NearPlayer(2f, 4f);

            GameObject effect = Object.Instantiate<GameObject>(GameManager.am.summonEffect, spawnPos, Quaternion.identity);
            // The visual effect is destroyed after one second, so it never outlives the summon
            // moment.
            Object.Destroy(effect, 1f);

            UnitController follower = PlayerManager.SpawnFollower(summonInfo.type, summonInfo.level, spawnPos);
            follower.StartPlaying();
            // Followers move at the base nav speed times the player's move-speed multiplier.
            follower.SetScale(1f, SUMMON_NAV_SPEED * moveSpeed);
            // A 0.5 second stun right after spawning holds the follower in place for that time.
            follower.Stun(null, false, 0.5f);

            // An expire of zero or less leaves the follower alive until it is replaced or
            // destroyed elsewhere. Call to Arms' lizards disappear after 15 seconds.
            if (summonInfo.expire > 0) {
                Object.Destroy(follower.gameObject, summonInfo.expire);
            }
        }
    }

    /// <summary>
    /// A buff list held as alternating pairs, each a Buff stored as a boxed int followed by a boxed
    /// float amount, plus a multiplier applied when adding or removing.
    /// </summary>
    public class BuffSet {
        /// <summary>
        /// Amounts must be float values, such as 30f, because Add, Remove and ToString cast them
        /// straight to float. The shared-knowledge, passive and royal sets use a single pair or
        /// several pairs in this layout.
        /// </summary>
        public object[] list;
        // Scale buffs with this like with royal dragons
        public int multi = 1;

        /// <summary>
        /// The params form lets the tables write pairs inline. In GetRoyalInfo an existing array is
        /// passed in and shared rather than copied.
        /// </summary>
        public BuffSet(params object[] list) {
            this.list = list;
        }

        public void Add(float[] totalBuffs) {
            // Stopping at Length - 1 pairs items two at a time and ignores a trailing unpaired
            // element.
            for (int i = 0; i < list.Length - 1; i += 2) {
                Buff buff = (Buff)list[i];
                // A royal set with multi 2 and amount 0.05 adds 0.1 to its buff's slot.
                float amount = multi * (float)list[i+1];
                // Amounts accumulate, so two active sets for the same buff add together in the
                // array. CalcBuff then reads that active sum as one source.
                totalBuffs[(int)buff] += amount;
            }
        }

        /// <summary>
        /// The exact mirror of Add. Removing a set that was never added leaves negative amounts in
        /// the array.
        /// </summary>
        public void Remove(float[] totalBuffs) {
            for (int i = 0; i < list.Length - 1; i += 2) {
                Buff buff = (Buff)list[i];
                float amount = multi * (float)list[i+1];
                totalBuffs[(int)buff] -= amount;
            }
        }

        /// <summary>
        /// Produces a debug string such as "(WeaponDamage:0.05)x2", showing the raw template
        /// amounts with the multiplier written separately.
        /// </summary>
        public override string ToString() {
            var sb = new System.Text.StringBuilder();
            sb.Append("(");
            for (int i = 0; i < list.Length - 1; i += 2) {
                if (i > 0) sb.Append(", ");
                Buff buff = (Buff)list[i];
                // The amount is printed unscaled, and the x-multi suffix shows the scaling.
                float amount = (float)list[i+1];
                sb.Append(buff).Append(':').Append(amount);
            }
            sb.Append(")x").Append(multi);
            return sb.ToString();
        }
    }


    /// <summary>
    /// Describes an attack ability. In this class only animId and damageFactor are read: animId
    /// decides whether a non-missile hit lands at once or waits for an animation, and damageFactor
    /// feeds the numbers in FullDesc.
    /// </summary>
    public class AttackInfo {
        public UMAMaker.AnimID          animId;
        public float                    speedFactor;
        public MissileManager.MissileType missile;
        public UnitStats.Effect         effect;
        public UnitStats.AoE            aoe;
        public bool                     magic;
        /// <summary>
        /// A fraction of weapon damage for physical skills, such as 2.5 for Slam, and a base magic
        /// amount for spells, such as 15 for Fireball, which FullDesc passes through SpellPower.
        /// </summary>
        public float                    damageFactor;

        public AttackInfo(UMAMaker.AnimID animId, float speedFactor, MissileManager.MissileType missile, UnitStats.Effect effect, 
        UnitStats.AoE aoe, bool magic, float damageFactor) {
            this.animId = animId;
            this.speedFactor = speedFactor;
            this.missile = missile;
            this.effect = effect;
            this.aoe = aoe;
            this.magic = magic;
            this.damageFactor = damageFactor;
        }

        /// <summary>
        /// Debug text listing the attack's settings, with magic shown as "magic" or "phys".
        /// </summary>
        public override string ToString() {
            var sb = new System.Text.StringBuilder();
            sb.Append("(").Append(magic ? "magic" : "phys").Append(", spd:").Append(speedFactor).Append(", shot:").Append(missile)
                .Append(", eff:").Append(effect).Append(", aoe:").Append(aoe).Append(", dmg:").Append(damageFactor).Append(")");
            return sb.ToString();
        }
    }

    /// <summary>
    /// Describes a summon: which unit type, at what level, how many, and after how many seconds
    /// each one is destroyed.
    /// </summary>
    public class SummonInfo {
        public UnitType type;
        /// <summary>
        /// Drives the health and damage numbers in FullDesc and is passed to SpawnFollower. The
        /// health shown is ten times the level before buffs.
        /// </summary>
        public int      level;
        public int      num;
        /// <summary>
        /// Seconds, passed to Object.Destroy. Zero or less means this class never schedules the
        /// follower's removal.
        /// </summary>
        public int      expire;

        public SummonInfo(UnitType type, int level, int num, int expire) {
            this.type = type; this.level = level; this.num = num; this.expire = expire;
        }

        public override string ToString() {
            var sb = new System.Text.StringBuilder();
            sb.Append("(type:").Append(type).Append(", level:").Append(level).Append(", num:").Append(num).Append(", expire:").Append(expire).Append(")");
            return sb.ToString();
        }
    }

    /// <summary>
    /// The entry returned for the None guild. It heals 40% of max health through the fraction
    /// branch of StartAction, with a 40 second cooldown and no cost.
    /// </summary>
    public static AbilityInfo potionInfo = new AbilityInfo(true, "Health Potion", "Heals 40% of health.", 
        ItemGrp.Id.None, Type.Immediate, 0, CostType.None, 40, 0, Action.Heal, 0.4f);
    
    
    
    /// <summary>
    /// Shared-knowledge perk for guild levels 4 and 10 in GetInfo. The Hero guild gets the improved
    /// version below instead.
    /// </summary>
    private static AbilityInfo sharedKnowInfo = new AbilityInfo(true, "Shared Knowledge", null, 
        "Increases the base attributes of all classes by 0.5% of all other classes attributes combined.",
        Type.Passive, Action.Buff, new BuffSet((int)Buff.Attribs, 0.005f));

    private static AbilityInfo imprShKnowInfo = new AbilityInfo(true, "Improved Shared Knowledge", "Imp. Shared Knowledge",
        "Increases the base attributes of all classes by 1% of all other classes attributes combined.", 
        Type.Passive, Action.Buff, new BuffSet((int)Buff.Attribs, 0.01f));

    /// <summary>
    /// One row per guild in guild-enum order. Within a row, columns 0 to 3 are picked by levels 2,
    /// 6, 8 and 12: the guild's own knowledge, a shared perk, the improved knowledge and the
    /// improved shared perk.
    /// </summary>
    private static AbilityInfo[,] passiveInfo = new AbilityInfo[,] {
        { // Nomad Knowledge +1, Merchant Discount +2
            new AbilityInfo(false, "Nomads Knowledge", null, 
            "Increases the Nomads damage and movement speed by 10%.",
            Type.Passive, Action.Buff, new BuffSet((int)Buff.MoveSpeed, 0.1f, (int)Buff.WeaponDamage, 0.1f, (int)Buff.SpellPower, 0.1f)),

            new AbilityInfo(true, "Merchant Discount", null,
            "Items cost 10% less gold coins.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.ItemDiscount, 0.1f)),

            new AbilityInfo(false, "Improved Nomads Knowledge", "Imp. Nomad Knowledge",
            "Improved knowledge of the Nomad increases damage and movement speed by 15%.",
            Type.Passive, Action.Buff, new BuffSet((int)Buff.MoveSpeed, 0.15f, (int)Buff.WeaponDamage, 0.15f, (int)Buff.SpellPower, 0.15f)),
            
            new AbilityInfo(true, "Improved Merchant Discount", "Imp. Merch Discount",
            "Items cost 15% less gold coins.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.ItemDiscount, 0.15f)),
        },
        { // Rogue Knowledge +3, Pockpocket +4
            new AbilityInfo(false, "Rogues Knowledge", null,
            "Increases the Rogues attack speed and movement speed by 15%.",
            Type.Passive, Action.Buff, new BuffSet((int)Buff.MoveSpeed, 0.15f, (int)Buff.AttackSpeed, 0.15f)),
            
            new AbilityInfo(true, "Pockpocket", null,
            "10% more gold coins reward from enemies.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.WaveCoins, 0.1f)),

            new AbilityInfo(false, "Improved Rogues Knowledge", "Imp. Rogue Knowledge",
            "Increases the Rogues attack speed and movement speed by 20%.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.MoveSpeed, 0.2f, (int)Buff.AttackSpeed, 0.2f)),

            new AbilityInfo(true, "Improved Pockpocket", null, 
            "15% more gold coins reward from enemies.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.WaveCoins, 0.15f)),
        },
        { // Mage Knowledge +5, Wisdom +6
            new AbilityInfo(false, "Mages Knowledge", null,
            "Increases the Mages mana regeneration and spell power by 15%.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.SpellPower, 0.15f, (int)Buff.ManaRegen, 0.15f)),
            
            new AbilityInfo(true, "Wisdom", null,
            "6% more spell power for all classes.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.SpellPower, 0.06f)),
            
            new AbilityInfo(false, "Improved Mages Knowledge", "Imp. Mage Knowledge",
            "Increases the Mages mana regeneration and spell power by 20%.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.SpellPower, 0.2f, (int)Buff.ManaRegen, 0.2f)),
            
            new AbilityInfo(true, "Improved Wisdom", null,
            "9% more spell power for all classes.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.SpellPower, 0.09f)),
        },
        { // Warrior Knowledge +7, Warrior Master +8
            new AbilityInfo(false, "Warriors Knowledge", null,
            "Increases the Warriors damage and health by 15%.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.WeaponDamage, 0.15f, (int)Buff.SpellPower, 0.15f, (int)Buff.Health, 0.15f)),

            new AbilityInfo(true, "Warrior Master", null,
            "+30 Weapon Damage for all classes.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.PlusWeaponDamage, 30f)),
            
            new AbilityInfo(false, "Improved Warriors Knowledge", "Imp. Warrior Knowledge",
            "Increases the Warriors damage and health by 20%.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.WeaponDamage, 0.2f, (int)Buff.SpellPower, 0.2f, (int)Buff.Health, 0.2f)),
            
            new AbilityInfo(true, "Improved Warrior Master", "Imp. Warrior Master",
            "+50 Weapon Damage for all classes.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.PlusWeaponDamage, 50f)),
        },
        { // Paladin Knowledge +9, Mending +10
            new AbilityInfo(false, "Paladins Knowledge", null,
            "Increases the Paladins damage and healing by 15%.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.WeaponDamage, 0.15f, (int)Buff.SpellPower, 0.15f, (int)Buff.Healing, 0.15f, (int)Buff.HealthRegen, 0.15f)),
            
            new AbilityInfo(true, "Mending", null,
            "Increases healing received by 20% for all classes.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.Healing, 0.2f)),

            new AbilityInfo(false, "Improved Paladins Knowledge", "Imp. Paladin Knowledge",
            "Increases the Paladins damage and healing by 20%.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.WeaponDamage, 0.2f, (int)Buff.SpellPower, 0.2f, (int)Buff.Healing, 0.2f, (int)Buff.HealthRegen, 0.2f)),
            
            new AbilityInfo(true, "Improved Mending", null,
            "Increases healing received by 30% for all classes.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.Healing, 0.3f)),
        },
        { // Summoner Knowledge +11, Summon Master +12
            new AbilityInfo(false, "Summoners Knowledge", null,
            "Increases summoners pets damage by 20%.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.SummonDamage, 0.2f)),
            
            new AbilityInfo(true, "Summon Master", null,
            "20% increased summoned pet stats.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.SummonHealth, 0.2f, (int)Buff.SummonDamage, 0.2f)),
            
            new AbilityInfo(false, "Improved Summoners Knowledge", "Imp. Summ Knowledge",
            "Increases summoners pets damage by 30%.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.SummonDamage, 0.3f)),

            new AbilityInfo(true, "Improved Summon Master", "Imp. Summ Master",
            "30% increased summoned pet stats.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.SummonHealth, 0.3f, (int)Buff.SummonDamage, 0.3f)),
        },
        { // Archer Knowledge +13, Dodge +14
            new AbilityInfo(false, "Archers Knowledge", null,
            "Increases the Archers damage and attack speed by 15%.",
            Type.Passive, Action.Buff, new BuffSet((int)Buff.AttackSpeed, 0.15f, (int)Buff.WeaponDamage, 0.15f, (int)Buff.SpellPower, 0.15f)),
            
            new AbilityInfo(true, "Dodge", null,
            "6% increased dodge chance for all classes.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.Dodge, 0.06f)),
            
            new AbilityInfo(false, "Improved Archers Knowledge", "Imp. Archer Knowledge",
            "Increases the Archers damage and attack speed by 20%.",
            Type.Passive, Action.Buff, new BuffSet((int)Buff.AttackSpeed, 0.2f, (int)Buff.WeaponDamage, 0.2f, (int)Buff.SpellPower, 0.2f)),
            
            new AbilityInfo(true, "Improved Dodge", null,
            "9% increased dodge chance for all classes.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.Dodge, 0.09f)),
        },
        { // Warlock Knowledge +15, Resource Cost Reduction +16
            new AbilityInfo(false, "Warlocks Knowledge", null,
            "Increases the Warlocks spell power by 25%.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.SpellPower, 0.25f)),

            new AbilityInfo(true, "Resource Cost Reduction", "Res. Cost Reduction",
            "10% reduction in the cost of spells and abilities.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.LessManaCost, 0.1f)),

            new AbilityInfo(false, "Improved Warlocks Knowledge", "Imp. Warlock Knowledge",
            "Increases the Warlocks spell power by 35%.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.SpellPower, 0.35f)),
            
            new AbilityInfo(true, "Improved Resource Cost Reduction", "Imp. Cost Reduction",
            "15% reduction in the cost of spells and abilities.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.LessManaCost, 0.15f)),
        },
        { // Hunter Knowledge +17, Treasure Hunter +18
            new AbilityInfo(false, "Hunters Knowledge", null,
            "Increases the Hunters damage and dodge chance by 20%.",
            Type.Passive, Action.Buff, new BuffSet((int)Buff.WeaponDamage, 0.2f, (int)Buff.SpellPower, 0.2f, (int)Buff.Dodge, 0.2f)),
            
            new AbilityInfo(true, "Treasure Hunter", null,
            "15% more gold coins from chests.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.ChestCoins, 0.15f)),
            
            new AbilityInfo(false, "Improved Hunters Knowledge", "Imp. Hunter Knowledge",
            "Increases the Hunters damage and dodge chance by 30%.",
            Type.Passive, Action.Buff, new BuffSet((int)Buff.WeaponDamage, 0.3f, (int)Buff.SpellPower, 0.3f, (int)Buff.Dodge, 0.3f)),
            
            new AbilityInfo(true, "Improved Treasure Hunter", "Imp. Treas Hunter",
            "25% more gold coins from chests.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.ChestCoins, 0.25f)),
        },
        { // Knight Knowledge +19, Regeneration +20
            new AbilityInfo(false, "Knights Knowledge", null, 
            "Increases the Knights damage and and health regeneration by 30%.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.WeaponDamage, 0.3f, (int)Buff.SpellPower, 0.3f, (int)Buff.HealthRegen, 0.3f)),

            new AbilityInfo(true, "Regeneration", "Regenerat.", 
            "10% increased health regeneration.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.HealthRegen, 0.1f)),

            new AbilityInfo(false, "Improved Knights Knowledge", "Imp. Knight Knowledge",
            "Increases the Knights damage and and health regeneration by 45%.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.WeaponDamage, 0.45f, (int)Buff.SpellPower, 0.45f, (int)Buff.HealthRegen, 0.45f)),
            
            new AbilityInfo(true, "Improved Regeneration", "Improved Regenerat.", 
            "15% increased health regeneration.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.HealthRegen, 0.15f)),
        },
        { // Battlemage Knowledge +21, Spell Crit +22
            new AbilityInfo(false, "Battlemages Knowledge", null, 
            "Increases the Battlemages weapon and spell power by 30%.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.WeaponDamage, 0.3f, (int)Buff.SpellPower, 0.3f)),

            new AbilityInfo(true, "Spell Crit", null, 
            "10% increased chance for spells to do double damage.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.MagicCrit, 0.1f)),

            new AbilityInfo(false, "Improved Battlemages Knowledge", "Imp. B.mage Knowledge",
            "Increases the Battlemages weapon and spell power by 50%.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.WeaponDamage, 0.5f, (int)Buff.SpellPower, 0.5f)),
            
            new AbilityInfo(true, "Improved Spell Crit", "Imp. Spell Crit", 
            "15% increased chance for spells to do double damage.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.MagicCrit, 0.15f)),
        },
        { // Dark Knight Knowledge +23, Cooldown Reduction +24
            new AbilityInfo(false, "Dark Knights Knowledge", null,
            "Increases the Dark Knights spell power and summoned creatures damage by 25%.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.SpellPower, 0.25f, (int)Buff.SummonDamage, 0.25f)),

            new AbilityInfo(true, "Cooldown Reduction", null,
            "10% decrease in cooldown times.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.LessCooldown, 0.1f)),

            new AbilityInfo(false, "Improved Dark Knights Knowledge", "Imp. D.Knig Knowledge",
            "Increases the Dark Knights spell power and summoned creatures damage by 40%.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.SpellPower, 0.4f, (int)Buff.SummonDamage, 0.4f)),
            
            new AbilityInfo(true, "Improved Cooldown Reduction", "Imp. Cool Reduction", 
            "15% decrease in cooldown times.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.LessCooldown, 0.15f)),
        },
        { // Dragoon Knowledge +25, Anatomy +26
            new AbilityInfo(false, "Dragoons Knowledge", null,
            "Increases the Dragoons damage, dodge chance and movement speed by 25%.",
            Type.Passive, Action.Buff, new BuffSet((int)Buff.MoveSpeed, 0.25f, (int)Buff.WeaponDamage, 0.25f, (int)Buff.SpellPower, 0.25f, (int)Buff.Dodge, 0.25f)),
            
            new AbilityInfo(true, "Anatomy", null,
            "20% increase in crit damage.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.WeaponCritDmg, 0.2f)),
            
            new AbilityInfo(false, "Improved Dragoons Knowledge", "Imp. Dragoon Knowledge",
            "Increases the Dragoons damage, dodge chance and movement speed by 40%.",
            Type.Passive, Action.Buff, new BuffSet((int)Buff.MoveSpeed, 0.4f, (int)Buff.WeaponDamage, 0.4f, (int)Buff.SpellPower, 0.4f, (int)Buff.Dodge, 0.4f)),
            
            new AbilityInfo(true, "Improved Anatomy", null,
            "30% increase in crit damage.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.WeaponCritDmg, 0.3f)),
        },
        { // Hero Knowledge +27, Mastery +28
            new AbilityInfo(false, "Heroes Knowledge", null,
            "Increases the Heroes damage, movement speed, dodge chance and crit chance by 15%.",
            Type.Passive, Action.Buff, new BuffSet((int)Buff.MoveSpeed, 0.15f, (int)Buff.WeaponDamage, 0.15f, (int)Buff.SpellPower, 0.15f, (int)Buff.Dodge, 0.15f, (int)Buff.WeaponCrit, 0.15f, (int)Buff.MagicCrit, 0.15f)),
            
            new AbilityInfo(true, "Mastery", null,
            "15% increased damage for all classes.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.WeaponDamage, 0.15f, (int)Buff.SpellPower, 0.15f)),
            
            new AbilityInfo(false, "Improved Heroes Knowledge", "Imp. Hero Knowledge",
            "Increases the Heroes damage, movement speed, dodge chance and crit chance by 25%.",
            Type.Passive, Action.Buff, new BuffSet((int)Buff.MoveSpeed, 0.25f, (int)Buff.WeaponDamage, 0.25f, (int)Buff.SpellPower, 0.25f, (int)Buff.Dodge, 0.25f, (int)Buff.WeaponCrit, 0.25f, (int)Buff.MagicCrit, 0.25f)),
            
            new AbilityInfo(true, "Improved Mastery", null,
            "20% increased damage for all classes.", 
            Type.Passive, Action.Buff, new BuffSet((int)Buff.WeaponDamage, 0.2f, (int)Buff.SpellPower, 0.2f)),
        }
    };

    /// <summary>
    /// One row per guild, in the same order as passiveInfo, with six columns picked by odd levels 1
    /// to 11. Cost, cooldown and duration follow the second constructor's argument order. Durations
    /// above zero mark timed buffs and flags.
    /// </summary>
    private static AbilityInfo[,] activeInfo = new AbilityInfo[,] {
        { // Nomad
            new AbilityInfo(true, "Jab", 
            "Quickly jab the current target dealing 150% weapon damage.", ItemGrp.Id.Sword | ItemGrp.Id.Dagger | ItemGrp.Id.Polearm,
            Type.Queued, 25, CostType.Energy, 0, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.SpearJab, 4, 
                MissileManager.MissileType.None, UnitStats.Effect.Normal, UnitStats.AoE.Single, false, 1.5f)),

            new AbilityInfo(true, "Sweeping Strike", 
            "Deal 130% weapon damage in a small arc.", ItemGrp.Id.Polearm,
            Type.Queued, 35, CostType.Energy, 8, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.SpearSwipe, 0.8f, 
                MissileManager.MissileType.None, UnitStats.Effect.Normal, UnitStats.AoE.SmallArc, false, 1.3f)),

            new AbilityInfo(false, "Sprint", 
            "Increases movement speed by 40% for 8 seconds.", ItemGrp.Id.None,
            Type.Immediate, 60, CostType.Energy, 15, 8, Action.Buff, new BuffSet((int)Buff.MoveSpeed, 0.4f)),

            new AbilityInfo(true, "Heavy Thrust", 
            "Deal 350% weapon damage to current target and nearby enemy targets in a small area.", ItemGrp.Id.Polearm,
            Type.Queued, 45, CostType.Energy, 12, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.SpearThrust, 1f, 
                MissileManager.MissileType.None, UnitStats.Effect.Normal, UnitStats.AoE.TargetSmall, false, 3.5f)),

            new AbilityInfo(false, "Triple Attack", 
            "Perform 3 attacks dealing 150%, 175% and 225% damage to the current target.", ItemGrp.Id.Sword | ItemGrp.Id.Dagger | ItemGrp.Id.Polearm,
            Type.Queued, 50, CostType.Energy, 20, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.SpearTriple, 0.7f, 
                MissileManager.MissileType.None, UnitStats.Effect.TripleAtk, UnitStats.AoE.Single, false, 5.5f)),

            new AbilityInfo(false, "Travelers Triumph", 
            "Increase the Nomads damage and movement speed by 50% for 15 seconds.", ItemGrp.Id.None,
            Type.Immediate, 75, CostType.Energy, 60, 15, Action.Buff, new BuffSet((int)Buff.MoveSpeed, 0.5f, (int)Buff.WeaponDamage, 0.5f, (int)Buff.SpellPower, 0.5f))
        },
        { // Rogue
            new AbilityInfo(false, "Flurry", 
            "Increases attack speed by 50% for 6 seconds.", ItemGrp.Id.None,
            Type.Immediate, 60, CostType.Energy, 15, 6, Action.Buff, new BuffSet((int)Buff.AttackSpeed, 0.5f)),

            new AbilityInfo(false, "Poison Weapon", 
            "Poison the Rogues weapons dealing 25% weapon damage on every attack.", ItemGrp.Id.None,
            Type.Immediate, 20, CostType.Energy, 1, 600, Action.Buff, new BuffSet((int)Buff.WeaponDamage, 0.25f)),
            
            new AbilityInfo(false, "Evasion", 
            "Increase dodge chance by 60% for 8 seconds.", ItemGrp.Id.None,
            Type.Immediate, 45, CostType.Energy, 20, 8, Action.Buff, new BuffSet((int)Buff.Dodge, 0.6f)),
            
            new AbilityInfo(false, "Double Strike", 
            "All attacks hit twice for 10 seconds.", ItemGrp.Id.None,
            Type.Immediate, 60, CostType.Energy, 30, 10, Action.Flag, Flag.DoubleStrike),
            
            new AbilityInfo(false, "Blade Dance", 
            "Perform 15 quick attacks to nearby enemies each dealing 80% weapon damage. Cannot hit the same target more than 5 times.", ItemGrp.Id.Sword | ItemGrp.Id.Dagger,
            Type.Immediate, 50, CostType.Energy, 15, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.BladeDance, 0.5f, 
                MissileManager.MissileType.None, UnitStats.Effect.Normal, UnitStats.AoE.SelfRandom3, false, 0.8f)),
            
            new AbilityInfo(false, "Swiftness", 
            "Increases attack speed and movement speed by 50% for 20 seconds.", ItemGrp.Id.None,
            Type.Immediate, 70, CostType.Energy, 60, 20, Action.Buff, new BuffSet((int)Buff.MoveSpeed, 0.5f, (int)Buff.AttackSpeed, 0.5f))
        },
        { // Mage
            new AbilityInfo(true, "Fireball", 
            "Replace normal attacks with a fireball dealing %MD% magic damage per hit.", 
            ItemGrp.Id.Wand | ItemGrp.Id.Staff,
            Type.QueuedMulti, 20, CostType.Mana, 0, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.None, 1f, 
                MissileManager.MissileType.FireBall, UnitStats.Effect.Normal, UnitStats.AoE.Single, true, 15f)),

            new AbilityInfo(true, "Frost Nova", 
            "Deal %MD% magic damage to enemies around the Mage and freeze them for 3 seconds.", ItemGrp.Id.None,
            Type.Immediate, 125, CostType.Mana, 8, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.None, 1f, 
                MissileManager.MissileType.FrostNova, UnitStats.Effect.Stun, UnitStats.AoE.SelfSmall, true, 12f)),
            
            new AbilityInfo(false, "Magic Shield", 
            "Reduces damage taken by 25% for 30 seconds.", ItemGrp.Id.None,
            Type.Immediate, 200, CostType.Mana, 25, 30, Action.Buff, new BuffSet((int)Buff.ReduceDamage, 0.25f)),
            
            new AbilityInfo(true, "Rain of Fire", 
            "Deal %MD% magic damage per second to all enemies in large area for 6 seconds.", 
            ItemGrp.Id.Wand | ItemGrp.Id.Staff,
            Type.Targeted, 300, CostType.Mana, 20, 6, Action.Attack, new AttackInfo(UMAMaker.AnimID.None, 1f, 
                MissileManager.MissileType.FireRain, UnitStats.Effect.Normal, UnitStats.AoE.TargetLarge, true, 10f)),
            
            new AbilityInfo(false, "Clear Thought", 
            "Increases mana regeneration and spell power by 50% for 15 seconds.", ItemGrp.Id.None,
            Type.Immediate, 250, CostType.Mana, 40, 15, Action.Buff, new BuffSet((int)Buff.SpellPower, 0.5f, (int)Buff.ManaRegen, 0.5f)),
            
            new AbilityInfo(false, "Arcane Eruption", 
            "Release 3 explosions dealing %MD% magic damage to all enemies in a large area around the mage.", 
            ItemGrp.Id.None,
            Type.Immediate, 200, CostType.Mana, 10, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.None, 1f, 
                MissileManager.MissileType.Eruption, UnitStats.Effect.Normal, UnitStats.AoE.SelfLarge, true, 25f))
        },
        { // Warrior
            new AbilityInfo(true, "Slam", "Deal 250% weapon damage to the current target.", 
            ItemGrp.Id.Sword | ItemGrp.Id.Axe | ItemGrp.Id.Axe2H | ItemGrp.Id.Sword2H,
            Type.Queued, 35, CostType.Energy, 8, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.Smash_2H, 1f, 
                MissileManager.MissileType.None, UnitStats.Effect.Normal, UnitStats.AoE.Single, false, 2.5f)),

            new AbilityInfo(false, "Whirlwind", "Deals 175% damage to nearby enemies.",
            ItemGrp.Id.Sword | ItemGrp.Id.Axe | ItemGrp.Id.Axe2H | ItemGrp.Id.Sword2H,
            Type.Immediate, 25, CostType.Energy, 6, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.Whirl, 1f,  
                MissileManager.MissileType.None, UnitStats.Effect.Normal, UnitStats.AoE.SelfSmall, false, 1.75f)),

            new AbilityInfo(false, "Berserk", "Increases damage done by 60% for 12 seconds.", ItemGrp.Id.None,
            Type.Immediate, 60, CostType.Energy, 40, 12, Action.Buff, new BuffSet((int)Buff.WeaponDamage, 0.6f, (int)Buff.SpellPower, 0.6f)),

            new AbilityInfo(true, "Charge", "Charge at selected location dealing 150% weapon damage to all enemies.", ItemGrp.Id.None,
            Type.Targeted, 45, CostType.Energy, 15, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.Charge, 4f,  
                MissileManager.MissileType.None, UnitStats.Effect.Normal, UnitStats.AoE.Charge, false, 1.5f)),

            new AbilityInfo(true, "Smash", "Deal 250% weapon damage to current target and enemies near the current target.",
            ItemGrp.Id.Sword | ItemGrp.Id.Axe | ItemGrp.Id.Axe2H | ItemGrp.Id.Sword2H,
            Type.Queued, 30, CostType.Energy, 15, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.Smash_2H, 1f,  
                MissileManager.MissileType.None, UnitStats.Effect.Normal, UnitStats.AoE.TargetSmall, false, 2.5f)),
            
            new AbilityInfo(false, "Frenzy", "Increase Warriors damage and attack speed by 40% for 20 seconds.", ItemGrp.Id.None,
            Type.Immediate, 75, CostType.Energy, 60, 20, Action.Buff, new BuffSet((int)Buff.AttackSpeed, 0.4f, (int)Buff.WeaponDamage, 0.4f, (int)Buff.SpellPower, 0.4f))
        },
        { // Paladin
            new AbilityInfo(false, "Heal", "Heals the Paladin for %HEAL% health.", ItemGrp.Id.None,
            Type.Immediate, 145, CostType.Mana, 8, 0, Action.Heal, 3f),

            new AbilityInfo(true, "Protection", "Reduces damage taken by 60% for 8 seconds.", ItemGrp.Id.None,
            Type.Immediate, 280, CostType.Mana, 30, 8, Action.Buff, new BuffSet((int)Buff.ReduceDamage, 0.6f)),
            
            new AbilityInfo(false, "Blessing", "Increases Paladins weapon damage by 40%.", ItemGrp.Id.None,
            Type.Immediate, 350, CostType.Mana, 60, 25, Action.Buff, new BuffSet((int)Buff.WeaponDamage, 0.4f)),
            
            new AbilityInfo(true, "Healing Mist", "Covers the Paladin in a healing mist healing %HEAL% health per second for 6 seconds.",
            ItemGrp.Id.None, Type.Immediate, 300, CostType.Mana, 30, 6, Action.Attack, 
                new AttackInfo(UMAMaker.AnimID.None, 1f, MissileManager.MissileType.HealingMist, UnitStats.Effect.Normal, UnitStats.AoE.Heal, true, 1.5f)),
            
            new AbilityInfo(false, "Holyquake", 
            "Creates a holyquake in target area dealing %MD% damage per second for 8 seconds.", ItemGrp.Id.None,
            Type.Targeted, 250, CostType.Mana, 20, 8, Action.Attack, new AttackInfo(UMAMaker.AnimID.None, 1f, 
                MissileManager.MissileType.HolyQuake, UnitStats.Effect.Normal, UnitStats.AoE.TargetLarge, true, 10f)),
            
            new AbilityInfo(false, "Divine Champion", "Increase Paladins defense, healing and damage by 80%.",
            ItemGrp.Id.None, Type.Immediate, 400, CostType.Mana, 60, 15, Action.Buff, 
                new BuffSet((int)Buff.WeaponDamage, 0.8f, (int)Buff.SpellPower, 0.8f, (int)Buff.ReduceDamage, 0.8f, (int)Buff.Healing, 0.8f))
        },
        { // Summoner
            new AbilityInfo(true, "Summon Slime", "Summon a slime that has %SH% health and deals %SD% damage.", ItemGrp.Id.None,
            Type.Immediate, 100, CostType.Mana, 25, 0, Action.Summon, new SummonInfo(UnitType.SummonSlime, 15, 1, 600)),

            new AbilityInfo(true, "Holy Bolt", "Replace normal attacks with a Holy Bolt dealing %MD% magic damage per hit.",
            ItemGrp.Id.Wand | ItemGrp.Id.Staff, Type.QueuedMulti, 30, CostType.Mana, 0, 0, Action.Attack, 
                new AttackInfo(UMAMaker.AnimID.None, 1f, MissileManager.MissileType.ElectricBall, UnitStats.Effect.Normal, UnitStats.AoE.Single, true, 22f)),
            
            new AbilityInfo(true, "Summon Phoenix", "Summon a phoenix that has %SH% health and deals %SD% damage.", ItemGrp.Id.None,
            Type.Immediate, 100, CostType.Mana, 40, 0, Action.Summon, new SummonInfo(UnitType.SummonPhoenix, 20, 1, 600)),
            
            new AbilityInfo(false, "Holy Blast", 
            "Deal %MD% magic damage to enemies around the Summoner.", ItemGrp.Id.Wand | ItemGrp.Id.Staff,
            Type.Immediate, 250, CostType.Mana, 15, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.None, 1f, 
                MissileManager.MissileType.HolyBlast, UnitStats.Effect.Normal, UnitStats.AoE.SelfSmall, true, 25f)),
            
            new AbilityInfo(true, "Summon Griffon", "Summon a Griffon that has %SH% health and deals %SD% damage.", ItemGrp.Id.None,
            Type.Immediate, 100, CostType.Mana, 60, 0, Action.Summon, new SummonInfo(UnitType.SummonGriffon, 30, 1, 600)),
            
            new AbilityInfo(false, "Call to Arms", "Summon 3 powerful lizard warriors with %SH% health and deals %SD% damage.", ItemGrp.Id.None,
            Type.Immediate, 400, CostType.Mana, 60, 0, Action.Summon, new SummonInfo(UnitType.SummonLizardWarrior, 50, 3, 15))
        },
        { // Archer
            new AbilityInfo(false, "Piercing Shot", "Deals 250% damage to the current enemy and enemies behind them in a line.", ItemGrp.Id.Bow,
            Type.Queued, 40, CostType.Energy, 8, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.None, 1f, 
                MissileManager.MissileType.Piercing, UnitStats.Effect.Normal, UnitStats.AoE.Single, false, 2.5f)),
          
            new AbilityInfo(true, "Multishot", "Shoot 3 spread arrows per shot for 12 seconds.", ItemGrp.Id.Bow,
            Type.Immediate, 65, CostType.Energy, 30, 12, Action.Flag, Flag.MultiShot),
          
            new AbilityInfo(true, "Double Shot", "Every shot now fires 2 arrows instead of one for 8 seconds.", ItemGrp.Id.Bow,
            Type.Immediate, 60, CostType.Energy, 20, 8, Action.Flag, Flag.DoubleShot),
          
            new AbilityInfo(false, "Magic Arrows", 
            "Replace normal attacks with magic arrows dealing 150% weapon damage.", ItemGrp.Id.Bow,
            Type.QueuedMulti, 3, CostType.Energy, 0, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.None, 1f, 
                MissileManager.MissileType.MagicBolt, UnitStats.Effect.Normal, UnitStats.AoE.Single, false, 1.5f)),
          
            new AbilityInfo(false, "Hide", "Become untargetable but unable to attack for 5 seconds.", 
            ItemGrp.Id.None, Type.Immediate, 45, CostType.Energy, 30, 5, Action.Flag, Flag.Hidden),
          
            new AbilityInfo(false, "Rapid Fire", "Increase attack speed by 300% for 4 seconds.", ItemGrp.Id.Bow,
            Type.Immediate, 65, CostType.Energy, 25, 4, Action.Buff, new BuffSet((int)Buff.AttackSpeed, 3f))
        },
        { // Warlock
            new AbilityInfo(true, "Shadow Bolt", 
            "Replace normal attacks with a Shadow Bolt dealing %MD% magic damage per hit.", 
            ItemGrp.Id.Wand | ItemGrp.Id.Staff, Type.QueuedMulti, 25, CostType.Mana, 0, 0, Action.Attack, 
                new AttackInfo(UMAMaker.AnimID.None, 1f, MissileManager.MissileType.ShadowBolt, UnitStats.Effect.Normal, UnitStats.AoE.Single, true, 24f)),
          
            new AbilityInfo(false, "Plague", 
            "Plague a large selected area slowing enemies and dealing %MD% damage per second for 8 seconds to all enemies in the area.", 
            ItemGrp.Id.Wand | ItemGrp.Id.Staff,
            Type.Targeted, 320, CostType.Mana, 30, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.None, 1f, 
                MissileManager.MissileType.Plague, UnitStats.Effect.Slow, UnitStats.AoE.TargetLarge, true, 10f)),
          
            new AbilityInfo(false, "Curse", 
            "Curse enemies around the Warlock reducing their damage and movement speed by 40% for 8 seconds.", 
            ItemGrp.Id.Wand | ItemGrp.Id.Staff,
            Type.Immediate, 240, CostType.Mana, 20, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.None, 1f, 
                    MissileManager.MissileType.Curse, UnitStats.Effect.Curse, UnitStats.AoE.SelfMedium, true, 0f)),
          
            new AbilityInfo(false, "Dark Insight", "Increases the Warlocks spell power and movement speed by 50%.", 
            ItemGrp.Id.None, Type.Immediate, 180, CostType.Mana, 20, 6, Action.Buff, 
                new BuffSet((int)Buff.MoveSpeed, 0.5f, (int)Buff.SpellPower, 0.5f)),
          
            new AbilityInfo(false, "Dark Blaze", 
            "Shoot a blaze of dark fire dealing %MD% magic damage per second for 6 seconds to all enemies in the blaze.", 
            ItemGrp.Id.None,
            Type.Immediate, 280, CostType.Mana, 30, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.None, 1f, 
                MissileManager.MissileType.DarkBlaze, UnitStats.Effect.Normal, UnitStats.AoE.LongThrough, true, 15f)),
          
            new AbilityInfo(false, "Destruction", 
            "Unleash a massive destruction dealing %MD% magic damage to all enemies in an enormous area around the Warlock.", 
            ItemGrp.Id.Wand | ItemGrp.Id.Staff,
            Type.Immediate, 400, CostType.Mana, 60, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.None, 1f, 
                MissileManager.MissileType.Destruction, UnitStats.Effect.Normal, UnitStats.AoE.SelfHuge, true, 75f))
        },
        { // Hunter
            new AbilityInfo(true, "Beast Strike", "The next attack will deal 250% weapon damage.", 
            ItemGrp.Id.Sword | ItemGrp.Id.Axe | ItemGrp.Id.Dagger,
            Type.Queued, 35, CostType.Energy, 12, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.None, 1f, 
                MissileManager.MissileType.None, UnitStats.Effect.Normal, UnitStats.AoE.Single, false, 2.5f)),
          
            new AbilityInfo(true, "Frost Trap", 
            "Drop a trap that when triggered will leave a patch of ice slowing enemies by 80% for 8 seconds.", 
            ItemGrp.Id.None, Type.Immediate, 45, CostType.Energy, 25, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.None, 1f, 
                MissileManager.MissileType.FrostTrap, UnitStats.Effect.VerySlow, UnitStats.AoE.TrapMedium, true, 0f)),
                
            new AbilityInfo(true, "Viper Sting", 
            "The next attack will deal 180% weapon damage and poison the target for 40% weapon damage per second for 15 seconds.",
            ItemGrp.Id.Dagger | ItemGrp.Id.Bow,
            Type.Queued, 40, CostType.Energy, 15, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.None, 1f, 
                MissileManager.MissileType.None, UnitStats.Effect.ViperSting, UnitStats.AoE.Single, false, 1.8f)),
          
            new AbilityInfo(false, "Flame Trap", 
            "Drop a trap that when triggered will leave a patch of burning enemies for %MD% magic damage per second for 6 seconds.", 
            ItemGrp.Id.None,
            Type.Immediate, 45, CostType.Energy, 30, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.None, 1f, 
                MissileManager.MissileType.FlameTrap, UnitStats.Effect.Normal, UnitStats.AoE.TrapMedium, true, 15f)),

            
            new AbilityInfo(false, "Sharpened Senses", 
            "Increases critical hit chance by 40% for 20 seconds.", ItemGrp.Id.None,
            Type.Immediate, 65, CostType.Energy, 40, 20, Action.Buff, new BuffSet((int)Buff.WeaponCrit, 0.4f, (int)Buff.MagicCrit, 0.4f)),
            
            new AbilityInfo(false, "Summon Wolf", 
            "Summon a wolf that has %SH% health and deals %SD% damage.", ItemGrp.Id.None,
            Type.Immediate, 20, CostType.Energy, 60, 0, Action.Summon, new SummonInfo(UnitType.SummonWolf, 35, 1, 600))
        },
        { // Knight
            new AbilityInfo(false, "Heroic Rush", "Rush at selected location dealing 350% weapon damage to all enemies.", ItemGrp.Id.None,
            Type.Targeted, 40, CostType.Energy, 12, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.Charge, 4f,  
                MissileManager.MissileType.None, UnitStats.Effect.Normal, UnitStats.AoE.Charge, false, 3.5f)),
          
            new AbilityInfo(true, "Bash", "The next attack deals 500% weapon damage to the current target.", 
            ItemGrp.Id.Sword | ItemGrp.Id.Axe | ItemGrp.Id.Mace,
            Type.Queued, 35, CostType.Energy, 20, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.Smash_2H, 1f,  
                MissileManager.MissileType.None, UnitStats.Effect.Normal, UnitStats.AoE.Single, false, 5f)),
            
            new AbilityInfo(false, "Blessed Weapon", "All single target attacks now hit all other enemies around the knight for 20% of the damage done for 15 seconds.", 
            ItemGrp.Id.Sword | ItemGrp.Id.Axe | ItemGrp.Id.Mace,
            Type.Immediate, 50, CostType.Energy, 40, 15, Action.Flag, Flag.BlessedWeapon),
          
            new AbilityInfo(true, "Block", "Blocks all damage from the next 3 attacks, lasts 20 seconds or until 3 attacks have been blocked.", 
            ItemGrp.Id.Shield, Type.Immediate, 60, CostType.Energy, 30, 20, Action.Flag, Flag.Block3),
          
            new AbilityInfo(true, "Battle Lash", "Deals 350% weapon damage to all enemies in a large arc.",
            ItemGrp.Id.Sword | ItemGrp.Id.Axe | ItemGrp.Id.Mace,
            Type.Queued, 40, CostType.Energy, 12, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.BattleLash, 1.2f,  
                MissileManager.MissileType.None, UnitStats.Effect.Normal, UnitStats.AoE.LargeArc, false, 3.5f)),

            new AbilityInfo(false, "Nobles Blessing", "Increases the Knights damage done by 80% and reduces damage taken by 60% for 15 seconds.", ItemGrp.Id.None,
            Type.Immediate, 80, CostType.Energy, 60, 15, Action.Buff, new BuffSet((int)Buff.WeaponDamage, 0.8f, (int)Buff.SpellPower, 0.8f, (int)Buff.ReduceDamage, 0.6f))
        },
        { // Battlemage
            new AbilityInfo(false, "Imbue Weapon", "Imbue your weapons with magical properties making them deal an extra %MD% magic damage on every attack.", 
            ItemGrp.Id.None, Type.Immediate, 350, CostType.Mana, 5, 600, Action.Flag, Flag.ImbueWeapon),

            new AbilityInfo(true, "Stone Skin", 
            "Reduces all damage taken by 40% for 12 seconds.", ItemGrp.Id.None,
            Type.Immediate, 220, CostType.Mana, 20, 12, Action.Buff, new BuffSet((int)Buff.ReduceDamage, 0.4f)),
            
            new AbilityInfo(true, "Shock", 
            "Shock the current target dealing %MD% magic damage and stunning them for 3 seconds.", 
            ItemGrp.Id.Mace | ItemGrp.Id.Wand | ItemGrp.Id.Staff,
            Type.Immediate, 150, CostType.Mana, 12, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.None, 1f, 
                MissileManager.MissileType.Shock, UnitStats.Effect.Stun, UnitStats.AoE.Direct, true, 60f)),
            
            new AbilityInfo(true, "Flame Wave", 
            "Blast out a wave of fire towards your current target dealing damage to all enemies in a line for %MD% magic damage.",
            ItemGrp.Id.Mace | ItemGrp.Id.Wand | ItemGrp.Id.Staff,
            Type.Immediate, 200, CostType.Mana, 25, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.None, 1f, 
                MissileManager.MissileType.FlameWave, UnitStats.Effect.Normal, UnitStats.AoE.LongThrough, true, 120f)),
            
            new AbilityInfo(true, "Invisible", 
            "Go invisible for 5 seconds becoming untargetable by enemies whilst still being able to attack.", ItemGrp.Id.None,
            Type.Immediate, 250, CostType.Mana, 45, 5, Action.Flag, Flag.Invisible),
            
            new AbilityInfo(true, "Astral Blades", 
            "Create a shield of Astral blades dealing %MD% magic damage back at enemies that hit the player.",
            ItemGrp.Id.None, Type.Immediate, 350, CostType.Mana, 60, 20, Action.Flag, Flag.AstralBlades)
        },
        { // Dark Knight
            new AbilityInfo(false, "Drain Life", 
            "Shoot a plagued ball at the current enemy dealing %MD% magic damage and restoring 2% of the damage done as health to the Dark Knight.", 
            ItemGrp.Id.None,
            Type.Immediate, 150, CostType.Mana, 12, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.None, 1f, 
                MissileManager.MissileType.DrainLife, UnitStats.Effect.DrainLife, UnitStats.AoE.Direct, true, 20f)),

            new AbilityInfo(false, "Summon Undead", 
            "Summon 5 undead allies that have %SH% health and deals %SD% damage.", ItemGrp.Id.None,
            Type.Immediate, 100, CostType.Mana, 40, 0, Action.Summon, new SummonInfo(UnitType.SummonUndead, 12, 5, 600)),
            
            new AbilityInfo(true, "Shadow Strike", 
            "The next attack will deal 150% weapon damage and %MD% magic damage.",
            ItemGrp.Id.Sword | ItemGrp.Id.Axe | ItemGrp.Id.Mace,
            Type.Queued, 200, CostType.Mana, 15, 0, Action.Attack, 
                new AttackInfo(UMAMaker.AnimID.None, 1f, MissileManager.MissileType.None, UnitStats.Effect.ShadowStrike, UnitStats.AoE.Single, false, 1.5f)),
            
            new AbilityInfo(true, "Infernal Blast", 
            "Blast the current target dealing %MD% damage to them and %MD_40% to enemies in a small area around the target.", ItemGrp.Id.None,
            Type.Immediate, 300, CostType.Mana, 25, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.None, 1f, 
                MissileManager.MissileType.InfernalBlast, UnitStats.Effect.Blast40, UnitStats.AoE.Direct, true, 50f)),
            
            new AbilityInfo(false, "Summon Demon", "Summon a Demon that has %SH% health and deals %SD% damage.", ItemGrp.Id.None,
            Type.Immediate, 100, CostType.Mana, 60, 0, Action.Summon, new SummonInfo(UnitType.SummonDemon, 55, 1, 600)),
            
            new AbilityInfo(false, "Dark Prison",
            "Place a dark prison in a selected location trapping enemies and dealing %MD% damage per second for 6 seconds.",
            ItemGrp.Id.None, Type.Targeted, 250, CostType.Mana, 25, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.None, 1f, 
                MissileManager.MissileType.DarkPrison, UnitStats.Effect.Stuck, UnitStats.AoE.TargetMedium, true, 15f))
        },
        { // Dragoon
            new AbilityInfo(true, "Piercing Blow", 
            "Deals 350% damage to the current enemy and enemies behind them.", ItemGrp.Id.Polearm,
            Type.Queued, 35, CostType.Energy, 8, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.SpearJab, 1f, 
                MissileManager.MissileType.None, UnitStats.Effect.Normal, UnitStats.AoE.ShortThrough, false, 3.5f)),
                
            new AbilityInfo(true, "Nimbleness", 
            "Increases dodge chance and movement speed by 40% for 8 seconds.", ItemGrp.Id.None,
            Type.Immediate, 50, CostType.Energy, 20, 8, Action.Buff, new BuffSet((int)Buff.Dodge, 0.4f, (int)Buff.MoveSpeed, 0.4f)),
                
            new AbilityInfo(false, "Combo Strikes", 
            "Perform 10 rapid attacks on the current target dealing 150% weapon damage each. If the current target dies, the attacks will continue onto another nearby target if one is available.",
            ItemGrp.Id.Polearm, Type.Queued, 40, CostType.Energy, 15, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.SpearCombo, 2f, 
                MissileManager.MissileType.None, UnitStats.Effect.Combo5, UnitStats.AoE.Single, false, 1.5f)),
                
            new AbilityInfo(true, "Summon Dragonling", "Summon a Dragonling that has %SH% health and deals %SD% damage.", ItemGrp.Id.None,
            Type.Immediate, 20, CostType.Energy, 45, 0, Action.Summon, new SummonInfo(UnitType.SummonDragonling, 40, 1, 600)),
            
            new AbilityInfo(false, "Alacrity", "Increases the Dragoons attack speed by 100% for 15 seconds.", ItemGrp.Id.None,
            Type.Immediate, 65, CostType.Energy, 40, 15, Action.Buff, new BuffSet((int)Buff.AttackSpeed, 1f)),
            
            new AbilityInfo(false, "Crushing Leap", 
            "Leap to selected location and deal damage to all enemies in a small area for 600% weapon damage.", ItemGrp.Id.Polearm,
            Type.Targeted, 70, CostType.Energy, 30, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.CrushLeap, 2f, 
                MissileManager.MissileType.None, UnitStats.Effect.Normal, UnitStats.AoE.CrushLeap, false, 6f))
        },
        { // Hero
            new AbilityInfo(true, "Mighty Sweep", 
            "Deal 800% weapon damage to all enemies in an arc around the current enemy target.",
            ItemGrp.Id.Polearm | ItemGrp.Id.Axe2H | ItemGrp.Id.Sword2H,
            Type.Queued, 40, CostType.Energy, 8, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.SpearSwipe, 0.8f, 
                MissileManager.MissileType.None, UnitStats.Effect.Normal, UnitStats.AoE.SmallArc, false, 8f)),
                
            new AbilityInfo(true, "Enrage", "Increases damage and movement speed by 60% for 15 seconds.", ItemGrp.Id.None,
            Type.Immediate, 60, CostType.Energy, 40, 15, Action.Buff, new BuffSet((int)Buff.WeaponDamage, 0.6f, (int)Buff.SpellPower, 0.6f, (int)Buff.MoveSpeed, 0.6f)),
            
            new AbilityInfo(true, "Heroes Blessing", "Increases damage done and reduce damage taken by 40% for 12 seconds.", ItemGrp.Id.None,
            Type.Immediate, 300, CostType.Mana, 30, 12, Action.Buff, new BuffSet((int)Buff.WeaponDamage, 0.4f, (int)Buff.SpellPower, 0.4f, (int)Buff.ReduceDamage, 0.4f)),
            
            new AbilityInfo(false, "Summon Cyclop", "Summon a Cyclop that has %SH% health and deals %SD% damage.", ItemGrp.Id.None,
            Type.Immediate, 100, CostType.Mana, 45, 0, Action.Summon, new SummonInfo(UnitType.SummonCyclop, 75, 1, 600)),
            
            new AbilityInfo(false, "Earth Quake", 
            "Blast out a massive earthquake dealing %MD% magic damage to all enemies in a large area around the player.", ItemGrp.Id.None,
            Type.Immediate, 250, CostType.Mana, 25, 0, Action.Attack, new AttackInfo(UMAMaker.AnimID.None, 1f, 
                MissileManager.MissileType.EarthQuake, UnitStats.Effect.Normal, UnitStats.AoE.SelfLarge, true, 150f)),
            
            new AbilityInfo(true, "Blazing Strikes", 
            "Normal attacks deal double damage and now hit all enemies close to the player.", ItemGrp.Id.None,
            Type.Immediate, 75, CostType.Energy, 45, 8, Action.Flag, Flag.BlazingStrikes)
        },
    };

    /// <summary>
    /// Sixteen templates cycled by GetRoyalInfo. The position in this array decides which buff,
    /// colour and dragon number each royal number gets, so inserting or reordering entries changes
    /// every later hatchling. Each template holds one buff pair, because only list[1] feeds the
    /// %PC% text.
    /// </summary>
    private static AbilityInfo[] royalTmpl = new AbilityInfo[] {
        // + 4% health
        new AbilityInfo(false, "Green", null, "%PC% increased health for all classes.",
            Type.Passive, Action.Buff, new BuffSet((int)Buff.Health, 0.04f)),

        // + 5% weapon damage
        new AbilityInfo(false, "Red", null, "%PC% increased weapon damage for all classes.",
            Type.Passive, Action.Buff, new BuffSet((int)Buff.WeaponDamage, 0.05f)),
            
        // + 12% gold coins reward
        new AbilityInfo(false, "Yellow", null, "%PC% more gold coins reward from enemies.",
            Type.Passive, Action.Buff, new BuffSet((int)Buff.WaveCoins, 0.12f)),
            
        // + 10% exp reward
        new AbilityInfo(false, "Purple", null, "%PC% more experience reward from enemies.",
            Type.Passive, Action.Buff, new BuffSet((int)Buff.WaveExp, 0.10f)),
            
        // 5% spell power
        new AbilityInfo(false, "Blue", null, "%PC% increased spell power for all classes.",
            Type.Passive, Action.Buff, new BuffSet((int)Buff.SpellPower, 0.05f)),
            
        // 2% weapon crit chance
        new AbilityInfo(false, "Brown", null, "%PC% increased weapon crit chance for all classes.",
            Type.Passive, Action.Buff, new BuffSet((int)Buff.WeaponCrit, 0.02f)),
        
        // + 6% health
        new AbilityInfo(false, "Green", null, "%PC% increased health for all classes.",
            Type.Passive, Action.Buff, new BuffSet((int)Buff.Health, 0.06f)),
            
        // 15% crit damage
        new AbilityInfo(false, "Gray", null, "%PC% increased weapon crit damage for all classes.",
            Type.Passive, Action.Buff, new BuffSet((int)Buff.WeaponCritDmg, 0.15f)),
            
        // 3% attack speed
        new AbilityInfo(false, "Black", null, "%PC% increased attack speed for all classes.",
            Type.Passive, Action.Buff, new BuffSet((int)Buff.AttackSpeed, 0.03f)),
            
        // + 12% exp reward
        new AbilityInfo(false, "Purple", null, "%PC% more experience reward from enemies.",
            Type.Passive, Action.Buff, new BuffSet((int)Buff.WaveExp, 0.12f)),
            
        // + 7% weapon damage
        new AbilityInfo(false, "Red", null, "%PC% increased weapon damage for all classes.",
            Type.Passive, Action.Buff, new BuffSet((int)Buff.WeaponDamage, 0.07f)),
            
        // 3% weapon crit chance
        new AbilityInfo(false, "Brown", null, "%PC% increased weapon crit chance for all classes.",
            Type.Passive, Action.Buff, new BuffSet((int)Buff.WeaponCrit, 0.03f)),
            
        // + 15% gold coins reward
        new AbilityInfo(false, "Yellow", null, "%PC% more gold coins reward from enemies.",
            Type.Passive, Action.Buff, new BuffSet((int)Buff.WaveCoins, 0.15f)),
            
        // 7% spell power
        new AbilityInfo(false, "Blue", null, "%PC% increased spell power for all classes.",
            Type.Passive, Action.Buff, new BuffSet((int)Buff.SpellPower, 0.07f)),
            
        // 20% crit damage
        new AbilityInfo(false, "Gray", null, "%PC% increased weapon crit damage for all classes.",
            Type.Passive, Action.Buff, new BuffSet((int)Buff.WeaponCritDmg, 0.2f)),
            
        // 4% attack speed
        new AbilityInfo(false, "Black", null, "%PC% increased attack speed for all classes.",
            Type.Passive, Action.Buff, new BuffSet((int)Buff.AttackSpeed, 0.04f)),
    };

    /// <summary>
    /// Cache of generated hatchling entries, filled in dragon-number order by GetRoyalInfo and
    /// never cleared here.
    /// </summary>
    private static List<AbilityInfo> royalInfo = new List<AbilityInfo>();
}
