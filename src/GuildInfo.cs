/*
 * Holds a fixed table of each guild's tier, starting and incremental attributes, resource type,
 * prerequisite guilds, proficiency flags and display text, together with the cost and experience
 * formulas that read it. Instances are built only in the static allGuilds array through the
 * private constructor. Callers get one through GetInfo by Id and then ask it for rank names,
 * prerequisite ranks, rank costs and experience thresholds. The static tables are indexed by a
 * guild count, a rank or a tier, so their lengths and order must stay in step with MAX_RANK and
 * the Tier enum.
 */
using UnityEngine;

// Information statically about all possible guilds.

public class GuildInfo {
	/// <summary>
	/// None is 0 and has no table entry; every other value must equal its position in allGuilds
	/// plus one, since GetInfo indexes by id - 1.
	/// </summary>
	public enum Id {
		None,
		Nomad,
		Rogue,
		Mage,
		Warrior,
		Paladin,
		Summoner,
		Archer,
		Warlock,
		Hunter,
		Knight,
		BattleMage,
		DarkKnight,
		Dragoon,
		Hero,
	};

	public enum ResType {
		Mana,
		Energy,
		Both,
	};

	/// <summary>
	/// The numeric order is used in arithmetic: ReqRank subtracts tier values, and RankCost and
	/// NextLevelXp use the tier as an index or scale, so inserting or reordering members changes
	/// every cost.
	/// </summary>
	public enum Tier {
		Basic,
		Expert,
		Master,
		Elite,
	};

	/// <summary>
	/// Rank 0 is accepted by RankMulti and gives null from RankName; each rankNames array holds
	/// MAX_RANK names for ranks 1..MAX_RANK.
	/// </summary>
	public const int MAX_RANK = 5;	// and so 0..MAX_RANK

	/// <summary>
	/// Fifteen entries cover counts 0 to 14; a count of 14, the number of guilds in allGuilds,
	/// returns int.MaxValue, and any larger count throws IndexOutOfRangeException.
	/// </summary>
	private static int[] JOIN_COST =		// index = count of guilds
		{ 0, 100, 250, 500, 1500, 5000, 15000, 50000, 75000, 125000, 200000, 350000, 500000, 1000000, int.MaxValue };
	/// <summary>
	/// Ranks 0 and 1 share the neutral 1f multiplier.
	/// </summary>
	private static float[] RANK_MULTI =		// index = rank
		{ 1f, 1f, 1.15f, 1.25f, 1.4f, 1.6f };
	private static int[] RANK_COST =		// index = rank -1
		{ 1000, 5000, 25000, 100000 /*NEVER RANK5*/, 0 /*NEVER RANK5*/ } ;
	/// <summary>
	/// Indexed by (int)Tier, so it needs one entry per Tier member, scaling from 1x for Basic up to
	/// 4x for Elite.
	/// </summary>
	private static float[] TIER_MULT_COST =		// index = tier
		{ 1f, 1.5f, 2.5f, 4f } ;

	/// <summary>
	/// Entries must stay in Id enum order with None omitted, because GetInfo finds a guild only by
	/// its position. Basic-tier entries pass null for requires, while higher tiers list
	/// prerequisite Ids.
	/// </summary>
	private static GuildInfo[] allGuilds = new GuildInfo[] {
		new GuildInfo(GuildInfo.Id.Nomad,
					  GuildInfo.Tier.Basic,
					  new PlayerAttribs(10, 10, 10, 10),
					  new PlayerAttribs(2, 2, 2, 2),
					  GuildInfo.ResType.Energy,
					  null,
					  Proficiency.Leather | Proficiency.Sword | Proficiency.Dagger |
						Proficiency.Polearm | Proficiency.Shield,
					  "Nomads",
					  new string[] { "Farmer", "Traveler", "Wanderer", "Nomad", "Merchant" },
					  "Nomads are travelers who don't specialise in anything." +
					  			  " They are fairly weak and basic but leveled up can still" +
					  			  " become reasonably strong."),

		new GuildInfo(GuildInfo.Id.Rogue,
					  GuildInfo.Tier.Basic,
					  new PlayerAttribs(14, 16, 8, 12),
					  new PlayerAttribs(3, 4, 1, 2),
					  GuildInfo.ResType.Energy,
					  null,
					  Proficiency.Leather | Proficiency.DualWield | Proficiency.Sword | Proficiency.Dagger,
					  "Rogues",
					  new string[] { "Scout", "Bandit", "Thief", "Rogue", "Assassin" },
					  "The rogue is a basic Agility class that uses two one-handed weapons and"+
					  		  " quick attacks to slash their enemies to death" +
					  		  " They are proficient in understanding the weak spots of an enemy and"+
					  		  " are capable of doing some massive critical hits."),

		new GuildInfo(GuildInfo.Id.Mage,
					  GuildInfo.Tier.Basic,
					  new PlayerAttribs(10, 10, 18, 12),
					  new PlayerAttribs(2, 1, 5, 2),
					  GuildInfo.ResType.Mana,
					  null,
					  Proficiency.Cloth | Proficiency.Wand | Proficiency.Staff | Proficiency.Orb,
					  "Mages",
					  new string[] { "Apprentice", "Caster", "Elementalist", "Mage", "Archmage" },
					  "The mage is a user of magic with a wide range of knowledge of different spells."+
					  			  " Using a combination of elemental spells"+
					  			  " to offensively control and damage their enemies."),

		new GuildInfo(GuildInfo.Id.Warrior,
					  GuildInfo.Tier.Basic,
					  new PlayerAttribs(16, 12, 8, 14),
					  new PlayerAttribs(4, 2, 1, 3),
					  GuildInfo.ResType.Energy,
					  null,
					  Proficiency.Leather | Proficiency.Plate | Proficiency.Sword | Proficiency.Axe |
						Proficiency.Sword2H | Proficiency.Axe2H | Proficiency.Shield,
					  "Warriors",
					  new string[] { "Barbarian", "Brawler", "Fighter", "Warrior", "Gladiator" },
					  "The warrior is a strong melee character"+
					  		  " that wields heavy weapons and heavy armor to both crush his enemies" +
					  		  " and defend himself against them."),

		new GuildInfo(GuildInfo.Id.Paladin,
					  GuildInfo.Tier.Basic,
					  new PlayerAttribs(14, 8, 14, 14),
					  new PlayerAttribs(3, 1, 3, 3),
					  GuildInfo.ResType.Mana,
					  null,
					  Proficiency.Plate | Proficiency.Sword | Proficiency.Axe | Proficiency.Mace |
						Proficiency.Sword2H | Proficiency.Axe2H | Proficiency.Mace2H | Proficiency.Shield,
					 "Paladins",
					 new string[] { "Novice", "Initiate", "Adept", "Paladin", "Crusader" },
					 "The paladin is a protector of the weak using heavy armor and weapons along"+
					 		 " with the use of holy spells in order to heal and kill."),

		new GuildInfo(GuildInfo.Id.Summoner,
					  GuildInfo.Tier.Basic,
					  new PlayerAttribs(12, 10, 16, 12),
					  new PlayerAttribs(2, 1, 4, 3),
					  GuildInfo.ResType.Mana,
					  null,
					  Proficiency.Cloth | Proficiency.Wand | Proficiency.Staff | Proficiency.Orb,
					  "Summoners",
					  new string[] { "Spellbinder", "Enchanter", "Conjurer", "Summoner", "Invoker" },
					  "Summoners summon powerful allies to aid them in battle and to help them" +
					  			  " destroy enemies."),

		new GuildInfo(GuildInfo.Id.Archer,
					  GuildInfo.Tier.Basic,
					  new PlayerAttribs(12, 18, 8, 12),
					  new PlayerAttribs(2, 5, 1, 2),
					  GuildInfo.ResType.Energy,
					  null,
					  Proficiency.Leather | Proficiency.Bow,
					  "Archers",
					  new string[] { "Stone Thrower", "Woodsman", "Bowman", "Archer", "Marksman" },
					  "Archers wield weapons that they can use from a distance to kill their foes"+
					  		  " without having to engage in a direct confrontation."),

		new GuildInfo(GuildInfo.Id.Warlock,
					  GuildInfo.Tier.Expert,
 					  new PlayerAttribs(10, 10, 24, 16), 
 					  new PlayerAttribs(1, 1, 6, 4), 
					  GuildInfo.ResType.Mana,
					  new GuildInfo.Id[] { GuildInfo.Id.Summoner, GuildInfo.Id.Mage},
					  Proficiency.Cloth | Proficiency.Wand | Proficiency.Staff | Proficiency.Orb,
					   "Warlocks",
					  new string[] { "Occultist", "Medium", "Diabolist", "Warlock", "Necromancer" },
					  "Warlocks are powerful magic users that make pacts with demons in order to" +
					  			  " help them fight in battle."),

		new GuildInfo(GuildInfo.Id.Hunter,
					  GuildInfo.Tier.Expert,
					  new PlayerAttribs(18, 18, 10, 14),
					  new PlayerAttribs(4, 4, 1, 3),
					  GuildInfo.ResType.Energy,
					  new GuildInfo.Id[] { GuildInfo.Id.Archer, GuildInfo.Id.Rogue},
					  Proficiency.Leather | Proficiency.DualWield | Proficiency.Sword | Proficiency.Axe | Proficiency.Dagger | Proficiency.Bow,
					  "Hunters",
					  new string[] { "Journeyman", "Trapper", "Beast Master", "Hunter", "Ranger" },
					  "Hunters are powerful fighters that use the environment" +
					  			  " and strategical trapping in order to defeat even the toughest of enemies."),

		new GuildInfo(GuildInfo.Id.Knight,
					  GuildInfo.Tier.Expert,
					  new PlayerAttribs(22, 12, 10, 16),
					  new PlayerAttribs(5, 2, 1, 4),
					  GuildInfo.ResType.Energy,
					  new GuildInfo.Id[] { GuildInfo.Id.Paladin, GuildInfo.Id.Warrior },
					  Proficiency.Plate | Proficiency.Sword | Proficiency.Axe | Proficiency.Polearm |
					    Proficiency.Sword2H | Proficiency.Axe2H | Proficiency.Shield,
					  "Knights",
					  new string[] { "Squire", "Soldier", "Man-at-arms", "Knight", "Cavalier" },
					  "Knights are powerful fighters sworn to do their duty." +
					  			  " They are incredibly skilled" +
					  			  " fighters who wield the heaviest of weapons and armor."),

		new GuildInfo(GuildInfo.Id.BattleMage,
					  GuildInfo.Tier.Master,
					  new PlayerAttribs(22, 13, 22, 18),
					  new PlayerAttribs(5, 2, 5, 3),
					  GuildInfo.ResType.Mana,
					  new GuildInfo.Id[] { GuildInfo.Id.Rogue, GuildInfo.Id.Archer, GuildInfo.Id.Mage,
											 GuildInfo.Id.Summoner, GuildInfo.Id.Hunter, GuildInfo.Id.Warlock },
					  Proficiency.Cloth | Proficiency.Plate | Proficiency.DualWield |
						Proficiency.Sword | Proficiency.Mace | Proficiency.Sword2H | Proficiency.Mace2H |
						Proficiency.Staff | Proficiency.Shield | Proficiency.Orb,
					  "Battlemages",
					  new string[] { "Spellblade", "Magus", "Warmage", "Battlemage",	"Elemental Champion" },
					  "Battlemages use both weapons and magic to help vanquish their foes." +
					  		  " They are true masters with the ability to enhance the" +
					  		  " strength of their weapons with magical properties as well as" +
					  		  " being able to cast offensive spells and spells to boost themselves" +
					  		  " whilst also tearing their enemies to shreds with a blade."),

		new GuildInfo(GuildInfo.Id.DarkKnight,
					  GuildInfo.Tier.Master,
					  new PlayerAttribs(26, 14, 15, 20),
					  new PlayerAttribs(6, 1, 3, 5),
					  GuildInfo.ResType.Mana,
					  new GuildInfo.Id[] { GuildInfo.Id.Paladin, GuildInfo.Id.Warrior, GuildInfo.Id.Mage,
											 GuildInfo.Id.Summoner, GuildInfo.Id.Knight, GuildInfo.Id.Warlock },
					  Proficiency.Plate | Proficiency.Sword | Proficiency.Axe | Proficiency.Mace |
						Proficiency.Polearm | Proficiency.Sword2H | Proficiency.Axe2H | Proficiency.Mace2H |
						Proficiency.Shield,
					  "Dark Knights",
					   new string[] { "Mercenary", "Dark Soldier", "Black Knight", "Dark Knight", "Unholy Knight" },
					  "Dark Knights are heavy armor and weapon users" +
					  			 " that utilise dark magics in order to assist them in" +
					  			 " devastating their enemies."),

		new GuildInfo(GuildInfo.Id.Dragoon,
					  GuildInfo.Tier.Master,
					  new PlayerAttribs(24, 24, 10, 17),
					  new PlayerAttribs(5, 5, 2, 3),
					  GuildInfo.ResType.Energy,
					  new GuildInfo.Id[] { GuildInfo.Id.Paladin, GuildInfo.Id.Warrior, GuildInfo.Id.Rogue,
											 GuildInfo.Id.Archer, GuildInfo.Id.Knight, GuildInfo.Id.Hunter },
					  Proficiency.Leather | Proficiency.Plate | Proficiency.Polearm,
					  "Dragoons",
					  new string[] { "Spearman", "Lieutenant", "Spartan", "Dragoon", "Dragon Slayer" },
					   "Dragoons are wielders of polearm style weapons" +
					    		" who are very agile and battle their foes" +
					    		" taking advantage of their midrange strengths."),

		new GuildInfo(GuildInfo.Id.Hero,
					  GuildInfo.Tier.Elite,
					  new PlayerAttribs(25, 25, 25, 25),
					  new PlayerAttribs(5, 5, 5, 5),
					  GuildInfo.ResType.Both,
					  new GuildInfo.Id[] { GuildInfo.Id.Nomad, GuildInfo.Id.Paladin, GuildInfo.Id.Warrior, GuildInfo.Id.Mage, GuildInfo.Id.Summoner, GuildInfo.Id.Rogue, GuildInfo.Id.Archer, GuildInfo.Id.Knight, GuildInfo.Id.Warlock, GuildInfo.Id.Hunter, GuildInfo.Id.Dragoon, GuildInfo.Id.DarkKnight, GuildInfo.Id.BattleMage },
					  Proficiency.Cloth | Proficiency.Leather | Proficiency.Plate |
						Proficiency.DualWield | Proficiency.Sword | Proficiency.Axe | Proficiency.Mace |
						Proficiency.Dagger | Proficiency.Wand | Proficiency.Polearm | Proficiency.Sword2H |
						Proficiency.Axe2H | Proficiency.Mace2H | Proficiency.Staff | Proficiency.Bow |
						Proficiency.Shield | Proficiency.Orb,
					  "Heroes",
					  new string[] { "Adventurer", "General", "Champion", "Hero", "Legend" },
					  "Heroes are the ultimate class in combat. They utilise all the abilities" +
					  			  " that have been learned throughout their time spent studying a " +
					  			  " range of other class abilities. They are both strong in physical" +
					  			  " combat and the arts of magic.")
					  
	};

	public Id id;
	public Tier tier;
	/// <summary>
	/// This object is shared by every caller of GetInfo, and PlayerAttribs.Add, Subtract and
	/// Multiply change an object in place, so copy it before doing arithmetic on it.
	/// </summary>
	public PlayerAttribs baseAttribs;
	public PlayerAttribs incAttribs;
	public ResType resType;
	/// <summary>
	/// Null for every Basic-tier guild, so callers must check for null before iterating.
	/// </summary>
	public Id[] requires;
	/// <summary>
	/// Bit flags combined with |; ProficiencyName names one flag at a time.
	/// </summary>
	public Proficiency proficient;
	public string name;				// plural
	/// <summary>
	/// Five entries, for ranks 1 through 5, read by RankName.
	/// </summary>
	public string[] rankNames;
	public string desc;
	
	
	/// <summary>
	/// Private, so only the allGuilds initialiser creates instances; arrays and attribute objects
	/// are stored by reference.
	/// </summary>
	private GuildInfo(Id id, Tier tier, PlayerAttribs baseAttribs, PlayerAttribs incAttribs,
						ResType resType, Id[] requires, Proficiency proficient,
						string name, string[] rankNames, string desc)
	{
		this.id = id;
		this.tier = tier;
		this.baseAttribs = baseAttribs;
		this.incAttribs = incAttribs;
		this.resType = resType;
		this.requires = requires;
		this.proficient = proficient;
		this.name = name;
		this.rankNames = rankNames;
		this.desc = desc;
	}

	/// <summary>
	/// Returns null for Id.None and otherwise reads allGuilds[id - 1]; for example, Id.Mage (3)
	/// gives the third entry. A value outside the enum's range throws IndexOutOfRangeException.
	/// </summary>
	public static GuildInfo GetInfo(Id id) {
		return (id == Id.None ? null : allGuilds[((int) id)-1]);
	}

	/// <summary>
	/// Rank 1 maps to rankNames[0]; rank 0 or any negative rank gives null, and ranks above the
	/// array length throw.
	/// </summary>
	public string RankName(int rank) {
		return (rank <= 0 ? null : rankNames[rank-1]);
	}

	/// <summary>
	/// The result is one more than the tier gap between this guild and reqInfo, and Elite guilds
	/// ask one extra for Expert or higher prerequisites. For example, Warlock (Expert) needing
	/// Summoner (Basic) gives 1 - 0 + 1 = 2. Hero (Elite) needing Nomad (Basic) gives 4, and
	/// needing Knight (Expert) gives 3 - 1 + 1 = 3, plus 1, which is 4.
	/// </summary>
	public int ReqRank(GuildInfo reqInfo) {
		int r = (int) tier - (int) reqInfo.tier + 1;
		if (tier == Tier.Elite && reqInfo.tier >= Tier.Expert) {
			r++;
		}
		return r;
	}

	/// <summary>
	/// Looks up JOIN_COST by count with no bounds check; for example, a count of 2 returns 250.
	/// </summary>
	public static int JoinCost(int count) {
		return JOIN_COST[count];
	}

	/// <summary>
	/// Indexes RANK_MULTI directly, so rank must be 0..MAX_RANK; rank 3 gives 1.25f. The result
	/// does not depend on the guild's tier.
	/// </summary>
	public float RankMulti(int rank) {
		return RANK_MULTI[rank];
	}

	/// <summary>
	/// Multiplies the rank's base cost by the tier multiplier and rounds the result. Rank 2 in an
	/// Expert guild costs 5000 * 1.5 = 7500, and rank 4 in an Elite guild costs 100000 * 4 =
	/// 400000. Rank must be at least 1.
	/// </summary>
	public int RankCost(int rank)  {
		return Mathf.RoundToInt(RANK_COST[rank-1] * TIER_MULT_COST[(int) tier]);
	}

	/// <summary>
	/// The exponent grows by 0.005 per tier, from 0.68 for Basic to 0.695 for Elite, so a higher
	/// tier needs more experience at the same level. At level 0 in a Basic guild, 2^(25^0.68) is
	/// about 486, and subtracting 450 gives 36 before the value is passed to FormatNum.FloorDispSD.
	/// </summary>
	public long NextLevelXp(int level)  {
		float exponent = 0.68f + 0.005f * (int) tier;
		float nextLevelXp = Mathf.Pow(2, Mathf.Pow(level + 25, exponent)) - 450;
		return FormatNum.FloorDispSD(Mathf.Round(nextLevelXp));
	}

	/// <summary>
	/// Maps a single Proficiency flag to display text; a combined value or any unlisted member
	/// falls through to the enum's ToString.
	/// </summary>
	public static string ProficiencyName(Proficiency prof) {
		switch (prof) {
			case Proficiency.Cloth:
				return "Cloth armor";
			case Proficiency.Leather:
				return "Leather armor";
			case Proficiency.Plate:
				return "Plate armor";
			case Proficiency.DualWield:
				return "Dual wielding";
			case Proficiency.Sword:
				return "1H Swords";
			case Proficiency.Axe:
				return "1H Axes";
			case Proficiency.Mace:
				return "1H Maces";	
			case Proficiency.Dagger:
				return "Daggers";
			case Proficiency.Wand:
				return "Wands";
			case Proficiency.Polearm:
				return "Polearms";
			case Proficiency.Sword2H:
				return "2H Swords";
			case Proficiency.Axe2H:
				return "2H Axes";
			case Proficiency.Mace2H:
				return "2H Maces";
			case Proficiency.Staff:
				return "Staffs";
			case Proficiency.Bow:
				return "Bows";
			case Proficiency.Shield:
				return "Shields";
			case Proficiency.Orb:
				return "Magic orbs";
			default:
				return prof.ToString();
		}
	}
}
