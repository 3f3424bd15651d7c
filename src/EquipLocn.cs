// Slots of the equipped bag: PlayerBags bag 0 and InvMenuController's slots are indexed by these
// values. The negative values are item locations that span several slots.
public enum EquipLocn {
	TWO_HANDS = -2,
	EITHER_HAND = -1,
	NONE = 0,
	HEAD = 1,
	TORSO = 2,
	GLOVES = 3,
	LEGS = 4,
	FEET = 5,
	MAIN_HAND = 6,
	OFF_HAND = 7,
	ATK_RUNE = 8,
	DEF_RUNE = 9,
	UTL_RUNE = 10,
}
