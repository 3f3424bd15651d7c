using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests {
	[Fact]
	public void StartsAndShowsFourSlots() {
		Play.Boot();
		Assert.NotNull(GameManager.inst);
		Assert.NotNull(GameManager.pm);
		string screen = Host.Show();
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
		Assert.False(PlayerPrefs.HasKey(GameManager.MakeKey("S", 1)));
		Assert.Contains("loadBtns[0]/LoadGameBtn/title/Text: New Game", Host.Show());
	}
}
