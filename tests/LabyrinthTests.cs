using System.Linq;
using UnityEngine;
using Xunit;
using static StageTests;

// The labyrinth (J22): its blocks, its chests and the chest report.
public class LabyrinthTests {
	[Fact]
	public void LabyrinthBlocksBreakChestsOpenAndReportPaysOut() {
		Veteran();
		Play.Do("send Canvas TownButtonPressed 7");
		Play.Do("send Canvas/msgBoxPrefab(Clone) ButtonPressed 1");
		Play.Do("wait 2");
		Assert.Equal("Labyrinth", Scene);

		// A block takes three hits of the pickaxe, one each loop of the player's motion. The player
		// starts at the exit, which may lie about 100 m from the block (16 s of walking).
		SwitchController block = All<SwitchController>().First(s => s.stats?.type == UnitType.LabyrinthBlock);
		Play.Do("click Map/Walls/Blockages/" + block.name);
		Play.Do("wait 24");
		Assert.True(block == null);

		// Walking onto a chest opens it (a key for a big one). Gear goes into the bags at once.
		PlayerManager.keys = 1;
		long coins = PlayerManager.coins, gems = PlayerManager.gems, points = PlayerGuild.guildPoints, dust = PlayerManager.dust;
		int space = PlayerManager.bags.BagsSpace(1, PlayerManager.numBags);
		TreasureController chest = All<TreasureController>().FirstOrDefault() ??
			TreasureManager.SpawnTreasure(new Vector3(20, 0, 20), Quaternion.identity, 50);
		Play.Do("click " + (chest.transform.parent.name == "_Treasure" ? "_Treasure/" : "Map/Chests/") + chest.name);
		Play.Do("wait 30");
		Assert.True(TreasureManager.collectedChests >= 1);	// the way may pass another chest
		Assert.Equal(TreasureManager.collectedChests, TreasureManager.collectedItems.Count);

		// Time runs out and the chest report pays out the rest.
		int keys = PlayerManager.keys;
		Play.Do("wait 100");
		string report = Host.Show();
		Assert.Contains("reportPrefabs[1](Clone)/entry(Clone)", report);
		Assert.DoesNotContain("No chests were opened", report);
		Assert.Empty(TreasureManager.collectedItems);
		Assert.True(PlayerManager.coins > coins || PlayerManager.gems > gems || PlayerGuild.guildPoints > points ||
			PlayerManager.dust > dust || PlayerManager.keys > keys || PlayerManager.bags.BagsSpace(1, PlayerManager.numBags) < space);
		Play.Do("send Canvas/reportPrefabs[1](Clone) ButtonPressed");
		Play.Do("wait 2");
		Assert.Equal("MainTown", Scene);
	}
}
