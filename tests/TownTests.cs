/*
 * Drives the town scenes with text commands given to Play.Do: click an object path, send a message
 * with arguments, or wait some seconds. The screen is read back as the text dump from Host.Show
 * and matched against expected lines. Each test starts from TownAfter, which sets the campaign
 * progress that decides which buildings, counters and stations are open. It then checks scene
 * names, PlayerManager balances, bag slots and ShopManager stock after each step. Message boxes
 * share the path in Box and are answered by sending ButtonPressed with a button number.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The town (J5), its shop (J6 buy and refresh, J7 sell) and the blacksmith (J8).
public class TownTests {
	/// <summary>
	/// Path of the cloned message box that every prompt in these scenes uses; sending it
	/// ButtonPressed picks one of its buttons.
	/// </summary>
	const string Box = "Canvas/msgBoxPrefab(Clone)";

	// A new game in the town with the tutorial done and the first stages of the campaign complete.
	static void TownAfter(int stages) {
		Play.NewGameInTown();
		TutorialSystem.SetAllDone(true);
		AchManager.bestCampStage = stages;
		// Setting the best wave to MaxWave for that many stages makes those stages count as fully
		// cleared.
		AchManager.bestCampWave = CampSelController.MaxWave(stages);
	}

	static void Enter(TownController.CtrlID building) {
		// Town buttons are addressed by a #index equal to the CtrlID's integer value, and the wait
		// lets the scene change finish before the next command.
		Play.Do("click Canvas/controlButtons/buttonPrefab(Clone)#" + (int)building);
		Play.Do("wait 1");
	}

	static string Screen() => Host.Show();

	// ===== J5 town =====

	[Fact]
	public void TownShowsBuildingsByProgressAndEntersThem() {
		// TownAfter sets progress only after NewGameInTown has built the town, so the town is
		// loaded again to show buildings that match that progress.
		TownAfter(2);
		GameManager.LoadScene("MainTown");
		Play.Do("wait 1");
		// Labyrinth needs 2 stages, the tower 3.
		Assert.True(Host.Find("Town/controlItems[7]/Open").activeSelf);
		Assert.False(Host.Find("Town/controlItems[9]/Open").activeSelf);
		Assert.True(Host.Find("Town/controlItems[9]/Closed").activeSelf);
		Assert.Contains("buttonPrefab(Clone)#7/timeText/Text: Ready", Screen());

		Enter(TownController.CtrlID.TheTower);
		Assert.Equal("MainTown", SceneManager.GetActiveScene().name);
		Assert.Contains("msgText/TextMeshProUGUI: This can be accessed after completing Barren Land in the Campaign.", Screen());
		// Button 2 dismisses the locked-building message before the next building is entered.
		Play.Do("send " + Box + " ButtonPressed 2");

		Enter(TownController.CtrlID.Blacksmith);
		Assert.Equal("Blacksmith", SceneManager.GetActiveScene().name);
		// The door takes the player back to the town, and ExitTown from there leaves for the load
		// screen.
		Play.Do("click Room/DOORS/Door");
		Play.Do("wait 1");
		Assert.Equal("MainTown", SceneManager.GetActiveScene().name);
		Play.Do("send Canvas ExitTown");
		Play.Do("wait 1");
		Assert.Equal("LoadGame", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void LabyrinthTakesAPermitThenATicket() {
		TownAfter(2);
		// A labyrinthTime of zero lies far in the past, so the permits have refilled to the cap of
		// six.
		PlayerManager.labyrinthTime = 0;
		Enter(TownController.CtrlID.Labyrinth);
		Assert.Contains("Entry permits: 6/6", Screen());
		Play.Do("send " + Box + " ButtonPressed 1");
		Play.Do("wait 1");
		Assert.Equal("Labyrinth", SceneManager.GetActiveScene().name);
		// At the cap, the visit leaves five permits.
		Assert.InRange(UnixTime.CurrentTimeSecs() - PlayerManager.labyrinthTime, 5 * 7200, 5 * 7200 + 2);

		GameManager.LoadScene("MainTown");
		Play.Do("wait 1");
		// With 100 seconds elapsed, not even one permit has refilled: going by the 7200-second
		// step asserted above, the next one is 7100 seconds away, which the timer shows as
		// 1:58:20, hence the 1:58: prefix.
		PlayerManager.labyrinthTime = UnixTime.CurrentTimeSecs() - 100;
		PlayerManager.tickets = 1;
		Enter(TownController.CtrlID.Labyrinth);
		Assert.Contains("Entry permits: 0/6", Screen());
		Assert.Contains("Use an event ticket", Screen());
		Assert.Contains("timeText/Text: 1:58:", Screen());
		Play.Do("send " + Box + " ButtonPressed 1");
		Play.Do("wait 1");
		Assert.Equal("Labyrinth", SceneManager.GetActiveScene().name);
		// With no permit available, the single ticket pays for the entry instead.
		Assert.Equal(0, (int)PlayerManager.tickets);

		GameManager.LoadScene("MainTown");
		Play.Do("wait 1");
		Enter(TownController.CtrlID.Labyrinth);
		string box = Screen();
		// With neither permits nor tickets left, the box has no Yes button to enter.
		Assert.Contains("No entry permits. Try again later.", box);
		Assert.DoesNotContain("btnText[0]/Text: Yes", box);
	}

	// ===== J6 town shop: buy and refresh =====

	static TownShopController Shop() => Host.Find("Canvas").GetComponent<TownShopController>();

	// Enters the shop and opens a counter's catalogue at a page.
	static void OpenPage(int counter, int page) {
		Enter(TownController.CtrlID.TownShop);
		Assert.Equal("TownShop", SceneManager.GetActiveScene().name);
		Play.Do("click Room/counters[" + counter + "]/Counter");
		Assert.True(Shop().shopOption.activeSelf);
		Play.Do("send Canvas ShowBuyMenu");
		if (page > 0) Play.Do("send Canvas RibbonClicked " + page);
	}

	/// <summary>
	/// Maps a flat stock index to three entries per list: index 5 gives buyLists[1], entry #2, the
	/// same entry checked against stock[5] below.
	/// </summary>
	static string Entry(int i) => "click Canvas/buyMenu/buyLists[" + i / 3 + "]/buyEntryPrefab(Clone)#" + i % 3;

	[Fact]
	public void ShopSellsItsStockForCoinsAndGems() {
		TownAfter(1);
		PlayerManager.coins = 100000;
		PlayerManager.gems = 100;
		OpenPage(1, 3);
		// GetBag returns the counter's stock array itself, so later reads of stock show the
		// purchase (stock[0] becomes null).
		Item[] stock = ShopManager.GetBag(2, 3);
		string page = Screen();
		Assert.Contains("buyLists[0]/buyEntryPrefab(Clone)#0/titleText/Text: " + stock[0].GetFullName(true), page);
		Assert.Contains("buyLists[1]/buyEntryPrefab(Clone)#2/gemText/Text: " + stock[5].gemPrice, page);

		Item bought = stock[0];
		// The price is worked out before buying, with the ItemDiscount buff turned into a
		// multiplier of one minus the buff.
		long price = bought.GetPrice(1f - AbilityInfo.CalcBuff(AbilityInfo.Buff.ItemDiscount), Item.PriceType.Buy);
		Play.Do(Entry(0));
		Assert.Contains("infoBoxPrefab(Clone)/actionText/Text: Buy", Screen());
		Play.Do("send Canvas ActionInfo");
		// Button 1 confirms the purchase; the item lands in the first free slot of bag 1.
		Play.Do("send " + Box + " ButtonPressed 1");
		Assert.Equal(100000 - price, (long)PlayerManager.coins);
		Assert.Equal(bought.GetFullName(false), PlayerManager.bags.BagItem(1, 0).GetFullName(false));
		Assert.Null(stock[0]);
		Assert.Contains("Do you wish to equip the", Screen());
		// The equip offer that follows a purchase is turned down with button 2.
		Play.Do("send " + Box + " ButtonPressed 2");

		Item gemItem = stock[5];
		Play.Do(Entry(5));
		Play.Do("send Canvas ActionInfo");
		Play.Do("send " + Box + " ButtonPressed 1");
		Assert.Equal(100 - gemItem.gemPrice, (long)PlayerManager.gems);
		// A gem purchase leaves the coins where the first purchase left them.
		Assert.Equal(100000 - price, (long)PlayerManager.coins);
		Assert.Equal(gemItem.GetFullName(false), PlayerManager.bags.BagItem(1, 1).GetFullName(false));

		// The fifth counter opens after seven stages.
		Play.Do("send Canvas CloseMenu");
		// Closing the menu raises a box that button 2 dismisses before the next counter is
		// clicked.
		Play.Do("send " + Box + " ButtonPressed 2");
		Play.Do("click Room/counters[4]/Counter");
		// With only one stage done, the fifth counter shows as closed.
		Assert.Contains("titleText/Text: Counter Closed", Screen());
	}

	[Fact]
	public void ShopRefusesABuyWithoutMoneyOrRoomAndARefreshWithoutGemsOrAdvert() {
		TownAfter(1);
		// Ten coins are too few for the first item, so the buy is refused before any confirm box
		// appears.
		PlayerManager.coins = 10;
		PlayerManager.gems = 5;
		OpenPage(0, 1);
		Item first = ShopManager.GetBag(1, 1)[0];
		Play.Do(Entry(0));
		Play.Do("send Canvas ActionInfo");
		Assert.Contains("titleText/Text: Not Enough Gold", Screen());
		Assert.Equal(10, (long)PlayerManager.coins);
		Play.Do("send " + Box + " ButtonPressed 2");

		PlayerManager.coins = 100000;
		// Thirty daggers fill bag 1, so the buy is refused after confirming, the coins stay put,
		// and the same item is still the first in stock.
		for (int i = 0; i < 30; i++) PlayerManager.bags.AddItem(1, new Item(ItemType.Id.Dagger, 1, 1));
		Play.Do(Entry(0));
		Play.Do("send Canvas ActionInfo");
		Play.Do("send " + Box + " ButtonPressed 1");
		Assert.Contains("titleText/Text: Not Enough Space", Screen());
		Assert.Equal(100000, (long)PlayerManager.coins);
		Assert.Same(first, ShopManager.GetBag(1, 1)[0]);
		Play.Do("send " + Box + " ButtonPressed 2");

		// Button 1 tries to pay in gems, and five gems are too few.
		Play.Do("send Canvas RefreshShop");
		Play.Do("send " + Box + " ButtonPressed 1");
		Assert.Contains("titleText/Text: Not Enough Gems", Screen());
		Play.Do("send " + Box + " ButtonPressed 2");
		// A skipped advert is fed straight in as the result, and it neither refreshes the stock
		// nor changes the gems.
		Play.Do("send Canvas RewardAdResult Skipped");
		Assert.Contains("titleText/Text: Advert Skipped", Screen());
		Assert.Equal(5, (long)PlayerManager.gems);
		Assert.Same(first, ShopManager.GetBag(1, 1)[0]);
	}

	[Fact]
	public void ShopRefreshesForGemsAdvertOrFreeOnTimer() {
		TownAfter(1);
		PlayerManager.gems = 100;
		// A shopAdTime of zero makes the advert option available, so the refresh box shows it as
		// button 2.
		PlayerManager.shopAdTime = 0;
		OpenPage(1, 0);
		Assert.Contains("freeText/Text: Free in 15:00", Screen());
		Item before = ShopManager.GetBag(2, 1)[0];
		Play.Do("send Canvas RefreshShop");
		Assert.Contains("btnText[1]/Text: Advert", Screen());
		Play.Do("send " + Box + " ButtonPressed 1");	// gems
		// A refresh paid in gems costs 25 here, from 100 down to 75, and replaces the first stock
		// item.
		Assert.Equal(75, (long)PlayerManager.gems);
		Assert.NotSame(before, ShopManager.GetBag(2, 1)[0]);
		Play.Do("send " + Box + " ButtonPressed 2");

		before = ShopManager.GetBag(2, 1)[0];
		Play.Do("send Canvas RefreshShop");
		Play.Do("send " + Box + " ButtonPressed 2");	// advert, paid through AdManager.RewardAdResult
		// The wait gives the advert result time to arrive and refresh the shop.
		Play.Do("wait 2");
		Assert.Contains("titleText/Text: Shop Refreshed", Screen());
		Assert.Equal(75, (long)PlayerManager.gems);
		Assert.NotSame(before, ShopManager.GetBag(2, 1)[0]);
		Play.Do("send " + Box + " ButtonPressed 2");
		Play.Do("send Canvas RefreshShop");
		// Right after an advert refresh, the option is on a five-minute cooldown and its button is
		// gone, so button 3 closes the box.
		Assert.Contains("For advert, try again in 5 minutes.", Screen());
		Assert.DoesNotContain("btnText[1]/Text: Advert", Screen());
		Play.Do("send " + Box + " ButtonPressed 3");

		// Moving the counter's stock time back by fifteen minutes makes the free refresh due; the
		// wait lets the timer text update.
		ShopManager.stockTime[1] -= 15 * 60;
		Play.Do("wait 1.5");
		Assert.Contains("freeText/Text: Refresh is Free", Screen());
		before = ShopManager.GetBag(2, 1)[0];
		Play.Do("send Canvas RefreshShop");
		Assert.Contains("shop contents for free?", Screen());
		Play.Do("send " + Box + " ButtonPressed 1");
		// A free refresh costs no gems but still replaces the stock.
		Assert.Equal(75, (long)PlayerManager.gems);
		Assert.NotSame(before, ShopManager.GetBag(2, 1)[0]);
	}

	// ===== J7 town shop: sell =====

	[Fact]
	public void ShopBuysItemsForCoinsRunesForDustButNoTomes() {
		TownAfter(3);
		Item sword = new Item(ItemType.Id.Sword, 3, 2);
		Item rune = new Item(ItemType.Id.AtkRune, 2, 2);
		PlayerManager.bags.AddItem(1, sword);
		PlayerManager.bags.AddItem(1, new Item(ItemType.Id.XpTome, 3, 1));
		PlayerManager.bags.AddItem(6, rune);
		float discount = 1f - AbilityInfo.CalcBuff(AbilityInfo.Buff.ItemDiscount);
		// Sale values are worked out with the same discount multiplier before the items are handed
		// over.
		long coins = sword.GetPrice(discount, Item.PriceType.Sell), dust = rune.GetPrice(discount, Item.PriceType.Sell);
		// The sword and the tome take two of the thirty slots in bag 1, and these daggers fill the
		// other 28, so the bags count as full.
		for (int i = 2; i < 30; i++) PlayerManager.bags.AddItem(1, new Item(ItemType.Id.Dagger, 1, 1));
		// The town offers the shop when the bags are full.
		GameManager.LoadScene("MainTown");
		Play.Do("wait 1");
		Assert.Contains("titleText/Text: Equipment Bags Full", Screen());
		Play.Do("send " + Box + " ButtonPressed 1");
		Play.Do("wait 1");
		Assert.Equal("TownShop", SceneManager.GetActiveScene().name);
		Play.Do("click Room/counters[0]/Counter");
		Play.Do("send Canvas ShowSellMenu");
		// Sell tabs are numbered from zero against bags from one: tab #0 shows bag 1 and tab #5
		// shows bag 6.
		Play.Do("click Canvas/sellMenu/invTabParent/invTabPrefab(Clone)#0");
		const string slot = "click Canvas/sellMenu/invSlotParent/itemSlotPrefab(Clone)#";

		Play.Do(slot + "0/itemPrefab(Clone)");
		Play.Do("send Canvas ActionInfo");
		Assert.Contains("Sell " + sword.GetFullName(false) + " | for " + coins, Screen());
		Play.Do("send " + Box + " ButtonPressed 1");
		Assert.Equal(coins, (long)PlayerManager.coins);
		Assert.Null(PlayerManager.bags.BagItem(1, 0));

		Play.Do(slot + "1/itemPrefab(Clone)");
		// Clicking a tome brings up the refusal at once, and the tome stays in its slot.
		Assert.Contains("msgText/TextMeshProUGUI: Tomes cannot be sold", Screen());
		Assert.NotNull(PlayerManager.bags.BagItem(1, 1));
		Play.Do("send " + Box + " ButtonPressed 2");

		Play.Do("click Canvas/sellMenu/invTabParent/invTabPrefab(Clone)#5");
		Play.Do(slot + "0/itemPrefab(Clone)");
		Play.Do("send Canvas ActionInfo");
		Play.Do("send " + Box + " ButtonPressed 1");
		// A rune sells for dust, and the coins from the sword sale stay the same.
		Assert.Equal(dust, (long)PlayerManager.dust);
		Assert.Equal(coins, (long)PlayerManager.coins);
		Assert.Null(PlayerManager.bags.BagItem(6, 0));
	}

	// The player leaves the app right after a sale: the host pauses it at the end of the input, and
	// the pending save keeps the coins for the next run.
	[Fact]
	public void LeavingRightAfterASaleKeepsTheCoins() {
		TownAfter(3);
		PlayerManager.bags.AddItem(1, new Item(ItemType.Id.Sword, 3, 2));
		Enter(TownController.CtrlID.TownShop);
		// Host.Run plays each line of the reader as one command, the same steps as a sale by hand,
		// ending on the confirm.
		Host.Run(new System.IO.StringReader("click Room/counters[0]/Counter\nsend Canvas ShowSellMenu\n" +
			"click Canvas/sellMenu/invTabParent/invTabPrefab(Clone)#0\nclick Canvas/sellMenu/invSlotParent/itemSlotPrefab(Clone)#0/itemPrefab(Clone)\n" +
			"send Canvas ActionInfo\nsend " + Box + " ButtonPressed 1\n"));
		long coins = PlayerManager.coins;
		Assert.True(coins > 0);
		Host.Boot();	// the next run, on the same saves
		// The next run loads the first slot, and it must hold the coins from the sale.
		Play.Do("send LoadGameCanvas/loadBtns[0]/LoadGameBtn LoadGame");
		Play.Do("wait 1");
		Assert.Equal(coins, (long)PlayerManager.coins);
	}

	// ===== J8 blacksmith =====

	const string SmithSlot = "click Canvas/smithMenu/invSlotParent/itemSlotPrefab(Clone)#0/itemPrefab(Clone)";

	[Fact]
	public void BlacksmithImprovesAddsPlusReducesAndExchanges() {
		TownAfter(3);
		PlayerManager.coins = 100000;
		PlayerManager.dust = 1000;
		PlayerManager.shards[0] = 100;
		Item sword = new Item(ItemType.Id.Sword, 3, 2);
		Item rune = new Item(ItemType.Id.AtkRune, 2, 2);
		PlayerManager.bags.AddItem(1, sword);
		PlayerManager.bags.AddItem(6, rune);
		Enter(TownController.CtrlID.Blacksmith);
		Assert.Equal("Blacksmith", SceneManager.GetActiveScene().name);

		// The first station raises an item's stars; its cost is taken at the full price, with a
		// multiplier of 1, not the shop discount.
		Play.Do("click Room/workStations[0]/Station");
		ItemManager.ImproveShards shards = GameManager.im.GetImproveShards(sword);
		long cost = sword.GetPrice(1f, Item.PriceType.ImproveStar);
		Play.Do(SmithSlot);
		Play.Do("send Canvas ActionInfo");
		Assert.Contains("titleText/Text: Improve Item", Screen());
		Play.Do("send " + Box + " ButtonPressed 1");
		Assert.Equal(3, sword.stars);
		Assert.Equal(100000 - cost, (long)PlayerManager.coins);
		// The improvement uses small shards, shards[0], and takes as many as GetImproveShards
		// reports for the sword.
		Assert.Equal(100 - shards.numShards, (int)PlayerManager.shards[0]);
		Play.Do("send Canvas CloseMenu");

		Play.Do("click Room/workStations[1]/Station");
		Play.Do(SmithSlot);
		Assert.True(Host.Find("Canvas/smithMenu/runeMenu").activeSelf);
		long plusCost = rune.GetPrice(1f, Item.PriceType.ImprovePlus);
		// ShowInfo 2 picks adding a plus to the rune and ShowInfo 3 picks reducing it; both are
		// paid or refunded in dust.
		Play.Do("send Canvas ShowInfo 2");
		Play.Do("send Canvas ActionInfo");
		Play.Do("send " + Box + " ButtonPressed 1");
		Assert.Equal(1, rune.pluses);
		Assert.Equal(1000 - plusCost, (long)PlayerManager.dust);

		// The refund is read after the plus is added, so it is the value of the improved rune.
		long dustBack = rune.GetPrice(1f, Item.PriceType.Sell);
		Play.Do(SmithSlot);
		Play.Do("send Canvas ShowInfo 3");
		Play.Do("send Canvas ActionInfo");
		Assert.Contains("titleText/Text: Reduce Rune", Screen());
		Play.Do("send " + Box + " ButtonPressed 1");
		Assert.Null(PlayerManager.bags.BagItem(6, 0));
		Assert.Equal(1000 - plusCost + dustBack, (long)PlayerManager.dust);
		Play.Do("send Canvas CloseMenu");

		Play.Do("click Room/workStations[2]/Station");
		Assert.True(Host.Find("Canvas/shardMenu").activeSelf);
		int small = PlayerManager.shards[0];
		Play.Do("send Canvas ShowExchange 0");
		Play.Do("send Canvas ExchangePlus");
		Play.Do("send Canvas CheckExchange");
		Play.Do("send " + Box + " ButtonPressed 1");
		// One ExchangePlus step, as asserted, turns 20 of shards[0] into 2 of shards[1].
		Assert.Equal(small - 20, (int)PlayerManager.shards[0]);
		Assert.Equal(2, (int)PlayerManager.shards[1]);
	}

	[Fact]
	public void BlacksmithRefusesWithoutCoinsShardsOrDust() {
		// Two stages leave the tower locked, and the runecraft table with it.
		TownAfter(2);
		PlayerManager.coins = 0;
		Item sword = new Item(ItemType.Id.Sword, 3, 2);
		Item rune = new Item(ItemType.Id.AtkRune, 2, 2);
		PlayerManager.bags.AddItem(1, sword);
		PlayerManager.bags.AddItem(6, rune);
		Enter(TownController.CtrlID.Blacksmith);
		Play.Do("click Room/workStations[0]/Station");
		Play.Do(SmithSlot);
		Play.Do("send Canvas ActionInfo");
		Assert.Contains("titleText/Text: Not Enough Gold", Screen());
		Play.Do("send " + Box + " ButtonPressed 2");

		PlayerManager.coins = 100000;
		// The same item is tried again with enough coins; now the small shards are what is
		// missing, and neither stars nor coins change.
		Play.Do("send Canvas ActionInfo");
		Assert.Contains("titleText/Text: Not Enough Small Shards", Screen());
		Play.Do("send " + Box + " ButtonPressed 2");
		Assert.Equal(2, sword.stars);
		Assert.Equal(100000, (long)PlayerManager.coins);
		Play.Do("send Canvas CloseMenu");

		// The runecraft table opens with the tower (three stages).
		Play.Do("click Room/workStations[1]/Station");
		Assert.Contains("titleText/Text: Runecraft Table", Screen());
		Play.Do("send " + Box + " ButtonPressed 2");
		// Raising the best stage takes effect on the next click without reloading the scene.
		AchManager.bestCampStage = 3;
		Play.Do("click Room/workStations[1]/Station");
		Play.Do(SmithSlot);
		Play.Do("send Canvas ShowInfo 2");
		Play.Do("send Canvas ActionInfo");
		Assert.Contains("titleText/Text: Not Enough Rune Dust", Screen());
		Assert.Equal(0, rune.pluses);
		Play.Do("send " + Box + " ButtonPressed 2");
		Play.Do("send Canvas CloseMenu");

		Play.Do("click Room/workStations[2]/Station");
		Play.Do("send Canvas ShowExchange 3");
		Assert.Contains("titleText/Text: Not Enough Shards", Screen());
		// The player has no shards of any kind, so the exchange is refused at once.
		Assert.Equal(0, PlayerManager.shards.Sum(s => (int)s));
	}
}
