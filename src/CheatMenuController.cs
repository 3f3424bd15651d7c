/*
 * Root of the cheat scene: it shows one panel at a time, plays sounds and music chosen from
 * dropdowns, and offers shortcuts that rewrite saved progress. Start forces the Dev stage type and
 * fills the sound and music dropdowns from the enum values. PlaySound and PlayMusic cast the
 * selected index straight back to the enum, so list order must match the enum values. ShowSubMenu
 * is the single switch point, also reached from child controllers through SendMessageUpwards. It
 * destroys any HUD and player, hides every panel, resets the booth, then builds only what the
 * chosen panel needs. CompleteReset, SkipTutorial and both unlock methods save immediately after
 * changing state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CheatMenuController : MonoBehaviour
{
	/// <summary>
	/// ShowSubMenu receives these values as ints; None stands for the main menu.
	/// </summary>
	public enum SubMenu { None, Color, Damage, Fight, Weapon, Photo };

	public GameObject mainMenu;
	public GameObject colorMenu;
	public GameObject damageMenu;
	public GameObject fightMenu;
	public GameObject weaponMenu;
	public GameObject photoMenu;
	public GameObject closeBtn;

	public GameObject boothRig;
	public Transform booth;
	public Dropdown soundSelect;
	public Dropdown musicSelect;
	public Text infoText;
	public HudController hudPrefab;

	private bool clearMusic = true;
	private HudController hud;

	void Start() 
	{
		UIUtils.AdjustThreshold();

		// Ensure original Dev prefabs are used
		GameManager.stageType = GameManager.StageType.Dev;

		List<string> data = new List<string>();
		foreach (SoundManager.Sound sound in System.Enum.GetValues(typeof(SoundManager.Sound)))
		{
			data.Add(FormatNum.CamelSpace(sound.ToString()));
		}
		soundSelect.ClearOptions();
		soundSelect.AddOptions(data);

		// The same list is reused for music, so it is emptied once the sound options have been
		// added.
		data.Clear();
		foreach (SoundManager.Music music in System.Enum.GetValues(typeof(SoundManager.Music)))
		{
			data.Add(FormatNum.CamelSpace(music.ToString()));
		}
		musicSelect.ClearOptions();
		musicSelect.AddOptions(data);

		infoText.text = "Play time is " + FormatNum.FormatSecs(GameManager.CurrPlayTime(0), 0);
	}

	void Update()
	{
		// Clear music the 1st Update call after wake
		// Do it this way because AudioSource gameobjects appear to get disabled to
		// optimize performance and thus can't be found in Awake() or OnEnable()
		if (clearMusic)
		{
			clearMusic = false;
			GameManager.sm.SelectMusic(SoundManager.Music.None);
		}
	}

	public void CompleteReset()
	{
		GameManager.Reset();
		// Saving straight after the reset makes the cleared state persist.
		GameManager.SaveNow();
	}

	public void SkipTutorial()
	{
		TutorialSystem.SetAllDone(true);
		GameManager.SaveNow();
	}

	public void CompleteUnlock()
	{
		// Make all guilds Level 120, rank 5
		PlayerGuild[] guilds = PlayerGuild.allGuilds;
		for (int n = 0; n < guilds.Length; n++)
		{
			// Level 120 at rank 5 matches the (rank - 1) * 30 level rule used by the damage test.
			guilds[n].level = 120;
			guilds[n].levelXp = 0;
			guilds[n].rank = 5;
		}
		PlayerGuild.UpdateStats();

		PlayerManager.coins = 99999999;
		PlayerManager.gems = 999999;
		PlayerGuild.guildPoints = 999999;
		for (int n = 0; n < PlayerManager.shards.Length; n++)
		{
			PlayerManager.shards[n] = 99999;
		}
		PlayerManager.keys = 99;
		PlayerManager.tickets = 99;
		PlayerManager.labyrinthTime = 0;
		PlayerManager.royalDragonsTime = 0;
		PlayerManager.dust = 999999;

		for (int n = 0; n < ShopManager.stockTime.Length; n++)
		{
			ShopManager.stockTime[n] = 0;
		}

		// Campaign bests are set to the last stage and that stage's final wave.
		int campMax = CampSelController.MaxStage();
		int waveMax = CampSelController.MaxWave(campMax);
		AchManager.bestCampStage = campMax;
		AchManager.bestCampWave = waveMax;
		AchManager.bestTowerFloor = 100;
		AchManager.SetAllTrophies(true);

		RoyalDragonController.hatched = 16;
		RoyalDragonController.UpdateRoyalBuffs();

		TutorialSystem.SetAllDone(true);

		GameManager.SaveNow();
	}

	public void DemoUnlock()
	{
		// Make all guilds Level 90-99, rank 4
		PlayerGuild[] guilds = PlayerGuild.allGuilds;
		for (int n = 0; n < guilds.Length; n++)
		{
			// Random.Range with int arguments excludes the upper bound, so levels fall between 90
			// and 99.
			guilds[n].level = Random.Range(90, 100);
			guilds[n].levelXp = 0;
			guilds[n].rank = 4;
		}
		PlayerGuild.SetCurrent(GuildInfo.Id.Warrior);
		PlayerGuild.UpdateStats();

		// The same exclusive upper bound gives coins from 10,000,000 to 99,999,999.
		PlayerManager.coins = Random.Range(10000000, 100000000);
		PlayerManager.gems = Random.Range(10000, 100000);
		PlayerGuild.guildPoints = Random.Range(10000, 100000);
		for (int n = 0; n < PlayerManager.shards.Length; n++)
		{
			PlayerManager.shards[n] = Random.Range(1000, 10000);
		}
		PlayerManager.keys = Random.Range(10, 30);
		PlayerManager.tickets = Random.Range(10, 30);
		PlayerManager.labyrinthTime = 0;
		PlayerManager.royalDragonsTime = 0;
		PlayerManager.dust = Random.Range(10000, 100000);

		for (int n = 0; n < ShopManager.stockTime.Length; n++)
		{
			ShopManager.stockTime[n] = 0;
		}

		int campMax = CampSelController.MaxStage();
		int waveMax = CampSelController.MaxWave(campMax);
		AchManager.bestCampStage = campMax;
		AchManager.bestCampWave = waveMax;
		AchManager.bestTowerFloor = 100;
		AchManager.SetAllTrophies(true);

		RoyalDragonController.hatched = 8;
		RoyalDragonController.UpdateRoyalBuffs();

		TutorialSystem.SetAllDone(true);

		PlayerBags bags = PlayerManager.bags;
		// Only slots 0-29 of bags 0 and 1 are emptied before the fixed demo kit is added: six
		// items go to bag 0 and twenty-six to bag 1.
		for (int n = 0; n < 30; n++)
		{
			bags.RemoveItem(0, n);
			bags.RemoveItem(1, n);
		}

		bags.AddItem(0, new Item(ItemType.Id.Plate2Head, 2, 3));
		bags.AddItem(0, new Item(ItemType.Id.Plate2Torso, 2, 3));
		bags.AddItem(0, new Item(ItemType.Id.Plate2Gloves, 2, 3));
		bags.AddItem(0, new Item(ItemType.Id.Plate2Legs, 2, 3));
		bags.AddItem(0, new Item(ItemType.Id.Plate2Feet, 2, 3));
		bags.AddItem(0, new Item(ItemType.Id.Sword2H, 16, 3));

		bags.AddItem(1, new Item(ItemType.Id.Plate2Head, 5, 3));
		bags.AddItem(1, new Item(ItemType.Id.Plate2Torso, 5, 3));
		bags.AddItem(1, new Item(ItemType.Id.Plate2Gloves, 5, 3));
		bags.AddItem(1, new Item(ItemType.Id.Plate2Legs, 5, 3));
		bags.AddItem(1, new Item(ItemType.Id.Plate2Feet, 5, 3));
		bags.AddItem(1, new Item(ItemType.Id.Mace2H, 12, 3));
		bags.AddItem(1, new Item(ItemType.Id.Plate1Head, 5, 3));
		bags.AddItem(1, new Item(ItemType.Id.Plate1Torso, 5, 3));
		bags.AddItem(1, new Item(ItemType.Id.Plate1Gloves, 5, 3));
		bags.AddItem(1, new Item(ItemType.Id.Plate1Legs, 5, 3));
		bags.AddItem(1, new Item(ItemType.Id.Plate1Feet, 5, 3));
		bags.AddItem(1, new Item(ItemType.Id.Axe, 3, 3));
		bags.AddItem(1, new Item(ItemType.Id.Leather2Head, 3, 3));
		bags.AddItem(1, new Item(ItemType.Id.Leather2Torso, 3, 3));
		bags.AddItem(1, new Item(ItemType.Id.Leather2Gloves, 3, 3));
		bags.AddItem(1, new Item(ItemType.Id.Leather2Legs, 3, 3));
		bags.AddItem(1, new Item(ItemType.Id.Leather2Feet, 3, 3));
		bags.AddItem(1, new Item(ItemType.Id.Staff, 14, 3));
		bags.AddItem(1, new Item(ItemType.Id.Cloth2Head, 4, 3));
		bags.AddItem(1, new Item(ItemType.Id.Cloth2Torso, 4, 3));
		bags.AddItem(1, new Item(ItemType.Id.Cloth2Gloves, 4, 3));
		bags.AddItem(1, new Item(ItemType.Id.Cloth2Legs, 4, 3));
		bags.AddItem(1, new Item(ItemType.Id.Cloth2Feet, 4, 3));
		bags.AddItem(1, new Item(ItemType.Id.Staff, 15, 3));
		bags.AddItem(1, new Item(ItemType.Id.Staff, 21, 3));
		bags.AddItem(1, new Item(ItemType.Id.Staff, 22, 3));

		GameManager.SaveNow();
	}

	public void PlaySound()
	{
		GameManager.sm.PlaySound((SoundManager.Sound)soundSelect.value);
	}

	public void PlayMusic()
	{
		GameManager.sm.SelectMusic((SoundManager.Music)musicSelect.value);
	}

	public void ShowSubMenu(int menuNum)
	{
		// Shut down any existing PlayerController and associated PlayerManager (weapons etc)
		if (hud != null)
		{
			// The HUD exists only while the fight panel is shown.
			Destroy(hud.gameObject);
		}
		if (PlayerManager.current != null)
		{
			Destroy(PlayerManager.current.gameObject);
			// Unity defers Destroy to the end of the frame, so the reference is cleared now; the
			// Color and Photo cases read PlayerManager.current straight after calling SpawnPlayer.
			PlayerManager.current = null;
		}

		mainMenu.SetActive(false);
		boothRig.SetActive(false);
		colorMenu.SetActive(false);
		damageMenu.SetActive(false);
		fightMenu.SetActive(false);
		weaponMenu.SetActive(false);
		photoMenu.SetActive(false);
		// Every switch turns the booth back to 180 degrees, undoing any yaw applied by
		// CheatColorController.Update.
		booth.localRotation = Quaternion.Euler(0, 180, 0);

		// The close button is hidden only while the fight panel is shown.
		closeBtn.SetActive(menuNum != (int)SubMenu.Fight);
		Time.timeScale = 1;		// Ensure combat isn't frozen

		switch (menuNum)
		{
		case (int)SubMenu.None:
			mainMenu.SetActive(true);
			break;
		case (int)SubMenu.Color:
			GameManager.pm.SpawnPlayer(Vector3.zero, Quaternion.identity);
			// Passing false places the player at the booth origin, so it turns with the booth.
			PlayerManager.current.transform.SetParent(booth, false);
			boothRig.SetActive(true);
			colorMenu.SetActive(true);
			break;
		case (int)SubMenu.Damage:
			damageMenu.SetActive(true);
			break;
		case (int)SubMenu.Fight:
			fightMenu.SetActive(true);
			// This HUD is destroyed at the start of the next ShowSubMenu call.
			hud = Instantiate<HudController>(hudPrefab);
			break;
		case (int)SubMenu.Weapon:
			weaponMenu.SetActive(true);
			break;
		case (int)SubMenu.Photo:
			GameManager.pm.SpawnPlayer(Vector3.zero, Quaternion.identity);
			PlayerManager.current.transform.SetParent(booth, false);
			boothRig.SetActive(true);
			photoMenu.SetActive(true);
			break;
		}
	}

	public void ExitCheat()
	{
		// From the main menu this leaves for the town scene; from any sub-menu it returns to the
		// main menu.
		if (mainMenu.activeSelf)
		{
			GameManager.LoadScene("MainTown", true);
		}
		else
		{
			ShowSubMenu((int)SubMenu.None);
		}
	}
}
