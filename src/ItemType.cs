/*
 * Defines a fixed catalog of item kinds, pairing each enum Id in allTypes with its item group and
 * the equipment location it fits. The static constructor indexes that table into a dictionary for
 * GetType lookups. ValidLocn decides whether an item may occupy a given slot, and GetPart scans
 * the table in declaration order to find the kind that matches a group and slot. Every entry is
 * built once and shared through static fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//=========================================================================

public class ItemType
{
	/// <summary>
	/// Values are grouped by hundreds: armor uses 1xx head, 2xx torso, 3xx gloves, 4xx legs and 5xx
	/// feet, and the same material keeps the same last two digits in every slot, so Plate1 is 104,
	/// 204, 304, 404 and 504.
	/// </summary>
	public enum Id
	{
		/// <summary>
		/// None has no entry in allTypes, so GetType(Id.None) returns null, and GetPart uses None
		/// as its not-found result.
		/// </summary>
		None = 0,

		// Armor
		Cloth1Head = 101,
		Leather2Head = 102,
		Cloth2Head = 103,
		Plate1Head = 104,
		Leather1Head = 105,
		Special1Head = 106,
		Plate2Head = 107,
		Special3Head = 108,
		Special2Head = 109,

		Cloth1Torso = 201,
		Leather2Torso = 202,
		Cloth2Torso = 203,
		Plate1Torso = 204,
		Leather1Torso = 205,
		Special1Torso = 206,
		Plate2Torso = 207,
		Special3Torso = 208,
		Special2Torso = 209,

		Cloth1Gloves = 301,
		Leather2Gloves = 302,
		Cloth2Gloves = 303,
		Plate1Gloves = 304,
		Leather1Gloves = 305,
		Special1Gloves = 306,
		Plate2Gloves = 307,
		Special3Gloves = 308,
		Special2Gloves = 309,

		Cloth1Legs = 401,
		Leather2Legs = 402,
		Cloth2Legs = 403,
		Plate1Legs = 404,
		Leather1Legs = 405,
		Special1Legs = 406,
		Plate2Legs = 407,
		Special3Legs = 408,
		Special2Legs = 409,

		Cloth1Feet = 501,
		Leather2Feet = 502,
		Cloth2Feet = 503,
		Plate1Feet = 504,
		Leather1Feet = 505,
		Special1Feet = 506,
		Plate2Feet = 507,
		Special3Feet = 508,
		Special2Feet = 509,

		// Off-hand
		Shield = 701,
		Orb = 702,

		// Single-hand
		Sword = 801,
		Axe = 802,
		Mace = 803,
		Dagger = 804,
		Wand = 805,

		// Hand-and-a-Half & Two-handed
		Polearm = 901,
		Sword2H = 902,
		Axe2H = 903,
		Mace2H = 904,
		Staff = 905,
		Bow = 906,

		// Currencies
		BagOfCoins = 1001,
		BagOfPoints = 1002,
		BagOfGems = 1003,
		PlusSign = 1004,
		SmallShard = 1005,
		MediumShard = 1006,
		LargeShard = 1007,
		HugeShard = 1008,
		RuneDust = 1009,
		ChestKey = 1010,

		// Runes
		AtkRune = 1101,
		DefRune = 1102,
		UtlRune = 1103,

		// Tomes
		XpTome = 1201,
		XpTome2 = 1202,
	}

	// Data
	public static ItemType[] allTypes =
	{
		// Armor
		new ItemType(Id.Cloth1Head,		ItemGrp.Id.Cloth1,		EquipLocn.HEAD),
		new ItemType(Id.Leather2Head,	ItemGrp.Id.Leather2,	EquipLocn.HEAD),
		new ItemType(Id.Cloth2Head,		ItemGrp.Id.Cloth2,		EquipLocn.HEAD),
		new ItemType(Id.Plate1Head,		ItemGrp.Id.Plate1,		EquipLocn.HEAD),
		new ItemType(Id.Leather1Head,	ItemGrp.Id.Leather1,	EquipLocn.HEAD),
		new ItemType(Id.Special1Head,	ItemGrp.Id.Special1,	EquipLocn.HEAD),
		new ItemType(Id.Plate2Head,		ItemGrp.Id.Plate2,		EquipLocn.HEAD),
		new ItemType(Id.Special3Head,	ItemGrp.Id.Special3,	EquipLocn.HEAD),
		new ItemType(Id.Special2Head,	ItemGrp.Id.Special2,	EquipLocn.HEAD),

		new ItemType(Id.Cloth1Torso,	ItemGrp.Id.Cloth1,		EquipLocn.TORSO),
		new ItemType(Id.Leather2Torso,	ItemGrp.Id.Leather2,	EquipLocn.TORSO),
		new ItemType(Id.Cloth2Torso,	ItemGrp.Id.Cloth2,		EquipLocn.TORSO),
		new ItemType(Id.Plate1Torso, 	ItemGrp.Id.Plate1,		EquipLocn.TORSO),
		new ItemType(Id.Leather1Torso,	ItemGrp.Id.Leather1,	EquipLocn.TORSO),
		new ItemType(Id.Special1Torso,	ItemGrp.Id.Special1,	EquipLocn.TORSO),
		new ItemType(Id.Plate2Torso, 	ItemGrp.Id.Plate2,		EquipLocn.TORSO),
		new ItemType(Id.Special3Torso,	ItemGrp.Id.Special3,	EquipLocn.TORSO),
		new ItemType(Id.Special2Torso,	ItemGrp.Id.Special2,	EquipLocn.TORSO),

		new ItemType(Id.Cloth1Gloves,	ItemGrp.Id.Cloth1,		EquipLocn.GLOVES),
		new ItemType(Id.Leather2Gloves,	ItemGrp.Id.Leather2,	EquipLocn.GLOVES),
		new ItemType(Id.Cloth2Gloves,	ItemGrp.Id.Cloth2,		EquipLocn.GLOVES),
		new ItemType(Id.Plate1Gloves, 	ItemGrp.Id.Plate1,		EquipLocn.GLOVES),
		new ItemType(Id.Leather1Gloves,	ItemGrp.Id.Leather1,	EquipLocn.GLOVES),
		new ItemType(Id.Special1Gloves,	ItemGrp.Id.Special1,	EquipLocn.GLOVES),
		new ItemType(Id.Plate2Gloves, 	ItemGrp.Id.Plate2,		EquipLocn.GLOVES),
		new ItemType(Id.Special3Gloves,	ItemGrp.Id.Special3,	EquipLocn.GLOVES),
		new ItemType(Id.Special2Gloves,	ItemGrp.Id.Special2,	EquipLocn.GLOVES),

		new ItemType(Id.Cloth1Legs,		ItemGrp.Id.Cloth1,		EquipLocn.LEGS),
		new ItemType(Id.Leather2Legs,	ItemGrp.Id.Leather2,	EquipLocn.LEGS),
		new ItemType(Id.Cloth2Legs,		ItemGrp.Id.Cloth2,		EquipLocn.LEGS),
		new ItemType(Id.Plate1Legs,		ItemGrp.Id.Plate1,		EquipLocn.LEGS),
		new ItemType(Id.Leather1Legs,	ItemGrp.Id.Leather1,	EquipLocn.LEGS),
		new ItemType(Id.Special1Legs,	ItemGrp.Id.Special1,	EquipLocn.LEGS),
		new ItemType(Id.Plate2Legs,		ItemGrp.Id.Plate2,		EquipLocn.LEGS),
		new ItemType(Id.Special3Legs,	ItemGrp.Id.Special3,	EquipLocn.LEGS),
		new ItemType(Id.Special2Legs,	ItemGrp.Id.Special2,	EquipLocn.LEGS),

		new ItemType(Id.Cloth1Feet,		ItemGrp.Id.Cloth1,		EquipLocn.FEET),
		new ItemType(Id.Leather2Feet,	ItemGrp.Id.Leather2,	EquipLocn.FEET),
		new ItemType(Id.Cloth2Feet,		ItemGrp.Id.Cloth2,		EquipLocn.FEET),
		new ItemType(Id.Plate1Feet,		ItemGrp.Id.Plate1,		EquipLocn.FEET),
		new ItemType(Id.Leather1Feet,	ItemGrp.Id.Leather1,	EquipLocn.FEET),
		new ItemType(Id.Special1Feet,	ItemGrp.Id.Special1,	EquipLocn.FEET),
		new ItemType(Id.Plate2Feet,		ItemGrp.Id.Plate2,		EquipLocn.FEET),
		new ItemType(Id.Special3Feet,	ItemGrp.Id.Special3,	EquipLocn.FEET),
		new ItemType(Id.Special2Feet,	ItemGrp.Id.Special2,	EquipLocn.FEET),

		// Off-hand
		new ItemType(Id.Shield,			ItemGrp.Id.Shield,		EquipLocn.OFF_HAND),
		new ItemType(Id.Orb,			ItemGrp.Id.Orb,			EquipLocn.OFF_HAND),

		// Single-hand
		new ItemType(Id.Sword,			ItemGrp.Id.Sword,		EquipLocn.EITHER_HAND),
		new ItemType(Id.Axe,			ItemGrp.Id.Axe,			EquipLocn.EITHER_HAND),
		new ItemType(Id.Mace,			ItemGrp.Id.Mace,		EquipLocn.EITHER_HAND),
		new ItemType(Id.Dagger,			ItemGrp.Id.Dagger,		EquipLocn.EITHER_HAND),
		new ItemType(Id.Wand,			ItemGrp.Id.Wand,		EquipLocn.EITHER_HAND),

		// Hand-and-a-Half & Two-handed
		new ItemType(Id.Polearm,		ItemGrp.Id.Polearm,		EquipLocn.TWO_HANDS),
		new ItemType(Id.Sword2H,		ItemGrp.Id.Sword2H,		EquipLocn.TWO_HANDS),
		new ItemType(Id.Axe2H,			ItemGrp.Id.Axe2H,		EquipLocn.TWO_HANDS),
		new ItemType(Id.Mace2H,			ItemGrp.Id.Mace2H,		EquipLocn.TWO_HANDS),
		new ItemType(Id.Staff,			ItemGrp.Id.Staff,		EquipLocn.TWO_HANDS),
		new ItemType(Id.Bow,			ItemGrp.Id.Bow,			EquipLocn.TWO_HANDS),

		// Currencies
		new ItemType(Id.BagOfCoins,		ItemGrp.Id.Currency,	EquipLocn.NONE),
		new ItemType(Id.BagOfPoints,	ItemGrp.Id.Currency,	EquipLocn.NONE),
		new ItemType(Id.BagOfGems,		ItemGrp.Id.Currency,	EquipLocn.NONE),
		new ItemType(Id.PlusSign,		ItemGrp.Id.Currency,	EquipLocn.NONE),
		new ItemType(Id.SmallShard,		ItemGrp.Id.Currency,	EquipLocn.NONE),
		new ItemType(Id.MediumShard,	ItemGrp.Id.Currency,	EquipLocn.NONE),
		new ItemType(Id.LargeShard,		ItemGrp.Id.Currency,	EquipLocn.NONE),
		new ItemType(Id.HugeShard,		ItemGrp.Id.Currency,	EquipLocn.NONE),
		new ItemType(Id.RuneDust,		ItemGrp.Id.Currency,	EquipLocn.NONE),
		new ItemType(Id.ChestKey,		ItemGrp.Id.Currency,	EquipLocn.NONE),

		// Runes
		new ItemType(Id.AtkRune,		ItemGrp.Id.Rune,		EquipLocn.ATK_RUNE),
		new ItemType(Id.DefRune,		ItemGrp.Id.Rune,		EquipLocn.DEF_RUNE),
		new ItemType(Id.UtlRune,		ItemGrp.Id.Rune,		EquipLocn.UTL_RUNE),

		// Tomes
		new ItemType(Id.XpTome,			ItemGrp.Id.Tome,		EquipLocn.NONE),
		new ItemType(Id.XpTome2,		ItemGrp.Id.Tome,		EquipLocn.NONE),
	};

	/// <summary>
	/// Filled by the static constructor; static field initializers run before its body, so both
	/// allTypes and this empty dictionary exist when the loop runs.
	/// </summary>
	private static Dictionary<Id, ItemType> typeDict =
		new Dictionary<Id, ItemType>();

	// Data instance
	public Id id;
	public ItemGrp.Id grpId;
	/// <summary>
	/// Holds a single location that ValidLocn and GetPart compare by equality; EITHER_HAND and
	/// TWO_HANDS are widened only by ValidLocn's own rules.
	/// </summary>
	public EquipLocn locns;

	//-----------------------------------------------------

	static ItemType()
	{
		// Uses indexer assignment, so a duplicated Id would not throw; the later table entry would
		// replace the earlier one.
		foreach (ItemType t in allTypes)
		{
			typeDict[t.id] = t;
		}
	}

	/// <summary>
	/// Private, so instances come only from code inside this class, here the allTypes table.
	/// </summary>
	private ItemType(Id id, ItemGrp.Id grpId, EquipLocn locns)
	{
		this.id = id;
		this.grpId = grpId;
		this.locns = locns;
	}

	//-----------------------------------------------------

	public static ItemType GetType(Id id)
	{
		ItemType iType;
		// Ids outside the table, including None or an integer cast to Id with no entry, fall
		// through to null, so callers must check the result.
		if (typeDict.TryGetValue(id, out iType))
		{
			return iType;
		}
		return null;
	}

	public bool ValidLocn(EquipLocn checkLocn)
	{
		// An exact match covers armor, off-hand items, runes and items located at NONE; for
		// example, a Shield passes for OFF_HAND.
		if (checkLocn == this.locns)
		{
			return true;
		}
		// One-handed weapons fit either hand, so a Sword checked against OFF_HAND passes here.
		if (this.locns == EquipLocn.EITHER_HAND && 
			(checkLocn == EquipLocn.MAIN_HAND || checkLocn == EquipLocn.OFF_HAND))
		{
			return true;
		}
		// Two-handed weapons are accepted only in MAIN_HAND, so a Bow checked against OFF_HAND
		// reaches false.
		if (this.locns == EquipLocn.TWO_HANDS && 
			(checkLocn == EquipLocn.MAIN_HAND))
		{
			return true;
		}
		return false;
	}

	public static Id GetPart(ItemGrp.Id grpId, EquipLocn locn)
	{
		// Linear scan in table order where the first match wins: GetPart(ItemGrp.Id.Plate1,
		// EquipLocn.LEGS) returns Plate1Legs, and GetPart(ItemGrp.Id.Currency, EquipLocn.NONE)
		// returns BagOfCoins because it is listed first.
		for (int i = 0; i < allTypes.Length; i++)
		{
			ItemType iType = allTypes[i];
			if (iType.grpId == grpId && iType.locns == locn)
			{
				return iType.id;
			}
		}
		// Reached when no entry pairs that group with that slot, for example Sword with HEAD.
		return Id.None;
	}
}
