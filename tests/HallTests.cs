/*
 * Drives the guild hall, guild shop, trophy room and library as a player would, sending clicks,
 * messages and waits through Play.Do, then reading the UI as text from Host.Show or objects from
 * Host.Find. Each test begins from a new game in the town, directly or through Hall.Enter, so none
 * relies on state left by another. Points, gems, coins and levels are often set straight on
 * PlayerGuild and PlayerManager to reach a case quickly, and the asserts trace how the menus spend
 * or report them.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Guild hall, guild shop, trophy room and library, entered from the town as a player would.
static class Hall {
	// A new game in the town, with the tutorial at the guild hall, entered at town button idx.
	public static void Enter(int idx, bool tutorialDone = false) {
		Play.NewGameInTown();
		// Campaign and QuestView are marked done in both cases. Without tutorialDone the guild
		// hall step stays open, and that step grants the first join's 100 points in
		// JoinSwitchAbilitiesAndSummary.
		if (tutorialDone) TutorialSystem.SetAllDone(true);
		TutorialSystem.SetDone(TutorialSystem.ID.Campaign);
		TutorialSystem.SetDone(TutorialSystem.ID.QuestView);
		// As these tests use the town buttons, 1 opens the guild hall, 3 the trophy room and 4 the
		// library. The wait lets the scene load before anything is clicked.
		Play.Do("send Canvas TownButtonPressed " + idx);
		Play.Do("wait 2");
	}

	/// <summary>
	/// Presses button 2 on the message box until none is found. It returns at once when no box is
	/// open, and it also clears boxes stacked up by one action.
	/// </summary>
	public static void CloseMessages() {
		while (Host.Find("Canvas/msgBoxPrefab(Clone)") != null) Play.Do("send Canvas/msgBoxPrefab(Clone) ButtonPressed 2");
	}

	/// <summary>
	/// False both when the path finds nothing and when the object or any parent is inactive, since
	/// activeInHierarchy is checked rather than activeSelf.
	/// </summary>
	public static bool Shown(string path) => Host.Find(path) is GameObject g && g.activeInHierarchy;
}

public class GuildHallTests {
	[Fact]
	public void JoinSwitchAbilitiesAndSummary() {
		Hall.Enter(1);
		Assert.Equal("GuildHall", SceneManager.GetActiveScene().name);
		Play.Do("click Room/guilds[0]/Guild");	// the Nomads' master; the tutorial grants a first join's points
		string nomads = Host.Show();
		Assert.Contains("guildMenu/guildTitle: Nomads Guild", nomads);
		Assert.Contains("• Level in guild: 1", nomads);
		Assert.Contains("bonus of 100 guild points", nomads);
		// The first join is paid for by the tutorial bonus of 100 points. The Rogue join below
		// costs all of it, leaving 0.
		Assert.Equal(100L, (long)PlayerGuild.guildPoints);

		Play.Do("send Canvas CloseMenu");
		Assert.DoesNotContain("guildMenu", Host.Show());	// a closed menu shows none of its texts
		Play.Do("click Room/guilds[1]/Guild");
		Assert.Contains("Join costs 100 guild points", Host.Show());
		Assert.True(Hall.Shown("Canvas/guildMenu/guildMenu/actionButton"));
		Play.Do("send Canvas PerformAction");
		Assert.Equal(GuildInfo.Id.Rogue, PlayerGuild.current.info.id);
		Assert.Equal(0L, (long)PlayerGuild.guildPoints);
		Assert.Equal(2, PlayerGuild.JoinCount());
		Hall.CloseMessages();

		Play.Do("send Canvas RibbonClicked 1");
		Assert.Contains("This guild has", Host.Show());
		Play.Do("send Canvas RibbonClicked 2");
		string abilities = Host.Show();
		Assert.Contains("guildMenu/abilityHeading: Active Abilities", abilities);
		Assert.Contains("abilityPrefab(Clone)#0/reqText/Text: Level 1", abilities);

		Play.Do("send Canvas CloseMenu");
		Play.Do("click Room/guilds[0]/Guild");
		Assert.Contains("actionButton/actionText: Switch", Host.Show());
		// The switch back goes through with 0 points, since the Nomads were joined already.
		Play.Do("send Canvas PerformAction");
		Assert.Equal(GuildInfo.Id.Nomad, PlayerGuild.current.info.id);
		Hall.CloseMessages();

		Play.Do("send Canvas ShowSummary");
		string summary = Host.Show();
		Assert.Contains("summaryPrefab(Clone)#0/status/Text: Level 1 Farmer", summary);
		Assert.Contains("summaryPrefab(Clone)#1/status/Text: Level 1", summary);
		Assert.Contains("summaryPrefab(Clone)#2/status/Text: Available to join", summary);
		Assert.Contains("summaryPrefab(Clone)#13/status/Text: Requirements not met", summary);
		Play.Do("click Canvas/summaryMenu/summaryMenu/summaryList/summaryPrefab(Clone)#5");	// Summoners, on the right side
		Play.Do("wait 8");
		Assert.True(Camera.main.transform.position.x >= 10f);
		// eulerAngles reports yaw between 0 and 360, so a camera stopped a hair below 0 reads near
		// 359, and both ends must be accepted.
		Assert.True(Camera.main.transform.rotation.eulerAngles.y is < 1f or > 359f);	// its stop, at yaw 0
		Play.Do("click Room/guilds[5]/Guild");
		Assert.Contains("guildMenu/guildTitle: Summoners Guild", Host.Show());
	}

	[Fact]
	public void JoinNeedsPointsAndPromoteChargesRankCost() {
		Hall.Enter(1, true);
		Play.Do("click Room/guilds[2]/Guild");	// Mages, with no points
		Assert.Contains("Join costs 100 guild points", Host.Show());
		Assert.False(Hall.Shown("Canvas/guildMenu/guildMenu/actionButton"));
		// Sending the message straight to the canvas bypasses the hidden button. JoinCount staying
		// at 1 shows the join is still refused.
		Play.Do("send Canvas PerformAction");
		Assert.Equal(1, PlayerGuild.JoinCount());

		Play.Do("send Canvas CloseMenu");
		PlayerGuild.current.level = 30;
		PlayerGuild.guildPoints = 999;
		Play.Do("click Room/guilds[0]/Guild");
		Assert.Contains("Next rank costs 1000", Host.Show());
		// 999 points against a 1000 cost is one short, so the Promote button stays hidden.
		Assert.False(Hall.Shown("Canvas/guildMenu/guildMenu/actionButton"));

		PlayerGuild.guildPoints = 1500;
		Play.Do("send Canvas RibbonClicked 0");
		Assert.Contains("actionButton/actionText: Promote", Host.Show());
		Play.Do("send Canvas PerformAction");
		Assert.Equal(2, (int)PlayerGuild.current.rank);
		// 1500 minus the 1000 rank cost leaves 500, and rank 2 is Traveler.
		Assert.Equal(500L, (long)PlayerGuild.guildPoints);
		Assert.Contains("• Rank: Traveler", Host.Show());
	}
}

public class GuildShopTests {
	// The hall with five guilds joined (the shop opens) and the Nomads' first shop tab on page n.
	static void OpenShop(int page) {
		Hall.Enter(1, true);
		// Sets guild ids 2 to 5 to level 1. Together with the guild joined at the start, this
		// makes the five joined guilds the shop asks for.
		for (int i = 2; i <= 5; i++) PlayerGuild.GetGuild((GuildInfo.Id)i).level = 1;
		Play.Do("click Room/SHOP/Shop");
		Assert.True(Hall.Shown("Canvas/buyMenu"));
		Play.Do("send Canvas/buyMenu ShopClicked 1");
		Play.Do("send Canvas/buyMenu RibbonClicked " + page);
	}

	[Fact]
	public void BuysGearForPointsAndBundleIntoBags() {
		OpenShop(1);
		string page = Host.Show();
		Assert.Contains("Canvas/buyMenu/titleText/Text: Nomads 1-20", page);
		Assert.Contains("buyLists[0]/buyEntryPrefab(Clone)#0/labelText/Text: Common | Nomads | Head Item", page);
		Assert.Contains("buyLists[1]/buyEntryPrefab(Clone)#0/priceText/TextMeshProUGUI: <color=#CC66FF>40</color>", page);

		PlayerGuild.guildPoints = 1000;
		int space = PlayerManager.bags.BagsSpace(1, PlayerManager.numBags);
		Play.Do("send Canvas/buyMenu ShopEntryClicked 0");
		Assert.Contains("Buy random Nomads Head Item", Host.Show());
		Play.Do("send Canvas/msgBoxPrefab(Clone) ButtonPressed 1");
		// The head item costs 80 points, taking the total from 1000 to 920, and it fills one free
		// slot of bag 1.
		Assert.Equal(920L, (long)PlayerGuild.guildPoints);
		Assert.Equal(space - 1, PlayerManager.bags.BagsSpace(1, PlayerManager.numBags));
		Assert.Contains("has been added to your inventory", Host.Show());
		Assert.Contains("Canvas/buyMenu/pointsText/Text: 920", Host.Show());
		Hall.CloseMessages();

		Play.Do("send Canvas/buyMenu RibbonClicked 4");
		Assert.Contains("Mystery Bundle", Host.Show());
		long coins = PlayerManager.coins;
		Play.Do("send Canvas/buyMenu ShopEntryClicked 9");
		Play.Do("send Canvas/msgBoxPrefab(Clone) ButtonPressed 1");
		Assert.Equal(920L - 250, (long)PlayerGuild.guildPoints);
		Assert.Equal(coins + 60, (long)PlayerManager.coins);
		// The bundle costs 250 points and pays 60 coins, plus items that fill at least three more
		// slots of bag 1.
		Assert.True(PlayerManager.bags.BagsSpace(1, PlayerManager.numBags) <= space - 1 - 3);

		// reopened on a level tab, the overview ribbon goes back to the start in one click
		Hall.CloseMessages();
		Play.Do("send Canvas/buyMenu ExitShop");
		Play.Do("click Room/SHOP/Shop");
		Play.Do("send Canvas/buyMenu ShopClicked 1");
		Play.Do("send Canvas/buyMenu RibbonClicked 0");
		Assert.Contains("Canvas/buyMenu/titleText/Text: Nomads Shop", Host.Show());
	}

	[Fact]
	public void RefusesWithoutPointsOrGemsAndShopClosedUntilFiveGuilds() {
		Hall.Enter(1, true);
		// With only the starting guild joined, the shop answers with a message and its menu stays
		// hidden.
		Play.Do("click Room/SHOP/Shop");
		Assert.Contains("The guild shop opens after", Host.Show());
		Assert.False(Hall.Shown("Canvas/buyMenu"));
		Hall.CloseMessages();

		// OpenShop starts another new game, so the refused attempt above leaves nothing behind.
		OpenShop(1);
		PlayerGuild.guildPoints = 50;
		Play.Do("send Canvas/buyMenu ShopEntryClicked 0");
		Assert.Contains("Not Enough Guild Points", Host.Show());
		Hall.CloseMessages();
		Play.Do("send Canvas/buyMenu ShopEntryClicked 100");	// mythic head, 40 gems
		Assert.Contains("Not Enough Premium Gems", Host.Show());
		Hall.CloseMessages();
		// Neither refusal spends anything, so points stay at 50.
		Assert.Equal(50L, (long)PlayerGuild.guildPoints);

		PlayerManager.gems = 45;
		Play.Do("send Canvas/buyMenu ShopEntryClicked 100");
		Play.Do("send Canvas/msgBoxPrefab(Clone) ButtonPressed 1");
		// Gems go from 45 to 5 for the 40-gem item, and guild points are untouched.
		Assert.Equal(5L, (long)PlayerManager.gems);
		Assert.Equal(50L, (long)PlayerGuild.guildPoints);
	}
}

public class TrophyRoomTests {
	[Fact]
	public void ShowsLevelBonusesAndProgress() {
		Play.NewGameInTown();
		// Set before the scene loads, so the room reads 250 kills as it opens; the switch on
		// trophies[5] then stands at 1.
		AchManager.SetTrophyValue(AchManager.TrophyType.EnemyKills, 250);
		TutorialSystem.SetAllDone(true);
		Play.Do("send Canvas TownButtonPressed 3");
		Play.Do("wait 2");
		Assert.Equal("TrophyRoom", SceneManager.GetActiveScene().name);
		Assert.Equal(1, Host.Find("Room/trophies[5]").GetComponent<SwitchController>().Value);
		Play.Do("click Room/trophies[5]");
		string slayer = Host.Show();
		Assert.Contains("Canvas/trophyTitle/Text: Slayer Trophy", slayer);
		Assert.Contains("Next trophy level requires", slayer);
		Assert.Contains("Canvas/currBonus/Text: 2% xp from kills", slayer);
		Assert.Contains("Canvas/progValue/Text: 250 / ", slayer);

		Play.Do("send Canvas CloseMenu");
		// With every trophy maxed there is no next level, no next bonus and no progress bar.
		AchManager.SetAllTrophies(true);
		Play.Do("click Room/trophies[0]");
		string top = Host.Show();
		Assert.Contains("This is the highest level for this trophy", top);
		Assert.Contains("Canvas/nextBonus/Text: None", top);
		Assert.False(Hall.Shown("Canvas/progBar/progBar"));
	}
}

public class LibraryTests {
	[Fact]
	public void BookSectionsGuildStatsAndBeasts() {
		Hall.Enter(4, true);
		Assert.Equal("TownLibrary", SceneManager.GetActiveScene().name);
		Play.Do("click Room/bookStands[0]/Stand");
		string root = Host.Show();
		Assert.Contains("Canvas/sectionButtons[0]/Label: Guilds", root);
		Assert.Contains("Canvas/sectionButtons[2]/Label: Beasts", root);

		// ClickSection indices refer to the buttons of the page now shown, so each run of clicks
		// below walks a path through nested sections rather than naming a fixed page.
		Play.Do("send Canvas ClickSection 1");
		Play.Do("send Canvas ClickSection 1");
		Assert.Contains("• Traveler (level 30)", Host.Show());
		Play.Do("send Canvas ClickSection 0");
		Play.Do("send Canvas ClickSection 0");
		Play.Do("send Canvas ClickSection 2");
		Assert.Contains("• Strength: 12", Host.Show());

		Play.Do("send Canvas ClickSection 3");
		Play.Do("send Canvas ClickSection 1");
		string beasts = Host.Show();
		Assert.Contains("Canvas/beastButtons[0]/Label: Goblin", beasts);
		Assert.Contains("Canvas/beastButtons[8]/Label:", beasts);	// the stage boss
		Play.Do("send Canvas BeastClicked 4");
		string spider = Host.Show();
		Assert.Contains("Canvas/beastTitle/Text: Warrior Spider", spider);
		// [\d,]+ allows the thousands separators a large max health is written with.
		Assert.Matches(@"Normal Level: \d+ \| Main Attack: \d+ - \d+ \| Max Health: [\d,]+", spider);
		// The booth may sit in the world or on the canvas, so either place counts.
		Assert.True(Hall.Shown("Room/enemyBooth") || Hall.Shown("Canvas/enemyBooth"));

		Play.Do("send Canvas ClickSection 0");
		Play.Do("send Canvas ClickSection 2");	// a stage not reached yet
		Assert.Contains("this habitat has not yet been encountered", Host.Show());
		Assert.False(Hall.Shown("Canvas/beastButtons[0]"));
	}
}
