/*
 * Builds a fixed catalogue of item groups. Each group pairs an Id flag with a display name, a
 * required Proficiency and the word lists used to name items in that group. The static word arrays
 * are built first and then wired into allGrps. The static constructor indexes allGrps by id in
 * grpDict, so GetGrp finds a group with one dictionary lookup. Armor groups carry both tier words
 * and part words; weapon, orb, rune and tome groups carry a single list of whole names; Special1
 * and Currency carry no lists at all.
 */
using System.Collections.Generic;

public class ItemGrp
{
	/// <summary>
	/// Each star list holds six words with index 1 set to null, so a lookup at that index gives no
	/// word rather than a name.
	/// </summary>
	static string[] metalStars = new string[] { "Rusty", null, "Strong", "Mighty", "Powerful", "Mythical" };
	static string[] leatherStars = new string[] { "Soft", null, "Hard", "Studded", "Powerful", "Mythical" };
	static string[] clothStars = new string[] { "Tattered", null, "Enchanted", "Brilliant", "Glorious", "Magnificent" };
	static string[] woodStars = new string[] { "Split", null, "Sturdy", "Robust", "Powerful", "Mythical" };
	static string[] magicStars = new string[] { "Dull", null, "Gleaming", "Brilliant", "Glorious", "Magnificent" };

	// Plate
	static string[] plate1Tiers = new string[] { "Bronze", "Iron", "Mithril", "Adamant", "Rune" };
	/// <summary>
	/// Armor tier and part lists each hold five entries. The Plate1 and Plate2 part lists are
	/// identical, so only the tier word tells those two groups apart.
	/// </summary>
	static string[] plate1Parts = new string[] { "Helmet", "Breastplate", "Gauntlets", "Platelegs", "Greaves" };
	static string[] plate2Tiers = new string[] { "Magic", "Enchanted", "Spectral", "Mythic", "Runic" };
	static string[] plate2Parts = new string[] { "Helmet", "Breastplate", "Gauntlets", "Platelegs", "Greaves" };

	// Leather
	static string[] leather1Tiers = new string[] { "Leather", "Snakeskin", "Wolf", "Chimera", "Dragon" };
	static string[] leather1Parts = new string[] { "Coif", "Body", "Gloves", "Chaps", "Boots" };
	static string[] leather2Tiers = new string[] { "Brawler", "Combatent", "Mercenary", "Challenger", "Gladiator" };
	/// <summary>
	/// Leather2 reuses exactly the same part words as Leather1, just as the plate lists do.
	/// </summary>
	static string[] leather2Parts = new string[] { "Coif", "Body", "Gloves", "Chaps", "Boots" };

	// Cloth
	static string[] cloth1Tiers = new string[] { "Linen", "Wool", "Silk", "Velvet", "Mageweave" };
	static string[] cloth1Parts = new string[] { "Hat", "Robe", "Gloves", "Leggings", "Shoes" };
	static string[] cloth2Tiers = new string[] { "Blessed", "Revered", "Esoteric", "Elemental", "Arcane" };
	/// <summary>
	/// Cloth2 differs from Cloth1 in one part word, using Bottoms where Cloth1 uses Leggings.
	/// </summary>
	static string[] cloth2Parts = new string[] { "Hat", "Robe", "Gloves", "Bottoms", "Shoes" };

	// Special
	static string[] special2Tiers = new string[] { "of Gold Mining", "of Enemy Reward", "of Teaching", "of Knowledge", "of the Sage" };
	/// <summary>
	/// Special2 pairs with clothStars and Special3 with metalStars in allGrps, and Special3 reuses
	/// the plate part words.
	/// </summary>
	static string[] special2Parts = new string[] { "Beret", "Robe", "Gloves", "Leggings", "Boots" };
	static string[] special3Tiers = new string[] { "of Tales", "of Myths", "of Legends", "of the Ages", "of the Ancients" };
	static string[] special3Parts = new string[] { "Helmet", "Breastplate", "Gauntlets", "Platelegs", "Greaves" };

	// Weapon Names
	static string[] swordNames = new string[]
	{
		"Training Sword", "Sword", "Gladius", "Iron Falchion",
		"Steel Falchion", "Hunting Sword", "Battle Falchion", "Heavy Falchion",
		"Elegant Sword", "Iron Blade", "Scimitar", "Frost Blade",
		"Ice Katana", "Fire Katana", "Double Edge", "Elegant Scimitar",
		"Broadsword", "Dark Gladius", "Ice Shard Sword", "Ceremonial Sword",
		"Fire Shard Sword", "Scale Sword", "Rune Sword", "Demon Blade",
		"Exquisite Sword", "Dark Sword", "Sword of the Ancients"
	};

	/// <summary>
	/// In allGrps, weapon name lists are passed as tierNames with armorParts left null, so weapon
	/// groups carry whole names where armor groups split a tier word from a part word.
	/// </summary>
	static string[] axeNames = new string[]
	{
		"Training Axe", "Stone Axe", "Axe", "Battle Axe",
		"Cleaver", "Scythe", "Emerald Scythe", "Heavy Cleaver",
		"Ogre Axe", "Elegant Axe", "War Axe", "Sapphire Axe",
		"Ruby Axe", "Rune Hatchet", "Serpant Sickle", "Elegant Battle Axe",
		"Silver Chakram Axe", "Golden Chakram Axe",	"Silver Eagle Axe", "Golden Eagle Axe",
		"Axe of the Ancients"
	};

	/// <summary>
	/// The lists vary in length, from 16 orb names to 27 sword names, so any index taken from a
	/// tier has to be bounded by that specific list's Length.
	/// </summary>
	static string[] maceNames = new string[]
	{
		"Training Club", "Club", "Spiked Club", "Mace",
		"Hammer", "Spikey Mace", "Iron Mace", "Elegant Hammer",
		"Bone Club", "Steel Heavy Mace", "Ruby Heavy Mace", "Grand Hammer",
		"Silver Winged Mace", "Golden Winged Mace", "Craftsman Hammer", "Block Mace",
		"Silver Eagle Mace", "Golden Eagle Mace",
		"Skull Mace", "Poison Skull Mace",
		"Obsidian Mace", "Crimson Mace", "Dark Mace",
		"Mace of the Ancients"
	};

	static string[] daggerNames = new string[]
	{
		"Training Knife", "Knife", "Kris", "Piercer",
		"Dagger", "Kunai", "Silver Kris", "Imp Dagger",
		"Battle Dagger", "Silver Dagger", "Golden Dagger", "Clay Dagger",
		"Elegant Dagger", "Bone Dagger", "War Dagger", "Flower Dagger",
		"Sun Dagger", "Spider Dagger", "Gutripper",	"Ruby Shard Dagger",
		"Citrine Shard Dagger",	"Runic Dagger",
		"Silver Demon Dagger", "Golden Demon Dagger", "Dark Dagger",
		"Dagger of the Ancients"
	};

	static string[] wandNames = new string[]
	{
		"Training Stick", "Stick", "Wand", "Pearl Rod",
		"Ruby Rod", "Frost Wand", "Fire Wand", "Master Wand",
		"Elder Wand", "Serpent Wand", "Earth Stick", "Frost Stick",
		"Fire Stick", "Wind Stick", "Skull Rod", "Dark Rod",
		"Wand of the Ancients"
	};

	static string[] polearmNames = new string[]
	{
		"Training Spear", "Iron spear", "Hunting Spear", "Battle Spear",
		"War Spear", "Fauchard", "Poleaxe", "Grand Spear",
		"Glaive", "Slicer", "Golden Slicer", "Impaler",
		"Dark Spear", "Partisan", "Winged Spear", "Trident",
		"Spetum", "Wind Spear", "Fire Spear", "Ice Spear",
		"Obsidian Halberd", "Crystal Spear", "Runic Spear", "Serpant Spear",
		"Spear of the Ancients"
	};

	static string[] sword2hNames = new string[]
	{
		"2H Training Sword", "2H Gladius", "2H Iron Sword", "2H Elegant Sword",
		"2H Battle Sword", "2H Great Sword", "2H Iron Blade", "2H katana",
		"2H Flameberge", "2H Bronze Cutlass", "2H War Sword", "2H Ice Blade",
		"2H Balance Sword", "2H Ruby Flameberge", "2H Flame Blade", "2H Grand Sword",
		"2H Mithril Broadsword",	"2H Ruby Broadsword",
		"2H Silver Eagle Sword", "2H Heavy Sword",	"2H Bronze Thorn Sword",
		"2H Golden Eagle Sword", "2H Mithril Thorn Sword", "2H Ice Edge",
		"2H Fire Edge", "2H Dark Sword", "2H Sword of the Ancients"
	};

	static string[] axe2hNames = new string[]
	{
		"2H Training Axe", "2H Hatchet", "2H Axe", "2H Cleaver",
		"2H Silver Axe", "2H Rune Hatchet", "2H Battle Axe", "2H War Axe",
		"2H Golden Axe",  "2H Frost Axe", "2H Gilded Axe", "2H Flame Axe",
		"2H Royal Axe", "2H Ruby Eagle Axe", "2H Sapphire Eagle Axe", "2H Severer",
		"2H Axe of the Elders", "2H Axe of the Ancient"
	};

	static string[] mace2hNames = new string[]
	{
		"2H Training Hammer", "2H Stone Hammer", "2H Hammer", "2H Spiked Club",
		"2H Iron Hammer", "2H Tenderiser", "2H Maul", "2H Golden Tenderiser",
		"2H Royal Stone Hammer", "2H Bronze Mace", "2H Iron Mace", "2H Morningstar",
		"2H Sapphire Morningstar",	"2H Royal Mace", "2H Heavy Mace", "2H Sceptre",
		"2H Golden Sceptre", "2H War Hammer", "2H Fire Sceptre", "2H Royal Sceptre",
		"2H Golden War Hammer", "2H Demon Mace", "2H Obsidian Mace", "2H Mace of the Ancients"
	};

	static string[] staffNames = new string[]
	{
		"Training Staff", "Quarterstaff", "Sapphire Staff", "Ruby Staff",
		"Earth Staff", "Royal Staff", "Pearl Staff", "Silver Totem Staff",
		"Golden Totem Staff", "Voodoo Staff", "Crystal Staff", "Animal Staff",
		"Elder Staff", "Skull Staff", "Imerial Staff", "Obsidian Staff",
		"Radiant Staff", "Serpant Staff", "Garnet Staff", "Silver Demon Staff",
		"Golden Demon Staff", "Staff of the Ancients"
	};

	/// <summary>
	/// The numbered comments inside this list mark the one-based position of the entry that follows
	/// them; for example, Oak Recurve Bow is the fifth name.
	/// </summary>
	static string[] bowNames = new string[]
	{
		"Training Bow", "Oak Shortbow", "Maple Shortbow", "Oak Bow",
		// 5
		"Oak Recurve Bow", "Elegant Recurve Bow", "Silver Bow", "Golden Bow",
		// 9
		"Battle Bow", "Practice Hunting Bow", "Mahogany Hunting Bow", "Serpant Recurve Bow",
		// 13
		"Fire Serpant Recurve Bow", "Ogre Bow", "Earth Bow", "Ruthless Bow",
		// 17
		"Bone Spiked Bow", "Silver Spiked Bow", "Blade Bow", "Silver Double Bow",
		// 21
		"Golden Double Bow", "Ancient Tree Bow", "Dark Ancient Tree Bow", "Dark Eagle Bow",
		"Bow of the Ancients"
	};

	static string[] shieldNames = new string[]
	{
		"Training Shield", "Small Round Shield", "Round Shield", "Oval Shield",
		"Iron Kite Shield",	"White Kite Shield", "Spiked Kite Shield", "Silver Round Shield",
		"Golden Round Shield", "Bladed Round Shield", "Golden Kite Shield", "Battle Shield",
		"Ruby Kite Shield",	"Square Shield", "Voodoo Shield", "Spiked Square Shield",
		"Skull Shield",	"Undead Shield", "Medusa Shield", "Lava Rib Shield",
		"War Shield", "Dragontooth Round Shield", "Power Shield",
		"Dark Shield", "Shield of the Ancients"
	};

	/// <summary>
	/// Sixteen entries in four rows, one per prefix (none, Volatile, Power, Ethereal), each row
	/// repeating the same four element words.
	/// </summary>
	static string[] orbNames = new string[]
	{
		"Magic Orb", "Ice Orb", "Fire Orb", "Destruction Orb",
		"Volatile Magic Orb", "Volatile Ice Orb", "Volatile Fire Orb", "Volatile Destruction Orb",
		"Power Magic Orb", "Power Ice Orb", "Power Fire Orb", "Power Destruction Orb",
		"Ethereal Magic Orb", "Ethereal Ice Orb", "Ethereal Fire Orb", "Ethereal Destruction Orb"
	};

	/// <summary>
	/// Eighteen rune names. The Rune group gets no star list in allGrps, so its starNames is null.
	/// </summary>
	static string[] runeNames = new string[]
	{
		"Attack Speed Rune", "Weapon Damage Rune", "Spell Power Rune", "Critical Chance Rune",
		"Critical Damage Rune", "Energy Regen Rune", "Physical Defense Rune", "Magical Defense Rune",
		"Max Health Rune", "Health Regen Rune", "Healing Received Rune", "Dodge Chance Rune",
		"Gold Coins Rune", "Experience Rune", "Royal Dragon Passives Rune", "Gold Mine Rewards Rune",
		"Movement Speed Rune", "Energy Cost Reduction Rune"
	};

	/// <summary>
	/// Only two tome names; like Rune, the Tome group has no part or star list.
	/// </summary>
	static string[] tomeNames = new string[]
	{
		"XP Tome", "Super XP Tome"
	};

	/// <summary>
	/// Static field initializers run in textual order, so every word array above is already set
	/// when this array is built; moving allGrps above them would store null references in the
	/// groups. Armor groups take their star list from their material, Special2 and Special3 borrow
	/// the cloth and metal lists, and Currency, Rune and Tome have none.
	/// </summary>
	public static ItemGrp[] allGrps = new ItemGrp[]
	{
		new ItemGrp(Id.Cloth1, "Cloth", Proficiency.Cloth, cloth1Tiers, cloth1Parts, clothStars),
		new ItemGrp(Id.Cloth2, "Cloth", Proficiency.Cloth, cloth2Tiers, cloth2Parts, clothStars),
		new ItemGrp(Id.Leather1, "Leather", Proficiency.Leather, leather1Tiers, leather1Parts, leatherStars),
		new ItemGrp(Id.Leather2, "Leather", Proficiency.Leather, leather2Tiers, leather2Parts, leatherStars),
		new ItemGrp(Id.Plate1, "Plate", Proficiency.Plate, plate1Tiers, plate1Parts, metalStars),
		new ItemGrp(Id.Plate2, "Plate", Proficiency.Plate, plate2Tiers, plate2Parts, metalStars),
		new ItemGrp(Id.Special1, "Special", Proficiency.None, null, null, null),
		new ItemGrp(Id.Special2, "Special", Proficiency.None, special2Tiers, special2Parts, clothStars),
		new ItemGrp(Id.Special3, "Special", Proficiency.None, special3Tiers, special3Parts, metalStars),

		new ItemGrp(Id.Sword, "1H Sword", Proficiency.Sword, swordNames, null, metalStars),
		new ItemGrp(Id.Axe, "1H Axe", Proficiency.Axe, axeNames, null, metalStars),
		new ItemGrp(Id.Mace, "1H Mace", Proficiency.Mace, maceNames, null, metalStars),
		new ItemGrp(Id.Dagger, "Dagger", Proficiency.Dagger, daggerNames, null, metalStars),
		new ItemGrp(Id.Wand, "Wand", Proficiency.Wand, wandNames, null, magicStars),
		new ItemGrp(Id.Polearm, "Polearm", Proficiency.Polearm, polearmNames, null, metalStars),

		new ItemGrp(Id.Sword2H, "2H Sword", Proficiency.Sword2H, sword2hNames, null, metalStars),
		new ItemGrp(Id.Axe2H, "2H Axe", Proficiency.Axe2H, axe2hNames, null, metalStars),
		new ItemGrp(Id.Mace2H, "2H Mace", Proficiency.Mace2H, mace2hNames, null, metalStars),
		new ItemGrp(Id.Staff, "Staff", Proficiency.Staff, staffNames, null, magicStars),
		new ItemGrp(Id.Bow, "Bow", Proficiency.Bow, bowNames, null, woodStars),
		new ItemGrp(Id.Shield, "Shield", Proficiency.Shield, shieldNames, null, metalStars),
		new ItemGrp(Id.Orb, "Orb", Proficiency.Orb, orbNames, null, magicStars),

		new ItemGrp(Id.Currency, "Currency", Proficiency.None, null, null, null),
		new ItemGrp(Id.Rune, "Rune", Proficiency.None, runeNames, null, null),
		new ItemGrp(Id.Tome, "Tome", Proficiency.None, tomeNames, null, null)
	};

	/// <summary>
	/// Filled only by the static constructor. Its own initializer runs before that constructor
	/// body, so the dictionary exists by the time the loop adds to it.
	/// </summary>
	private static Dictionary<Id, ItemGrp> grpDict = new Dictionary<Id, ItemGrp>();

	/// <summary>
	/// Runs once, before the first use of ItemGrp, after all static field initializers above have
	/// completed.
	/// </summary>
	static ItemGrp()
	{
		// Indexer assignment means a repeated id would silently replace the earlier group instead
		// of throwing, so each id in allGrps has to be unique for GetGrp to return the intended
		// entry.
		foreach (var grp in allGrps)
			grpDict[grp.id] = grp;
	}

	/// <summary>
	/// Each member is a distinct single bit, so ids can be OR-ed into masks naming several groups.
	/// Declaration order here differs from allGrps (Dagger comes before Mace here, after it there);
	/// this has no effect because lookups go through grpDict.
	/// </summary>
	[System.Flags]
	public enum Id
	{
		/// <summary>
		/// Zero has no entry in allGrps, so GetGrp(None) returns null.
		/// </summary>
		None = 0,

		// Armor
		Cloth1 = 1 << 0,
		Cloth2 = 1 << 1,

		Leather1 = 1 << 2,
		Leather2 = 1 << 3,

		Plate1 = 1 << 4,
		Plate2 = 1 << 5,

		Special1 = 1 << 6,
		Special2 = 1 << 7,
		Special3 = 1 << 8,

		// Weapons
		Sword = 1 << 9,
		Axe = 1 << 10,
		Dagger = 1 << 11,
		Mace = 1 << 12,
		Wand = 1 << 13,
		Polearm = 1 << 14,

		Axe2H = 1 << 15,
		Mace2H = 1 << 16,
		Sword2H = 1 << 17,
		Staff = 1 << 18,
		Bow = 1 << 19,

		Shield = 1 << 20,
		Orb = 1 << 21,

		Currency = 1 << 22,
		Rune = 1 << 23,
		Tome = 1 << 24
	}

	/// <summary>
	/// These are public mutable fields. allGrps and grpDict hold the same instances, so a change
	/// made through either is seen by every later lookup.
	/// </summary>
	public Id id;
	public string name;
	public Proficiency reqProf;
	/// <summary>
	/// Null for Special1 and Currency. For weapon, orb, rune and tome groups it holds whole item
	/// names rather than tier words.
	/// </summary>
	public string[] tierNames;
	/// <summary>
	/// Null for every non-armor group and for Special1.
	/// </summary>
	public string[] armorParts;
	/// <summary>
	/// Null for Special1, Currency, Rune and Tome.
	/// </summary>
	public string[] starNames;

	public ItemGrp(Id id, string name, Proficiency reqProf, string[] tierNames, string[] armorParts, string[] starNames)
	{
		this.id = id;
		this.name = name;
		this.reqProf = reqProf;
		this.tierNames = tierNames;
		this.armorParts = armorParts;
		this.starNames = starNames;
	}

	/// <summary>
	/// Exact-match lookup: a mask combining several flags, or None, finds no entry and returns
	/// null, so only single-bit ids resolve to a group.
	/// </summary>
	public static ItemGrp GetGrp(Id id)
	{
		ItemGrp grp;
		if (grpDict.TryGetValue(id, out grp))
			return grp;
		else
			return null;
	}
}
