/*
 * Holds an NPC's look and gear tiers, enables its UMAMaker on the first Update, and builds
 * equipment items on request.
 */
using UnityEngine;

public class NpcController : MonoBehaviour {
	
	public Color skinColor;
	public Color hairColor;
	public Color eyeColor;
	public UMAMaker.Beard beard;
	public bool bald;
	public int armorTier;
	public int weaponTier;
	public int shieldTier;
	
	[HideInInspector]
	public ItemType.Id[] equipTypes;

	private bool startUMA = true;
	
	void Update() {
		if (startUMA) {
			GetComponent<UMAMaker>().enabled = true;
			startUMA = false;
		}
	}
	
	public Item EquippedItem(EquipLocn locn) {
		// equipTypes is indexed by slot value minus one, so NONE and slots past UTL_RUNE return
		// null. Main hand uses weaponTier, off hand uses shieldTier, and the rest use armorTier.
		if (locn == EquipLocn.NONE || locn > EquipLocn.UTL_RUNE) {
			return null;
		}
		int tier = armorTier;
		if (locn == EquipLocn.MAIN_HAND) {
			tier = weaponTier;
		} else if (locn == EquipLocn.OFF_HAND) {
			tier = shieldTier;
		}
		ItemType.Id type = equipTypes[(int)locn - 1];
		if (type != ItemType.Id.None) {
			return new Item(type, tier, 0, 0, 0);
		}
		return null;
	}
}
