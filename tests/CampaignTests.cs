using System.Linq;
using UnityEngine;
using Xunit;

// The campaign: the stage map (J18), a wave fought to its report (J19) and abilities in battle (J20).
public class CampaignTests {
	const string Box = "Canvas/msgBoxPrefab(Clone)";
	const string Abilities = "GameManager/abilityManager(Clone)";	// where the action bar's images send their clicks

	// A new game past the tutorial with the first waves of stage 1 done.
	static void CampaignAfter(int wave) {
		Play.NewGameInTown();
		TutorialSystem.SetAllDone(true);
		AchManager.bestCampStage = 1;
		AchManager.bestCampWave = wave;
	}

	// From the town onto the campaign map.
	static void OpenMap() {
		Play.Do("send Canvas TownButtonPressed 0");
		Play.Do("wait 1");
	}

	// Then into a wave of stage 1 at Normal.
	static void StartWave(int wave) {
		OpenMap();
		Play.Do("click Canvas/battlePoints/battlePrefab(Clone)#" + (wave - 1));
		if (Host.Find(Box) != null) Play.Do("send " + Box + " ButtonPressed 3");	// keep the equipment
		Play.Do("click Canvas/selectDifficulty/battleDifficulty[0]");
		Play.Do("wait 1");
	}

	// The path of an object below the roots, numbering objects of the same name (name#k).
	static string PathOf(Component c) => Host.PathOf(c.gameObject);

	// ===== J18 campaign select =====

	[Fact]
	public void MapShowsWavesByProgressAndDifficultiesByStars() {
		CampaignAfter(3);
		AchManager.SetCampStars(1, 2, GameManager.Difficulty.Normal, 2);
		OpenMap();
		Assert.Equal("CampSel", StageTests.Scene);
		// Stage 1's nine waves: those done and the next one open, the boss wave last; later stages clouded.
		BattlePoint[] points = StageTests.All<BattlePoint>();
		Assert.Equal(new[] { true, true, true, true, false, false, false, false, false }, points.Select(p => p.allow));
		Assert.True(points[8].boss);
		Assert.Equal(11, Host.Find("Canvas/overlays").GetComponentsInChildren<Transform>().Count(t => t.name == "cloudPrefab(Clone)"));
		Assert.Contains("labelPrefab(Clone)#1/Text: Hazard Beach", Host.Show());

		// A locked wave doesn't open; wave 2 shows its two Normal stars and opens Hard, not Very Hard.
		Play.Do("click Canvas/battlePoints/battlePrefab(Clone)#5");
		Assert.False(Host.Find("Canvas/selectDifficulty").activeSelf);
		Play.Do("click Canvas/battlePoints/battlePrefab(Clone)#1");
		BattleDifficulty[] diffs = StageTests.All<BattleDifficulty>();
		Assert.Equal(new[] { false, false, true, false }, diffs[0].starIcons.Select(s => s.activeSelf));	// silver
		Assert.Equal(new[] { true, true, false, false }, diffs.Select(d => d.btnBg.sprite == d.activeSprite));
		Play.Do("click Canvas/selectDifficulty/battleDifficulty[2]");
		Play.Do("wait 1");
		Assert.Equal("CampSel", StageTests.Scene);
		Play.Do("click Canvas/selectDifficulty/battleDifficulty[1]");
		Play.Do("wait 1");
		// Wave 2 of stage 1 is map 122: scene 1, map 2, the camera turned twice 45 degrees.
		Assert.Equal("MapScene_1", StageTests.Scene);
		Assert.Equal(2, GameManager.mapNum);
		Assert.Equal(GameManager.Difficulty.Hard, GameManager.difficulty);
		Assert.True(Host.Find("Maps/Map2").activeSelf);
		Assert.False(Host.Find("Maps/Map1").activeSelf);
	}

	// ===== J19 campaign wave and report =====

	[Fact]
	public void WaveIsFoughtToThePortalAndTheReportPaysAndGoesOn() {
		CampaignAfter(3);
		StartWave(1);
		Transform map = Host.Find("Maps/Map1").transform;
		Assert.Equal(3, map.Find("Trees").childCount);
		Assert.Contains("(Clone)", map.Find("Rocks").GetChild(0).name);
		Assert.NotEmpty(StageTests.All<EnemyController>());
		Assert.True(EnemyManager.totalCount > 0);

		PlayerController player = PlayerManager.current;
		player.stats.maxHealth = player.health = 100000;
		foreach (UnitStats.Attack a in player.stats.attacks) a.minDamage = a.maxDamage = 400;
		long coins = PlayerManager.coins, xp = PlayerGuild.current.levelXp, lowest = player.health;
		for (int i = 0; i < 200 && Time.timeScale > 0; i++) {
			// a click on the closest enemy (the groups met on the way to the boss), or on the portal the boss left
			UnitController enemy = EnemyManager.ClosestEnemy(player.transform.position, false);
			Component target = enemy != null ? enemy : (Component)EnemyManager.ClosestPortal(player.transform.position);
			if (target != null && target != player.GetTarget()) Play.Do("click " + PathOf(target));
			Play.Do("wait 0.5");
			lowest = System.Math.Min(lowest, player.health);
		}
		Assert.True(lowest < 100000);	// the enemies fought back
		Assert.True(EnemyManager.waveCompleted);
		Assert.Equal(0f, Time.timeScale);
		Assert.True(PlayerManager.coins > coins);
		Assert.True(PlayerGuild.current.levelXp > xp);
		int stars = AchManager.GetCampStars(1, 1, GameManager.Difficulty.Normal);
		Assert.InRange(stars, 1, 3);
		Play.Do("send Canvas/reportPrefabs[0](Clone) ButtonPressed");	// skip the count
		Play.Do("wait 1");
		Assert.Contains("boostVal/Text: " + (50 + 50 * stars) + "% | Reward", Host.Show());
		Play.Do("send Canvas/reportPrefabs[0](Clone) ButtonPressed");
		Assert.Contains("titleText/Text: Next Campaign Wave", Host.Show());
		Play.Do("send " + Box + " ButtonPressed 1");
		Play.Do("wait 1");
		Assert.Equal("MapScene_1", StageTests.Scene);
		Assert.Equal(2, GameManager.wave);
		Assert.Equal(1f, Time.timeScale);
	}

	// A new game plays the tutorial wave as the tutorial says: the boss waits at the far end of
	// the map, the beasts are met one group after another, and after the first kill a tap on the
	// 'Jab' icon spends energy on the next swing.
	[Fact]
	public void NewPlayerMeetsTheTutorialWaveGroupByGroupAndJabs() {
		Play.NewGameInTown();
		Play.Do("click Canvas/controlButtons/buttonPrefab(Clone)#0");	// the 'Campaign' label
		Play.Do("wait 1");
		Play.Do("click Canvas/battlePoints/battlePrefab(Clone)#0");
		Play.Do("click Canvas/selectDifficulty/battleDifficulty[0]");
		Play.Do("wait 2");
		PlayerController player = PlayerManager.current;
		UnitController boss = EnemyManager.ClosestEnemy(player.transform.position, true);
		Assert.True((boss.transform.position - player.transform.position).magnitude > 200f);
		// A tap on the ground walks there, where the first beast comes in sight; a tap on the
		// ground beside a beast targets it.
		Play.Do("click Terrain @0,0,12");
		Play.Do("wait 4");
		Assert.InRange((new Vector3(0, player.transform.position.y, 12) - player.transform.position).magnitude, 0f, 0.5f);
		UnitController first = EnemyManager.ClosestEnemy(player.transform.position, false);
		Vector3 beside = first.transform.position + Vector3.right;	// on the ground it stands on
		Play.Do(System.FormattableString.Invariant($"click Terrain @{beside.x},{beside.y},{beside.z}"));
		Assert.Same(first, player.GetTarget());
		for (int i = 0; i < 60 && EnemyManager.totalKills == 0; i++) {
			UnitController enemy = EnemyManager.ClosestEnemy(player.transform.position, false);
			if (enemy != player.GetTarget()) Play.Do("click " + PathOf(enemy));
			Play.Do("wait 0.5");
			Assert.True(StageTests.All<EnemyController>().Count(e => e.health > 0 && (e.transform.position - player.transform.position).magnitude < 10f) <= 1);
		}
		Assert.Equal(85L, player.stats.maxHealth);
		Assert.True(player.health > 0);
		Assert.Contains("'Jab' ability icon", Host.Show());

		for (int i = 0; i < 60 && !(player.GetTarget() is UnitController t && t.health > 0 && (t.transform.position - player.transform.position).magnitude < 3f); i++) {
			UnitController enemy = EnemyManager.ClosestEnemy(player.transform.position, false);
			if (enemy != player.GetTarget()) Play.Do("click " + PathOf(enemy));
			Play.Do("wait 0.5");
		}
		long energy = player.energy;
		Play.Do("click Canvas/actionBar/actionPrefab(Clone)#0");	// the next swing jabs
		Play.Do("wait 1");
		Assert.True(player.energy < energy);

		// A tap on the far boss during a swing: the swing under way can't reach it.
		Play.Do("click " + PathOf(boss));
		Play.Do("wait 1");
		Assert.Same(boss, player.GetTarget());
		Assert.Equal(boss.stats.maxHealth, boss.health);
	}

	// A lost wave earns no stars, rewards at half, opens nothing and offers to try it again.
	[Fact]
	public void LostWaveEarnsNoStarsAndOffersRetry() {
		CampaignAfter(2);
		StartWave(3);
		PlayerController player = PlayerManager.current;
		player.stats.maxHealth = player.health = 1;
		Play.Do("click " + PathOf(EnemyManager.ClosestEnemy(player.transform.position, false)));	// on to the beasts
		for (int i = 0; i < 60 && player.health > 0; i++) {
			UnitController near = EnemyManager.ClosestEnemy(player.transform.position, false);
			if (near != player.GetTarget() && (near.transform.position - player.transform.position).magnitude < 8f) Play.Do("click " + PathOf(near));	// the first beasts met are fought
			Play.Do("wait 0.5");
		}
		Play.Do("wait 5");
		Assert.Equal(0L, player.health);
		Assert.False(EnemyManager.waveCompleted);
		Assert.Contains("boostVal/Text: 50% | Reward", Host.Show());
		Assert.True(Host.Find("Canvas/reportPrefabs[0](Clone)/notComplete").activeSelf);
		Assert.Equal(0, AchManager.GetCampStars(1, 3, GameManager.Difficulty.Normal));
		Assert.Equal(2, (int)AchManager.bestCampWave);
		Play.Do("send Canvas/reportPrefabs[0](Clone) ButtonPressed");
		Assert.Contains("titleText/Text: Retry Campaign Wave", Host.Show());
		Play.Do("send " + Box + " ButtonPressed 1");
		Play.Do("wait 1");
		Assert.Equal(3, GameManager.wave);
		Assert.True(PlayerManager.current.health > 0);
	}

	// ===== J20 abilities in battle =====

	[Fact]
	public void AbilitiesCostCoolDownHealBuffSummonAndFire() {
		Play.NewGameInTown();
		PlayerGuild.SetCurrent(GuildInfo.Id.Paladin);
		PlayerGuild.current.level = 75;
		PlayerGuild.GetGuild(GuildInfo.Id.Summoner).level = 1;
		AbilityManager.SetManagedInfo(0, GuildInfo.Id.Paladin, 1);		// Heal
		AbilityManager.SetManagedInfo(1, GuildInfo.Id.Paladin, 3);		// Protection
		AbilityManager.SetManagedInfo(2, GuildInfo.Id.Summoner, 1);	// Summon Slime (shared)
		AbilityManager.SetManagedInfo(3, GuildInfo.Id.Paladin, 9);		// Holyquake, on a place
		PlayerGuild.UpdateStats();
		TutorialSystem.SetAllDone(true);
		AchManager.bestCampStage = 1;
		AchManager.bestCampWave = 3;
		StartWave(1);
		PlayerController player = PlayerManager.current;
		player.health = player.stats.maxHealth / 2;
		player.stats.maxMana = player.mana = 2000;

		// Heal: costs 145 mana, heals and cools down for 8 s; a click while cooling does nothing.
		long health = player.health;
		Play.Do("send " + Abilities + " ClickedAction 0");
		Assert.True(player.health > health);
		Assert.InRange(player.mana, 1855, 1860);
		Assert.InRange(AbilityManager.managed[0].coolRemaining, 7.5f, 8f);
		long mana = player.mana;
		Play.Do("send " + Abilities + " ClickedAction 0");
		Assert.True(player.mana >= mana);

		// Protection: 60% less damage while it lasts.
		Play.Do("send " + Abilities + " ClickedAction 1");
		Assert.Equal(0.6f, AbilityManager.GetActiveBuff(AbilityInfo.Buff.ReduceDamage));
		Play.Do("send Canvas CheckExit");	// a pause ("No": resume) keeps it
		Play.Do("send " + Box + " ButtonPressed 3");
		Assert.Equal(0.6f, AbilityManager.GetActiveBuff(AbilityInfo.Buff.ReduceDamage));

		// Summon: a slime joins the player.
		Play.Do("send " + Abilities + " ClickedAction 2");
		Assert.Contains(StageTests.All<FollowerController>(), f => f.name.StartsWith("SummonSlime") && f.health > 0);

		// Holyquake waits for a place, then the spell lands on the clicked enemy.
		mana = player.mana;
		Play.Do("send " + Abilities + " ClickedAction 3");
		Assert.Empty(StageTests.All<MissileController>());
		EnemyController enemy = StageTests.All<EnemyController>().First(e => e.health > 0);
		Play.Do("click " + PathOf(enemy));
		Assert.Single(StageTests.All<MissileController>());
		Assert.True(player.mana <= mana - 250 + 5);
		Assert.True(AbilityManager.managed[3].coolRemaining > 19f);

		Play.Do("wait 9");
		Assert.Equal(0f, AbilityManager.managed[0].coolRemaining);
		Assert.Equal(0f, AbilityManager.GetActiveBuff(AbilityInfo.Buff.ReduceDamage));
		Assert.True(enemy == null || enemy.health < enemy.stats.maxHealth);

		// The potion in slot 4 heals 40% and cools down for 40 s, which a level-up doesn't end.
		player.health = player.stats.maxHealth / 4;
		Play.Do("send " + Abilities + " ClickedAction 4");
		Assert.True(player.health > player.stats.maxHealth * 0.65f);
		PlayerGuild.AddXp(PlayerGuild.current.nextXp);
		Assert.True(AbilityManager.managed[4].coolRemaining > 39f);
	}
}
