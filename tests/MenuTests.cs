using System.Linq;
using UnityEngine;
using Xunit;

public class InventoryMenuTests {
	const string Inv = "equipPrefab(Clone)";
	const string MainHand = Inv + "/equipSlotParent1/itemSlotPrefab(Clone)#3";
	static string BagSlot(int i) => Inv + "/invSlotParent/itemSlotPrefab(Clone)#" + i;

	// Opens the inventory from the side bar of a new game, with a tome and a spare weapon in bag 1.
	static void OpenWithItems() {
		Play.NewGameInTown();
		PlayerManager.viewBag = 1;	// a new run's bag in view
		PlayerManager.bags.AddItem(1, new Item(ItemType.Id.XpTome, 1, 0));
		PlayerManager.bags.AddItem(1, new Item(ItemType.Id.Dagger, 1, 1));
		Play.Do("send Canvas/SideBar ShowMenu 1");
	}

	[Fact]
	public void EquipUnequipDragTomeTrashBagAndStats() {
		OpenWithItems();
		PlayerBags bags = PlayerManager.bags;
		Item weapon = bags.EquippedItem(EquipLocn.MAIN_HAND);
		Assert.NotNull(weapon);

		// unequip the weapon through its info box: it goes to the first free slot of bag 1
		Play.Do("click " + MainHand + "/itemPrefab(Clone)");
		Assert.Contains("Unequip", Host.Show());
		Play.Do("send " + Inv + "/infoBoxPrefab(Clone) ActionClicked");
		Assert.Null(bags.EquippedItem(EquipLocn.MAIN_HAND));
		Assert.Same(weapon, bags.BagItem(1, 2));

		// drag it back onto the main hand slot
		Play.Do("drag " + BagSlot(2) + "/itemPrefab(Clone) " + MainHand);
		Assert.Same(weapon, bags.EquippedItem(EquipLocn.MAIN_HAND));
		Assert.Null(bags.BagItem(1, 2));

		// use the tome: it is consumed for guild xp
		long xp = PlayerGuild.current.levelXp;
		Play.Do("click " + BagSlot(0) + "/itemPrefab(Clone)");
		Assert.Contains("Use", Host.Show());
		Play.Do("send " + Inv + "/infoBoxPrefab(Clone) ActionClicked");
		Assert.Null(bags.BagItem(1, 0));
		Assert.True(PlayerGuild.current.levelXp > xp || PlayerGuild.current.level > 1);

		// trash the dagger after the confirmation
		Play.Do("click " + BagSlot(1) + "/itemPrefab(Clone)");
		Play.Do("send " + Inv + "/infoBoxPrefab(Clone) TrashClicked");
		Play.Do("send Canvas/msgBoxPrefab(Clone) ButtonPressed 1");
		Assert.Null(bags.BagItem(1, 1));

		// buy bag 2 for 100 coins from the add-new tab, with the supplies in view
		PlayerManager.coins = 150;
		Play.Do("click " + Inv + "/invTabParent/invTabPrefab(Clone)#6");
		Play.Do("click " + Inv + "/invTabParent/invTabPrefab(Clone)#1");
		Play.Do("send Canvas/msgBoxPrefab(Clone) ButtonPressed 1");
		Assert.Equal(2, PlayerManager.numBags);
		Assert.Equal(50L, (long)PlayerManager.coins);
		Assert.Contains("/supplies/suppliesText[0]: 50 gold coins", Host.Show());

		// drag the weapon onto another slot, then onto bag 2's tab
		Play.Do("click " + Inv + "/invTabParent/invTabPrefab(Clone)#0");
		Play.Do("drag " + MainHand + "/itemPrefab(Clone) " + BagSlot(5));
		Assert.Same(weapon, bags.BagItem(1, 5));
		Play.Do("drag " + BagSlot(5) + "/itemPrefab(Clone) " + Inv + "/invTabParent/invTabPrefab(Clone)#1");
		Assert.Same(weapon, bags.BagItem(2, 0));

		// player stats
		Play.Do("send " + Inv + " ShowPlayerStats");
		Assert.Contains("/playerText1: In Nomads guild", Host.Show());
	}
}

public class AbilityMenuTests {
	const string Menu = "abilityPrefab(Clone)";
	static string Select(int i) => Menu + "/abilityList/abilSelPrefab(Clone)#" + i;
	static string Action(int i) => Menu + "/actionBar/actionPrefab(Clone)#" + i;
	static int Slot(int i) => AbilityManager.managed[i].abilityLevel;

	// A Nomad at guild level 20 has Jab, Sweeping Strike and Sprint (list 0..2, ability levels 1, 3, 5);
	// Heavy Thrust (list 3, level 7) is locked.
	static void Open() {
		Play.NewGameInTown();
		PlayerGuild.current.level = 20;
		Play.Do("send Canvas/SideBar ShowMenu 2");
	}

	[Fact]
	public void ChooseAbilitiesForTheActionBar() {
		Open();
		Assert.Equal(new[] { 1, 0, 0, 0 }, new[] { Slot(0), Slot(1), Slot(2), Slot(3) });

		// click Sweeping Strike, then Add: it takes the first free slot
		Play.Do("click " + Select(1));
		Assert.Contains("Add", Host.Show());
		Play.Do("send " + Menu + "/infoBoxPrefab(Clone) ActionClicked");
		Assert.Equal(3, Slot(1));

		// drag Sprint onto the last slot
		Play.Do("drag " + Select(2) + " " + Action(3));
		Assert.Equal(5, Slot(3));

		// tap Jab on the bar, then Remove
		Play.Do("click " + Action(0));
		Assert.Contains("Remove", Host.Show());
		Play.Do("send " + Menu + "/infoBoxPrefab(Clone) ActionClicked");
		Assert.Equal(0, Slot(0));
	}

	[Fact]
	public void LockedAbilityCannotBeAddedAndAFullBarAsksWhichToReplace() {
		Open();
		Play.Do("click " + Select(3));
		Assert.DoesNotContain("Add", Host.Show());

		for (int i = 1; i < 4; i++) AbilityManager.SetManagedInfo(i, GuildInfo.Id.Nomad, 5 + 2 * i);
		Play.Do("click " + Select(1));
		Play.Do("send " + Menu + "/infoBoxPrefab(Clone) ActionClicked");
		Assert.True(Host.Find(Menu + "/fullBar").activeSelf);
		Play.Do("click " + Menu + "/fullList/actionPrefab(Clone)#2");
		Assert.Equal(3, Slot(2));
		Assert.False(Host.Find(Menu + "/fullBar").activeSelf);
	}
}

public class QuestTutorialTests {
	const string Bar = "Canvas/SideBar";

	[Fact]
	public void QuestsCountBannersShowTutorialAdvancesAndIsSaved() {
		Play.NewGameInTown();
		// the first campaign wave is won: the town points at the quest icon
		TutorialSystem.SetDone(TutorialSystem.ID.Campaign);
		Play.Do("send " + Bar + " CheckTutorial");
		Play.Do("wait 0.2");
		Assert.Contains("quest icon | to see your quests.", Host.Show());

		// the quest list holds the two tutorial quests
		Play.Do("send " + Bar + " ShowMenu 0");
		Assert.True(TutorialSystem.IsDone(TutorialSystem.ID.QuestView));
		Assert.True(TutorialSystem.IsReady(TutorialSystem.ID.GuildHall));
		string list = Host.Show();
		Assert.Contains("Progress: 0 of 80", list);
		Assert.Contains("Progress: 0 of 1", list);

		// kills are counted and reported on a banner
		for (int i = 0; i < 5; i++) QuestManager.UpdateQuests(QuestManager.Type.EnemyKills);
		Play.Do("wait 2");
		Assert.Contains("Quest: ", Host.Show());
		Assert.Equal(5, QuestManager.GetQuest(1).progress);

		// joining a guild completes quest 2; collecting it pays 2000 coins and advances the tutorial
		TutorialSystem.SetDone(TutorialSystem.ID.GuildHall);
		QuestManager.UpdateQuests(QuestManager.Type.JoinGuild);
		Play.Do("send " + Bar + " CloseQuests");
		Play.Do("send " + Bar + " ShowMenu 0");
		Assert.Contains("Collect", Host.Show());
		Play.Do("send " + Bar + " QuestClicked 2");
		Assert.Equal(2000L, (long)PlayerManager.coins);
		Assert.True(TutorialSystem.IsReady(TutorialSystem.ID.EquipView));
		Assert.NotEqual(QuestManager.Type.JoinGuild, QuestManager.GetQuest(2).type);

		// a trophy level shows its banner and readies the trophy room tutorial
		AchManager.AddTrophyGain(AchManager.TrophyType.EnemyKills, AchManager.allTrophyInfo[(int)AchManager.TrophyType.EnemyKills].goals[0]);
		Play.Do("wait 0.2");
		Assert.Contains("Trophy", Host.Show());
		Assert.True(TutorialSystem.IsReady(TutorialSystem.ID.TrophyRoom));

		// all of it is saved: reload the slot
		QuestManager.Quest q2 = QuestManager.GetQuest(2);
		GameManager.SaveNow();
		Play.Do("send Canvas ExitTown");
		Play.Do("wait 2");
		Play.Do("send LoadGameCanvas/loadBtns[0]/LoadGameBtn LoadGame");
		Play.Do("wait 1");
		Assert.True(TutorialSystem.IsDone(TutorialSystem.ID.QuestDone));
		Assert.True(TutorialSystem.IsReady(TutorialSystem.ID.EquipView));
		Assert.Equal(5, QuestManager.GetQuest(1).progress);
		Assert.Equal(q2.type, QuestManager.GetQuest(2).type);
		Assert.Equal(1, AchManager.allTrophyInfo[(int)AchManager.TrophyType.EnemyKills].level);
	}
}
