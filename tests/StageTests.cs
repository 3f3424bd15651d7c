using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The tower, the labyrinth with its chests, and the royal dragons, entered from the town.
public class StageTests {
	internal static T[] All<T>() => Host.Roots().SelectMany(r => r.GetComponentsInChildren<T>()).ToArray();

	// A new game whose campaign is done up to the last stage, in the town.
	internal static void Veteran() {
		Play.NewGameInTown();
		AchManager.bestCampStage = 12;
		AchManager.bestCampWave = 1;
	}

	internal static string Scene => SceneManager.GetActiveScene().name;

	// From the town into the tower's first floor.
	static void EnterFirstFloor() {
		Play.Do("send Canvas TownButtonPressed 9");
		Play.Do("wait 1");
		Play.Do("click Canvas/stageButtons/stagePrefab(Clone)");
		Play.Do("click Canvas/floorList/floorPrefab(Clone)");
		Play.Do("wait 1");
	}

	// The floor loaded again until its first platform is the one wanted.
	static void LoadFloorUntil(System.Func<bool> wanted) {
		for (int i = 0; i < 40 && !wanted(); i++) {
			GameManager.LoadScene("TowerFloor", false);
			Play.Do("wait 1");
		}
	}

	[Fact]
	public void TowerFloorsByProgressPlatformsWithPuzzlesAndRuneReward() {
		Veteran();
		AchManager.bestTowerFloor = 12;
		Play.Do("send Canvas TownButtonPressed 9");
		Play.Do("wait 1");
		Play.Do("click Canvas/stageButtons/stagePrefab(Clone)#1");
		string sel = Host.Show();
		Assert.Contains("floorPrefab(Clone)#2/text/Text: Floor 13", sel);
		Assert.DoesNotContain("Floor 14", sel);

		// Floor 13, entered again until its first platform is a fight with spawners; the player
		// walks to them and taps each foe as it comes, until the count is full and the portal
		// opens; it leads on to the second platform and its puzzle.
		Play.Do("click Canvas/floorList/floorPrefab(Clone)#2");
		Play.Do("wait 1");
		System.Func<EnemySpawn[]> spawners = () => All<EnemySpawn>().Where(m => m.transform.parent.name == "Enemies").ToArray();
		LoadFloorUntil(() => Puzzle.curr is EnemyPuzzle && spawners().Length == 3 && spawners().All(m => m.enemyState == EnemySpawn.EnemyState.Normal));
		Puzzle fight = Puzzle.curr;
		PlayerController player = PlayerManager.current;
		player.stats.maxHealth = player.health = long.MaxValue / 4;
		foreach (UnitStats.Attack a in player.stats.attacks) a.minDamage = a.maxDamage = long.MaxValue / 4;
		for (int i = 0; i < 600 && Host.Find("Maps/Map1/ExitPortal") == null; i++) {
			UnitController enemy = EnemyManager.ClosestEnemy(player.transform.position, false);
			if (enemy != null && enemy != player.GetTarget()) Play.Do("click " + Host.PathOf(enemy.gameObject));
			else if (enemy == null && spawners().FirstOrDefault() is EnemySpawn marker)
				Play.Do(System.FormattableString.Invariant($"click Terrain @{marker.transform.position.x},0,{marker.transform.position.z}"));
			Play.Do("wait 0.5");
		}
		Assert.True(EnemyManager.totalCount > 3);
		Assert.Contains("Canvas/progressText/Text: Enemies " + EnemyManager.totalCount + "/" + EnemyManager.totalCount, Host.Show());
		Play.Do("click Maps/Map1/ExitPortal");
		Play.Do("wait 10");
		Assert.False(GameObject.Find("Maps/Map1"));
		Assert.Equal(GameObject.Find("Maps/Map2/EndPoints/End_0").transform.position, PlayerManager.current.transform.position);
		Assert.NotSame(fight, Puzzle.curr);

		// All seven platforms done: the last portal ends the floor with a rune, then on to floor 14.
		GameManager.mapNum = 8;
		PlayerManager.current.TeleportFinish(PlayerManager.current.transform.position);
		Play.Do("wait 1");
		Assert.Equal(13, (int)AchManager.bestTowerFloor);
		Assert.Contains("Rune", PlayerManager.bags.BagItem(PlayerBags.RUNE_BAG, 0).GetFullName(false));
		Play.Do("send Canvas/reportPrefabs[2](Clone) ButtonPressed");
		Play.Do("send Canvas/reportPrefabs[2](Clone) ButtonPressed");
		Play.Do("send Canvas/msgBoxPrefab(Clone) ButtonPressed 1");
		Play.Do("wait 2");
		Assert.Equal(14, GameManager.towerFloor);
	}

	// A grow puzzle, solved as a player does: pick up a seedling, plant it in a dark vortex, and
	// try the next colour where it withers. The player's animator plays each motion.
	[Fact]
	public void TowerGrowPuzzleIsSolvedByPlantingSeedlings() {
		Veteran();
		EnterFirstFloor();
		LoadFloorUntil(() => Puzzle.curr is CrystalPuzzle && All<SwitchController>().Any(s => s.stats?.type == UnitType.CrystalHole));
		PlayerController player = PlayerManager.current;
		for (int tries = 0; tries < 40 && !Puzzle.curr.IsDone(); tries++) {
			SwitchController seed = All<SwitchController>().FirstOrDefault(s => s.stats?.type == UnitType.CrystalPickUp && !s.disabled);
			if (seed == null) { Play.Do("wait 1"); continue; }
			Play.Do("click " + Host.PathOf(seed.gameObject));
			Play.Do("wait 6");
			Assert.Same(seed, player.carryUnit);
			Play.Do("click " + Host.PathOf(All<SwitchController>().First(s => s.stats?.type == UnitType.CrystalHole).gameObject));
			Play.Do("wait 6");
			Assert.True(player.carryUnit == null);
		}
		Assert.True(Puzzle.curr.IsDone());
		Play.Do("wait 1");
		Assert.Equal(2, GameManager.mapNum);	// the next platform's portal is open
		Assert.True(Host.Find("Maps/Map1/ExitPortal") != null);
	}

	// Each slime, chased from behind, flees straight across its hole at a full run, a little off
	// its middle, and is caught on the way: it sinks, and once all are in, the portal opens.
	[Fact]
	public void TowerSlimeRunningAcrossItsHoleIsCaught() {
		Veteran();
		EnterFirstFloor();
		LoadFloorUntil(() => Puzzle.curr is ChasePuzzle);
		EnemyController[] slimes = All<EnemyController>().Where(e => e.chased).OrderBy(e => e.stats.type).ToArray();
		SwitchController[] holes = All<SwitchController>().Where(s => s.stats?.type >= UnitType.SlimeSwitch1 && s.stats.type <= UnitType.SlimeSwitch6).OrderBy(s => s.stats.type).ToArray();
		Assert.True(slimes.Length >= 3);
		for (int i = 0; i < slimes.Length; i++) {
			Vector3 start = holes[i].transform.position + new Vector3(-3f, 0.1f, 0.78f);
			slimes[i].GetComponent<UnityEngine.AI.NavMeshAgent>().Warp(start);
			PlayerManager.current.GetComponent<UnityEngine.AI.NavMeshAgent>().Warp(start + 1.5f * Vector3.left);
			Play.Do("wait 3");
			Assert.True(slimes[i] == null || slimes[i].health == 0);
		}
		Assert.Contains("Canvas/progressText/Text: Slimes " + slimes.Length + "/" + slimes.Length, Host.Show());
		Assert.True(Host.Find("Maps/Map1/ExitPortal") != null);
	}

	// A colour flip board starts neither solved nor locked: where the scramble leaves all the
	// crystals alike, one more press breaks it, and every crystal still takes taps.
	[Fact]
	public void ColorFlipBoardsStartUnsolvedAndOpen() {
		Veteran();
		EnterFirstFloor();
		TowerMapController tower = Host.Find("TowerMap").GetComponent<TowerMapController>();
		for (int seed = 0; seed < 50; seed++) {
			Random.InitState(seed);
			var board = new CrystalPuzzle();
			board.Setup(tower, Host.Find("Maps/Map1").transform, CrystalPuzzle.Mode.Flip);
			SwitchController[] crystals = All<SwitchController>().Where(c => c.stats?.type == UnitType.CrystalSwitch).ToArray();
			Assert.False(board.IsDone());
			Assert.DoesNotContain(crystals, c => c.disabled);
			foreach (SwitchController c in crystals) Object.Destroy(c.gameObject);
			Host.Frames(1);
		}
	}

	[Fact]
	public void TowerFloorWithAFullRuneBagPaysDust() {
		Veteran();
		for (int i = 0; i < PlayerBags.BAG_SIZE; i++) PlayerManager.bags.items[PlayerBags.RUNE_BAG, i] = new Item(ItemType.Id.AtkRune, 1, 1, 1, 0);
		EnterFirstFloor();
		long dust = PlayerManager.dust;
		GameManager.mapNum = 8;
		PlayerManager.current.TeleportFinish(PlayerManager.current.transform.position);
		Play.Do("wait 1");
		Assert.True(PlayerManager.dust > dust);
		Play.Do("send Canvas/reportPrefabs[2](Clone) ButtonPressed");
		Play.Do("wait 1");
		Assert.Contains("rune dusts", Host.Show());
	}

	[Fact]
	public void BigChestNeedsAKeyOrAnAdvert() {
		Veteran();
		Play.Do("send Canvas TownButtonPressed 7");
		Play.Do("send Canvas/msgBoxPrefab(Clone) ButtonPressed 1");
		Play.Do("wait 2");
		foreach (TreasureController c in All<TreasureController>()) Object.Destroy(c.gameObject);
		Play.Do("wait 0.1");
		TreasureController big = TreasureManager.SpawnTreasure(new Vector3(20, 0, 20), Quaternion.identity, 50);
		big.needsKey = true;
		PlayerManager.keys = 0;
		Play.Do("click _Treasure/" + big.name);
		Play.Do("wait 30");
		Assert.Contains("Need more keys to open big chests.", Host.Show());
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal(0, TreasureManager.collectedChests);
		Play.Do("send Canvas/msgBoxPrefab(Clone) ButtonPressed 1");	// Yes: a complete advert opens it
		Play.Do("wait 2");
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(1, TreasureManager.collectedChests);

		// With a key the next big chest opens and the key is spent.
		big = TreasureManager.SpawnTreasure(new Vector3(20, 0, -20), Quaternion.identity, 50);
		big.needsKey = true;
		PlayerManager.keys = 1;
		Play.Do("click _Treasure/" + big.name + "#1");
		Play.Do("wait 10");
		Assert.Equal(2, TreasureManager.collectedChests);
		Assert.Equal(0, (int)PlayerManager.keys);
	}

}
