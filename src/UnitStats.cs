/*
 * Computes a unit's combat figures once at construction: health, energy, mana, defensive stats and
 * an attack list. Players read equipped items, guild attributes and ability buffs; followers scale
 * from spell power at their level; all other builds use level curves weighted by per-build tables.
 * Each extra constructor argument becomes one attack, and the predicates classify the unit by
 * build.
 */
using System.Text;
using UnityEngine;

public class UnitStats
{
	/// <summary>
	/// attackParams is positional: index 0 is the main hand, 1 the off hand, and later ones are
	/// extra attacks. Critters always build one attack from index 0, so they need at least one
	/// argument.
	/// </summary>
	public UnitStats(UnitStats.Build build,UnitType type,int level,params object[]attackParams){
		this.build=build;this.type=type;this.level=level;
		long minPlayer=1,maxPlayer=2,minPlayerOffHand=1,maxPlayerOffHand=2,bonusAllAtks=0;
		float atkSpeed=1,atkSpeedOffHand=1;
		if(build==UnitStats.Build.Player){
			PlayerBags bags=PlayerManager.bags;
			Item sourceMainHand=bags.EquippedItem(EquipLocn.MAIN_HAND),sourceOffHand=bags.EquippedItem(EquipLocn.OFF_HAND);
			// Both hands empty also counts as dual wielding, like a weapon in the off hand; a
			// shield or orb does not.
			dualWielding=(sourceOffHand!=null&&sourceOffHand.typeId!=ItemType.Id.Shield&&sourceOffHand.typeId!=ItemType.Id.Orb)||(sourceMainHand==null&&sourceOffHand==null);
			bags.UpdateTotals();
			Item equipTotals=bags.totalEquip;
			// Stamina 20 gives 200 base health; with 50 plusHealth and a Health buff of 0.5,
			// maxHealth = ceil(250 × 1.5) = 375.
			float baseHealth=Mathf.Pow((float)PlayerGuild.current.attribs.stamina,2f)/2f+(float)equipTotals.plusHealth;
			maxHealth=(long)Mathf.Ceil(baseHealth*(1+AbilityInfo.CalcBuff(AbilityInfo.Buff.Health)));
			GuildInfo.ResType resType=PlayerGuild.current.info.resType;
			maxEnergy=resType==GuildInfo.ResType.Energy||resType==GuildInfo.ResType.Both?100:0;
			maxMana=resType==GuildInfo.ResType.Mana||resType==GuildInfo.ResType.Both?500:0;
			healthRegen=equipTotals.healthRegen;manaRegen=equipTotals.manaRegen;energyRegen=equipTotals.energyRegen;energyLessCost=equipTotals.energyLessCost;
			healingBoost=equipTotals.healingBoost;spellPower=equipTotals.spellPower;physicalRes=equipTotals.physicalRes;magicRes=equipTotals.magicRes;
			critChance=equipTotals.critChance;critDamage=equipTotals.critDamage;dodgeChance=equipTotals.dodgeChance;blockChance=equipTotals.blockChance;
			blockValue=equipTotals.blockValue;
			moveSpeedFactor=1+AbilityInfo.CalcBuff(AbilityInfo.Buff.MoveSpeed);
			attackSpeedFactor=1+AbilityInfo.CalcBuff(AbilityInfo.Buff.AttackSpeed);
			// Truncated to a whole number and added flat to eligible attacks below.
			bonusAllAtks=(long)AbilityInfo.CalcBuff(AbilityInfo.Buff.PlusWeaponDamage);
			// Weapon damage scales by efficiency times the combined guild attributes: 0.8 × 1.5
			// turns 10-20 into 12-24. An empty hand keeps 1-2 damage at bare-hand speed.
			float factor=sourceMainHand!=null?sourceMainHand.efficiency*PlayerGuild.current.attribs.Combined(sourceMainHand.attribFactors):1;
			atkSpeed=BARE_HANDS_SPEED;
			if(sourceMainHand!=null){
				minPlayer=(long)Mathf.Round(sourceMainHand.minDamage*factor);
				maxPlayer=(long)Mathf.Round(sourceMainHand.maxDamage*factor);
				atkSpeed=sourceMainHand.attacksPerSec;
			}
			factor=sourceOffHand!=null?sourceOffHand.efficiency*PlayerGuild.current.attribs.Combined(sourceOffHand.attribFactors):1;
			atkSpeedOffHand=BARE_HANDS_SPEED;
			if(sourceOffHand!=null){
				minPlayerOffHand=(long)Mathf.Round(sourceOffHand.minDamage*factor);
				maxPlayerOffHand=(long)Mathf.Round(sourceOffHand.maxDamage*factor);
				atkSpeedOffHand=sourceOffHand.attacksPerSec;
			}
		} else if(build==UnitStats.Build.Follower){
			// Followers deal equal min and max damage: half the spell power, boosted by
			// SummonDamage and rounded up; health is 2.5 times spell power boosted by
			// SummonHealth. Spell power 40 without buffs gives 100 health and 20 damage.
			float spell=PlayerManager.SpellPower(level);
			maxHealth=(long)Mathf.Ceil(spell*2.5f*(1+AbilityInfo.CalcBuff(AbilityInfo.Buff.SummonHealth)));
			maxEnergy=0;maxMana=0;
			float average=Mathf.Ceil(spell*0.5f*(1+AbilityInfo.CalcBuff(AbilityInfo.Buff.SummonDamage)));
			long minMax=(long)Mathf.Ceil(average);
			minPlayerOffHand=minPlayer=minMax;maxPlayerOffHand=maxPlayer=minMax;
		} else{
			// Health is ceil((level+5)³ × HealthMulti), and average damage is level² ×
			// AttackMulti, spread 80%-120% and rounded up. A level-5 PhysTank gets 1000 × 3 = 3000
			// health and average damage 25.
			maxHealth=(long)Mathf.Ceil(Mathf.Pow(level+5,3f)*UnitStats.HealthMulti[(int)build]);maxEnergy=0;maxMana=0;
			float average=Mathf.Pow(level,2f)*UnitStats.AttackMulti[(int)build];
			minPlayerOffHand=minPlayer=(long)Mathf.Ceil(average*0.8f);maxPlayerOffHand=maxPlayer=(long)Mathf.Ceil(average*1.2f);
		}
		int size=build==UnitStats.Build.Critter?1:attackParams.Length;
		attacks=new UnitStats.Attack[size];
		for(int n=0;n<size;n++){
			UnitStats.Attack attack=new UnitStats.Attack(); 
			attack.missile=MissileManager.MissileType.None;attack.breath=MissileManager.BreathType.None;attack.effect=UnitStats.Effect.Normal;attack.magic=false;
			// An argument of none of the three types, such as null, leaves a physical melee
			// attack.
			if(attackParams[n] is MissileManager.MissileType){
				attack.missile=(MissileManager.MissileType)attackParams[n];
				attack.magic=MissileManager.IsMagic(attack.missile);
				// A player's two weapon slots stay physical even with a magic missile type.
				if(build==UnitStats.Build.Player && n<2){ attack.magic=false; }
				if(attack.missile!=MissileManager.MissileType.None){ hasMissiles=true; }
			} else if(attackParams[n] is MissileManager.BreathType){
				attack.breath=(MissileManager.BreathType)attackParams[n];
				attack.magic=true;
			}
			else if(attackParams[n] is UnitStats.Effect){
				attack.effect=(UnitStats.Effect)attackParams[n];
				attack.magic=false;
			}
			// Index 1 takes off-hand damage; every other index uses main-hand values.
			attack.minDamage=n==1?minPlayerOffHand:minPlayer;attack.maxDamage=n==1?maxPlayerOffHand:maxPlayer;
			// The flat bonus reaches both weapon slots and later non-magic attacks; it is 0 for
			// non-players.
			if(n<2||!attack.magic){
				attack.minDamage=(long)Mathf.Round(attack.minDamage+bonusAllAtks);attack.maxDamage=(long)Mathf.Round(attack.maxDamage+bonusAllAtks);
			}
			// Only the first two attacks carry a rate; extras get 0.
			attack.atksPerSec=n>1?0f:n==1?atkSpeedOffHand:atkSpeed;
			// Critters get no sound assigned and keep the field's default.
			if(build!=UnitStats.Build.Critter){
				if(attack.breath!=MissileManager.BreathType.None){ attack.triggerSound=SoundManager.Sound.None; }
				else if(attack.missile!=MissileManager.MissileType.None){ attack.triggerSound=MissileManager.ShotSound(attack.missile); }
				else{ attack.triggerSound=build==UnitStats.Build.Player?SoundManager.Sound.PlayerMelee:SoundManager.Sound.OtherMelee; }
			}
			attacks[n]=attack;
		}
	}
	public bool IsFriendly(){ return build==Build.Player||build==Build.Follower; }
	/// <summary>
	/// None counts as neither friendly nor enemy.
	/// </summary>
	public bool IsEnemy(){ return build!=Build.None&&!IsFriendly(); }
	public bool IsBossType(){ return build==Build.MiniBoss||build==Build.Boss||build==Build.Royal; }
	public bool IsBigBoss(){ return build==Build.Boss||build==Build.Royal; }
	public bool IsCritterType(){ return build==Build.Critter; }
	/// <summary>
	/// Ratios print as percentages, so a crit chance of 0.125 shows "12.5%".
	/// </summary>
	public override string ToString(){
		StringBuilder sb=new StringBuilder();
		sb.Append("type:").Append(type).Append(" build:").Append(build).Append(" level:").Append(level).Append(" health:").Append(maxHealth)
				.Append(" energy:").Append(maxEnergy).Append(" mana:").Append(maxMana).Append(" physRes:").Append((physicalRes*100).ToString("0.#"))
				.Append("% magicRes:").Append((magicRes*100).ToString("0.#")).Append("% crit:").Append((critChance*100).ToString("0.#"))
				.Append("% block:").Append((blockChance*100).ToString("0.#")).Append("% blockVal:").Append(blockValue);
		if(attacks!=null){
			foreach(Attack attack in attacks){
				sb.Append("\nAttack:").Append(attack.minDamage).Append('-').Append(attack.maxDamage).Append(attack.magic?" magic":" physical");
				if(attack.missile!=MissileManager.MissileType.None){ sb.Append(' ').Append(attack.missile.ToString()); }
			}
		}
		return sb.ToString();
	}
	public enum Build{ None,Player,PhysTank,PhysDps,MagicTank,MagicDps,MiniBoss,Boss,Critter,EnemyObject,Follower,SwitchObj,PickUpObj,RemoteObj,Royal }
	public enum Effect{
		Normal,DblDmg,KnockBack,TripleAtk,Stun,Slow,VerySlow,Stuck,ViperSting,Curse,
		DrainLife,ShadowStrike,Blast40,Combo5
	}
	public enum AoE{
		Single,SmallArc,LargeArc,TargetSmall,TargetMedium,TargetLarge,SelfRandom3,SelfSmall,SelfMedium,SelfLarge,SelfHuge,
		Charge,Heal,TrapMedium,LongThrough,ShortThrough,TargetOthers,PlayerOthers,CrushLeap,Direct
	}
	public Build build; public UnitType type; public int level;
	public float moveSpeedFactor=1,attackSpeedFactor=1;
	public UnitStats.Attack[]attacks;
	public long maxHealth,maxEnergy,maxMana;
	public bool dualWielding,hasMissiles;
	public float healthRegen;public float manaRegen; public float energyRegen; public float energyLessCost; public float healingBoost;
	public float spellPower;public float physicalRes; public float magicRes;public float critChance; public float critDamage;
	public float dodgeChance; public float blockChance; public int blockValue;

	/// <summary>
	/// Indexed by (int)Build with one entry per member in declaration order; a new Build member
	/// needs an entry in both arrays.
	/// </summary>
	public static float[]HealthMulti = new float[]{ 1,1,3,1,2.5f,0.5f,15,100,0.2f,10f,1,1,1,1,10000 };
	public static float[]AttackMulti = new float[]{ 1,1,1,1.5f,0.5f,1,2,3,0.5f,0.5f,1,1,1,1,3 };
	public static float[]TripleAtkMulti = new float[]{ 0.27f,0.32f,0.41f };
	private const float BARE_HANDS_SPEED=1f;
	public class Attack
	{
		public bool magic;
		public MissileManager.MissileType missile;
		public MissileManager.BreathType breath;
		public UnitStats.Effect effect;
		public UnitStats.AoE aoe;
		public long minDamage;
		public long maxDamage;
		public float atksPerSec;
		public SoundManager.Sound triggerSound;
	}
}
