using System.Linq;
using UnityEngine;
using Xunit;
using static StageTests;

// The royal dragons' lair, entered from the town: the gate starts a fight with the next dragon.
public class DragonTests {
	static EnemyController EnterAndFight(int chestsLeft = 0) {
		Veteran();
		TreasureManager.collectedChests = chestsLeft;
		Play.Do("send Canvas TownButtonPressed 8");
		Play.Do("wait 2");
		return Fight();
	}

	static EnemyController Fight() {
		Assert.Equal("RoyalDragons", Scene);
		Play.Do("click RoyalDragons/Gates/gates[0]");
		Play.Do("wait 3");
		Assert.Equal(RoyalDragonController.ReportState.Fighting, RoyalDragonController.reportState);
		return All<EnemyController>().Single();
	}

	[Fact]
	public void DragonFightReportEggIncubatorHatchAndBuff() {
		// A chest count left by another stage doesn't turn the royal report into a chest report.
		EnemyController dragon = EnterAndFight(1);
		Assert.Equal(UnitType.GreenDragon, dragon.stats.type);
		Assert.Equal(UnitStats.Build.Royal, dragon.stats.build);

		// The kill shows the report, which pays; closing it (skip, close) restarts the lair with the egg.
		long coins = PlayerManager.coins;
		dragon.health = 1;
		dragon.TakeHit(PlayerManager.current, PlayerManager.current.stats.attacks[0]);
		Play.Do("wait 3");
		Assert.Equal(RoyalDragonController.ReportState.Defeated, RoyalDragonController.reportState);
		Assert.True(PlayerManager.coins > coins);
		Play.Do("send Canvas/reportPrefabs[3](Clone) ButtonPressed");
		Play.Do("send Canvas/reportPrefabs[3](Clone) ButtonPressed");
		Play.Do("wait 2");
		Assert.Equal(RoyalDragonController.ReportState.Hidden, RoyalDragonController.reportState);

		// The egg is carried to an incubator, which tells the time left.
		Play.Do("click eggPrefab(Clone)");
		Play.Do("wait 9");
		Play.Do("click RoyalDragons/Incubators/incubators[0]");
		Play.Do("wait 9");
		Assert.True(PlayerManager.current.carryUnit == null);
		Play.Do("click RoyalDragons/Incubators/incubators[0]");
		Play.Do("wait 3");
		Assert.Contains("The dragon egg will hatch | in 2h 0m.", Host.Show());
		Play.Do("send Canvas/msgBoxPrefab(Clone) ButtonPressed 2");

		// Saved with the hatch time passed, the egg hatches and the first royal ability applies.
		string[] saved = RoyalDragonController.SaveState(new System.Text.StringBuilder()).ToString().Split(',');
		RoyalDragonController.LoadState(saved[0] + "," + saved[1] + "," + saved[2] + "," + (UnixTime.CurrentTimeSecs() - 1));
		Play.Do("click RoyalDragons/Incubators/incubators[0]");
		Play.Do("wait 3");
		Assert.Contains("The egg has hatched into the", Host.Show());
		Assert.Equal(1, RoyalDragonController.hatched);
		float[] buffs = new float[(int)AbilityInfo.Buff.LAST];
		((AbilityInfo.BuffSet)AbilityInfo.GetRoyalInfo(1).actionVal).Add(buffs);
		int b = System.Array.FindIndex(buffs, v => v != 0);
		Assert.NotEqual(0f, RoyalDragonController.GetRoyalBuff((AbilityInfo.Buff)b));
		Assert.Equal(buffs[b], RoyalDragonController.GetRoyalBuff((AbilityInfo.Buff)b));
	}

	[Fact]
	public void DragonKeepsItsWoundsAfterALostFight() {
		EnemyController dragon = EnterAndFight();
		long wounded = dragon.stats.maxHealth / 2;
		dragon.health = wounded;
		PlayerManager.current.health = 1;
		PlayerManager.current.TakeHit(dragon, dragon.stats.attacks[0]);
		Play.Do("wait 5");

		// The report of the lost fight has finished showing: one press closes it and the lair starts again.
		Assert.Contains("reportPrefabs[3](Clone)", Host.Show());
		Play.Do("send Canvas/reportPrefabs[3](Clone) ButtonPressed");
		Play.Do("wait 2");
		dragon = Fight();
		Assert.True(dragon.health <= wounded);
	}
}
