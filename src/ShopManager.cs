/*
 * Stocks five shops, each holding six bags of six generated items, in static state. The static
 * constructor allocates every bag. RefreshShop stamps a shop's stock time and regenerates its bags
 * through RefreshBag and GenerateItem, and PrepareShops does this for any shop whose stock time is
 * still 0, then saves. Items are drawn from tier bands that rise with shop number, then trimmed to
 * fit the guild's attributes. SaveState writes the stock times and every bag slot, and LoadState
 * reads that layout back into the existing bags.
 */
using System.Text;
using UnityEngine;

public class ShopManager
{
	public const int NUM_SHOPS = 5;
	public const int NUM_BAGS = 6;
	public const int BAG_SIZE = 6;
	public const long RESTOCK_PERIOD = 3600;

	/// <summary>
	/// Unix seconds of each shop's last refresh; 0 means the shop has never been stocked.
	/// </summary>
	public static long[] stockTime = new long[NUM_SHOPS];
	
	/// <summary>
	/// Indexed [shop - 1, bag - 1]; each bag array is allocated once and refilled in place.
	/// </summary>
	static Item[,][] bags = new Item[NUM_SHOPS,NUM_BAGS][];

	static ItemType.Id[] melee1hIds = {
		ItemType.Id.Dagger, ItemType.Id.Sword, ItemType.Id.Axe, ItemType.Id.Mace
	};

	static ItemType.Id[] melee2hIds = {
		ItemType.Id.Polearm, ItemType.Id.Sword2H, ItemType.Id.Axe2H, ItemType.Id.Mace2H
	};

	static ItemType.Id[] otherIds = {
		ItemType.Id.Wand, ItemType.Id.Staff, ItemType.Id.Bow, ItemType.Id.Shield, ItemType.Id.Orb
	};

	static ItemType.Id[] cloth1Ids = {
		ItemType.Id.Cloth1Head, ItemType.Id.Cloth1Torso, ItemType.Id.Cloth1Legs,
		ItemType.Id.Cloth1Gloves, ItemType.Id.Cloth1Feet
	};

	static ItemType.Id[] cloth2Ids = {
		ItemType.Id.Cloth2Head, ItemType.Id.Cloth2Torso, ItemType.Id.Cloth2Legs,
		ItemType.Id.Cloth2Gloves, ItemType.Id.Cloth2Feet
	};

	static ItemType.Id[] leather1Ids = {
		ItemType.Id.Leather1Head, ItemType.Id.Leather1Torso, ItemType.Id.Leather1Legs,
		ItemType.Id.Leather1Gloves, ItemType.Id.Leather1Feet
	};

	static ItemType.Id[] leather2Ids = {
		ItemType.Id.Leather2Head, ItemType.Id.Leather2Torso, ItemType.Id.Leather2Legs,
		ItemType.Id.Leather2Gloves, ItemType.Id.Leather2Feet
	};

	static ItemType.Id[] plate1Ids = {
		ItemType.Id.Plate1Head, ItemType.Id.Plate1Torso, ItemType.Id.Plate1Legs,
		ItemType.Id.Plate1Gloves, ItemType.Id.Plate1Feet
	};

	static ItemType.Id[] plate2Ids = {
		ItemType.Id.Plate2Head, ItemType.Id.Plate2Torso, ItemType.Id.Plate2Legs,
		ItemType.Id.Plate2Gloves, ItemType.Id.Plate2Feet
	};

	/// <summary>
	/// Quality weights out of 200, consumed in order by GenerateItem's roll.
	/// </summary>
	static int[] normalStars = { 100, 60, 25, 10, 4, 1 };
	static int[] premiumStars = { 0, 0, 0, 120, 60, 20 };

	static ShopManager()
	{
		for (int shopNum = 1; shopNum <= NUM_SHOPS; shopNum++) {
			for (int bagNum = 1; bagNum <= NUM_BAGS; bagNum++) {
				bags[shopNum - 1,bagNum - 1] = new Item[BAG_SIZE];
			}
		}
	}
	
	public ShopManager() { }
	
	public static void ResetState()
	{
		for (int num = 0; num < stockTime.Length; num++) {
			stockTime[num] = 0;
		}
	}
	
	/// <summary>
	/// The first part holds comma-separated stock times. Each later part reads 'shop,bag,item,...',
	/// with the zero-based shop and bag numbers SaveState writes. Item strings shorter than 5
	/// characters, including the empty ones written for empty slots, load as null. Items beyond the
	/// bag size are ignored.
	/// </summary>
	public static void LoadState(string state)
	{
		string[] parts = state.Split(new char[] { ';' });
		
		string[] stockTimes = parts[0].Split(new char[] { ',' });
		
		for (int num = 0; num < NUM_SHOPS; num++) {
			long time;
			if (num < stockTimes.Length && long.TryParse(stockTimes[num], out time)) {
				stockTime[num] = time;
			}
		}
		
		for (int i = 1; i < parts.Length; i++) {
			string[] subparts = parts[i].Split(new char[] { ',' });
			
			int shopIdx;
			if (!int.TryParse(subparts[0], out shopIdx)) {
				continue;
			}
			
			int bagNum;
			if (!int.TryParse(subparts[1], out bagNum)) {
				continue;
			}
			
			for (int j = 2; j < subparts.Length; j++) {
				Item item = null;
				
				if (subparts[j].Length >= 5) {
					item = new Item(subparts[j]);
				}
				
				if (j - 2 < bags[shopIdx, bagNum].Length) {
					bags[shopIdx, bagNum][j - 2] = item;
				}
			}
		}
	}
	
	public static StringBuilder SaveState(StringBuilder builder)
	{
		for (int num = 0; num < NUM_SHOPS; num++) {
			// The trailing comma leaves an extra empty token, which LoadState never reads because
			// it stops at NUM_SHOPS.
			builder.Append(stockTime[num]).Append(',');
		}
		
		for (int shopIdx = 0; shopIdx < NUM_SHOPS; shopIdx++) {
			for (int bagNum = 0; bagNum < NUM_BAGS; bagNum++) {
				builder.Append(';').Append(shopIdx).Append(',').Append(bagNum);
				
				Item[] bag = bags[shopIdx,bagNum];
				
				for (int num = 0; num < BAG_SIZE; num++) {
					builder.Append(',');
					if (bag[num] != null) {
						bag[num].SaveState(builder);
					}
				}
			}
		}
		
		return builder;
	}
	
	public static void PrepareShops()
	{
		bool refreshed = false;
		
		for (int shopNum = 1; shopNum <= NUM_SHOPS; shopNum++) {
			if (stockTime[shopNum - 1] == 0) {
				refreshed = true;
				RefreshShop(shopNum);
			}
		}
		
		if (refreshed) {
			GameManager.SaveNow();
		}
	}
	
	public static void RefreshShop(int shopNum)
	{
		int topLevel = PlayerGuild.TopLevel();
		
		PlayerAttribs okayAttribs = new PlayerAttribs();
		// GenerateItem trims items whose requirements exceed the guild's attributes plus 10%.
		okayAttribs.Add(PlayerGuild.current.attribs).Multiply(1.10f);
		
		stockTime[shopNum - 1] = UnixTime.CurrentTimeSecs();
		
		RefreshBag(shopNum, bags[shopNum - 1,0], melee1hIds, null, false, topLevel, okayAttribs);
		RefreshBag(shopNum, bags[shopNum - 1,1], melee2hIds, null, false, topLevel, okayAttribs);
		RefreshBag(shopNum, bags[shopNum - 1,2], otherIds, null, false, topLevel, okayAttribs);
		RefreshBag(shopNum, bags[shopNum - 1,3], cloth1Ids, cloth2Ids, true, topLevel, okayAttribs);
		RefreshBag(shopNum, bags[shopNum - 1,4], leather1Ids, leather2Ids, true, topLevel, okayAttribs);
		RefreshBag(shopNum, bags[shopNum - 1,5], plate1Ids, plate2Ids, true, topLevel, okayAttribs);
	}
	
	static void RefreshBag(int shopNum, Item[] bag, ItemType.Id[] typeIds, ItemType.Id[] altIds,
	bool withPluses, int topLevel, PlayerAttribs okayAttribs)
	{
		for (int index = 0; index < BAG_SIZE; index++) {
			// With five types per array and six slots, the first five slots take each type once
			// and the sixth takes a random one. In armor bags, a coin flip swaps in the same piece
			// from the second set.
			int typeIdx = index < typeIds.Length ? index : Random.Range(0, typeIds.Length);
			
			ItemType.Id typeId = (altIds != null && Random.Range(0, 2) == 1) ?
				altIds[typeIdx] : typeIds[typeIdx];
			
			// The last slot of each bag holds the premium item.
			bool premium = (index == (BAG_SIZE - 1));
			
			bag[index] = GenerateItem(shopNum, typeId, premium, withPluses, topLevel, okayAttribs);
		}
	}
	
	static Item GenerateItem(int shopNum, ItemType.Id typeId, bool premium,
	bool withPluses, int topLevel, PlayerAttribs okayAttribs)
	{
		ItemType t = ItemType.GetType(typeId);
		if (t == null) {
			return null;
		}
		
		ItemGrp grp = ItemGrp.GetGrp(t.grpId);
		if (grp == null) {
			return null;
		}
		
		int maxTier = GameManager.im.GetMaxTier(typeId);
		// Shop n covers the nth fifth of the tier range, using integer division. E.g. maxTier 20
		// gives shop 3 tiers 9 to 12; with topLevel 10 the top drops to 10, but never below
		// minTier.
		int minTier = maxTier * (shopNum - 1) / NUM_SHOPS + 1;
		
		int maxTierNow = maxTier * shopNum / NUM_SHOPS;
		if (maxTierNow > topLevel) {
			maxTierNow = Mathf.Clamp(topLevel, minTier, maxTierNow);
		}
		
		int plusMax = withPluses ? Mathf.Min(topLevel, 10) : 0;
		int qualMax = premium ? 6 : Mathf.Clamp(topLevel / 2, 1, 6);
		
		int tier = (maxTierNow > minTier) ? Random.Range(minTier, maxTierNow + 1) : minTier;
		int qual = 1;
		
		int[] stars = premium ? premiumStars : normalStars;
		
		// Whim 0-199 walks down the weights. Normal items are quality 1 for 0-99, 2 for 100-159,
		// and so on up to 6 for 199. Premium weights jump straight to quality 4, giving 4, 5 or 6
		// at 60%, 30% and 10%. qualMax caps the result.
		int whim = Random.Range(0, 200);
		while (qual < qualMax && whim >= stars[qual - 1]) {
			whim -= stars[qual - 1];
			qual++;
		}
		
		int plus = (plusMax > 0) ? Random.Range(0, plusMax + 1) : 0;
		
		Item item = new Item(typeId, tier, qual, plus, 0);
		
		// Strips pluses first, then tiers, until the guild's boosted attributes match the item's
		// requirements or the item reaches minTier with no pluses. UpdateValues runs after each
		// step, before the next Matches check.
		while (item.tier > minTier || item.pluses > 0) {
			if (okayAttribs.Matches(item.reqAttribs)) {
				break;
			}
			
			if (item.pluses > 0) {
				item.pluses--;
			} else if (item.tier > minTier) {
				item.tier--;
			}
			
			item.UpdateValues();
		}
		
		return item;
	}
	
	/// <summary>
	/// Shop and bag numbers are one-based.
	/// </summary>
	public static Item[] GetBag(int shopNum, int bagNum)
	{
		return bags[shopNum - 1,bagNum - 1];
	}
	
	/// <summary>
	/// Recomputes every stocked item through UpdateValues, skipping empty slots.
	/// </summary>
	public static void UpdateAllStats()
	{
		for (int shopNum = 1; shopNum <= NUM_SHOPS; shopNum++) {
			for (int bagNum = 1; bagNum <= NUM_BAGS; bagNum++) {
				Item[] bag = GetBag(shopNum, bagNum);
				
				for (int i = 0; i < BAG_SIZE; i++) {
					Item item = bag[i];
					if (item != null) {
						item.UpdateValues();
					}
				}
			}
		}
	}
};
