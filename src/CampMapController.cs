/*
 * Sets up a camp battle map when the scene starts. Start resets the enemy and treasure counters,
 * finds the Terrain and Maps roots, and clones the current stage's item set. It then swaps in that
 * set's floor objects and its textures for the first four terrain layers, and shows only the
 * selected map, filling it with trees, rocks, decorations, treasure, enemies and spawn points.
 * Every step reads the cloned stageItems, so the clone must exist before any of them runs, and
 * each step returns early if the object it edits was not found.
 */
using UnityEngine;
using UnityEngine.UI;

public class CampMapController : MapController
{
	public Transform floor;

	const int TREASURE_PERCENT = 20;

	StageItems stageItems;
	Terrain terrain;
	Transform maps;

	/// <summary>
	/// Falls back to the Plain stage type before Start runs when no stage type was chosen.
	/// </summary>
	void Awake()
	{
		if (GameManager.stageType == GameManager.StageType.None)
		{
			GameManager.stageType = GameManager.StageType.Plain;
		}
	}

	void Start()
	{
		UIUtils.AdjustThreshold();
		EnemyManager.waveCompleted = false;
		EnemyManager.ResetCounts();
		TreasureManager.ResetCounts();
		GameObject rootObj = UIUtils.FindRootObj("Terrain");
		if (rootObj != null)
		{
			terrain = rootObj.GetComponent<Terrain>();
		}
		rootObj = UIUtils.FindRootObj("Maps");
		if (rootObj != null)
		{
			maps = rootObj.transform;
		}

		// StageItems are permanent assets in StageItemHolder 1st child.
		stageItems = Instantiate(GameManager.GetStageItems(0));
		// Because stageItems is a clone, the floor reparented below and the textures read
		// afterwards come from this copy, not from the permanent asset.
		ReplaceFloor();
		ChangeTextures();
		ActivateMaps();
		HudController.inst.ShowStarProgress(0f);
		EnemyManager.showProgress = true;
	}

	void ReplaceFloor()
	{
		if (floor == null)
		{
			return;
		}

		// The old floor children are destroyed before the stage floor moves in, so the old floor
		// does not stay alongside the new one.
		foreach (Transform child in floor)
		{
			Destroy(child.gameObject);
		}

		Transform floorAdd = stageItems.floor;
		if (floorAdd != null)
		{
			// worldPositionStays true keeps the floor where it sits in the item set instead of
			// offsetting it by the floor transform.
			floorAdd.SetParent(floor, true);
			floorAdd.gameObject.SetActive(true);
		}
	}

	void ChangeTextures()
	{
		// With fewer than four layers, the fixed indices 0 to 3 used below would be out of range.
		if (terrain == null || terrain.terrainData.splatPrototypes.Length < 4)
		{
			return;
		}

		SplatPrototype[] oldProto = terrain.terrainData.splatPrototypes;
		SplatPrototype[] newProto = new SplatPrototype[oldProto.Length];

		// Each layer is copied field by field so that tiling, normal maps and surface values carry
		// over and only the textures change.
		for (int i = 0; i < oldProto.Length; ++i)
		{
			newProto[i] = new SplatPrototype();
			newProto[i].texture = oldProto[i].texture;
			newProto[i].normalMap = oldProto[i].normalMap;
			newProto[i].tileOffset = oldProto[i].tileOffset;
			newProto[i].tileSize = oldProto[i].tileSize;
			newProto[i].metallic = oldProto[i].metallic;
			newProto[i].smoothness = oldProto[i].smoothness;
		}

		newProto[0].texture = stageItems.baseTexture;
		newProto[1].texture = stageItems.patchTexture;
		newProto[2].texture = stageItems.pathTexture;
		newProto[3].texture = stageItems.heightTexture;

		// The layers change only when the whole array is assigned back through the property.
		terrain.terrainData.splatPrototypes = newProto;
	}

	void ActivateMaps()
	{
		// A negative map number leaves every map and the Maps root in their current active state.
		if (maps == null || GameManager.mapNum < 0)
		{
			return;
		}

		string mapName = "Map" + GameManager.mapNum;

		foreach (Transform child in maps)
		{
			// Only the child named Map plus the number, such as Map3 for mapNum 3, is shown and
			// set up, and every other child is deactivated.
			bool showChild = (child.name == mapName);
			if (child.gameObject.activeSelf != showChild)
			{
				child.gameObject.SetActive(showChild);
			}
			if (!showChild)
			{
				continue;
			}

			SetupMapItems(child, Names.MapItems.Trees, stageItems.trees, Vector3.down);
			SetupMapItems(child, Names.MapItems.Rocks, stageItems.rocks, Vector3.down);
			SetupMapItems(child, Names.MapItems.Decos, stageItems.decos, 0.1f * Vector3.down);

			int stage = GameManager.stage;
			int maxWave = CampSelController.MaxWave(stage) - 1;
			// Get the wave this player is currently on as a float between 0 ... 1 inclusive
			float wavePercent = Mathf.Clamp01((GameManager.wave - 1f) / (maxWave - 1));
			// Calculate what kind of wave this is 60 * (stage - 1) + (0 ... 100)
			int eliteAvg = stage <= 7 ? 60 * (stage - 1) + Mathf.RoundToInt(100 * wavePercent) : 50 + Mathf.RoundToInt(50 * wavePercent);
			// Extra elite share for stages up to 7 (0 ... 200), none after that
			int eliteAddOn = stage <= 7 ? 40 * Mathf.Clamp(stage - 2, 0, 5) : 0;
			// Set up treasure and the enemies on this map
			SetupTreasure(child, Names.MapItems.Treasures, TREASURE_PERCENT, maxWave);
			// Enemies take eliteAddOn and Critters take the rest, so the two shares add up to
			// eliteAvg. For example, stage 3 with maxWave 10 and wave 4 gives wavePercent 3/9,
			// eliteAvg 120 + 33 = 153, Enemies 40 and Critters 113. After stage 7, eliteAvg runs
			// from 50 to 100 and Critters get all of it.
			SetupEnemies(child, Names.MapItems.Enemies, maxWave, 0, eliteAddOn);
			SetupEnemies(child, Names.MapItems.Critters, maxWave, 0, eliteAvg - eliteAddOn);

			// Marks the player start and the boss point among this map's EndPoints children.
			SelectPlayerSpawn(child, Names.MapItems.EndPoints);
		}

		// The Maps root is switched on only after the chosen map has been set up.
		maps.gameObject.SetActive(true);
	}

	// Pick start to appear in front of the player (lowest z when looking down +y axis).
	protected void SelectPlayerSpawn(Transform map, Names.MapItems mapItems)
	{
		Transform spawnTransform = map.Find(mapItems.ToString());

		if (spawnTransform == null)
		{
			return;
		}
		EndSpawn start = null;
		float startVal = 0f;
		EndSpawn end = null;
		float endVal = 0f;

		foreach (Transform child in spawnTransform)
		{
			EndSpawn spawn = child.GetComponent<EndSpawn>();
			if (spawn == null)
			{
				continue;
			}

			// Z after inverse rotation.
			float spawnVal = (Quaternion.Inverse(GameManager.cameraDir) * spawn.transform.position).z;
			// Strict comparisons keep the first spawn on ties. For example, rotated z values 2, -5
			// and 8 make the -5 spawn the player start and the 8 spawn the boss.
			if (start == null || spawnVal < startVal)
			{
				start = spawn;
				startVal = spawnVal;
			}
			if (end == null || spawnVal > endVal)
			{
				end = spawn;
				endVal = spawnVal;
			}
		}

		if (start != null)
		{
			start.spawnType = EndSpawn.SpawnType.Player;
			start.AdjustCamera();
		}
		// A single EndSpawn is both the lowest and the highest, so it stays the player start and
		// no boss point is assigned.
		if (end != null && end != start)
		{
			end.spawnType = EndSpawn.SpawnType.Boss;
		}
	}
}
