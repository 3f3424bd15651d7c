/*
 * Lets a developer choose an armor group and tier, tune two RGB colours with six sliders, and see
 * the result on the spawned player and on a grid of icons. Start fills the dropdown and builds ten
 * hidden icon slots, and OnEnable starts UpdateArmor, which waits briefly, calls SetTier(1), then
 * polls every 0.1 seconds. SetTier and SetColorText only change state and raise colorsChanged. The
 * coroutine does the real work: it writes the slider colours into each part's ArmorSkin, re-equips
 * the parts and refreshes the icons. Tier selects the colour pair at indices 2*tier-2 and
 * 2*tier-1, so it must be at least 1.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class CheatColorController : MonoBehaviour
{
	public Dropdown armorDropdown;
	public Button[] tierButtons;
	public Slider[] colorSliders;
	public Text[] colorText;
	public Transform booth;
	public Transform slotParent;
	public ItemSlot slotPrefab;

	private int tier;
	private bool colorsChanged;
	/// <summary>
	/// Each equip location owns two entries, starting at ((int)equipLocn - 1) * 2. The size of 10
	/// must cover the HEAD..FEET loop in UpdateArmor.
	/// </summary>
	private ItemSlot[] armorSlots = new ItemSlot[10];
	/// <summary>
	/// Parallel to armorSlots; the same Item objects are rewritten on each refresh rather than
	/// recreated.
	/// </summary>
	private Item[] armorItems = new Item[10];

	/// <summary>
	/// The dropdown value indexes this array directly, because this dropdown has no leading None
	/// entry.
	/// </summary>
	private static ItemGrp.Id[] armors = new ItemGrp.Id[] 
	{ 
		ItemGrp.Id.Cloth1, ItemGrp.Id.Cloth2, ItemGrp.Id.Leather1, 
		ItemGrp.Id.Leather2, ItemGrp.Id.Plate1, ItemGrp.Id.Plate2,
		ItemGrp.Id.Special1, ItemGrp.Id.Special2, ItemGrp.Id.Special3
	};

	void Start() 
	{
		armorDropdown.ClearOptions();
		List<string> data = new List<string>();
		for (int n = 0; n < armors.Length; n++)
		{
			data.Add(armors[n].ToString());
		}
		armorDropdown.AddOptions(data);

		ShowArmorIcons();
	}

	void OnEnable()
	{
		StartCoroutine(UpdateArmor());
	}

	void OnDisable()
	{
		StopCoroutine(UpdateArmor());
	}

	void Update() 
	{
		// Manual rotation controled by left/right keys
		float yaw = Input.GetAxisRaw("Horizontal") * 180.0f * Time.deltaTime;
		booth.localRotation = Quaternion.Euler(0, booth.localRotation.eulerAngles.y + yaw, 0);
	}

	void ShowArmorIcons()
	{
		// Show equipped items
		for (int n = 0; n < armorSlots.Length; n++)
		{
			ItemSlot slot = Instantiate<ItemSlot>(slotPrefab);
			slot.transform.SetParent(slotParent, false);
			RectTransform rt = (RectTransform)slot.transform;
			// Slots form a grid of five columns and two rows, and the pair for one equip location
			// shares a column; for n = 3, column 1 and row 1 give (-70, 35).
			rt.anchoredPosition = new Vector2(n / 2 * 70 - 140, n % 2 * 70 - 35);
			slot.slotId = -1;		// Indicate no selection
			slot.gameObject.SetActive(false);
			// Placeholder only; UpdateArmor sets the real type and tier before the slot is first
			// activated.
			armorItems[n] = new Item(ItemType.Id.Cloth1Torso, tier, 1, 0, 0);
			armorSlots[n] = slot;
		}
	}

	public void SetArmor() 
	{
		SetTier(tier);
	}

	public void SetTier(int t)
	{
		tier = t;
		colorsChanged = true;
		for (int n = 0; n < tierButtons.Length; n++)
		{
			// Buttons are zero-based while tiers start at 1, so tier 1 disables button 0.
			tierButtons[n].interactable = (n != tier - 1);
		}

		ItemGrp.Id armorGrp = armors[armorDropdown.value];
		ItemType.Id part = ItemType.GetPart(armorGrp, EquipLocn.TORSO);
		ArmorSkin skin = ArmorSkin.GetArmorSkin(part);
		// The sliders start from the torso colours. UpdateArmor then writes them to every part
		// from HEAD to FEET.
		if (skin != null)
		{
			for (int n = 0; n < 2; n++)
			{
				// Sliders 0-2 hold the first colour and 3-5 the second; for tier 2 this reads skin
				// colours 2 and 3.
				Color color = skin.colors[2 * tier - 2 + n];
				colorSliders[0 + 3 * n].value = color.r;
				colorSliders[1 + 3 * n].value = color.g;
				colorSliders[2 + 3 * n].value = color.b;
			}
		}
	}

	public void SetColorText(int num) 
	{ 
		colorText[num].text = colorSliders[num].value.ToString("0.00");
		colorsChanged = true;
	}

	IEnumerator UpdateArmor() 
	{
		// Wait for PlayerController to create player
		yield return new WaitForSeconds(0.2f);

		SetTier(1);

		while (true)
		{
			yield return new WaitForSeconds(0.1f);

			if (!colorsChanged)
			{
				continue;
			}
			colorsChanged = false;

			Color color1 = new Color(colorSliders[0].value, colorSliders[1].value, colorSliders[2].value);
			Color color2 = new Color(colorSliders[3].value, colorSliders[4].value, colorSliders[5].value);

			ItemGrp.Id armorGrp = armors[armorDropdown.value];
			for (EquipLocn equipLocn = EquipLocn.HEAD; equipLocn <= EquipLocn.FEET; equipLocn++)
			{
				ItemType.Id part = ItemType.GetPart(armorGrp, equipLocn);
				ArmorSkin skin = ArmorSkin.GetArmorSkin(part);
				skin.colors[2 * tier - 2] = color1;
				skin.colors[2 * tier - 2 + 1] = color2;

				Item item = new Item(part, tier, 1, 0, 0);
				PlayerManager.current.umaMaker.EquipItem(equipLocn, item);

				// A location with enum value 3 fills slots 4 and 5.
				int firstSlot = ((int)equipLocn - 1) * 2;
				for (int n = firstSlot; n < firstSlot + 2; n++)
				{
					armorItems[n].typeId = part;
					armorItems[n].tier = tier;
					armorItems[n].UpdateValues();
					// The two icons of a location differ only in efficiency: 0 for the first and 1
					// for the second.
					armorItems[n].efficiency = n % 2;
					armorSlots[n].SetItem(armorItems[n], EquipLocn.NONE, false);
					if (!armorSlots[n].gameObject.activeSelf)
					{
						armorSlots[n].gameObject.SetActive(true);
					}
				}
			}
		}
	}
}
