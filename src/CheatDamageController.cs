/*
 * Sets up the player for damage testing: a current guild, a rank, how many other guilds share that
 * rank, and optional armor, main-hand and off-hand gear. Start fills four dropdowns, three of them
 * with a leading "None" entry, so a dropdown value minus one indexes the matching array.
 * UpdateStats is the single apply step, run on enable and after each rank change. It rewrites
 * every guild's level and rank, empties every bag slot, adds the chosen gear to bag 0, refreshes
 * guild and player stats, then shows the three summaries. StartFight passes the enemy count
 * through a static field on CheatFightController.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CheatDamageController : MonoBehaviour
{
	public Dropdown guildDropdown;
	public Button[] rankButtons;
	public Slider othersSlider;
	public Text othersText;
	public Dropdown armorDropdown;
	public Dropdown mainHandDropdown;
	public Text offHandLabel;
	public Dropdown offHandDropdown;
	public Text profSummary;
	public Text attribSummary;
	public Text combatSummary;
	public GameObject abilityMenu;

	private int rank = 1;
	private int level = 1;

	private static ItemGrp.Id[] armors = new ItemGrp.Id[] 
	{ 
		ItemGrp.Id.Cloth1, ItemGrp.Id.Cloth2, ItemGrp.Id.Leather1, 
		ItemGrp.Id.Leather2, ItemGrp.Id.Plate1, ItemGrp.Id.Plate2,
		ItemGrp.Id.Special1, ItemGrp.Id.Special2, ItemGrp.Id.Special3
	};
	private static ItemType.Id[] mainHands = new ItemType.Id[] 
	{ 
		ItemType.Id.Sword, ItemType.Id.Axe, ItemType.Id.Dagger, ItemType.Id.Mace, ItemType.Id.Wand,
		ItemType.Id.Sword2H, ItemType.Id.Axe2H, ItemType.Id.Polearm, ItemType.Id.Mace2H, ItemType.Id.Staff, ItemType.Id.Bow,
	};
	private static ItemType.Id[] offHands = new ItemType.Id[] 
	{ 
		ItemType.Id.Sword, ItemType.Id.Axe, ItemType.Id.Dagger, ItemType.Id.Mace, ItemType.Id.Wand,
		ItemType.Id.Shield, ItemType.Id.Orb,
	};

	void Start() 
	{
		guildDropdown.ClearOptions();
		List<string> data = new List<string>();
		// Dropdown index n is treated as the same guild as allGuilds[n] in UpdateStats, and as
		// GuildInfo.Id value n + 1 when made current.
		for (GuildInfo.Id guild = GuildInfo.Id.Nomad; guild <= GuildInfo.Id.Hero; guild++)
		{
			data.Add(guild.ToString());
		}
		guildDropdown.AddOptions(data);

		armorDropdown.ClearOptions();
		data = new List<string>();
		data.Add("None");
		for (int n = 0; n < armors.Length; n++)
		{
			data.Add(armors[n].ToString());
		}
		armorDropdown.AddOptions(data);

		mainHandDropdown.ClearOptions();
		data = new List<string>();
		data.Add("None");
		for (int n = 0; n < mainHands.Length; n++)
		{
			data.Add(mainHands[n].ToString());
		}
		mainHandDropdown.AddOptions(data);

		offHandDropdown.ClearOptions();
		data = new List<string>();
		data.Add("None");
		for (int n = 0; n < offHands.Length; n++)
		{
			data.Add(offHands[n].ToString());
		}
		offHandDropdown.AddOptions(data);
	}

	void OnEnable()
	{
		UpdateStats();
	}

	public void SetRank(int rank)
	{
		this.rank = rank;
		// Rank 1 gives max(0, 1) = 1, rank 2 gives 30 and rank 5 gives 120.
		this.level = Mathf.Max((rank - 1) * 30, 1);
		for (int n = 0; n < rankButtons.Length; n++)
		{
			rankButtons[n].interactable = (n != rank - 1);
		}
		UpdateStats();
	}

	public void UpdateStats()
	{
		int guildSelect = guildDropdown.value;
		int othersCount = (int)othersSlider.value;
		othersText.text = othersCount.ToString();

		// Show option to select off hand weapon for single-armed main hand option
		bool enableOffHand = (mainHandDropdown.value >= 1 && mainHandDropdown.value <= 5);
		offHandLabel.gameObject.SetActive(enableOffHand);
		offHandDropdown.gameObject.SetActive(enableOffHand);

		// Equip player with cheat gear
		ItemGrp.Id armorSelect = (armorDropdown.value <= 0 ? ItemGrp.Id.None : armors[armorDropdown.value - 1]);
		ItemType.Id mainHandSelect = (mainHandDropdown.value <= 0 ? ItemType.Id.None : mainHands[mainHandDropdown.value - 1]);
		// A hidden off-hand dropdown may still hold a value, so that value is ignored unless
		// enableOffHand is set.
		ItemType.Id offHandSelect = (offHandDropdown.value <= 0 || !enableOffHand ? ItemType.Id.None : offHands[offHandDropdown.value - 1]);

		PlayerGuild[] guilds = PlayerGuild.allGuilds;
		for (int n = 0; n < guilds.Length; n++)
		{
			PlayerGuild guild = guilds[n];
			// Other guilds are taken from the start of the list, skipping the selected one; with
			// guildSelect 2 and othersCount 2, guilds 0, 1 and 2 get the rank and the rest drop to
			// level 0.
			if (n == guildSelect || othersCount > 0)
			{
				guild.level = level;
				guild.rank = rank;
				if (n != guildSelect)
				{
					othersCount--;
				}
			}
			else
			{
				guild.level = 0;
				guild.rank = 0;
			}
			guild.levelXp = 0;
			guild.nextXp = 1000;			// Arbitrary so we don't get infinite advancement
		}

		// Clear previous items
		PlayerBags bags = PlayerManager.bags;
		// Every slot of every bag is emptied, so gear from an earlier call never piles up.
		for (int bag = 0; bag < PlayerBags.MAX_BAGS; bag++)
		{
			for (int n = 0; n < PlayerBags.BAG_SIZE; n++)
			{
				bags.RemoveItem(bag, n);
			}
		}

		// Add cheat gear
		if (armorSelect != ItemGrp.Id.None)
		{
			// Armor tier simply follows rank.
			int tier = rank;
			for (EquipLocn equipLocn = EquipLocn.HEAD; equipLocn <= EquipLocn.FEET; equipLocn++)
			{
				ItemType.Id part = ItemType.GetPart(armorSelect, equipLocn);
				bags.AddItem(0, new Item(part, tier, rank));
			}
		}
		if (mainHandSelect != ItemType.Id.None)
		{
			// Scales tier linearly with rank using integer division: rank 1 gives tier 1 and rank
			// 5 the maximum; with a maximum of 20 at rank 3, 19 * 2 / 4 + 1 = 10.
			int tier = (GameManager.im.GetMaxTier(mainHandSelect) - 1) * (rank - 1) / 4 + 1;
			bags.AddItem(0, new Item(mainHandSelect, tier, rank));
		}
		if (offHandSelect != ItemType.Id.None)
		{
			int tier = (GameManager.im.GetMaxTier(offHandSelect) - 1) * (rank - 1) / 4 + 1;
			bags.AddItem(0, new Item(offHandSelect, tier, rank));
		}
		PlayerGuild.SetCurrent((GuildInfo.Id)guildSelect + 1);
		PlayerGuild.UpdateStats();
		// The summaries below are read only after both stat refreshes have run.
		PlayerManager.InitStats();

		profSummary.text = "<i><color=#ffff66>Proficiencies:</color></i>" + PlayerGuild.GetProfSummary();
		attribSummary.text = "<i><color=#ffff66>Main attributes:</color></i>" + PlayerGuild.GetAttribSummary();
		combatSummary.text = "<i><color=#ffff66>Combat stats:</color></i>" + PlayerManager.GetCombatSummary();
	}

	public void SetAbilities() 
	{
		Instantiate(abilityMenu);
	}

	public void StartFight(int num)
	{
		CheatFightController.numEnemies = num;
		// ShowSubMenu is handled by CheatMenuController on this object or a parent, which switches
		// to the fight panel; CheatFightController reads numEnemies when it is enabled.
		SendMessageUpwards("ShowSubMenu", (int)CheatMenuController.SubMenu.Fight);
	}
}
