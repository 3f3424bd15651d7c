using UnityEngine;

/// <summary>
/// Spawns a main enemy and optional critters once, up to a limit, or on a repeating period while
/// the player is near.
/// </summary>
public class EnemySpawn : MonoBehaviour
{
	private const float SPAWN_RANGE = 20f; // Range to allow spawning
	private const float CRITTER_SCALE = .5f; // Critter scale is other enemy scales times this
	/// <summary>
	/// Infinite spawners skip a spawn tick while this many enemies are active; the timer still
	/// advances.
	/// </summary>
	private const int MAX_INFINITE_SPAWN = 50; // High number of enemies to prevent further spawns until one dies

	public enum EnemyState { Normal, Critter, Landing };
	public enum SpawnType { Once, Limited, Infinite };

	// Offsets for critters that can be spawned

	private static readonly Vector3[] critterOffsets = new Vector3[]
	{
		new Vector3(-1.5f, 0f, 0f), new Vector3(-1f, 0f, 1f), new Vector3(0f, 0f, 1.5f), new Vector3(1f, 0f, 1f),
		new Vector3(1.5f, 0f, 0f), new Vector3(1f, 0f, -1f), new Vector3(0f, 0f, -1.5f), new Vector3(-1f, 0f, -1f),
		new Vector3(0f, 0f, .6f), new Vector3(-.4f, 0f, -.4f), new Vector3(.4f, 0f, -.4f),
		new Vector3(-2.5f, 0f, 0f), new Vector3(-2.2f, 0f, 1.3f), new Vector3(-1.3f, 0f, 2.2f), new Vector3(0f, 0f, 2.5f),
		new Vector3(1.3f, 0f, 2.2f), new Vector3(2.2f, 0f, 1.3f), new Vector3(2.5f, 0f, 0f), new Vector3(2.2f, 0f, -1.3f),
		new Vector3(1.3f, 0f, -2.2f), new Vector3(0f, 0f, -2.5f), new Vector3(-1.3f, 0f, -2.2f), new Vector3(-2.2f, 0f, -1.3f)
	};

	// Pause for other spawners

	public static bool pauseSpawning = false;

	// Names

	public Transform enemyMarker;
	public UnitType chosenEnemy; // For enemy battles
	public EnemyState enemyState;
	public int enemyLevel;
	public int critterLevel;
	public SpawnType spawnType;
	public int numCritters = -1; // Extra critters for set battles
	public float spawnPeriod = 10f; // Infinite spawner default
	public int spawnLimit = 1; // Limited spawner
	public Transform spawnCenter; // Starting position for spawns - otherwise use transform below

	private int spawnCount;
	private float dormantTime; // Don't spawn right away
	private float spawnTime = -1f; // Next time to spawn

	// Initialize

	private void Start()
	{
		if (enemyMarker != null)
		{
			enemyMarker.gameObject.SetActive(false);
		}

		// Reset spawning for a new scene

		if (pauseSpawning)
		{
			// A static flag would carry over between scenes, so each spawner clears it on start.
			pauseSpawning = false;
		}
	}

	// Manage spawning

	private void Update()
	{
		// Dormant

		if (dormantTime > 0f)
		{
			dormantTime -= Time.deltaTime;
			return;
		}

		// Get player for distance checks

		PlayerController player = PlayerManager.current;
		if (player == null || player.health <= 0L)
		{
			return;
		}
		
		if (spawnType != SpawnType.Infinite && spawnCount >= spawnLimit)
		{
			// Limited and Once spawners switch off after spawnLimit spawns; Once relies on
			// spawnLimit staying 1.
			gameObject.SetActive(false); // All set for the battle
			return;
		}

		// Spawn

		if (spawnTime >= 0f && Time.time >= spawnTime)
		{
			bool pause = pauseSpawning;

			// Check other spawner pause

			if (spawnType == SpawnType.Infinite &&
				EnemyManager.ActiveCount() >= MAX_INFINITE_SPAWN)
			{
				pause = true;
			}

			if (!pause)
			{
				SpawnEnemy(player);
			}

			spawnTime = Time.time + spawnPeriod;
		}

		// Discover when player gets in range

		if (spawnCount == 0)
		{
			// Until the first spawn, the spawner checks the range once a second and fires right
			// away when the player is within SPAWN_RANGE.
			if ((player.transform.position - transform.position).sqrMagnitude <= SPAWN_RANGE * SPAWN_RANGE)
			{
				spawnTime = Time.time;
			}
			else
			{
				dormantTime = 1f;
			}
		}
	}

	// Perform actual enemy spawning

	private void SpawnEnemy(PlayerController player)
	{
		// Main enemy (skip if none is chosen for flexibility)

		if (chosenEnemy != UnitType.None)
		{
			// Spawn within range and face player

			Vector3 p = spawnCenter != null ? spawnCenter.position : transform.position + Vector3.down;

			UnitStats.Build forcedBuild = enemyState == EnemyState.Critter ? UnitStats.Build.Critter : UnitStats.Build.None;

			EnemyController enemy = EnemyManager.SpawnEnemy(chosenEnemy, p, transform.rotation,
				forcedBuild, forcedBuild == UnitStats.Build.Critter ? critterLevel : enemyLevel);

			if (enemyState == EnemyState.Landing)
			{
				enemy.SetLanding();
			}
			else
			{
				enemy.LookTowards(player.transform.position);
			}

			if (spawnType != SpawnType.Once)
			{
				enemy.alwaysAgro = true;
			}

			// Register infinite spawn

			if (spawnType == SpawnType.Infinite)
			{
				// Infinite spawns are registered here; set battles are expected to be counted
				// elsewhere.
				EnemyManager.AddedEnemies(forcedBuild, chosenEnemy, 1);
			}

			// Become active

			enemy.StartPlaying();
		}

		// Critters per battle info

		if (numCritters > 0)
		{
			// Stage is one-based; stageCritters must have an entry for every stage.
			UnitType[] critterChoices = EnemyInfo.stageCritters[GameManager.stage - 1];

			// Critters are sometimes spawned around main enemy (max 8), otherwise spawned alone (all positions)

			int numOffsets = chosenEnemy != UnitType.None ? 8 : critterOffsets.Length;

			// Random order for spawning

			int[] order = new int[numOffsets];
			for (int i = 0; i < numOffsets; ++i)
			{
				// Inside-out Fisher-Yates shuffle that gives a random permutation of offset
				// indices, so no two critters share a spot.
				int random = i > 0 ? UnityEngine.Random.Range(0, i + 1) : 0; // inclusive in Unity
				order[i] = order[random];
				order[random] = i;
			}

			// Spawn pool around spawner

			Vector3 p = spawnCenter != null ? spawnCenter.position : transform.position;
			// Critters are capped by the available offsets, so numCritters above the offset count
			// is silently reduced.
			for (int i = 0; i < numCritters && i < numOffsets; ++i)
			{
				// Ignore enemy rate when forcing list

				UnitType type = critterChoices[UnityEngine.Random.Range(0, critterChoices.Length)];

				Vector3 pos = p + critterOffsets[order[i]] +
					new Vector3(UnityEngine.Random.Range(-.25f, .25f), 0f, UnityEngine.Random.Range(-.25f, .25f));

				// Get smaller size

				EnemyController enemy = EnemyManager.SpawnEnemy(type, pos, transform.rotation, UnitStats.Build.Critter, critterLevel);
				enemy.LookTowards(player.transform.position);

				if (spawnType != SpawnType.Once)
				{
					enemy.alwaysAgro = true;
				}

				// Become active

				enemy.StartPlaying();
			}

			// Register infinite spawn

			if (spawnType == SpawnType.Infinite)
			{
				// Register only as many critters as will be spawned

				EnemyManager.AddedEnemies(UnitStats.Build.Critter, UnitType.None, Mathf.Min(numCritters, numOffsets));
			}
		}

		// Count self as one spawn

		spawnCount++;
	}
}
