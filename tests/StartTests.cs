/*
 * Boots the game and walks the load screen and the town through Play and Host, checking the values
 * the boot leaves in the ObscuredInt and ObscuredLong key fields. It also checks that a new game
 * in one slot is saved and labelled, and that trashing the slot empties it again.
 */
using System.Reflection;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests {
	/// <summary>
	/// Reads the private static cryptoKey field of the given type through reflection, since the
	/// field has no public getter.
	/// </summary>
	static object Key(System.Type t) => t.GetField("cryptoKey", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

	[Fact]
	public void StartsAndShowsFourSlots() {
		// Both keys are set before booting, so the values asserted below can only have come from
		// Play.Boot.
		ObscuredInt.SetNewCryptoKey(0);
		ObscuredLong.SetNewCryptoKey(0);
		Play.Boot();
		Assert.Equal(44444, Key(typeof(ObscuredInt)));
		Assert.Equal(710688066L, Key(typeof(ObscuredLong)));	// GameManager's run key, which replaces the start's
		// the load filled the bar in steps (a blank image starts at 1)
		Assert.InRange(StageTests.All<StartupController>()[0].progressBar.fillAmount, 0.01f, 0.99f);
		string screen = Host.Show();
		// Each of the four load slots is empty on a fresh start, so each title reads New Game.
		for (int i = 0; i < 4; i++) {
			Assert.Contains("loadBtns[" + i + "]/LoadGameBtn/title/Text: New Game", screen);
		}
	}

	[Fact]
	public void NewGameOpensTownAndSavedSlotShowsItsLabel() {
		Play.NewGameInTown();
		Assert.Equal("MainTown", SceneManager.GetActiveScene().name);
		string town = Host.Show();
		Assert.Contains("Canvas/levelText/Text: 1", town);
		Assert.Contains("Canvas/coinsText/Text: 0", town);

		GameManager.SaveNow();
		Play.Do("send Canvas ExitTown");
		Play.Do("wait 2");
		Assert.Contains("loadBtns[0]/LoadGameBtn/title/Text: Farmer | Level 1", Host.Show());

		Play.Do("send LoadGameCanvas/loadBtns[0]/LoadGameBtn TrashGame");
		// Trashing deletes the PlayerPrefs entry built by MakeKey from "S" and 1, and the first
		// slot falls back to New Game.
		Assert.False(PlayerPrefs.HasKey(GameManager.MakeKey("S", 1)));
		Assert.Contains("loadBtns[0]/LoadGameBtn/title/Text: New Game", Host.Show());
	}
}
