/*
 * Checks saving, cloud sync, purchases, leaderboards and adverts through the PlayFab client calls
 * and StandInStore, using the same calls the game makes. Each test boots through Play with new
 * prefs and server folders; Host.Boot alone acts as a later run on the same folders, and
 * sameServer acts as a second device on the same server. ServerData reads the signed-in player's
 * stored data and waits so the answer has arrived, and Field reads or sets static fields by
 * reflection to reach state the game keeps private.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Xunit;

// Saves, cloud sync, purchases, leaderboards and adverts.
public class ServicesTests {
	// What the server stand-in holds for the signed-in player.
	static Dictionary<string, string> ServerData() {
		var data = new Dictionary<string, string>();
		// The callback fills data only when the answer arrives; with no error callback, a failed
		// call leaves data empty.
		PlayFabClientAPI.GetUserData(new GetUserDataRequest(), r => { foreach (var kv in r.Data) data[kv.Key] = kv.Value.Value; }, null);
		Play.Do("wait 0.2");
		return data;
	}

	/// <summary>
	/// Finds a static field of any visibility; a null value means read only, so this cannot set a
	/// field to null, which is why the AdManager id is cleared directly at the end of its test.
	/// </summary>
	static object Field(Type t, string name, object set = null) {
		FieldInfo f = t.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
		if (set != null) f.SetValue(null, set);
		return f.GetValue(null);
	}

	[Fact]
	public void SaveNowPacksTenSectionsAndLoadReadsThemBack() {
		Play.NewGameInTown();
		// Each value is distinct, so each one can be told apart after the reload.
		PlayerManager.coins = 1234; PlayerManager.gems = 56; PlayerGuild.guildPoints = 789; AchManager.bestCampWave = 4;
		// The plate torso is placed in bag row 0 and UpdateTotals is called so totalEquip counts
		// it; the health bonus taken from it is checked again after the load.
		PlayerManager.bags.items[0, (int)EquipLocn.TORSO] = new Item(ItemType.Id.Plate2Torso, 10, 3);
		PlayerManager.bags.UpdateTotals();
		int health = PlayerManager.bags.totalEquip.plusHealth;
		GameManager.SaveNow();
		// The stored string unpacks to sections separated by newlines.
		string[] saved = GameManager.packer.Unpack(PlayerPrefs.GetString(GameManager.storeDataKey)).Split('\n');
		Assert.Equal(10, saved.Length);

		// A new run from the same prefs folder loads slot 1 with the same state.
		Host.Boot();
		Play.Do("send LoadGameCanvas/loadBtns[0]/LoadGameBtn LoadGame");
		Play.Do("wait 1");
		Assert.Equal(1234L, (long)PlayerManager.coins);
		Assert.Equal(789L, (long)PlayerGuild.guildPoints);
		Assert.Equal(4, (int)AchManager.bestCampWave);
		Assert.Equal(health, PlayerManager.bags.totalEquip.plusHealth);	// the loaded gear counts
		Assert.Contains("Canvas/gemsText/Text: 56", Host.Show());
		GameManager.SaveNow();
		string[] again = GameManager.packer.Unpack(PlayerPrefs.GetString(GameManager.storeDataKey)).Split('\n');
		// Everything after the first section must match, so loading and then saving again keeps
		// the state.
		Assert.Equal(saved[1..], again[1..]);

		// A save that fails to unpack leaves the reset state.
		PlayerPrefs.SetString(GameManager.storeDataKey, "not a packed save, but long enough");
		// The string cannot be unpacked, so Load leaves the coins at the reset value of 0.
		GameManager.Load();
		Assert.Equal(0L, (long)PlayerManager.coins);
	}

	[Fact]
	public void AutoSaverWritesAtTheEarliestDeadline() {
		Play.NewGameInTown();
		PlayerManager.coins = 42;
		// Of the two requests the earlier deadline wins: the save lands after about 2 seconds, not
		// 30, and autoSaveTime returns to 0 once it is written.
		GameManager.SaveSoon(2f);
		GameManager.SaveSoon(30f);
		Assert.False(PlayerPrefs.HasKey(GameManager.storeDataKey));
		Play.Do("wait 3.5");
		Assert.True(PlayerPrefs.HasKey(GameManager.storeDataKey));
		Assert.Equal(0f, GameManager.autoSaveTime);
		// Section index 2 carries the coin count.
		Assert.Contains("42", GameManager.packer.Unpack(PlayerPrefs.GetString(GameManager.storeDataKey)).Split('\n')[2]);
	}

	[Fact]
	public void OptionsAreKeptAcrossRuns() {
		// MiniCamSize is kept so it can be put back at the end of the test.
		int zoom = CameraRig.MiniCamSize;
		Play.Boot();
		GameManager.confirmations[(int)GameManager.ConfirmOption.SellItem] = false;
		CameraRig.MiniCamSize = 30;	// the volumes: SoundTests
		GameManager.SaveOptions();
		// Changed after saving, so the checks after the boot show only what was loaded.
		GameManager.confirmations[(int)GameManager.ConfirmOption.SellItem] = true;
		CameraRig.MiniCamSize = 10;
		Host.Boot();
		Assert.False(GameManager.confirmations[(int)GameManager.ConfirmOption.SellItem]);
		// An option that was left alone keeps its default after the boot.
		Assert.True(GameManager.confirmations[(int)GameManager.ConfirmOption.BuyItem]);
		Assert.Equal(30, CameraRig.MiniCamSize);
		CameraRig.MiniCamSize = zoom;
	}

	[Fact]
	public void LoadScreenConnectsSavesAndDeletesInTheCloud() {
		Play.Boot();
		// The boot signs in on its own, with no player action.
		Assert.True(PlayFabClientAPI.IsClientLoggedIn());
		string id = CloudManager.GetPlayFabId();
		Assert.NotNull(id);
		Assert.False(Host.Find("LoadGameCanvas/syncIcon").activeSelf);
		Assert.True(Host.Find("LoadGameCanvas/trashIcon").activeSelf);

		// Facebook never logs in: the device account is kept and synced again.
		Play.Do("send LoadGameCanvas ToggleFacebook");
		Play.Do("wait 1");
		Assert.False(CloudManager.UsingFacebook());
		Assert.Equal(id, CloudManager.GetPlayFabId());
		Assert.False(Host.Find("LoadGameCanvas/syncIcon").activeSelf);
		Assert.Contains("LoadGameCanvas/facebookText/Text: Save your progress", Host.Show());

		Play.Do("send LoadGameCanvas/loadBtns[0]/LoadGameBtn LoadGame");
		Play.Do("wait 1");
		PlayerManager.coins = 321;
		GameManager.SaveNow();
		Dictionary<string, string> cloud = ServerData();
		// L is stored as it is, while S holds the unpacked save with each newline written as "||".
		Assert.Equal(PlayerPrefs.GetString("L"), cloud["L"]);
		Assert.Equal(GameManager.packer.Unpack(PlayerPrefs.GetString("S")).Replace("\n", "||"), cloud["S"]);

		Play.Do("send Canvas ExitTown");
		Play.Do("wait 2");
		// Trashing the slot removes both keys from the server.
		Play.Do("send LoadGameCanvas/loadBtns[0]/LoadGameBtn TrashGame");
		cloud = ServerData();
		Assert.False(cloud.ContainsKey("S") || cloud.ContainsKey("L"));
	}

	[Fact]
	public void NewerCloudSaveReloadsTheTown() {
		Play.NewGameInTown();
		PlayerManager.coins = 777;
		GameManager.SaveNow();
		Dictionary<string, string> other = ServerData();
		string[] label = other["L"].Split(',');
		// Field 3 of the label is raised by 100 so the cloud copy compares as newer than the local
		// save made next.
		label[3] = (long.Parse(label[3]) + 100).ToString();
		PlayerManager.coins = 5;
		// The local save holds 5 coins and is older than the cloud copy, which holds 777.
		GameManager.SaveNow();
		// Another device saved later under this account.
		PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = new Dictionary<string, string> {
			{ "S", other["S"] }, { "L", string.Join(",", label) } } }, null, null);
		Play.Do("wait 0.2");

		// With the credentials dropped, CloudConnect signs in again and compares the local save
		// with the cloud copy.
		PlayFabClientAPI.ForgetAllCredentials();
		Assert.True(CloudManager.CloudConnect(false));
		Play.Do("wait 0.5");
		// The newer cloud copy replaces the 5 coins before the player answers the message box.
		Assert.Equal(777L, (long)PlayerManager.coins);
		Assert.Contains("Canvas/msgBoxPrefab(Clone)/titleText/Text: Progress Changed", Host.Show());
		Play.Do("send Canvas/msgBoxPrefab(Clone) ButtonPressed 2");
		Play.Do("wait 1");
		Assert.Equal("MainTown", SceneManager.GetActiveScene().name);
		Assert.Contains("Canvas/coinsText/Text: 777", Host.Show());

		// On the load screen a newer copy is only taken into the slots.
		label[2] = "7";
		label[3] = (long.Parse(label[3]) + 100).ToString();
		PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = new Dictionary<string, string> { { "L", string.Join(",", label) } } }, null, null);
		Play.Do("wait 0.2");
		Host.Boot();
		string slots = Host.Show();
		Assert.DoesNotContain("Progress Changed", slots);
		Assert.Contains("loadBtns[0]/LoadGameBtn/title/Text: Farmer | Level 7", slots);
	}

	[Fact]
	public void NewerCloudSaveIsTakenInTheNextRun() {
		Play.NewGameInTown();
		string prefs = Path.Combine(Environment.GetEnvironmentVariable("GAME_PREFS_DIR"), "playerprefs.json");
		// The prefs file is copied before slot 1 is first saved, and copied back afterwards, so
		// the device holds no save while the server holds the one with 777 coins.
		File.Copy(prefs, prefs + ".old");	// slot 1 not saved yet
		PlayerManager.coins = 777;
		PlayerGuild.current.level = 7;
		GameManager.SaveNow();
		Play.Do("wait 0.2");
		File.Copy(prefs + ".old", prefs, true);

		Host.Boot();	// a new run on the same folders: the server stand-in reads its file again
		Assert.Contains("loadBtns[0]/LoadGameBtn/title/Text: Farmer | Level 7", Host.Show());
		Play.Do("send LoadGameCanvas/loadBtns[0]/LoadGameBtn LoadGame");
		Play.Do("wait 1");
		Assert.Contains("Canvas/coinsText/Text: 777", Host.Show());

		// A trashed slot stays deleted.
		Play.Do("send Canvas ExitTown");
		Play.Do("wait 2");
		// TrashGame from the load screen deletes the slot on the server too, so the next run
		// cannot restore it from the cloud.
		Play.Do("send LoadGameCanvas/loadBtns[0]/LoadGameBtn TrashGame");
		Play.Do("wait 0.2");
		Host.Boot();	// the next run
		Assert.Contains("loadBtns[0]/LoadGameBtn/title/Text: New Game", Host.Show());
	}

	[Fact]
	public void PurchaseMenuShowsCatalogueAndSpecialAndGrantsOnlyWhenPaid() {
		Play.NewGameInTown();
		// Marking this tutorial done lets the side bar open the purchase menu directly.
		TutorialSystem.SetDone(TutorialSystem.ID.OtherSideBar);
		Play.Do("send Canvas/SideBar ShowMenu 3");
		string menu = Host.Show();
		Assert.Contains("desc/TextMeshProUGUI: <size=120%>Special Offer | for Beginners</size>", menu);
		Assert.Contains("expire/Text: Expires in 3 days", menu);
		// Button 1 switches to the catalogue, which lists the products and not the special offer.
		Play.Do("send purchasePrefab(Clone) ButtonPressed 1");
		menu = Host.Show();
		Assert.Contains("entryPrefab(Clone)#4/price/Text: $0.01", menu);
		Assert.DoesNotContain("Special Offer", menu);
		Play.Do("send purchasePrefab(Clone)/listParent/entryPrefab(Clone)#0 ShowHelp");
		Assert.Contains("detailsReport/detailsTemplate(Clone): ", Host.Show());
		Play.Do("send purchasePrefab(Clone) CloseDetails");
		Assert.DoesNotContain("detailsReport", Host.Show());

		// The store answers unpaid: nothing is granted.
		Play.Do("send purchasePrefab(Clone)/listParent/entryPrefab(Clone)#0 BuyItem");
		Assert.Equal(0L, (long)PlayerManager.gems);
		Assert.DoesNotContain("Purchase Completed", Host.Show());

		// A paid special offer grants its parts and ends the offer.
		Play.Do("send purchasePrefab(Clone) ButtonPressed 3");
		// Approves product 10, the special offer; the grant arrives once the wait lets the store's
		// answer through.
		StandInStore.ApprovePurchase("10");
		Play.Do("wait 0.2");
		Assert.Equal(2500L, (long)PlayerManager.gems);
		Assert.Equal(25000L, (long)PlayerGuild.guildPoints);
		Assert.Equal(1000L, (long)PlayerManager.coins);
		Assert.Contains("Purchase Completed", Host.Show());
		Play.Do("send purchasePrefab(Clone) ButtonPressed 3");
		Assert.DoesNotContain("Special Offer", Host.Show());
	}

	static LeaderMenuController Menu() => Host.Find("leaderPrefab(Clone)").GetComponent<LeaderMenuController>();

	static void Rename(string name) {
		Play.Do("send leaderPrefab(Clone) EditPlayerName");
		Menu().editNameText.text = name;
		Play.Do("send leaderPrefab(Clone) ApplyPlayerName");
		Play.Do("wait 0.2");
	}

	[Fact]
	public void LeaderboardsShowTopAndNearRenameAndReport() {
		// A random suffix keeps the rival's name apart from names taken in earlier runs.
		string rival = "Rival" + Guid.NewGuid().ToString("N").Substring(0, 8);
		Play.NewGameInTown();
		// The guild level is the leaderboard score, 999 here and 998 on the second device.
		PlayerGuild.allGuilds[0].level = 999;
		Play.Do("send Canvas/SideBar ShowMenu 4");
		Play.Do("send leaderPrefab(Clone) ShowLeaderboard 0");
		Rename(rival);

		// Another player's device.
		Play.NewGameInTown(true);
		PlayerGuild.allGuilds[0].level = 998;
		Play.Do("send Canvas/SideBar ShowMenu 4");
		Play.Do("send leaderPrefab(Clone) ShowLeaderboard 0");
		string board = Host.Show();
		Assert.Contains("topList/entryPrefab(Clone)#0/nameText/Text: " + rival, board);
		Assert.Contains("topList/entryPrefab(Clone)#0/scoreText/Text: 999", board);
		Assert.Contains("topList/entryPrefab(Clone)#1/scoreText/Text: 998", board);
		Assert.Contains("nearList/entryPrefab(Clone)#1/scoreText/Text: 998", board);

		// Bad characters and a taken name are refused; a free name is kept and shown.
		Rename("Bad/Name");
		Assert.Contains("Bad Player Name", Host.Show());
		Play.Do("send Canvas/msgBoxPrefab(Clone) ButtonPressed 2");
		// The rival's name in lower case is refused as taken, so the check ignores case, and the
		// edit box stays open.
		Rename(rival.ToLower());
		Assert.True(Menu().editNameBox.activeSelf);
		string mine = "Me" + rival.Substring(5);
		Rename(mine);
		Assert.False(Menu().editNameBox.activeSelf);
		Play.Do("wait 0.2");
		Assert.Contains("topList/entryPrefab(Clone)#1/nameText/Text: " + mine, Host.Show());
		// The menu is closed and opened again, so the name shown is read back fresh.
		Play.Do("send leaderPrefab(Clone) CloseMenu");
		Play.Do("send leaderPrefab(Clone) CloseMenu");
		Play.Do("send Canvas/SideBar ShowMenu 4");
		Play.Do("send leaderPrefab(Clone) ShowLeaderboard 0");
		Assert.Contains("leaderPrefab(Clone)/playerNameText/Text: " + mine, Host.Show());

		Play.Do("send leaderPrefab(Clone)/topList/entryPrefab(Clone)#0 ReportPlayer");
		Assert.Contains("reportPlayerBox/reportPlayerText: Report player " + rival, Host.Show());
		Play.Do("send leaderPrefab(Clone) SelectReportReason 1");
		Play.Do("send leaderPrefab(Clone) SendPlayerReport");
		Play.Do("wait 0.2");
		Assert.DoesNotContain("Report player", Host.Show());
		// The reports list holds the reporter, the reported player and the reason, at indexes 0, 1
		// and 2.
		var reports = (List<string[]>)Field(typeof(PlayFabClientAPI), "reports");
		string[] last = reports[reports.Count - 1];
		Assert.Equal(new[] { CloudManager.GetPlayFabId(), "inappropriate player name" }, new[] { last[0], last[2] });
		Assert.NotEqual(last[0], last[1]);
	}

	[Fact]
	public void InterstitialIsShownOnTheNextSceneLoad() {
		// Interstitials run off the Google store only.
		Field(typeof(SocialAPI), "platform", SocialAPI.Platform.Amazon);
		try {
			Play.NewGameInTown();
			AdManager.PrepIntersAd();
			Assert.NotNull(Field(typeof(AdManager), "adMobInters"));
			Play.Do("send Canvas ExitTown");
			Play.Do("wait 1");
			// Leaving the town uses up the prepared interstitial.
			Assert.Null(Field(typeof(AdManager), "adMobInters"));
		} finally {
			Field(typeof(SocialAPI), "platform", SocialAPI.Platform.Google);
			// Cleared here because Field cannot set a field to null.
			typeof(AdManager).GetField("adMobIntersId", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		}
	}
}
