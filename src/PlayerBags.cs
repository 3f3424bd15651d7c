using UnityEngine;

/// <summary>
/// Bag 0 is indexed by EquipLocn. Bags 1..5 hold only non-runes, and bag 6 holds only runes.
/// FreeIdx and MoveItem enforce this split.
/// </summary>
public class PlayerBags {
	// Bags are: 0=Equipped 1..5=Carried 6=Runes
	public const int MAX_BAGS = 7;
	public const int BAG_SIZE = 30;	// for 1..5 only
		// For Runes is just one bag and indexes starting at 0, and in addition
		//  must hold only runes.
	public const int EQUIP_BAG = 0;	// for convenience test bag vs. 0 directly
	public const int MAX_ITEM_BAG = 5;		// for a few places to loops
	public const int RUNE_BAG = 6;	// for ease if ever >1 or moved about
	/// <summary>
	/// Has five entries, indexed by carried bag number 1..4. Entry 0 is never a real cost.
	/// </summary>
	public static int[] BAG_COSTS = { 0 /*placeholder since none is #0*/, 100, 300, 500, 800 };

	public int lastAddBag;	// AddItem* updates these two to location last *attempted*
	public int lastAddIdx;	// MoveItem doesn't update as is not adding inventory

	/// <summary>
	/// Every bag uses the full BAG_SIZE width, even the equip bag, whose slots beyond the valid
	/// locations simply stay empty.
	/// </summary>
	public Item[,] items = new Item[MAX_BAGS, BAG_SIZE];
	public Item    totalEquip = new Item(ItemType.Id.None, 0, 0, 0, 0);
		// Computed total extra over base of all equipped items

	public PlayerBags() {
	}
	
	// BE CAREFUL if the EquipLocn enum order ever changes bad bugs may occur
	public Item EquippedItem(EquipLocn locn) {
		return items[EQUIP_BAG, (int) locn];
	}
	
	public Item BagItem(int bag, int idx) {
		return items[bag, idx];
	}

	// Returns true if all the items in the given range [minBag, maxBag] are full.
	public bool BagsFull(int minBag, int maxBag) {
		for (int bag = minBag; bag <= maxBag; bag++) {
			for (int idx = 0; idx < BAG_SIZE; idx++) {
				if (items[bag, idx] == null) {
					return false;
				}
			}
		}
		return true;
	}

	// Returns the number of free items in the given range [minBag, maxBag].
	public int BagsSpace(int minBag, int maxBag) {
		int count = 0;
		for (int bag = minBag; bag <= maxBag; bag++) {
			for (int idx = 0; idx < BAG_SIZE; idx++) {
				if (items[bag, idx] == null) {
					count++;
				}
			}
		}
		return count;
	}
	
	/// <summary>
	/// Places the item in the first empty slot the item may use. On failure, lastAddBag and
	/// lastAddIdx are left unchanged.
	/// </summary>
	public bool AddItem(int bag, Item item) {
		int idx = FreeIdx(bag, item);
		if (idx < 0) {
			return false;
		} else {
			items[bag, idx] = item;
			item.UpdateProficiency();
			if (bag == EQUIP_BAG) {
				UpdateTotals();
			}
			lastAddBag = bag;
			lastAddIdx = idx;
			return true;
		}
	}

	// Adds item to minimum (inclusive) to maximum (inclusive) items.
	public bool AddItem(int minBag, int maxBag, Item item) {
		for (int bag = minBag; bag <= maxBag; bag++) {
			if (AddItem(bag, item)) {
				return true;
			}
		}
		return false;
	}

	// Careful - it is possible to Replace equipment incompatible with it's locn (though the
	// underlying PlayerStats shouldn't crash since should only used valid attributes types).
	// Use MoveItem to do validated moves of locations
	public bool ReplaceItem(int bag, int idx, Item item) {
		if (item == null) {
			return (RemoveItem(bag, idx) != null);
		}
		if (bag == EQUIP_BAG && !item.type.ValidLocn((EquipLocn) idx)) {
			return false;
		} else {
			items[bag, idx] = item;
			item.UpdateProficiency();
			if (bag == EQUIP_BAG) {
				UpdateTotals();
			}
			return true;
		}
	}

	public Item RemoveItem(int bag, int idx) {
		Item prev = items[bag, idx];
		items[bag, idx] = null;
		if (bag == EQUIP_BAG) {
			UpdateTotals();
		}
		return prev;
	}
	
	// (-1,-1) means FreeIdx on destination bag
	public bool MoveItem(int fromBag, int fromIdx, int toBag, int toIdx) {
		Item item = items[fromBag, fromIdx];
		if (item == null) {
			return false;
		// If doesn't involve EQUIP_BAG then Rune bag must have type marked as such, and
		// only bag allowed to hold so
		} else if (toBag != EQUIP_BAG && toBag != fromBag && item.IsRune() != (toBag == RUNE_BAG)) {
			return false;
		}
		if (toIdx < 0) {
			toIdx = FreeIdx(toBag, item);
		}
		if (toIdx < 0) {
			return false;
		}
		Item target = items[toBag, toIdx];
		// Validity check... if it is enough of a problem should just require callers to
		// still do MoveItemHandler which deals in item sizes
		if (fromBag == EQUIP_BAG && toBag == EQUIP_BAG && target != null) {
			// Within equipment, a swap onto an occupied slot is allowed only between two
			// either-hand items.
			if (item.type.locns != EquipLocn.EITHER_HAND || target.type.locns != EquipLocn.EITHER_HAND) {
				return false;
			}
		} else if (fromBag == EQUIP_BAG && toBag != EQUIP_BAG && target != null) {
			// Unequipping onto an occupied bag slot is refused rather than swapping in an item
			// that may not fit the freed location.
			return false;	// MoveItemHandler tries to equip and if fails can twiddle
		}
		if (!ReplaceItem(toBag, toIdx, item)) {
			return false;
		}
		// Putting back a null target clears the source slot.
		ReplaceItem(fromBag, fromIdx, target);
		if (fromBag == EQUIP_BAG && fromIdx == (int)EquipLocn.OFF_HAND) {
			item.UpdateProficiency();
		}
		// ReplaceItem already refreshes totals for the equip bag. This repeats it after both
		// halves of the swap are done.
		if (fromBag == EQUIP_BAG || toBag == EQUIP_BAG) {
			UpdateTotals();
		}
		return true;
	}
	
	/// <summary>
	/// Returns -1 when no usable slot is empty. In bag 0, each index is treated as an EquipLocn.
	/// </summary>
	private int FreeIdx(int bag, Item item) {
		for (int idx = 0; idx < BAG_SIZE; idx++)  {
			if (bag == EQUIP_BAG && !item.type.ValidLocn((EquipLocn) idx)) {
				continue;
			} else if (bag != EQUIP_BAG && item.IsRune() != (bag == RUNE_BAG)) {
				continue;
			}
			if (items[bag, idx] == null) {
				return idx;
			}
		}
		return -1;
	}

	// Only done at start and should be rare anyway, makes each item compute it's
	// values, and also then the totals.
	public void UpdateAllStats() {
		for (int bag = 0; bag < MAX_BAGS; bag++) {
			for (int idx = 0; idx < BAG_SIZE; idx++) {
				Item item = items[bag, idx];
				if (item != null) {
					item.UpdateValues();
				}
			}
		}
		UpdateTotals();
	}
	
	// Computes the totalEquip value based upon the current items[0, x] values.  Should be called
	// whenever an item gets added/removed/replaced
	public void UpdateTotals() {
		totalEquip = new Item(ItemType.Id.None, 0, 0, 0, 0);
		// Only slots 1..10 count, so index 0 of the equip bag never adds to totals. Each bonus is
		// scaled by efficiency, and whole-number bonuses are rounded on each item.
		for (int idx = (int)EquipLocn.HEAD; idx <= (int)EquipLocn.UTL_RUNE; idx++) {
			Item item = items[EQUIP_BAG, idx];
			if (item == null) {
				continue;
			}
			totalEquip.plusHealth += Mathf.RoundToInt(item.plusHealth * item.efficiency);
			totalEquip.manaRegen += item.manaRegen * item.efficiency;
			totalEquip.energyRegen += item.energyRegen * item.efficiency;
			totalEquip.energyLessCost += item.energyLessCost * item.efficiency;
			totalEquip.healthBoost += item.healthBoost * item.efficiency;
			totalEquip.healthRegen += item.healthRegen * item.efficiency;
			totalEquip.healingBoost += item.healingBoost * item.efficiency;
			totalEquip.spellPower += item.spellPower * item.efficiency;
			totalEquip.physicalRes += item.physicalRes * item.efficiency;
			totalEquip.magicRes += item.magicRes * item.efficiency;
			totalEquip.critChance += item.critChance * item.efficiency;
			totalEquip.critDamage += item.critDamage * item.efficiency;
			totalEquip.dodgeChance += item.dodgeChance * item.efficiency;
			totalEquip.blockChance += item.blockChance * item.efficiency;
			totalEquip.blockValue += Mathf.RoundToInt(item.blockValue * item.efficiency);
			totalEquip.movementBoost += item.movementBoost * item.efficiency;
			totalEquip.attackSpeedBoost += item.attackSpeedBoost * item.efficiency;
			totalEquip.plusWeaponDmg += Mathf.RoundToInt(item.plusWeaponDmg * item.efficiency);
			totalEquip.pctWeaponDmg += item.pctWeaponDmg * item.efficiency;
			totalEquip.bonusExp += item.bonusExp * item.efficiency;
			totalEquip.bonusCoins += item.bonusCoins * item.efficiency;
			totalEquip.royalDragonBoost += item.royalDragonBoost * item.efficiency;
			totalEquip.goldMineBoost += item.goldMineBoost * item.efficiency;
			totalEquip.gatherBoost += item.gatherBoost * item.efficiency;
			totalEquip.boulderBoost += item.boulderBoost * item.efficiency;
		}
	}

	// True iff all the equipped items are matching proficiencies
	public bool FullyProficient() {
		// Covers the same slots as UpdateTotals up to 10. The loop assumes HEAD's place in the
		// enum order starts that range.
		for (EquipLocn locn = EquipLocn.HEAD; locn <= EquipLocn.UTL_RUNE; locn++) {
			Item item = EquippedItem(locn);
			if (item != null && item.efficiency < 1f) {
				return false;
			}
		}
		return true;
	}
}
