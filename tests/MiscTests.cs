/*
 * Drives the game through Play and Host to check the idle gold mine, sound and music, the
 * developer menus and the photo booth, reading static game state and the text that Host.Show
 * prints for the screen. The two Misc helpers start each test from a new game: one walks into the
 * mine through the town's own button, the other loads the Cheat scene directly and returns its
 * controller. Because the game's state is static and the tests run one at a time, a later test
 * sees what an earlier one left unless a new boot replaces it, so some tests put back what they
 * change.
 */
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The idle mine, sound and music, the developer (cheat) menus and the photo booth.
static class Misc {
	// A new game whose campaign reached wave 6 walks into the gold mine from the town.
	public static void EnterMine() {
		Play.NewGameInTown();
		// Set after the town has loaded and before the click, so the mine is reached through the
		// town's button rather than by loading the scene by name; the #6 picks the seventh clone
		// of buttonPrefab.
		AchManager.bestCampWave = 6;
		Play.Do("click Canvas/controlButtons/buttonPrefab(Clone)#6");
		// Gives the scene change time to finish before the active scene's name is read.
		Play.Do("wait 2");
		Assert.Equal("IdleMine", SceneManager.GetActiveScene().name);
	}

	// The developer scene, opened as the editor opens it, after a new game.
	public static CheatMenuController EnterCheat() {
		Play.NewGameInTown();
		// Loaded by name rather than through the game's own scene change; the ten frames let the
		// scene's objects start before the canvas and its controller are looked up.
		SceneManager.LoadScene("Cheat");
		Host.Frames(10);
		return Host.Find("Cheat Canvas").GetComponent<CheatMenuController>();
	}
}

public class MineTests {
	[Fact]
	public void OpensTheMineGathersAndCollectsWhatTheMinersEarnedWhileAway() {
		Misc.EnterMine();
		IdleMineController.levels[(int)IdleMineController.Upgradables.Pickaxe] = 3;	// 25 damage: the first blockage's health
		// Opening Blockage0 is what brings the miners: the blockage goes inactive, and each of the
		// six miners appears as a child of _Followers, so the zone count and the follower count
		// must agree.
		Play.Do("click Map/Blockages/Blockage0");
		Play.Do("wait 6");	// the pickaxe's motion, played by the player's animator
		Assert.False(Host.Find("Map/Blockages/Blockage0").activeSelf);
		Assert.Equal(6, MineZoneController.GetNumMiners());
		Assert.Equal(6, Host.Find("_Followers").transform.childCount);

		// The miners mine at their rocks, not at the player's target: one tap fells a level 1 tree for 3 wood.
		Play.Do("click Map/Trees/Tree1_0");
		Play.Do("wait 8");
		Assert.Equal(3, (int)IdleMineController.wood);
		// At or below zero rather than exactly zero, since the last hit may take the tree past
		// zero.
		Assert.True(Host.Find("Map/Trees/Tree1_0").GetComponent<SwitchController>().health <= 0);
		Play.Do("wait 40");	// the miners walk from the mine's entrance to their rocks
		// Every miner's target must be a rock within 2 units, so none of them is still walking or
		// has taken the tree as its target.
		foreach (FollowerController miner in StageTests.All<FollowerController>()) {
			Assert.StartsWith("Rock", miner.GetTarget().name);
			Assert.InRange((miner.GetTarget().transform.position - miner.transform.position).magnitude, 0f, 2f);
		}
		// The label shows the wood count truncated to an int, the same value the test computes.
		Assert.Contains("MenuCanvas/woodText/Text: " + (int)IdleMineController.wood, Host.Show());

		// Moving the last check back makes the next check count the gap as time away, so a day's
		// earnings are credited within the following seconds.
		IdleMineController.lastCheckTime = UnixTime.CurrentTimeSecs() - 86400;	// a day away
		Play.Do("wait 6");
		// A day's mining would pass the cart's limit, so the count stops at 5000 instead of
		// growing with the time away.
		Assert.Equal(5000, IdleMineController.collected[0]);	// the level 1 cart's limit
		Play.Do("click Map/MineCarts/Cart0");
		Play.Do("wait 4");
		string report = Host.Show();
		Assert.Contains("report/reportTemplate(Clone): Collected 5000 / 5000 gold coins", report);
		Assert.Contains("report/actionButton/actionText: Collect", report);
		// ActionReport is the report's button, which here reads Collect: it moves the cart's gold
		// into coins, empties the cart and closes the report.
		Play.Do("send MenuCanvas ActionReport");
		Assert.Equal(5000L, (long)PlayerManager.coins);
		Assert.Equal(0, IdleMineController.collected[0]);
		Assert.False(Host.Find("MenuCanvas/report").activeSelf);

		// a new game opens none of the zones opened in the last one
		Misc.EnterMine();
		// EnterMine boots with a new prefs folder, and the count starting at zero shows that
		// opened zones do not carry over from the last game.
		Assert.Equal(0, MineZoneController.GetNumMiners());
	}

	// A second blockage opened while the first one's miners are still coming gives each rock one miner.
	[Fact]
	public void BlockagesOpenedTogetherGiveOneMinerARock() {
		Misc.EnterMine();
		// A level 10 pickaxe brings each blockage down fast; the loop waits at most 600 frames for
		// each one to go inactive, so the second opens while the first one's miners are still on
		// their way.
		IdleMineController.levels[(int)IdleMineController.Upgradables.Pickaxe] = 10;
		foreach (string blockage in new[] { "Map/Blockages/Blockage0", "Map/Blockages/Blockage1" }) {
			Play.Do("click " + blockage);
			for (int i = 0; i < 600 && Host.Find(blockage).activeSelf; i++) Host.Frames(1);
		}
		Play.Do("wait 10");
		// Two blockages give 8 miners in all, and the follower count matching them shows that no
		// rock was given a second miner.
		Assert.Equal(8, MineZoneController.GetNumMiners());
		Assert.Equal(8, Host.Find("_Followers").transform.childCount);
	}

	[Fact]
	public void FedMinersMineTwiceAsMuchAndEatTheFood() {
		Misc.EnterMine();
		IdleMineController.levels[(int)IdleMineController.Upgradables.Pickaxe] = 3;
		Play.Do("click Map/Blockages/Blockage0");
		Play.Do("wait 4");
		// Food is set after the zone has opened, so only the hour away is fed.
		IdleMineController.food = 10;
		IdleMineController.lastCheckTime = UnixTime.CurrentTimeSecs() - 3600;
		Play.Do("wait 6");
		// The range allows for the seconds that pass between setting lastCheckTime and the check
		// that reads it.
		Assert.InRange(IdleMineController.collected[0], 1199, 1204);	// twice the unfed rate
		Assert.Equal(4, (int)IdleMineController.food);	// 6 miners ate one food each in the hour
	}

	[Fact]
	public void UpgradesAndResearchArePaidAndRefusedWithoutTheCostOrLevel() {
		Misc.EnterMine();
		Play.Do("click Map/Trees/Tree3_0");
		Play.Do("wait 1");
		Assert.Contains("You need a level 3 hatchet", Host.Show());
		// Dismisses the message box, so the next click reaches the map.
		Play.Do("send Canvas/msgBoxPrefab(Clone) ButtonPressed 2");

		// 150 coins and 50 wood: the wood falls short of the hatchet's 100, as the (50 / 100)
		// shown next confirms.
		PlayerManager.coins = 150;
		IdleMineController.wood = 50;
		Play.Do("click Map/WoodStore");
		Play.Do("wait 4");
		Assert.Contains("report/title: Tool & Store Upgrades", Host.Show());
		Play.Do("send \"MenuCanvas/report/upgradeTemplate(Clone)#0/Upgrade(Clone)#0\" Clicked");	// the hatchet
		Assert.Contains("(50 / 100)", Host.Show());
		Play.Do("send MenuCanvas ActionReport");	// "Close": nothing bought
		Assert.Equal(1, IdleMineController.levels[(int)IdleMineController.Upgradables.Hatchet]);
		// A refused upgrade spends nothing.
		Assert.Equal(150L, (long)PlayerManager.coins);

		// With 1000 wood the upgrade goes through and takes 100 wood and 100 coins: wood 1000 to
		// 900, coins 150 to 50.
		IdleMineController.wood = 1000;
		Play.Do("send \"MenuCanvas/report/upgradeTemplate(Clone)#0/Upgrade(Clone)#0\" Clicked");
		Assert.Contains("report/actionButton/actionText: Upgrade", Host.Show());
		Play.Do("send MenuCanvas ActionReport");
		Assert.Equal(2, IdleMineController.levels[(int)IdleMineController.Upgradables.Hatchet]);
		Assert.Equal(900, (int)IdleMineController.wood);
		Assert.Equal(50L, (long)PlayerManager.coins);
		Assert.Contains("report/title: Tool & Store Upgrades", Host.Show());	// back to the list

		Play.Do("send MenuCanvas ShowResearch");
		Play.Do("send \"MenuCanvas/report/upgradeTemplate(Clone)#0/Upgrade\" Clicked");	// gold: 100 coins
		Play.Do("send MenuCanvas ActionReport");
		// Gold research starts at 1; with 50 coins against a cost of 100 the purchase is refused,
		// and with exactly 100 it goes through to 2 and leaves 0 coins.
		Assert.Equal(1, IdleMineController.research[0]);
		PlayerManager.coins = 100;
		Play.Do("send \"MenuCanvas/report/upgradeTemplate(Clone)#0/Upgrade\" Clicked");
		Play.Do("send MenuCanvas ActionReport");
		Assert.Equal(2, IdleMineController.research[0]);
		Assert.Equal(0L, (long)PlayerManager.coins);
	}
}

public class SoundTests {
	[Fact]
	public void MusicFollowsTheSceneAndSoundsPlay() {
		Misc.EnterMine();
		SoundManager sm = GameManager.sm;
		// musicClips is indexed by the Music value minus one.
		Assert.Same(sm.musicClips[(int)SoundManager.Music.GoldMine - 1], sm.musicSource.clip);
		Assert.True(sm.musicSource.isPlaying);

		// With the source stopped first, isPlaying can only turn true if tapping the tree played a
		// sound.
		sm.soundSource.Stop();
		Play.Do("click Map/Trees/Tree1_0");
		Play.Do("wait 3");
		Assert.True(sm.soundSource.isPlaying);

		// CheckExit comes before ExitScene, as it does when the player leaves the scene.
		Play.Do("send Canvas CheckExit");
		Play.Do("send Canvas ExitScene");
		Play.Do("wait 3");
		Assert.Equal("MainTown", SceneManager.GetActiveScene().name);
		Assert.Same(sm.musicClips[(int)SoundManager.Music.Town - 1], sm.musicSource.clip);
	}

	[Fact]
	public void VolumesGoToTheMixerAndAreKeptForTheNextRun() {
		Play.Boot();
		Play.Do("send GameManager/soundManager(Clone) SetSoundVolume 0.25");
		Play.Do("send GameManager/soundManager(Clone) SetMusicVolume 0.05");
		float db;
		Assert.True(GameManager.sm.mixer.GetFloat("SoundVolume", out db));
		// Compared to three decimal places, since the mixer holds the level as a float in
		// decibels.
		Assert.Equal(-30f, db, 3);
		GameManager.sm.mixer.GetFloat("MusicVolume", out db);
		Assert.Equal(-200f, db);	// muted below 7%
		CultureInfo culture = CultureInfo.CurrentCulture;
		// The options are written with a comma as the decimal mark and read back after the boot
		// under the test's own culture, so the stored volume must read the same under both.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");	// a device whose decimal mark is a comma
		GameManager.SaveOptions();

		// The static volumes and the mixer are overwritten, so the checks after the boot can only
		// pass if the saved options were loaded.
		SoundManager.soundVolume = SoundManager.musicVolume = 0.75f;
		GameManager.sm.mixer.SetFloat("SoundVolume", 0f);
		Host.Boot();	// same prefs folder
		// Put back after the boot has read the options, so later tests run under the usual
		// culture.
		CultureInfo.CurrentCulture = culture;
		Assert.Equal(0.25f, SoundManager.soundVolume);
		GameManager.sm.mixer.GetFloat("SoundVolume", out db);
		Assert.Equal(-30f, db, 3);
	}
}

public class CheatTests {
	[Fact]
	public void MainMenuUnlocksResetsAndPlaysSounds() {
		CheatMenuController menu = Misc.EnterCheat();
		// Entering the Cheat scene leaves the music source with no clip.
		Assert.Null(GameManager.sm.musicSource.clip);	// music cleared

		Play.Do("send \"Cheat Canvas\" CompleteUnlock");
		Assert.Equal(99999999L, (long)PlayerManager.coins);
		Assert.Equal(CampSelController.MaxStage(), (int)AchManager.bestCampStage);
		Assert.All(PlayerGuild.allGuilds, g => Assert.Equal(120, (int)g.level));

		Play.Do("send \"Cheat Canvas\" DemoUnlock");
		// DemoUnlock sets coins somewhere between ten million and the full unlock's 99999999 and
		// puts an item in bag 1, slot 0.
		Assert.InRange((long)PlayerManager.coins, 10000000L, 99999999L);
		Assert.NotNull(PlayerManager.bags.BagItem(1, 0));

		// PlaySound and PlayMusic play whatever their dropdowns hold, so the values are set first.
		menu.soundSelect.value = (int)SoundManager.Sound.Coins;
		GameManager.sm.soundSource.Stop();
		Play.Do("send \"Cheat Canvas\" PlaySound");
		Assert.True(GameManager.sm.soundSource.isPlaying);
		menu.musicSelect.value = (int)SoundManager.Music.Lava;
		Play.Do("send \"Cheat Canvas\" PlayMusic");
		Assert.Same(GameManager.sm.musicClips[(int)SoundManager.Music.Lava - 1], GameManager.sm.musicSource.clip);

		// CompleteReset brings back a new game's state: no coins and no stage reached.
		Play.Do("send \"Cheat Canvas\" CompleteReset");
		Assert.Equal(0L, (long)PlayerManager.coins);
		Assert.Equal(0, (int)AchManager.bestCampStage);

		Play.Do("send \"Cheat Canvas\" ExitCheat");
		Play.Do("wait 2");
		Assert.Equal("MainTown", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void DamageTestSetsRanksAndTheFightMeasuresDps() {
		Misc.EnterCheat();
		// Sub-menu 2 is the damage menu.
		Play.Do("send \"Cheat Canvas\" ShowSubMenu 2");
		CheatDamageController dmg = Host.Find("Cheat Canvas/damageMenu").GetComponent<CheatDamageController>();
		dmg.mainHandDropdown.value = 6;	// Sword2H
		dmg.armorDropdown.value = 6;	// Plate2
		// Rank 3 sets the guild level to 60 and equips the chosen main hand along with the
		// armour's whole set; the chosen rank's button, at index 2, turns off.
		Play.Do("send \"Cheat Canvas/damageMenu\" SetRank 3");
		Assert.Equal(60, (int)PlayerGuild.current.level);
		Assert.False(dmg.rankButtons[2].interactable);
		Assert.Equal(ItemType.Id.Sword2H, PlayerManager.bags.EquippedItem(EquipLocn.MAIN_HAND).typeId);
		Assert.Equal(ItemType.Id.Plate2Feet, PlayerManager.bags.EquippedItem(EquipLocn.FEET).typeId);	// the whole set
		Assert.Contains("Combat stats:", Host.Show());

		// The fight hides the damage menu until the player leaves it.
		Play.Do("send \"Cheat Canvas/damageMenu\" StartFight 2");
		Assert.False(Host.Find("Cheat Canvas/damageMenu").activeSelf);
		Play.Do("click Pigs/pigPrefab(Clone)#0");
		Play.Do("wait 8");
		string screen = Host.Show();
		Assert.Contains("fightMenu/dpsReport/Text: DPS:", screen);
		// Some line reads DPS, and no line reads DPS: 0, so the fight measured damage.
		Assert.DoesNotContain("DPS: 0\n", screen);

		Play.Do("send hudPrefab(Clone) ExitScene");	// leaving the fight shows the damage menu again
		Play.Do("wait 3");
		Assert.True(Host.Find("Cheat Canvas/damageMenu").activeSelf);
		Assert.Null(Host.Find("Pigs/pigPrefab(Clone)"));
	}

	[Fact]
	public void ColourSlidersRecolourTheArmour() {
		Misc.EnterCheat();
		Play.Do("send \"Cheat Canvas\" ShowSubMenu 1");
		Play.Do("wait 1");
		CheatColorController col = Host.Find("Cheat Canvas/colorMenu").GetComponent<CheatColorController>();
		// colors is the skin's own array, so the sliders' changes show up in it; the clone keeps
		// the starting values to copy back.
		Color[] colors = ArmorSkin.GetArmorSkin(ItemType.Id.Cloth1Torso).colors, saved = (Color[])colors.Clone();
		try {
			// The slider opens at the skin's current red.
			Assert.Equal(colors[0].r, col.colorSliders[0].value);
			col.colorSliders[0].value = 0.5f;
			Play.Do("send \"Cheat Canvas/colorMenu\" SetColorText 0");
			Play.Do("wait 0.5");
			Assert.Equal("0.50", col.colorText[0].text);
			// The change is read from the head's skin, not the torso's, so a single slider reaches
			// more than one piece of the set.
			Assert.Equal(0.5f, ArmorSkin.GetArmorSkin(ItemType.Id.Cloth1Head).colors[0].r);
			Assert.True(Host.Find("Cheat Canvas/colorMenu/slotParent/slotPrefab(Clone)#9").activeSelf);	// the feet shown too
		} finally {
			saved.CopyTo(colors, 0);	// the skins' colour tables are static
		}
	}
}

public class PhotoTests {
	[Fact]
	public void TheBoothTakesPicturesOfThePlayerInEachHelmet() {
		Misc.EnterCheat();
		string dir = Path.Combine(Directory.GetCurrentDirectory(), "Photos");
		// Earlier photos are removed, so the count of 18 files covers only this run's shots.
		if (Directory.Exists(dir)) Directory.Delete(dir, true);
		Play.Do("send \"Cheat Canvas\" ShowSubMenu 5");
		// Gives the booth time to take all its shots.
		Play.Do("wait 20");
		// The booth holds the player under photoMenu while it takes the pictures.
		Assert.Same(Host.Find("Booth/photoMenu").transform, PlayerManager.current.transform.parent);
		foreach (string shot in new[] { "Cloth1Head1", "Cloth1Head2", "Plate2Head2", "Special1Head2" })
			Assert.True(File.Exists(Path.Combine(dir, shot + ".png")), shot);
		Assert.Equal(18, Directory.GetFiles(dir).Length);
	}
}
