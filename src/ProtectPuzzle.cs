/*
 * Runs the civilian rescue puzzle. Setup places a crystal switch on the map and keeps the
 * InnerSpawns group. Each PuzzleUpdate, whatever unit it is given, hides that switch and fills
 * every empty civilian and enemy slot at those spawn points. IsDone polls for the end state: it
 * finishes once all enemies are dead and a civilian lives, or shows the switch again if nobody
 * survived so the player can summon a fresh round. The civilian and enemy arrays are sized once
 * and reused across rounds.
 */
using UnityEngine;

public class ProtectPuzzle : Puzzle
{
	private static Color[] skinColors = new Color[]{
		new Color(0.80f, 0.67f, 0.53f),
		new Color(0.93f, 0.80f, 0.67f),
		new Color(0.60f, 0.40f, 0.20f),
		new Color(1.00f, 0.93f, 0.87f),
	};
	/// <summary>
	/// The Color.clear entry is not drawn as hair; picking it makes the NPC bald.
	/// </summary>
	private static Color[] hairColors = new Color[]{
		Color.clear,
		Color.black,
		new Color(0.27f, 0.13f, 0.00f),
		new Color(0.80f, 0.60f, 0.40f),
		new Color(0.40f, 0.00f, 0.00f),
	};
	private static readonly Color[] eyeColors = new Color[]{
		new Color(0.00f, 0.40f, 1.00f),
		new Color(0.00f, 1.00f, 0.40f),
		new Color(0.40f, 0.13f, 0.00f),
	};

	private Mode	mode;
	private Transform	spawnLocns;
	private SwitchController	startSwitch;
	private EnemyController[]	enemies;
	private UnitController[]	chased;
	private bool	done;
	/// <summary>
	/// Time.time before which IsDone skips the survival check.
	/// </summary>
	private float	nextCheck;

	public enum Mode
	{
		Civilians,
	}

	private static string[] civHelp = new string[]{
		"Save the Civilians",
		"Attack the crystal to summon the civilians.\n\nThis will also summon enemies too.\n\nThe portal will open if at least one civilian is still alive after you have kill all the enemies.",
		"\nIf all the civilians die as well as the enemies, then attack the crystal switch to try and save the civilians again.",
	};

	public override void Setup(TowerMapController mapController,
		Transform map, params object[] options)
	{
		mode = (Mode)options[0];
		switch (mode)
		{
		case Mode.Civilians:
			AddStartSwitch(map);
			break;
		}
	}

	public override string[] HelpText()
	{
		switch (mode)
		{
		case Mode.Civilians: return civHelp;
		}
		return null;
	}

	private void AddStartSwitch(Transform map)
	{
		// The switch sits one unit below the second child of the Enemies group, with a random yaw.
		Transform spot = map.Find(Names.MapItems.Enemies.ToString()).GetChild(1);
		Quaternion rot = Quaternion.AngleAxis(Random.Range(-180.0f, 180.0f), Vector3.up);
		startSwitch = EnemyManager.SpawnUnitObj(map, UnitStats.Build.SwitchObj,
			UnitType.CrystalSwitch, spot.localPosition + Vector3.down, rot) as SwitchController;
		startSwitch.Value = 1;
		spawnLocns = map.Find(Names.MapItems.InnerSpawns.ToString());
	}

	public override void PuzzleUpdate(UnitController targetUnit, UnitController carryUnit)
	{
		switch (mode)
		{
		case Mode.Civilians:
			startSwitch.gameObject.SetActive(false);
			startSwitch.Value = 1;
			AddCivilians();
			AddEnemies();
			break;
		}
	}

	private void AddCivilians()
	{
		if (chased == null)
		{
			// Around 3 to 4 civilians. At floor 0 the base is 3, jittered to 2.4..3.6 and clamped
			// to 3..3.6, so it is usually 3.
			int count = TowerRange(3, 4);
			chased = new UnitController[count];
		}

		// Civilians take spawn children 0..count-1. Only slots that compare equal to null are
		// respawned; a slot still holding a unit is kept as it is.
		for (int i = 0; i < chased.Length; i++)
		{
			if (chased[i] != null) continue;

			Vector3 cpos = spawnLocns.GetChild(i).transform.position;
			chased[i] = SpawnChased(cpos, UnitType.Civilian);
		}
	}
	private void AddEnemies()
	{
		if (enemies == null)
		{
			// 3 to 12 enemies. At floor 50 the base is 7.5, jittered to 6..9.
			int count = TowerRange(3, 12);
			enemies = new EnemyController[count];
		}

		int nChased = chased.Length;
		int level = EnemyLevel();
		EnemyInfo.SetWaveRange(TowerSelController.StageWaves());
		for (int i = 0; i < enemies.Length; i++)
		{
			if (enemies[i] != null) continue;

			UnitType enemy = EnemyInfo.GetWaveEnemy(Random.Range(-1.0f, 1.0f));
			// Enemy spawns come after the civilian spawns, so InnerSpawns must have at least
			// civilians + enemies children (up to 16) or GetChild throws.
			Vector3 epos = spawnLocns.GetChild(i + nChased).transform.position;
			Quaternion rot = Quaternion.AngleAxis(Random.Range(-180.0f, 180.0f), Vector3.up);
			enemies[i] = EnemyManager.SpawnEnemy(enemy, epos, rot, UnitStats.Build.None, level);
			enemies[i].alwaysAgro = true;
			EnemyManager.AddedEnemies(UnitStats.Build.None, enemy, 1);
			enemies[i].StartPlaying();
		}
	}

	private UnitController SpawnChased(Vector3 pos, UnitType type)
	{
		int level = EnemyLevel();
		Quaternion rot = Quaternion.AngleAxis(Random.Range(-180.0f, 180.0f), Vector3.up);
		UnitController civilian = PlayerManager.SpawnFollower(type, level, pos);
		civilian.SetScale(1.0f, 4.0f);
		civilian.transform.localRotation = rot;
		civilian.chased = true;
		NpcController npc = civilian.GetComponent<NpcController>();
		if (npc != null)
		{
			npc.skinColor = skinColors[Random.Range(0, skinColors.Length)];
			npc.hairColor = hairColors[Random.Range(0, hairColors.Length)];
			// Color.clear is the bald marker from hairColors.
			if (npc.hairColor == Color.clear)
				npc.bald = true;
			npc.eyeColor = eyeColors[Random.Range(0, eyeColors.Length)];

			// Only equipment slots 1, 3 and 4 are overwritten; the other slots keep what the
			// follower already had.
			npc.equipTypes[1] = ItemType.Id.Special1Torso;
			npc.equipTypes[3] = ItemType.Id.Special1Legs;
			npc.equipTypes[4] = ItemType.Id.Special1Feet;
		}
		civilian.StartPlaying();
		return civilian;
	}

	private void UpdateDone()
	{
		switch (mode)
		{
		case Mode.Civilians:
			// Until the switch is first hit both arrays are null, so nothing is checked and the
			// HUD is not updated.
			if (enemies != null && chased != null)
			{
				// check if all enemies are dead
				int enemiesAlive = 0;
				for (int i = 0; i < enemies.Length; i++)
				{
					if (enemies[i] != null && enemies[i].health > 0)
					{
						enemiesAlive++;
					}
				}
				// if all enemies are dead
				if (enemiesAlive == 0)
				{
					// check if any civilians live
					bool cAlive = false;
					for (int i = 0; i < chased.Length; i++)
					{
						if (chased[i] != null && chased[i].health > 0)
						{
							cAlive = true;
						}
					}

					// if at least one civilian has survived, open portal
					if (cAlive)
					{
						done = true;
					}
					else
					{
						// Showing the switch again lets the player hit it; the next PuzzleUpdate
						// respawns civilians and enemies into the empty slots.
						startSwitch.gameObject.SetActive(true);
					}
				}

				// update progress
				if (HudController.inst != null)
				{
					// if switch is active, then zero enemies need to be killed
					// if called them, reset to full number of enemies
					int nDead = (startSwitch.gameObject.activeSelf) ? 0 :
						enemies.Length - enemiesAlive;
					HudController.inst.ShowProgress("Enemies", nDead,
						enemies.Length);
				}
			}
			break;
		}
	}

	public override bool IsDone()
	{
		if (!done && Time.time >= nextCheck)
		{
			// Checks at most every 0.2 s; once done is set, polling stops for good.
			nextCheck = Time.time + 0.2f;
			UpdateDone();
		}
		return done;
	}
}
