using System.Collections;
using UnityEngine;

/// <summary>
/// Runs a tower floor: the platforms Map1..Map7 of the root "Maps" in turn, each with a puzzle.
/// A solved puzzle opens a portal to the next platform, and the last one ends the floor.
/// </summary>
public class TowerMapController : MapController {
	// The report pays by platforms done, 0 to 7 (mapNum - 1).
	const int NUM_PLATFORMS = 7;

	public static long rewardXp = 0;
	public static long rewardCoins = 0;

	static Transform currMap = null;
	Transform maps;

	void Start() {
		UIUtils.AdjustThreshold();
		EnemyManager.waveCompleted = false;
		EnemyManager.ResetCounts();
		TreasureManager.ResetCounts();
		rewardXp = 0;
		rewardCoins = 0;
		GameManager.mapNum = 1;
		currMap = null;
		maps = UIUtils.FindRootObj("Maps").transform;
		foreach (Transform child in maps) {
			child.gameObject.SetActive(false);
		}
		maps.gameObject.SetActive(true);
		StartCoroutine(RunPlatform());
	}

	/// <summary>
	/// The grid rotation in the platform's own space that lines the puzzle up with the view.
	/// </summary>
	public static Quaternion MapAngle() {
		if (currMap == null) {
			return GameManager.cameraDir;
		}
		return Quaternion.Inverse(currMap.rotation) * GameManager.cameraDir;
	}

	public void SetupPuzzleEnemies(Transform map, int enemyLevel) {
		SetupEnemies(map, Names.MapItems.Enemies, TowerSelController.StageWaves(), enemyLevel, 0);
	}

	IEnumerator RunPlatform() {
		int platform = GameManager.mapNum;
		// The last platform's count stays until this one's puzzle shows its own.
		HudController.inst.HideProgress();
		if (currMap != null) {
			currMap.gameObject.SetActive(false);
		}
		currMap = maps.Find("Map" + platform);
		currMap.gameObject.SetActive(true);

		// The first end point is the platform's start and the last one its exit.
		Transform ends = currMap.Find(Names.MapItems.EndPoints.ToString());
		EndSpawn start = ends.GetChild(0).GetComponent<EndSpawn>();
		GameManager.cameraDir = start.transform.rotation;
		start.spawnType = EndSpawn.SpawnType.Player;
		start.AdjustCamera();

		// The last platform holds the boss, the others a puzzle of any layout.
		Puzzle.Layout layout = platform == NUM_PLATFORMS ? Puzzle.Layout.LAST :
			(Puzzle.Layout)Random.Range(0, (int)Puzzle.Layout.LAST);
		Puzzle puzzle = Puzzle.Create(this, currMap, layout);
		HudController.helpBookText = puzzle.HelpText();
		if (HudController.helpBookText != null) {
			Vector3 pos = start.transform.localPosition + start.transform.localRotation * (2f * Vector3.right) + Vector3.down;
			EnemyManager.SpawnUnitObj(currMap, UnitStats.Build.SwitchObj, UnitType.HelpBook, pos, start.transform.localRotation);
		}

		// The puzzles pace their own checks and are asked every frame.
		while (!puzzle.IsDone()) {
			yield return null;
		}
		puzzle.GiveReward();
		GameManager.mapNum = platform + 1;
		OpenPortal(ends.GetChild(ends.childCount - 1), platform == NUM_PLATFORMS);
	}

	void OpenPortal(Transform exit, bool lastPlatform) {
		ExitPortal portal = Instantiate(GameManager.em.exitPortal);
		portal.transform.SetParent(currMap, false);
		portal.transform.localPosition = exit.localPosition + Vector3.down;
		portal.transform.localRotation = exit.localRotation;
		portal.name = "ExitPortal";
		// The last portal keeps its default, which ends the floor and shows the report.
		if (!lastPlatform) {
			portal.SetMsgListener(gameObject, "NextPlatform");
		}
	}

	void NextPlatform() {
		// The portal can trigger again before the player has moved on.
		if (currMap.name != "Map" + GameManager.mapNum) {
			StartCoroutine(RunPlatform());
		}
	}
}
