using UnityEngine;

/// <summary>
/// A marker that spawns the player, a boss or an exit portal once, after the map is set up.
/// </summary>
public class EndSpawn : MonoBehaviour
{
	public enum SpawnType { None, Player, Boss, Teleport };

	public Transform endMarker;
	public SpawnType spawnType;

	private bool created;

	// Initialize

	private void Start()
	{
		endMarker.gameObject.SetActive(false);

		// Set up camera

		AdjustCamera();
	}

	// Set up camera to follow

	public void AdjustCamera()
	{
		if (spawnType == SpawnType.Player && CameraRig.inst != null)
		{
			CameraRig.inst.SetFirst();
			CameraRig.inst.RigUpdate(transform, Vector3.down); // Fly in from down below and over
		}
	}

	// Spawn after map establishment (to work with backtracking)

	private void Update()
	{
		// Each marker acts once; created stays true for the life of this object.
		if (created || spawnType == SpawnType.None)
		{
			return;
		}

		PlayerController player = PlayerManager.current;

		if (spawnType == SpawnType.Player)
		{
			// With no player yet the marker spawns one; otherwise the existing player is moved
			// here when backtracking.
			if (player == null) // Not yet spawned
			{
				// Spawn

				player = GameManager.pm.SpawnPlayer(transform.position + Vector3.down, transform.rotation);
				player.StartPlaying();
			}
			else // Backtracking
			{
				GameManager.cameraDir = transform.rotation; // Camera needs proper orientation
				player.ResumeNext(transform.position); // Move to next spawn
			}

			created = true;
		}
		else if (spawnType == SpawnType.Boss && player != null && player.health > 0L)
		{
			// Create the boss here

			int stage = GameManager.stage, wave = GameManager.wave;
			UnitType boss = EnemyInfo.GetWaveBoss(stage, wave);
			// The last wave of a stage uses the Boss build and earlier boss waves use
			// MiniBoss; stage is one-based.
			UnitStats.Build build = wave == EnemyInfo.stageBosses[stage - 1].Length ?
				UnitStats.Build.Boss : UnitStats.Build.MiniBoss;

			EnemyController bossEnemy = EnemyManager.SpawnEnemy(
				boss,
				transform.position + Vector3.down,
				transform.rotation,
				build, 0);

			// Set up for battle

			bossEnemy.LookTowards(player.transform.position);
			// The boss drops an exit portal when it dies.
			bossEnemy.spawnExit = true;
			EnemyManager.AddedEnemies(build, boss, 1);
			bossEnemy.StartPlaying(); // Fight immediately for bosses
			created = true;
		}
		else if (spawnType == SpawnType.Teleport)
		{
			// Spawn on whichever map is active

			ExitPortal portal = Instantiate(GameManager.em.exitPortal);
			// The portal is deactivated while it is reparented and placed, then shown.
			portal.gameObject.SetActive(false); // A bit faster this way
			portal.transform.SetParent(transform.parent, false);
			portal.transform.localPosition = transform.localPosition + Vector3.down;
			portal.transform.localRotation = transform.localRotation;
			portal.name = "ExitPortal";
			portal.gameObject.SetActive(true);
			created = true;
		}
	}
}
