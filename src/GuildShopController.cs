using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Guild Shop uses two currencies: points, for common purchases, and gems, for mythic powerful items
// Purchases are divided into equipment, runes and bundles.
public class GuildShopController : MonoBehaviour {
	/// <summary>
	/// Slots 0-2 are the common column and 3-5 the mythic column; UpdateBuyList and the star tables
	/// rely on this split.
	/// </summary>
	private const int MAX_BUY_SLOTS = 6; 		// Six items can be offered per page, three common and three mythic
	private const int HALF_BUY_SLOTS = 3;
	/// <summary>
	/// Must match GuildShopEntry.PREMIUM_IDX_OFFSET and stay above every purchase index (0-9), or
	/// the premium flag and the index get mixed up.
	/// </summary>
	private const int PREMIUM_IDX_OFFSET = 100;	// Value added to a purchase idx to indicate a premium purchase
	private const int RUNE_IDX = 5;				// First "purchase type" that is actually a rune
	private const int BUNDLE_IDX = 9;			// Last "purchase type", a bundle

	// Tab names for the six guild levels and overview page
	private static string[] showLabels = new string[] { "Shop", "1-20", "10-40", "30-60", "50-80", "70-100", "90+" };
	// Guild levels required to unlock each tab
	private static int[] shopLevels = new int[] { 0, 10, 30, 50, 70, 90 };	// Index 0 should always be zero!
	// Fraction of an item type's max tier targeted by each shop level
	private static float[] shopMaxPct = new float[] { 0.25f, 0.5f, 0.65f, 0.8f, 0.9f, 0.95f };
	
	// Equipment slots sold, in purchase index order
	private static EquipLocn[] locns = new EquipLocn[] { EquipLocn.HEAD, EquipLocn.TORSO, EquipLocn.GLOVES, EquipLocn.LEGS, EquipLocn.FEET,
														 EquipLocn.ATK_RUNE, EquipLocn.EITHER_HAND, EquipLocn.TWO_HANDS, EquipLocn.OFF_HAND, EquipLocn.NONE };
	// Descriptions of equipment slots to display to the player
	private static string[] labels = new string[] { "Head Item", "Torso Item", "Gloves Item", "Legs Item", "Feet Item",
													"Rune", "1H Weapon", "2H Weapon", "Off-Hand Item", "Mystery Bundle" };
	
	// Price ratio of each purchase type relative to the shop level's cost
	private static float[] partRatio = new float[] { 0.8f, 1.5f, 0.6f, 1.2f, 0.6f, 1.0f, 1.0f, 1.6f, 0.8f, 2.5f };
	/// <summary>
	/// Ordered HEAD to FEET so the armor's index in locns (0-4) selects the matching special armor.
	/// </summary>
	private static ItemType.Id[] specArmor = new ItemType.Id[] {
		ItemType.Id.Special2Head, ItemType.Id.Special2Torso, ItemType.Id.Special2Gloves, ItemType.Id.Special2Legs, ItemType.Id.Special2Feet };
	
	// Chances of normal items being one-to-six stars
	private static int[] normalStars = new int[] { 130, 50, 15, 5, 0, 0 };
	// Chances of the purchase items being one-to-six stars
	private static int[] premiumStars = new int[] { 0, 0, 0, 120, 60, 20 };
	// Pluses given to a purchased rune
	private static int[] runePluses = new int[] { 0, 5, 10, 15, 20, 25 };
	
	// Bundle ingredients for gold coins and potentially chest keys and event tickets are based on shop level
	private static int[] bundleCoins = new int[] { 60, 800, 10000, 80000, 500000, 2000000 };
	private static int[] bundleKeys = new int[] { 0, 0, 2, 5, 10, 25 };
	private static int[] bundleTickets = new int[] { 0, 0, 0, 2, 5, 10 };
	
	// Point cost of common and gem cost of mythic purchases of an entire guild level
	// Based on the guild level corresponding to their names in the TOC
	private static long[] commonPointCosts = new long[] { 100, 300, 900, 2500, 8000, 25000 };
	private static long[] mythicGemCosts = new long[] { 50, 150, 350, 900, 2000, 6000 };

	// Header instructions and Table of Contents, used on the startup page
	public TextMeshProUGUI buyInstr;
	public GameObject buyTOC;
	
	// The name of the selected shop tab
	public Text titleText;
	
	public GameObject buyShops;    // Parent object holding the tab display rectangles
	public GameObject buyGroups;   // Parent object holding the item list pages

	public Image[] buyRibbons;     // Buttons for switches for the two page types
	public Sprite[] ribbonActive;
	public Sprite[] ribbonPassive;   // Each type of page has different art

	public RectTransform[] buyLists; 	// Parent objects holding the purchasable items displays
	public GuildShopEntry buyEntryPrefab;  // Prefab displaying a single purchasable item
	
	// Currency values to show the player
	public Text pointsText;
	public Text gemsText;

	private int buyShop;  // Index of the shop tab chosen by the player
	private int buyGroup; // Index of the mode chosen on that tab: 0 for overview, else one of the item pages
	private GuildShopEntry[] buySlots;  // Item controllers for the displayed items
	private int buyIdx;   // Index of the last requested purchase item
	private bool buyPrem; // Boolean flag indicating a premium purchase was requested
	
	// Called when the object using this script is first enabled
	private void OnEnable() {
		// Update UI elements
		ShopClicked (0);
		UpdatePoints ();
	}
	
	// Called when the player clicks on one of the shop buttons at the top
	public void ShopClicked (int num) {
		buyShop = num;
		buyGroup = 0;
	
		// Use active art on the selected shop tab and in-active art elsewhere
		buyRibbons[0].sprite = (num > 0 ? ribbonActive : ribbonPassive)[0];
		
		PlayerGuild guild = PlayerGuild.current;
		
		// Set the text at the top of the guild store to show the appropriate tab
		titleText.text = guild.info.name + " " + showLabels[buyShop];
		
		// Show tabs for each guild level only if the player has sufficient level to unlock them
		for (int i = 0; i < shopLevels.Length; i++) {
			// Child i of buyShops is assumed to be the tab for shopLevels[i]; the first tab is
			// always shown because its level is 0.
			buyShops.transform.GetChild(i).gameObject.SetActive (guild.level >= shopLevels[i]);
		}
		
		// Tooltip descriptions based on the selected tab
		string starText = Currency.Format (Currency.Id.star);
		string luxText = Currency.Format (Currency.Id.star2);
		if (buyShop == 0) {
			// Main shop gives instructions on how to shop
			buyInstr.text = "Welcome to the guild shop.\n\nIt sells items suitable to your current class, and uses guild points instead of gold coins." +
							"\n\nItems are randomly chosen at the time of purchase.\n\nSelect the level of the " + guild.info.name + " shop you which to see.";
		} else {
			// Shop level tabs give information on the purchassable items
			buyInstr.text = "There are common and mythic purchase options.\n\nCommon purchases are often one " + starText +
							", but can be up to " + luxText + luxText + luxText + starText + ".\n\nMythic purchases are from " + 
							luxText + luxText + luxText + starText + " up to " + luxText + luxText + luxText + luxText + luxText + starText +
							". Mythic armor has a 10% chance of being special enemy reward or mining armor.";
		}
		
		// Show the instructions and table of contents
		buyInstr.gameObject.SetActive (true);
		buyTOC.SetActive (true);
		
		// Show the tab buttons for the main tab, and the purchaseable items for other tabs
		buyShops.SetActive (buyShop == 0);
		buyGroups.SetActive (buyShop != 0);
		
		// Show the page buttons unless the main tab is being viewed
		for (int i = 1; i < buyRibbons.Length; i++) {
			buyRibbons[i].gameObject.SetActive (buyShop != 0);
		}
		
		// Hide the item lists
		for (int i = 0; i < buyLists.Length; i++) {
			buyLists[i].gameObject.SetActive (false);
		}
	}
	
	// Called when the player chooses one of the item list pages (or the overview tab)
	public void RibbonClicked (int num) {
		// Go back to the main tab if the player pressed the overview button and was already on it
		if (num == 0 && buyGroup == 0) {
			// Pressing overview while already on it returns to the main shop tab.
			ShopClicked (0);
			return;
		}
		buyGroup = num;
		
		// Set the ribbon button to use the active art and others to passive art
		for (int i = 1; i < buyRibbons.Length; i++) {
			// Index [1] picks the page-ribbon art; [0] is used only for the shop ribbon.
			buyRibbons[i].sprite = (i == num ? ribbonActive : ribbonPassive)[1];
		}
		
		// Show instructions only if the player has gone back to the main tab
		buyInstr.gameObject.SetActive (buyGroup == 0);
		buyTOC.SetActive (buyGroup == 0);
		
		// Show the item lists, or nothing if the overview page was chosen
		for (int i = 0; i < buyLists.Length; i++) {
			buyLists[i].gameObject.SetActive (buyGroup > 0);
		}
		
		// Fill the lists when an item page is shown
		if (buyGroup > 0) {
			UpdateBuyList ();
		}
	}
	
	// Update the contents of the scroll pane for the selected page
	private void UpdateBuyList () {
		if (buySlots == null) {
			// Create the required slots to choose purchasable items
			buySlots = new GuildShopEntry[MAX_BUY_SLOTS];
			for (int slot = 0; slot < MAX_BUY_SLOTS; slot++) {
				// Create a new item, place it in either the left or right list, and position it
				buySlots[slot] = Instantiate (buyEntryPrefab);
				// With six slots, slot*2/6 puts slots 0-2 in list 0 and slots 3-5 in list 1.
				buySlots[slot].transform.SetParent (buyLists[slot * 2 / MAX_BUY_SLOTS], false);
				// Rows are 130 units apart
				buySlots[slot].GetComponent<RectTransform>().anchoredPosition = new Vector2 (0, 130 * (1 - (slot % HALF_BUY_SLOTS)));
			}
		}
		
		// Two halves of the page represent "normal" and "premium" purchases
		// Pages represent head, torso, gloves; legs, feet, rune; weapons and off-hand; bundle
		// Decide which item types will be shown based on the chosen page
		int baseIdx = (buyGroup - 1) * HALF_BUY_SLOTS;
		
		int idx = baseIdx;
		for (int pos = 0; pos < MAX_BUY_SLOTS; pos++) {
			// Positions 0 and 3 start the common and mythic columns, which should have the initial index for each column
			// Left and right are the normal and premium halves, which have equal likelihood of any type
			if (pos == 0 || pos == HALF_BUY_SLOTS) {
				idx = baseIdx;
			} else {
				idx++;
			}
			// Loop until something feasible is found to add in the slot
			for (; idx < locns.Length; idx++) {
				EquipLocn locn = locns[idx];
				
				// Purchasing runes on the first page is not allowed - skip past the rune slot
				if (buyShop == 1 && locn == EquipLocn.ATK_RUNE) {
					// On tab 1 the rune index jumps to the end of the page, so that slot and the
					// ones after it are hidden.
					idx = baseIdx + HALF_BUY_SLOTS;
				}
				
				// Non-weapon slots are always usable, weapon slots need a type the player can use
				if (locn != EquipLocn.EITHER_HAND && locn != EquipLocn.TWO_HANDS && locn != EquipLocn.OFF_HAND) {
					break;
				}
				// ChooseType is random, but all this needs is to know that a usable type exists;
				// the item itself is chosen again at purchase time.
				if (ChooseType (locn) != null) {
					break;
				}
			}
			
			// Present the purchasable entry in the list only if the index is on one of the two pages and has a valid item
			if (idx < baseIdx + HALF_BUY_SLOTS && idx < locns.Length) {
				// Determining the gem and point costs for premium and normal purchases uses the same code
				bool premium = pos >= HALF_BUY_SLOTS;
				string price = (premium ? Currency.Format (Currency.Id.gem, GemCost (idx, premium), "#CC66FF") :
										  Currency.Format (Currency.Id.point, PointCost (idx, premium), "#CC9933"));
				// Only the bundle gets a description, which makes its entry taller.
				string desc = (idx == BUNDLE_IDX ? GetBundleDesc (premium) : null);

				// Show the entry and make sure it's active
				buySlots[pos].Init (idx + (premium ? PREMIUM_IDX_OFFSET : 0), labels[idx], desc, premium, price);
				buySlots[pos].gameObject.SetActive (true);
			} else {
				// Hide the entry if there aren't six things to show, as on the rune page
				buySlots[pos].gameObject.SetActive (false);
			}
		}
	}
	
	// Determine the description of a bundle based on available purchase data
	private string GetBundleDesc (bool premium) {
		ItemType.Id type = (premium ? ItemType.Id.XpTome2 : ItemType.Id.XpTome);
		int mul = (premium ? 10 : 1);

		StringBuilder bundle = new StringBuilder ();
		bundle.Append ("The ").Append (premium ? "premium" : "common").Append (" contains the following:\n");
		
		bundle.Append ("\n•<indent=6%>2 equipment items</indent>");
		
		// buyShop is 1-6 on an item page, so buyShop-1 indexes the six-entry tables; it is never
		// read on tab 0.
		bundle.Append ("\n•<indent=6%>").Append (Currency.Format (Currency.Id.coin, bundleCoins[buyShop-1] * mul)).Append (" gold coins</indent>");
		
		bundle.Append ("\n•<indent=6%>").Append (premium ? "2~5" : "1~3").Append (Currency.Format (Currency.Id.book)).Append (" xp tomes,\neach ")
			.Append (FormatNum.Format (Item.GetTomeXp (type, buyShop), false)).Append (" xp</indent>");
		
		// Add shards and scrolls/stones as an indent line if the shop level is sufficient for it
		if (buyShop >= 3) {
			int scroll = 10 * mul;
			// Assumes the currency ids after small are in shard order, so tab 3 uses small, tab 4
			// the next id, and so on.
			string scrollIcon = Currency.Format (Currency.Id.small + (buyShop - 3));
			string scrollName = TreasureManager.shardNames[buyShop-3].ToLower ();
			
			// Shows 5~15 common or 50~150 premium, matching the Range(scrolls/2, scrolls*3/2 + 1)
			// grant in BuyItem.
			bundle.Append ("\n•<indent=6%>").Append (scroll * 0.5f).Append ('~').Append (scroll * 1.5f)
				.Append (scrollIcon).Append (scrollName).Append ("s</indent>");
		}
		
		// Add keys and tickets for premium bundles if they're non-zero
		if (premium) {
			int keys = bundleKeys[buyShop - 1];
			if (keys > 0) {
				bundle.Append ("\n•<indent=6%>").Append (keys).Append (" chest keys</indent>");
			}
			int tickets = bundleTickets[buyShop - 1];
			if (tickets > 0) {
				bundle.Append ("\n•<indent=6%>").Append (tickets).Append (" event tickets</indent>");
			}
		}
		
		return bundle.ToString ();
	}
	
	// Update the displayed guild points and gems, for after any transaction
	private void UpdatePoints () {
		pointsText.text = FormatNum.Format (PlayerGuild.guildPoints, false);
		gemsText.text = FormatNum.Format (PlayerManager.gems, false);
	}
	
	// Called when the player clicks on one of the purchasable items in a select list
	public void ShopEntryClicked (int idx) {
		// Detect the premium/mythic variant of an item and get its index in the list
		buyPrem = (idx >= PREMIUM_IDX_OFFSET);
		// 104 gives index 4 with premium true; 4 gives index 4 with premium false.
		buyIdx = idx % PREMIUM_IDX_OFFSET;
		
		// Make sure the player has enough points to buy the item
		long points = PointCost (buyIdx, buyPrem);
		// Only one of the two costs is nonzero, so each check only stops the purchase in its own
		// currency.
		if (PlayerGuild.guildPoints < points) {
			GameManager.ShowMessage ("Not Enough Guild Points", "You do not have enough\nguild points to buy this item.");
			return;
		}
		
		// Make sure the player has enough gems to buy the item
		long gems = GemCost (buyIdx, buyPrem);
		if (PlayerManager.gems < gems) {
			GameManager.ShowMessage ("Not Enough Premium Gems", "You do not have enough\npremium gems to buy this item.");
			return;
		}
		
		// Bundles need free inventory space
		if (buyIdx == BUNDLE_IDX) {
			// Require 5 or 7 free slots to buy a bundle
			int slots = buyPrem ? 7 : 5;
			// Free slots are counted across bags 1 to numBags.
			if (PlayerManager.bags.BagsSpace (1, PlayerManager.numBags) < slots) {
				GameManager.ShowMessage ("Not Enough Space", "You need at least " + slots + " empty spaces\nin your inventory to buy this bundle.");
				return;
			}
		}
		
		// Ask the player to confirm the purchase
		string priceText = buyPrem ? Currency.Format (Currency.Id.gem, gems, "#330066") :
									 Currency.Format (Currency.Id.point, points, "#442200");
		MessageBoxController msg = GameManager.ShowMessage ("Buy Item", "Buy random " + PlayerGuild.current.info.name + " " + labels[buyIdx] +
																		"\nfor " + priceText + " ?");
		msg.AddButton ("Yes", "BuyItem");
		msg.SetClose ("No");
		// The Yes button calls BuyItem on this object, using buyIdx and buyPrem as they were
		// stored above.
		msg.SetMsgObj (gameObject);
	}
	
	// Try to purchase the item chosen by the user, called from the confirmation message
	public void BuyItem () {
		Item item = null;
		
		// Costs are taken only after the goods are granted; a rune or item that does not fit
		// returns before anything is charged.
		switch (buyIdx) {
		// Try to add a rune of the selected index to the inventory
		case RUNE_IDX:
			// Generate a random rune of an appropriate level
			item = GenerateRune ();
			// Fail to buy a rune if there's no space
			if (!PlayerManager.bags.AddItem (PlayerBags.RUNE_BAG, item)) {
				GameManager.ShowMessage ("Not Enough Space", "You do not have enough space in\nyour rune bag to buy this rune.");
				return;
			}
			break;
		
		case BUNDLE_IDX:
			// Bundles give two equipment items, a few tomes, some gold coins, and potentially more
			for (int iter = 0; iter < 2; iter++) {
				// The results of these AddItem calls are not checked; the free-space check before
				// confirmation is what covers the bundle.
				PlayerManager.bags.AddItem (1, PlayerManager.numBags, GenerateItem ());
			}
			// Premium bundles give more tomes
			int tomes = buyPrem ? UnityEngine.Random.Range (2, 6) : UnityEngine.Random.Range (1, 4);
			ItemType.Id tome = buyPrem ? ItemType.Id.XpTome2 : ItemType.Id.XpTome;
			for (int iter = 0; iter < tomes; iter++) {
				Item tomeItem = new Item (tome, buyShop, 0, 0, 0);
				tomeItem.stars = 0;
				PlayerManager.bags.AddItem (1, PlayerManager.numBags, tomeItem);
			}
			
			// Premium bundles have ten times the value of normal ones
			int mul = buyPrem ? 10 : 1;
			
			// Grant the player gold coins based on the bundle type
			PlayerManager.coins += bundleCoins[buyShop-1] * mul;
			
			if (buyShop >= 3) {
				// Scale shard purchases by 10x for premium bundles
				int scrolls = 10 * mul;
				// Add a random (0.5~1.5) amount of the appropriate shards for the purchased material
				PlayerManager.shards[buyShop - 3] += UnityEngine.Random.Range (scrolls / 2, scrolls * 3 / 2 + 1);
			}
			
			if (buyPrem) {
				// Add chest keys and event tickets if the bundle has a positive value
				int keys = bundleKeys[buyShop-1];
				if (keys > 0) {
					PlayerManager.keys += keys;
				}
				int tickets = bundleTickets[buyShop-1];
				if (tickets > 0) {
					PlayerManager.tickets += tickets;
				}
			}
			break;
		
		// Try to add an equipment item to the inventory
		default:
			// Generate a random item of the desired kind
			item = GenerateItem ();
			// Fail to buy the item if there's no space
			if (!PlayerManager.bags.AddItem (1, PlayerManager.numBags, item)) {
				GameManager.ShowMessage ("Not Enough Space", "You do not have enough space in\nyour equipment bags to buy this item.");
				return;
			}
			break;
		}
		
		// Take away the player's points with a floor of zero
		PlayerGuild.guildPoints -= PointCost (buyIdx, buyPrem);
		if (PlayerGuild.guildPoints < 0) {
			PlayerGuild.guildPoints = 0;
		}

		// Take away the player's gems with a floor of zero
		PlayerManager.gems -= GemCost (buyIdx, buyPrem);
		if (PlayerManager.gems < 0) {
			PlayerManager.gems = 0;
		}
		
		// Save progress and update UI
		GameManager.SaveNow ();
		UpdatePoints ();
		GameManager.sm.PlaySound (SoundManager.Sound.Coins);
		
		// Notify the player
		if (buyIdx == BUNDLE_IDX) {
			GameManager.ShowMessage ("Bought Bundle", "The bundle contents have\nbeen added to your inventory.");
		} else {
			// item is only null on this path if GenerateItem found no type, since runes return
			// earlier.
			GameManager.ShowMessage ("Bought Item", item.GetFullName (false) + "\nhas been added to your inventory.");
		}
	}
	
	// Choose a random item type that uses the given locn
	private ItemType ChooseType (EquipLocn locn) {
		// Make a list of all the possible applicable items
		List<ItemType> poss = new List<ItemType> ();
		foreach (ItemType type in ItemType.allTypes) {
			// A type is chosen only when its locns matches exactly, so TWO_HANDS and EITHER_HAND
			// types are never mixed.
			if (type.locns != locn) {
				continue;
			}
			if (type.grpId == ItemGrp.Id.Special1 || type.grpId == ItemGrp.Id.Special2 || type.grpId == ItemGrp.Id.Special3) {
				continue;
			}
			ItemGrp grp = ItemGrp.GetGrp (type.grpId);
			// Only look at items that the player can currently use with the player's current bonus proficiencies
			if (grp == null || !PlayerGuild.IsProficient (grp.reqProf)) {
				continue;
			}
			poss.Add (type);
		}
		
		// Choose a random element of the list, if nonempty
		int num = poss.Count;
		if (num > 0) {
			return poss[UnityEngine.Random.Range (0, num)];
		}
		return null;
	}
	
	// Generate a random item to add to the player's inventory
	private Item GenerateItem () {
		// Determine an appropriate item type to randomly generate
		ItemType type = null;
		if (buyIdx == BUNDLE_IDX) {
			// Bundle doesn't have a location, use any type but a rune
			while (type == null) {
				// Indices 0 to 8: every equipment slot except the bundle itself.
				int num = UnityEngine.Random.Range (0, BUNDLE_IDX);
				if (num != RUNE_IDX) {
					type = ChooseType (locns[num]);
				}
			}
		} else {
			// Normal items match the location that was selected
			type = ChooseType (locns[buyIdx]);
			if (type == null) {
				return null;
			}
		}

		// Mythic armor may be special enemy or mining armor instead
		bool armorLocn = type.locns >= EquipLocn.HEAD && type.locns <= EquipLocn.FEET;
		if (armorLocn && buyPrem && UnityEngine.Random.Range (0, 10) == 0) {
			// Only the five armor slots get here, so the index is always 0-4.
			return GenerateSpecArmor (Array.IndexOf (locns, type.locns));
		}

		// Attribute preferences are 80~100% of the guild's best attribs
		PlayerAttribs prefPts = new PlayerAttribs ();
		prefPts.Add (PlayerGuild.current.attribs).Multiply (UnityEngine.Random.Range (0.8f, 1.0f));	// 80~100% of best attribs
		
		// Randomly generate item to fill preferences
		int maxTier = GameManager.im.GetMaxTier (type.id);
		float prefPct = shopMaxPct[buyShop-1] + UnityEngine.Random.Range (-0.05f, 0.05f);

		// Determine the tier depending on the shop level - leveled shops make an item of a given tier (plus up to 5% variation)
		int tier = Mathf.Clamp (Mathf.RoundToInt (prefPct * maxTier), 1, maxTier);
		
		// Decide the item stars
		int stars = GenerateStars ();
		int pluses = 0;
		
		// Armor slots actually use total pluses
		if (armorLocn) {
			// Armor is 1~10 plus 11~20, 21~30, 31~40, 41~50, so find the base
			int maxPluses = 50;
			maxPluses = Mathf.Clamp (Mathf.RoundToInt (prefPct * maxPluses), 1, maxPluses);
			// For armor, a target of 23 of 50 gives tier 3 with +3, and 30 gives tier 3 with +10.
			tier = (maxPluses - 1) / 10 + 1;
			pluses = (maxPluses - 1) % 10 + 1;
		}
		
		// Generate a random item of the selected tier, attempting to fill attribute preferences
		Item item = new Item (type.id, tier, stars, pluses, 0);
		// The item is lowered one plus at a time, then one tier at a time, until its required
		// attributes fit the preferences or tier 1 with 0 pluses is reached.
		while (item.tier > 1 || item.pluses > 0) {
			// Require items that randomly fill the preferences with no tier or plus reductions
			if (prefPts.Matches (item.reqAttribs)) {
				break;
			}
			
			// Completely non-matching items will go down to zero pluses or tier one
			if (item.pluses > 0) {
				item.pluses -= 1;
			} else if (item.tier > 1) {
				item.tier -= 1;
				// Set to max pluses of new tier
				if (armorLocn) {
					// Armor drops from tier t+0 to tier t-1+10, the next lower total.
					item.pluses = 10;
				}
			} else {
				// No change possible if tier and pluses are at the minimum
				break;
			}
			// Update the item values to reflect the new tier/plus settings
			item.UpdateValues ();
		}
		
		return item;
	}
	
	// Generate special enemy or mining armor for mythic shoppers - should only be plausible for head and other armor locations
	private Item GenerateSpecArmor (int locnIdx) {
		// Get the legendary item id matching the armor location
		ItemType.Id id = specArmor[locnIdx];
		// 50-50% tier 1 or 2
		int tier = UnityEngine.Random.Range (1, 3);
		// Pluses grow by two with each shop level
		int pluses = Mathf.Clamp ((buyShop * 2 - 3) + UnityEngine.Random.Range (0, 2), 0, 10);

		// Create the item with no stars
		Item item = new Item (id, tier, 0, pluses, 0);
		item.stars = 0;
		return item;
	}
	
	// Generate a random rune of an appropriate class type for the shop index, and a random amount of pluses
	private Item GenerateRune () {
		// Guild shop only sells preferred tier runes at random number of pluses based on the shop index
		int prefTier = RuneManager.PrefTier ();
		// Every six preferred tiers move on to the next rune id: tiers 1-6 use AtkRune, tiers 7-12
		// the next.
		ItemType.Id id = ItemType.Id.AtkRune + (prefTier - 1) / 6;
		
		// Determine random stars (same method as regular items)
		int stars = GenerateStars ();

		// Determine the plus range based on the level of the shop, starting from the previous level's pluses
		int plus = (buyShop > 1 ? UnityEngine.Random.Range (runePluses[buyShop-2], runePluses[buyShop-1]) : 0);
		plus = Mathf.Clamp (plus, 0, 50);
		Item item = new Item (id, prefTier, stars, plus, 0);
		return item;
	}
	
	// Determine a random number of stars, using different chances for mythic and common items
	private int GenerateStars () {
		// Generate a random numeric value against the cumulative star chances
		int result = 1;
		// Premium example: rnd 130 is not under 0, 0, 0 or 120; it becomes 10, which is under 60,
		// so the result is 5 stars.
		int rnd = UnityEngine.Random.Range (0, 200);
		// Descend each tier until it's within range
		for (int[] chances = (buyPrem ? premiumStars : normalStars);
				 result < 6 && rnd >= chances[result - 1]; rnd -= chances[result - 1], result++) {
		}
		return result;
	}
	
	// Determine the point cost of an item purchase
	private long PointCost (int idx, bool premium) {
		// Points are only used for common items
		if (premium) {
			return 0;
		}
		// Cost scales the shop level's common cost by the purchase type's ratio
		long points = Mathf.RoundToInt (commonPointCosts[buyShop-1] * partRatio[idx]);
		return points;
	}
	
	// Determine the gem cost of an item purchase
	private long GemCost (int idx, bool premium) {
		if (!premium) {
			return 0;
		}
		// Cost scales the shop level's mythic cost by the purchase type's ratio
		long gems = Mathf.RoundToInt (mythicGemCosts[buyShop-1] * partRatio[idx]);
		return gems;
	}
	
	// Called when the exit button is pressed, sends the player back to the menu
	public void ExitShop () {
		gameObject.SetActive (false);
	}
}
