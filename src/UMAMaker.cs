using System.Collections.Generic;
using UnityEngine;
using UMA;

// Builds the UMA avatar (child "UMA" with its "Root" and Animator) of the player, an NPC (colours and
// items from its NpcController) or an UMA follower, and dresses it with the equipped items.
public class UMAMaker : MonoBehaviour {

	public enum AnimID { None, SpearJab, SpearSwipe, SpearThrust, SpearTriple, SpearCombo, BladeDance, Smash_2H, Whirl, Charge, BattleLash, CrushLeap }

	public enum Beard { None, Short, Long }

	// PhotoShot: 1 shows only the last equipped armour piece, 2 also turns the body black
	public static int armorPhoto = 0;

	public SlotLibrary slotLibrary;
	public OverlayLibrary overlayLibrary;
	public RaceLibrary raceLibrary;
	public UMAGeneratorBase generator;

	[HideInInspector] public Transform leftHand, rightHand;

	// base body slots under TORSO, GLOVES, LEGS and FEET
	private static readonly string[] bodySlots = { "MaleTorso", "MaleHands", "MaleLegs", "MaleFeet" };
	private static readonly Color skinColor = new Color(0.95f, 0.76f, 0.62f);

	private UMADynamicAvatar avatar;
	private NpcController npc;
	private Item[] items = new Item[(int)EquipLocn.OFF_HAND + 1];
	private Transform[] handObjs = new Transform[2];
	private Transform carryItem;
	private EquipLocn photoLocn;

	void Start() {
		npc = GetComponent<NpcController>();
		ReadItems();

		GameObject uma = new GameObject("UMA");
		uma.transform.SetParent(transform, false);
		avatar = uma.AddComponent<UMADynamicAvatar>();
		avatar.umaGenerator = generator;
		avatar.Initialize();
		avatar.umaData.OnCharacterCreated += CharacterCreated;
		avatar.umaData.umaRecipe.SetRace(raceLibrary.GetRace("HumanMale"));
		BuildRecipe();
		avatar.UpdateNewRace();
	}

	private void ReadItems() {
		for (EquipLocn locn = EquipLocn.HEAD; locn <= EquipLocn.OFF_HAND; locn++) {
			items[(int)locn] = npc != null ? npc.EquippedItem(locn) : PlayerManager.bags.EquippedItem(locn);
		}
	}

	private void CharacterCreated(UMAData data) {
		leftHand = data.GetBoneGameObject("LeftHand").transform;
		rightHand = data.GetBoneGameObject("RightHand").transform;
		AttachHands();
		if (carryItem != null) {
			SetCarryItem(carryItem);
		}
	}

	public void EquipItem(EquipLocn locn, Item item) {
		if (locn <= EquipLocn.NONE || locn > EquipLocn.OFF_HAND) {
			return;
		}
		items[(int)locn] = item;
		if (armorPhoto != 0) {
			photoLocn = locn;
		}
		if (locn >= EquipLocn.MAIN_HAND) {
			AttachHands();
		} else {
			Rebuild();
		}
	}

	// after the equipment or the abilities changed while a menu was open
	public void UpdateAnimations() {
		ReadItems();
		AttachHands();
		Rebuild();
	}

	// the carried unit goes into the right hand instead of the weapon; a replaced or cleared one is used up
	public void SetCarryItem(Transform item) {
		if (carryItem != null && carryItem != item) {
			Destroy(carryItem.gameObject);
		}
		carryItem = item;
		if (item != null && rightHand != null) {
			item.SetParent(rightHand, false);
			item.localPosition = Vector3.zero;
			item.localRotation = Quaternion.identity;
		}
		if (handObjs[0] != null) {
			handObjs[0].gameObject.SetActive(item == null);
		}
	}

	private void AttachHands() {
		for (int h = 0; h < 2; h++) {
			if (handObjs[h] != null) {
				Destroy(handObjs[h].gameObject);
				handObjs[h] = null;
			}
			Item item = items[(int)EquipLocn.MAIN_HAND + h];
			// a bow is held in the left hand
			Transform hand = (h == 0 && (item == null || item.type.id != ItemType.Id.Bow)) ? rightHand : leftHand;
			if (item != null && hand != null && armorPhoto == 0) {
				handObjs[h] = GameManager.im.CreateAttach(item, hand, Vector3.zero, Quaternion.identity, 1f);
			}
		}
		if (handObjs[0] != null) {
			handObjs[0].gameObject.SetActive(carryItem == null);
		}
	}

	private void Rebuild() {
		if (avatar != null) {
			BuildRecipe();
			avatar.UpdateSameRace();
		}
	}

	private Item Shown(EquipLocn locn) {
		return (armorPhoto != 0 && locn != photoLocn) ? null : items[(int)locn];
	}

	private bool Covers(EquipLocn locn) {
		Item item = Shown(locn);
		ArmorSkin skin = item != null ? ArmorSkin.GetArmorSkin(item.typeId) : null;
		return skin != null && skin.covers;
	}

	private OverlayData Overlay(string name, Color color) {
		return overlayLibrary.InstantiateOverlay(name, color);
	}

	private void BuildRecipe() {
		Color skin = armorPhoto == 2 ? Color.black : (npc != null ? npc.skinColor : skinColor);
		Color hair = npc != null ? npc.hairColor : Color.black;
		List<SlotData> slots = new List<SlotData>();

		SlotData face = slotLibrary.InstantiateSlot("MaleFace");
		face.AddOverlay(Overlay("MaleHead01", skin));
		if (!Covers(EquipLocn.HEAD) && !(npc != null && npc.bald)) {
			face.AddOverlay(Overlay("MaleHair01", hair));
		}
		if (npc != null && npc.beard != Beard.None) {
			face.AddOverlay(Overlay("MaleBeard" + npc.beard, hair));
		}
		slots.Add(face);
		SlotData eyes = slotLibrary.InstantiateSlot("MaleEyes");
		eyes.AddOverlay(Overlay("EyeOverlay", npc != null ? npc.eyeColor : Color.white));
		slots.Add(eyes);

		for (EquipLocn locn = EquipLocn.TORSO; locn <= EquipLocn.FEET; locn++) {
			if (!Covers(locn)) {
				SlotData body = slotLibrary.InstantiateSlot(bodySlots[(int)locn - (int)EquipLocn.TORSO]);
				body.AddOverlay(Overlay("MaleBody01", skin));
				slots.Add(body);
			}
		}

		// armour parts: groups of part, overlay and colour overlay (the last group may lack the colour)
		for (EquipLocn locn = EquipLocn.HEAD; locn <= EquipLocn.FEET; locn++) {
			Item item = Shown(locn);
			ArmorSkin armor = item != null ? ArmorSkin.GetArmorSkin(item.typeId) : null;
			if (armor == null) {
				continue;
			}
			string[] parts = armor.slotsAndOverlays;
			for (int i = 0; i + 1 < parts.Length; i += 3) {
				SlotData slot = slotLibrary.InstantiateSlot(parts[i]);
				if (parts[i + 1] != null) {
					slot.AddOverlay(Overlay(parts[i + 1], ArmorSkin.GetArmorColor(item, armor, 1)));
				}
				if (i + 2 < parts.Length && parts[i + 2] != null) {
					slot.AddOverlay(Overlay(parts[i + 2], ArmorSkin.GetArmorColor(item, armor, 2)));
				}
				slots.Add(slot);
			}
		}
		avatar.umaData.umaRecipe.slotDataList = slots.ToArray();
	}
}
