/*
 * Runs the royal dragon stage. A gate hit spawns the dragon chosen by the number hatched, and
 * WatchFight polls its health to keep its wounds in static dragonHealth; a kill lays an egg and
 * shows the report, and PostFight reloads the scene. Taking the egg to an incubator sets a hatch
 * time two hours ahead, and ReportIncubator hatches it once that time has passed, which raises
 * hatched and rebuilds the summed royal buffs. All progress lives in static fields, so it survives
 * the scene reload, and LoadState and SaveState carry it as four comma-separated values.
 */
using System.Collections;
using System.Text;
using UnityEngine;

/// <summary>
/// The royal dragons: a gate switch starts a fight with the next dragon, whose wounds carry over
/// between attempts. A defeated dragon leaves an egg that hatches in an incubator, and every
/// hatchling adds its royal passive buffs.
/// </summary>
public class RoyalDragonController : MonoBehaviour {
	const long HATCH_SECS = 2 * 3600;

	public enum ReportState { Hidden, Fighting, Defeated, ReportAndExit };
	public enum EggState { None, Laid, Incubating };

	public class Dragon {
		public UnitType type;
		public string name;

		public Dragon(UnitType type, string name) {
			this.type = type;
			this.name = name;
		}
	}

	/// <summary>
	/// Names follow the colours of the royal abilities (AbilityInfo.GetRoyalInfo), one per dragon.
	/// </summary>
	public static Dragon[] dragons = {
		new Dragon(UnitType.GreenDragon, "Green"),
		new Dragon(UnitType.RedDragon, "Red"),
		new Dragon(UnitType.YellowDragon, "Yellow"),
		new Dragon(UnitType.PurpleDragon, "Purple"),
		new Dragon(UnitType.BlueDragon, "Blue"),
		new Dragon(UnitType.EarthDragon, "Brown"),
		new Dragon(UnitType.NatureDragon, "Green"),
		new Dragon(UnitType.ArcticDragon, "Gray"),
		new Dragon(UnitType.BlackDragon, "Black"),
		new Dragon(UnitType.UndeadDragon, "Purple"),
		new Dragon(UnitType.FireDragon, "Red"),
		new Dragon(UnitType.EarthDragonBoss, "Brown"),
		new Dragon(UnitType.LavaDragon, "Yellow"),
		new Dragon(UnitType.IceDragon, "Blue"),
		new Dragon(UnitType.IceDragonBoss, "Gray"),
		new Dragon(UnitType.UndeadDragonBoss, "Black"),
	};

	public static RoyalDragonController inst = null;
	public static ReportState reportState = ReportState.Hidden;
	/// <summary>
	/// Picks the next dragon and counts how many royal buff sets are summed.
	/// </summary>
	public static int hatched = 0;
	// Health left on the next dragon (number hatched + 1); 0 means it is still unhurt.
	static long dragonHealth = 0;
	static EggState eggState = EggState.None;
	static long hatchTime = 0;
	/// <summary>
	/// Stays null until UpdateRoyalBuffs first runs, and GetRoyalBuff gives 0 until then.
	/// </summary>
	static float[] royalBuffs = null;

	public EndSpawn playerSpawn;
	public Transform dragonSpawn;
	public SwitchController[] gates;
	public SwitchController[] incubators;
	public SwitchController eggPrefab;

	private EnemyController dragon;
	/// <summary>
	/// Kept and reused on every pass of the WatchFight loop.
	/// </summary>
	private WaitForSeconds fightWait = new WaitForSeconds(0.5f);

	void Awake() {
		inst = this;
		GameManager.stageType = GameManager.StageType.RoyalDragons;
		reportState = ReportState.Hidden;
	}

	void Start() {
		UIUtils.AdjustThreshold();
		EnemyManager.waveCompleted = false;
		EnemyManager.ResetCounts();
		TreasureManager.ResetCounts();
		playerSpawn.spawnType = EndSpawn.SpawnType.Player;
		playerSpawn.AdjustCamera();

		// An egg not yet taken to an incubator waits in the open lair.
		SetupSwitches(gates, UnitType.GateSwitch, eggState == EggState.Laid);
		SetupSwitches(incubators, UnitType.Incubator, eggState == EggState.Incubating);
		if (eggState == EggState.Laid) {
			SwitchController egg = Instantiate(eggPrefab, dragonSpawn.position, dragonSpawn.rotation);
			egg.stats = new UnitStats(UnitStats.Build.PickUpObj, UnitType.None, 1, MissileManager.MissileType.None);
			egg.health = egg.stats.maxHealth;
		}

		if (TutorialSystem.IsReady(TutorialSystem.ID.RoyalDragons)) {
			GameManager.ts.Show(TutorialTextBox.Position.Low, "Hit the gate switch to fight the\nnext royal dragon. Its wounds stay\nuntil the next attempt.\n\nTake its egg to an incubator\nto hatch a royal hatchling.", true);
			TutorialSystem.SetDone(TutorialSystem.ID.RoyalDragons);
			GameManager.SaveSoon(60f);
		}
	}

	void SetupSwitches(SwitchController[] switches, UnitType type, bool on) {
		// Every switch in the array gets this same UnitStats instance; a Value of 1 shows the
		// switch as on.
		UnitStats stats = new UnitStats(UnitStats.Build.SwitchObj, type, 1, MissileManager.MissileType.None);
		foreach (SwitchController sc in switches) {
			sc.stats = stats;
			sc.health = stats.maxHealth;
			sc.Value = on ? 1 : 0;
		}
	}

	public void HitGate(SwitchController gate) {
		// A fight starts only when no fight or report is running and no egg is laid or incubating.
		if (reportState != ReportState.Hidden) return;
		if (eggState == EggState.Laid) {
			GameManager.ShowMessage("Dragon Egg", "Take the dragon egg to an\nincubator before the next fight.");
			return;
		}
		if (eggState == EggState.Incubating) {
			GameManager.ShowMessage("Royal Dragons", "The next royal dragon comes\nonce the egg has hatched.");
			return;
		}
		// The player drops its target before calling, so the gate passed in is null.
		foreach (SwitchController sc in gates) {
			sc.Value = 1;
		}
		reportState = ReportState.Fighting;
		QuestManager.UpdateQuests(QuestManager.Type.RoyalDragons, 1);
		GameManager.sm.SelectMusic(SoundManager.Music.RoyalFight);

		// Royal dragon n is level 30+10*(n-1); past 16 the dragons come round again.
		int drgNum = hatched + 1;
		// Worked example: with hatched at 16, drgNum is 17, the index is 16 % 16 = 0 (the green
		// dragon) and the level is 30 + 10 * 16 = 190.
		UnitType type = dragons[(drgNum - 1) % dragons.Length].type;
		dragon = EnemyManager.SpawnEnemy(type, dragonSpawn.position, dragonSpawn.rotation, UnitStats.Build.Royal, 30 + 10 * (drgNum - 1));
		EnemyManager.AddedEnemies(UnitStats.Build.Royal, type, 1);
		dragon.alwaysAgro = true;
		dragon.StartPlaying();
		// Set after StartPlaying so the saved wounds replace the spawned health; 0 leaves the
		// dragon at full health.
		if (dragonHealth > 0) {
			dragon.health = dragonHealth;
		}
		StartCoroutine(WatchFight());
	}

	IEnumerator WatchFight() {
		while (reportState == ReportState.Fighting) {
			yield return fightWait;
			// PostFight can change the state during the wait, so the state is checked again before
			// the dragon is judged.
			if (reportState != ReportState.Fighting) break;
			// A destroyed dragon counts as defeated, just like one with no health left.
			if (dragon == null || dragon.health <= 0) {
				dragonHealth = 0;
				eggState = EggState.Laid;
				reportState = ReportState.Defeated;
				GameManager.SaveNow();
				GameManager.ShowReport();
			} else if (dragon.health != dragonHealth) {
				dragonHealth = dragon.health;
				GameManager.SaveSoon(60f);
			}
		}
	}

	/// <summary>
	/// After the report of a lost or won fight the scene starts again, keeping the dragon's wounds.
	/// </summary>
	public void PostFight() {
		// After a win WatchFight has already cleared dragonHealth and left the Fighting state, so
		// only a fight that is still running keeps its wounds here.
		if (reportState == ReportState.Fighting && dragon != null && dragon.health > 0) {
			dragonHealth = dragon.health;
		}
		reportState = ReportState.Hidden;
		GameManager.SaveNow();
		GameManager.LoadScene(Names.RoyalDragonsScene, false);
	}

	public void HitIncubator(SwitchController incubator) {
		// Only the egg can be carried here, and only onto an incubator.
		if (incubator == null || incubator.stats.type != UnitType.Incubator || eggState != EggState.Laid) return;
		PlayerManager.RemoveCarryItem();
		eggState = EggState.Incubating;
		// Holds Unix seconds, compared with UnixTime.CurrentTimeSecs in ReportIncubator.
		hatchTime = UnixTime.CurrentTimeSecs() + HATCH_SECS;
		incubator.Value = 1;
		GameManager.SaveNow();
	}

	public void ReportIncubator() {
		long now = UnixTime.CurrentTimeSecs();
		string msg;
		// Nothing hatches the egg on a timer; it hatches only when the incubator is reported after
		// hatchTime.
		if (eggState == EggState.Incubating && now >= hatchTime) {
			Hatch();
			// Hatch has already raised hatched, so this is the info of the dragon that just
			// hatched.
			AbilityInfo info = AbilityInfo.GetRoyalInfo(hatched);
			msg = "The egg has hatched into the\n" + info.label + ":\n" + info.desc;
		} else if (eggState == EggState.Incubating) {
			// Rounds up to whole minutes, so 3601 seconds left gives (3601 + 59) / 60 = 61
			// minutes, shown as "1h 1m".
			long mins = (hatchTime - now + 59) / 60;
			msg = "The dragon egg will hatch\nin " + (mins / 60) + "h " + (mins % 60) + "m.";
		} else if (eggState == EggState.Laid) {
			msg = "Bring the dragon egg here\nto hatch it.";
		} else {
			msg = "Defeat the next royal dragon\nfor an egg to hatch here.";
		}
		GameManager.ShowMessage("Incubator", msg);
	}

	void Hatch() {
		hatched++;
		eggState = EggState.None;
		hatchTime = 0;
		UpdateRoyalBuffs();
		AchManager.SetTrophyValue(AchManager.TrophyType.Hatchling, hatched);
		foreach (SwitchController sc in incubators) {
			sc.Value = 0;
		}
		GameManager.SaveNow();
	}

	public static float GetRoyalBuff(AbilityInfo.Buff buff) {
		return royalBuffs != null ? royalBuffs[(int)buff] : 0f;
	}

	/// <summary>
	/// Sums the royal abilities of every hatched dragon.
	/// </summary>
	public static void UpdateRoyalBuffs() {
		// Sized to Buff.LAST so it can be indexed by any buff below LAST.
		if (royalBuffs == null) {
			royalBuffs = new float[(int)AbilityInfo.Buff.LAST];
		}
		// Cleared first so that repeated calls rebuild the totals instead of adding to them.
		for (int b = 0; b < royalBuffs.Length; b++) {
			royalBuffs[b] = 0f;
		}
		// Dragon numbers start at 1, matching the drgNum used by HitGate and ReportIncubator.
		for (int drgNum = 1; drgNum <= hatched; drgNum++) {
			((AbilityInfo.BuffSet)AbilityInfo.GetRoyalInfo(drgNum).actionVal).Add(royalBuffs);
		}
	}

	public static void ResetState() {
		hatched = 0;
		dragonHealth = 0;
		eggState = EggState.None;
		hatchTime = 0;
		UpdateRoyalBuffs();
	}

	// Format: hatched,dragonHealth,eggState,hatchTime
	public static void LoadState(string state) {
		string[] parts = state.Split(',');
		int num;
		long val;
		// A missing or unparsable part keeps that field's current value, a negative count becomes
		// 0, and an egg state outside None..Incubating is ignored. For example, "3,5000,1,0" gives
		// 3 hatched, 5000 health left on the fourth dragon and a laid egg.
		if (parts.Length > 0 && int.TryParse(parts[0], out num)) hatched = Mathf.Max(num, 0);
		if (parts.Length > 1 && long.TryParse(parts[1], out val)) dragonHealth = val;
		if (parts.Length > 2 && int.TryParse(parts[2], out num) && num >= 0 && num <= (int)EggState.Incubating) eggState = (EggState)num;
		if (parts.Length > 3 && long.TryParse(parts[3], out val)) hatchTime = val;
		// The buffs are rebuilt here because they are derived from hatched and are not saved.
		UpdateRoyalBuffs();
	}

	public static StringBuilder SaveState(StringBuilder builder) {
		// Writes the fields in the same order that LoadState reads them.
		builder.Append(hatched).Append(',').Append(dragonHealth).Append(',')
			.Append((int)eggState).Append(',').Append(hatchTime);
		return builder;
	}
}
