/*
 * Runs the campaign map screen, where the camera pans sideways over twelve stage scenes and a UI
 * layer of battle points follows it. Start measures how many screen pixels one world meter spans,
 * snaps the remembered camera position to a stage the player has reached, builds the battle points
 * and lines, and starts a coroutine that stands idle enemies in nearby scenes. Update turns drags,
 * release flicks and scroll-button requests into calls to MoveCameraX, each followed by
 * UpdateScenery. UpdateScenery swaps terrain textures and creates scenery holders when the nearest
 * scene changes. Clicking a point opens the difficulty menu, and choosing a difficulty loads that
 * stage and wave.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

public class CampSelController : MonoBehaviour {
	/// <summary>
	/// WaveMap returns this map id for the tutorial wave of stage 1 instead of a table entry.
	/// </summary>
	const int TUTORIAL_MAP = 300;
	/// <summary>
	/// This is the highest zero-based scene index, not a count: loops run from 0 through 11, giving
	/// twelve scenes, which matches the twelve scenery slots.
	/// </summary>
	const int MAX_SCENE_NUM = 11;
	/// <summary>
	/// Row stage-1 holds one map id per wave, indexed by wave-1. AddPath treats the last wave of
	/// each row as the boss. Every row length must equal the length of the matching scenePaths row,
	/// because AddPath reads scenePaths[i][j] for each wave.
	/// </summary>
	static readonly int[][] CAMPAIGN_MAPS = new int[][] {
		new int[] {111, 122, 132, 146, 150, 160, 177, 184, 190},
		new int[] {315, 323, 331, 345, 351, 362, 374, 380, 113, 127, 131, 190},
		new int[] {212, 225, 233, 247, 255, 267, 272, 283, 410, 290},
		new int[] {423, 432, 441, 457, 462, 470, 481, 215, 223, 236, 290},
		new int[] {241, 257, 261, 276, 286, 414, 427, 436, 445, 454, 466, 290},
		new int[] {140, 157, 166, 172, 180, 311, 326, 337, 342, 356, 190},
		new int[] {367, 370, 384, 110, 121, 134, 147, 154, 162, 176, 187, 316, 322, 190},
		new int[] {475, 485, 213, 226, 290},
		new int[] {330, 346, 352, 360, 390},
		new int[] {372, 381, 114, 126, 390},
		new int[] {232, 246, 254, 266, 271, 490},
		new int[] {282, 417, 422, 431, 440, 490}
	};
	public static int[] CAVERN_CAMPAIGNS = new int[] {3, 4, 5, 8, 11, 12};

	// App constants
	const float SCROLL_SPEED = 50;
	/// <summary>
	/// Rate per second at which a flick's speed decays toward zero through Mathf.Lerp in Update.
	/// </summary>
	const float DRAG_INERTIA = 5;
	/// <summary>
	/// World depth used to measure pixelsPerMeter, and the z at which the scenery holders are
	/// placed.
	/// </summary>
	const float SCENERY_MID_Z = 16;
	/// <summary>
	/// Scene i is centred at world x = 15 + 10*i, so scene 3 is centred at 45 and scene 11 at 125.
	/// </summary>
	const float BG_CENTER_START = 15;
	const float BG_CENTER_STEP = 10;
	/// <summary>
	/// Per unit type offset added to an enemy's local spawn spot in AddEnemies. Types without an
	/// entry get no offset.
	/// </summary>
	static Dictionary<UnitType, Vector3> posAdj = new Dictionary<UnitType, Vector3>();
	/// <summary>
	/// Because this field is static, its value outlives this object. MoveCameraX writes every
	/// camera position here. Start snaps it to a reached stage when it is positive, and uses the
	/// camera's own x when it is not.
	/// </summary>
	static float startCameraX = 135;

	// Battle point layouts: tens digit is the x step, units digit the y step
	static int[] path9 = new int[] {2, 15, 29, 48, 44, 50, 71, 75, 97};
	/// <summary>
	/// For example, 48 gives mapX = 4/4.5 - 1 ≈ -0.11 and mapY = 8/4.5 - 1 ≈ 0.78, so digits 0 to 9
	/// span -1 to +1.
	/// </summary>
	static int[] path12 = new int[] {8, 29, 36, 13, 20, 40, 53, 57, 79, 86, 73, 91};
	static int[] path10 = new int[] {2, 16, 39, 45, 31, 50, 63, 67, 86, 93};
	static int[] path11 = new int[] {2, 25, 18, 39, 46, 32, 50, 71, 65, 79, 97};
	static int[] path14 = new int[] {6, 2, 20, 33, 26, 39, 58, 45, 52, 70, 83, 76, 89, 96};
	static int[] path5 = new int[] {7, 12, 42, 67, 93};
	static int[] path5a = new int[] {1, 26, 52, 67, 98};
	static int[] path6 = new int[] {1, 32, 37, 68, 73, 91};
	static int[] path6a = new int[] {2, 16, 47, 52, 83, 98};
	/// <summary>
	/// One layout per scene index. Stages that share a wave count reuse a layout.
	/// </summary>
	static int[][] scenePaths = new int[][] {path9, path12, path10, path11, path12, path11, path14, path5, path5a, path5, path6, path6a};

	/// <summary>
	/// Runs once before first use of the class and fills posAdj.
	/// </summary>
	static CampSelController() {
		posAdj[UnitType.LargeSpider] = Vector3.forward;
		posAdj[UnitType.GiantBat] = Vector3.down;
		posAdj[UnitType.BattleBat] = new Vector3(1.8f, -1f, 3f);
		posAdj[UnitType.GiantWasp] = new Vector3(-2f, 0f, -4f);
		posAdj[UnitType.SeaWasp] = new Vector3(3f, 0f, 2f);
		posAdj[UnitType.YoungFishMan] = Vector3.forward;
		posAdj[UnitType.Mermaid] = new Vector3(0.5f, 0f, 6f);
		posAdj[UnitType.SeaFrog] = new Vector3(1.5f, 0f, 3f);
		posAdj[UnitType.MermaidWarrior] = new Vector3(-4f, 0f, -1f);
		posAdj[UnitType.AncientFrog] = new Vector3(0f, 0f, -6f);
		posAdj[UnitType.TreeScorpion] = Vector3.forward;
		posAdj[UnitType.BullWasp] = Vector3.back;
		posAdj[UnitType.OrcHunter] = new Vector3(1f, 0f, 3f);
		posAdj[UnitType.StoneWasp] = Vector3.back;
		posAdj[UnitType.Beholder] = Vector3.back;
		posAdj[UnitType.BlueDionaea] = Vector3.left;
		posAdj[UnitType.DarkBeholder] = Vector3.back;
		posAdj[UnitType.YetiWarrior] = Vector3.right / 2f;
		posAdj[UnitType.Trent] = Vector3.back / 2f;
		posAdj[UnitType.BaneSinger] = Vector3.left;
		posAdj[UnitType.DarkSarracenia] = Vector3.forward;
		posAdj[UnitType.PoisonTherizino] = Vector3.right / 2f;
		posAdj[UnitType.AncientTrent] = new Vector3(1.5f, 0f, -6.5f);
		posAdj[UnitType.VenomBeholder] = new Vector3(-0.5f, 0f, 2.5f);
		posAdj[UnitType.DarkDragonkin] = Vector3.forward * 3f;
		posAdj[UnitType.FireSinger] = Vector3.left;
		posAdj[UnitType.FireHarpy] = new Vector3(-0.5f, 0f, -1f);
		posAdj[UnitType.MapleTrent] = new Vector3(-0.5f, 0f, -0.5f);
		posAdj[UnitType.DarkMudMan] = Vector3.forward / 2f;
		posAdj[UnitType.InfernoBeholder] = new Vector3(0.5f, 0f, -1f);
		posAdj[UnitType.FierceOrc] = Vector3.right;
		posAdj[UnitType.NatureDragon] = new Vector3(-0.5f, 0f, -0.5f);
		posAdj[UnitType.EarthBeholder] = Vector3.down;
		posAdj[UnitType.EarthDragon] = new Vector3(-1f, 0f, 1f);
		posAdj[UnitType.Cerberus] = new Vector3(1f, 0f, 1f);
		posAdj[UnitType.FireDragon] = new Vector3(-0.5f, 0f, -0.5f);
		posAdj[UnitType.LavaBeholder] = Vector3.down;
		posAdj[UnitType.LavaDragon] = new Vector3(-1f, 0f, 1f);
		posAdj[UnitType.ArcticYeti] = Vector3.right;
		posAdj[UnitType.IceDragon] = new Vector3(-0.5f, 0f, -0.5f);
		posAdj[UnitType.ArcticBeholder] = Vector3.down;
		posAdj[UnitType.ArcticDragon] = new Vector3(-1f, 0f, 1f);
		posAdj[UnitType.DeathLich] = new Vector3(1f, 0f, 1f);
		posAdj[UnitType.UndeadDragon] = new Vector3(-0.5f, 0f, -0.5f);
		posAdj[UnitType.DiabolicBeholder] = Vector3.down;
		posAdj[UnitType.BlackDragon] = new Vector3(-1f, 0f, 1f);
		posAdj[UnitType.RedDragon] = Vector3.right;
		posAdj[UnitType.BlueDragon] = new Vector3(-0.5f, 0f, 2f);
		posAdj[UnitType.GreenDragon] = new Vector3(0.5f, 0f, 1f);
		posAdj[UnitType.YellowDragon] = new Vector3(1f, 0f, 0.5f);
		posAdj[UnitType.PurpleDragon] = Vector3.forward * 2.5f;
	}
	
	public GameObject leftScroll, rightScroll;
	public RectTransform battlePath, battlePoints, battleLines, overlays;
	public BattlePoint battlePrefab;
	public BattleLine linePrefab;
	public RectTransform labelPrefab, cloudPrefab;
	public RectTransform selectDifficulty;
	public BattleDifficulty[] battleDifficulty;
	public RectTransform closeButton;

	/// <summary>
	/// Starts at -1 so the first UpdateScenery call never matches it and always rebuilds the
	/// terrain.
	/// </summary>
	int currSceneNum = -1;
	/// <summary>
	/// Holders are created lazily per scene. A holder's child count is how many enemies AddEnemies
	/// has spawned there.
	/// </summary>
	Transform[] scenery = new Transform[12];

	Terrain terrain;
	Canvas mainCanvas;
	List<BattlePoint> battleList = new List<BattlePoint>();
	int battleIdx = -1;
	int dragThreshold;
	/// <summary>
	/// A value of zero means the press began while a side bar menu was open, so drag and flick
	/// handling is skipped until the next press.
	/// </summary>
	float mouseDownTime;
	Vector3 mouseDownPos;
	Vector3 cameraDragStart;
	bool dragging;
	float autoDragSpeed;
	/// <summary>
	/// Camera shift in meters that is applied to every scene centre. It is minus half of an 80-unit
	/// side bar converted to meters.
	/// </summary>
	float sideBarAdj;
	float pixelsPerMeter;
	float minCameraX, maxCameraX;
	/// <summary>
	/// Remaining world distance of a scroll-button move, used up a step at a time in Update.
	/// </summary>
	float scrollDist;

	GameObject sceneryFolder;

	public static int MaxStage() {
		return CAMPAIGN_MAPS.Length;
	}
	public static int MaxWave(int stage) {
		// Stage is 1-based. Stage 0 or a stage past MaxStage throws an index exception.
		return CAMPAIGN_MAPS[stage-1].Length;
	}
	public static int WaveMap(int stage, int wave) {
		if (stage == 1 && wave == GameManager.TUTORIAL_WAVE) return TUTORIAL_MAP;
		return CAMPAIGN_MAPS[stage-1][wave-1];
	}

	void Start() {
		UIUtils.AdjustThreshold();
		GameObject parent = UIUtils.FindRootObj("Terrain");
		if (parent != null) terrain = parent.GetComponent<Terrain>();
		mainCanvas = GetComponent<Canvas>();
		dragThreshold = UIUtils.GoodDragThreshold() * 2;
		// Projects two points 10 m apart at scenery depth and divides their screen gap by 10. For
		// example, a gap of 200 px gives 20 px per meter.
		pixelsPerMeter = (Camera.main.WorldToScreenPoint(new Vector3(20, 0, SCENERY_MID_Z)).x - Camera.main.WorldToScreenPoint(new Vector3(10, 0, SCENERY_MID_Z)).x) / 10;
		// With scaleFactor 1 and 20 px per meter, this is -80/20/2 = -2 m.
		sideBarAdj = -80 * mainCanvas.scaleFactor / pixelsPerMeter / 2;
		minCameraX = BG_CENTER_START + sideBarAdj;
		maxCameraX = BG_CENTER_START + sideBarAdj + MAX_SCENE_NUM*BG_CENTER_STEP;
		if (startCameraX > 0) {
			// Converts the remembered x to the nearest scene index and clamps it to the completed
			// stages. For example, with x 135 and adj -2, (135-15+2)/10 = 12.2 rounds to 12. With
			// 3 stages done it clamps to 3, giving x = 15-2+30 = 43.
			int checkStage = Mathf.Clamp(Mathf.RoundToInt((startCameraX - BG_CENTER_START - sideBarAdj) / BG_CENTER_STEP), 0, AchManager.DoneStages());
			startCameraX = BG_CENTER_START + sideBarAdj + checkStage*BG_CENTER_STEP;
		}
		MoveCameraX(startCameraX > 0 ? startCameraX : Camera.main.transform.position.x + sideBarAdj);

		// Create the scenery folder
		sceneryFolder = new GameObject("_Scenery");
		sceneryFolder.transform.localPosition = Vector3.zero;

		// The order matters. AddPath needs pixelsPerMeter. UpdateScenery must create scenery
		// holders before AddEnemies can fill them. CheckTutorial points at battleList[0], which
		// AddPath creates.
		AddPath();
		UpdateScenery();
		StartCoroutine(AddEnemies());

		// Tutorial prompt
		CheckTutorial();
	}
	
	void Update() {
		if (Input.GetMouseButtonDown(0)) {
			dragging = false;
			autoDragSpeed = 0;
			// Uses Time.time as the flick timer's start, or 0 to mark the press as ignored while a
			// menu is open.
			mouseDownTime = GameManager.sideBar.activeMenu == null ? Time.time : 0;
			mouseDownPos = Input.mousePosition;
			cameraDragStart = Camera.main.transform.position;
			// select difficulty menu
			if (selectDifficulty.gameObject.activeSelf && !UIUtils.MouseIsOverUI()) {
				selectDifficulty.gameObject.SetActive(false);
				UpdateScenery();
			}
		} else if (mouseDownTime > 0 && Input.GetMouseButton(0)) {
			Vector3 screenDist = Input.mousePosition - mouseDownPos;
			// Movement beyond the threshold on either axis turns the press into a drag for the
			// rest of the gesture.
			if (Mathf.Abs(screenDist.x) > dragThreshold || Mathf.Abs(screenDist.y) > dragThreshold) {
				dragging = true;
			}
			if (dragging) {
				// The camera moves opposite to the pointer so the scene follows the finger.
				MoveCameraX(cameraDragStart.x - screenDist.x/pixelsPerMeter);
				UpdateScenery();
			}
		} else if (mouseDownTime > 0 && Input.GetMouseButtonUp(0)) {
			Vector3 screenDist = Input.mousePosition - mouseDownPos;
			if (dragging) {
				// The flick speed is the average over the whole press, in meters per second. For
				// example, 300 px left in 0.5 s at 20 px per meter gives +30 m/s.
				autoDragSpeed = -screenDist.x / (Time.time - mouseDownTime) / pixelsPerMeter;
			}
		}

		// A button scroll takes priority and cancels any drag or flick.
		if (scrollDist != 0) {
			dragging = false;
			float dist = Mathf.Sign(scrollDist) * Time.deltaTime * SCROLL_SPEED;
			// Clamps the last step so the camera stops exactly on the scene centre.
			if (Mathf.Abs(dist) > Mathf.Abs(scrollDist)) dist = scrollDist;
			scrollDist -= dist;
			// Ends the scroll early once the camera hits its min or max x.
			if (!MoveCameraX(Camera.main.transform.position.x + dist)) {
				scrollDist = 0;
			}
			autoDragSpeed = 0;
			UpdateScenery();
		} else if (autoDragSpeed != 0) {
			autoDragSpeed = Mathf.Lerp(autoDragSpeed, 0f, Time.deltaTime * DRAG_INERTIA);
			// The flick stops when the camera reaches an edge or the speed drops below 1 m/s.
			if (!MoveCameraX(Camera.main.transform.position.x + autoDragSpeed * Time.deltaTime) || Mathf.Abs(autoDragSpeed) < 1f) {
				autoDragSpeed = 0;
			}
			UpdateScenery();
		}
	}

	void CheckTutorial() {
		if (TutorialSystem.IsReady(TutorialSystem.ID.Campaign)) {
			// When this tutorial is ready, AddPath added the tutorial point first, so
			// battleList[0] is that point.
			GameManager.ts.Show(TutorialTextBox.Position.Middle, "Click on the Battle Point\nand select 'Normal' difficulty.", false)
				.AddArrow(battleList[0].transform, false, 60);
		} else if (TutorialSystem.IsReady(TutorialSystem.ID.GuildHall) || TutorialSystem.IsReady(TutorialSystem.ID.TownShop)) {
			GameManager.ts.Show(TutorialTextBox.Position.Middle, "To exit the campaign,\nclick the exit button.", false)
				.AddArrow(closeButton, false, -45);
		}
	}

	public void SideBarMenuClose() {
		CheckTutorial();
	}

	public void ScrollButton(bool right) {
		// Targets the centre of the neighbouring scene, clamped to 0 through 11, as a distance
		// from the current x.
		int newSceneNum = Mathf.Clamp(currSceneNum + (right ? 1 : -1), 0, MAX_SCENE_NUM);
		scrollDist = BG_CENTER_START + sideBarAdj + newSceneNum*BG_CENTER_STEP - Camera.main.transform.position.x;
	}

	/// <summary>
	/// Clamps x to the scene range. It returns false when clamping changed the requested x, which
	/// callers use to stop scrolls and flicks.
	/// </summary>
	bool MoveCameraX(float x) {
		Vector3 cameraPos = Camera.main.transform.position;
		cameraPos.x = Mathf.Clamp(x, minCameraX, maxCameraX);
		Camera.main.transform.position = cameraPos;
		startCameraX = cameraPos.x;

		// Is camera close to a scene center? If so, check for music.
		float sceneNum = (startCameraX - BG_CENTER_START - sideBarAdj) / BG_CENTER_STEP;
		int roundNum = Mathf.RoundToInt(sceneNum);
		// Stage music is chosen only within 0.45 scenes of a centre, so passing the midpoint
		// between two scenes does not switch tracks.
		if (Mathf.Abs(sceneNum - roundNum) < 0.45f) {
			GameManager.SelectStageMusic(roundNum+1);
		}

		return cameraPos.x == x;
	}
	
	void AddPath() {
		// Converts world meters to canvas units, so points line up with the world scenes.
		float pointAdj = pixelsPerMeter / mainCanvas.scaleFactor;
		// The usable width-to-height ratio, excluding the side bar and capped at 1.6, widens each
		// stage's point layout on wider screens.
		float screenRatio = Mathf.Min((Screen.width - 80 * mainCanvas.scaleFactor) / Screen.height, 1.6f);
		Vector3 lastPos = Vector3.zero;

		// Add tutorial point
		bool unlocked = TutorialSystem.IsReady(TutorialSystem.ID.Campaign);
		// The tutorial point is stage 1, wave 0.
		if (unlocked) {
			float mapY = 0.8f;
			float mapX = -0.95f;
			Vector3 anchoredPos = new Vector3((mapX*2.5f*screenRatio + BG_CENTER_START)*pointAdj, mapY*2.3f*pointAdj);
			BattlePoint bp = Instantiate(battlePrefab);
			bp.transform.SetParent(battlePoints, false);
			bp.Init(battleList.Count, 1, 0, false, anchoredPos, unlocked);
			battleList.Add(bp);
			RectTransform label = Instantiate(labelPrefab);
			label.transform.SetParent(bp.transform, false);
			label.anchoredPosition = new Vector2(0, 35);
			label.localScale = Vector2.one;
			Text txt = label.GetComponentInChildren<Text>();
			if (txt != null) txt.text = "Tutorial Wave";
		}

		// The player's best campaign stage and wave. Each point up to this one is drawn as
		// visited.
		int lastStage = (int)AchManager.bestCampStage;
		int lastWave = (int)AchManager.bestCampWave;
		// When false, later points are drawn unvisited and later stages get a cloud. It is cleared
		// just after the first point beyond the best wave, so that point still shows as visited.
		// While the tutorial is pending, it is cleared before stage 1.
		bool visited = true;

		for (int i = 0; i <= MAX_SCENE_NUM; ++i) {
			float mainX = BG_CENTER_START + i*BG_CENTER_STEP;
			
			// Add stage label
			RectTransform newLabel = Instantiate(labelPrefab);
			newLabel.transform.SetParent(overlays, false);
			// Shifted left by half the side bar width, matching sideBarAdj.
			newLabel.anchoredPosition = new Vector2(mainX * pointAdj - 80 * mainCanvas.scaleFactor / 2, 0);
			newLabel.localScale = Vector2.one;
			Text labelTxt = newLabel.GetComponentInChildren<Text>();
			if (labelTxt != null) labelTxt.text = GameManager.STAGE_NAMES[i];

			if (visited) {
				if (unlocked) visited = false;
				int num = MaxWave(i+1);
				for (int j = 0; j < num; ++j) {
					bool boss = (j == num-1);
					int path = scenePaths[i][j];
					float mapY = path%10 / 4.5f - 1f;
					float mapX = path/10 / 4.5f - 1f;
					Vector3 anchoredPos = new Vector3((mapX*2.5f*screenRatio + mainX)*pointAdj, mapY*2.3f*pointAdj);
					// No line links a stage's first point to the previous stage's last point.
					if (lastPos != Vector3.zero && j != 0) {
						BattleLine newLine = Instantiate(linePrefab);
						newLine.transform.SetParent(battleLines, false);
						newLine.Init(lastPos, anchoredPos, visited);
					}
					BattlePoint bp = Instantiate(battlePrefab);
					bp.transform.SetParent(battlePoints, false);
					bp.Init(battleList.Count, i+1, j+1, boss, anchoredPos, visited);
					battleList.Add(bp);
					int stageNum = i+1;
					int waveNum = j+1;
					if (stageNum > lastStage || (stageNum == lastStage && waveNum > lastWave)) {
						visited = false;
					}
					lastPos = anchoredPos;
				}
			} else {
				// A cloud covers each stage after the one where progress stopped.
				RectTransform cloud = Instantiate(cloudPrefab);
				cloud.transform.SetParent(overlays, false);
				cloud.anchoredPosition = new Vector2(mainX*pointAdj, 0);
				cloud.localScale = new Vector3(screenRatio * 0.75f, 1f, 1f);
			}
		}
	}

	void UpdateScenery() {
		float x = Camera.main.transform.position.x;
		// Each arrow hides within 0.1 m of its end of the range.
		leftScroll.SetActive(x > minCameraX + 0.1f);
		rightScroll.SetActive(x < maxCameraX - 0.1f);
		// Shifts the point layer opposite to the camera so points stay over their scenes.
		battlePath.anchoredPosition = new Vector2(-x * pixelsPerMeter / mainCanvas.scaleFactor, 0);
		int i = 0;
		// Finds the scene centre nearest x. If none is nearer than the next one, the loop ends at
		// scene 11.
		for (; i < MAX_SCENE_NUM; ++i) {
			float mid = BG_CENTER_START + sideBarAdj + i*BG_CENTER_STEP;
			if (Mathf.Abs(x - mid) <= Mathf.Abs(x - (mid + BG_CENTER_STEP))) break;
		}
		// The terrain is rebuilt only when the nearest scene changes.
		if (i == currSceneNum) return;
		currSceneNum = i;

		// Copy existing terrain and set each splat to a new stage texture
		SplatPrototype[] splat = terrain.terrainData.splatPrototypes;
		SplatPrototype[] nsplat = new SplatPrototype[splat.Length];
		for (int j = 0; j < splat.Length; ++j) {
			nsplat[j] = new SplatPrototype();
			nsplat[j].texture = splat[j].texture;
			nsplat[j].normalMap = splat[j].normalMap;
			nsplat[j].tileOffset = splat[j].tileOffset;
			nsplat[j].tileSize = splat[j].tileSize;
			nsplat[j].metallic = splat[j].metallic;
			nsplat[j].smoothness = splat[j].smoothness;
		}
		// The current scene and its neighbours get their stage textures. j%4 puts three
		// consecutive scenes into three different splat slots.
		for (int j = currSceneNum-1; j <= currSceneNum+1; ++j) {
			if (j < 0 || j > MAX_SCENE_NUM) continue;
			// The stage prefab is instantiated only to read its base texture, then destroyed.
			StageItems stage = Instantiate(GameManager.GetStageItems(j+1));
			nsplat[j%4].texture = stage.baseTexture;
			Destroy(stage.gameObject);
		}
		terrain.terrainData.splatPrototypes = nsplat;

		for (int j = currSceneNum-1; j <= currSceneNum+1; ++j) {
			// Each holder is created once and kept, so enemies already spawned in it stay.
			if (j < 0 || j > MAX_SCENE_NUM || scenery[j] != null) continue;
			scenery[j] = new GameObject("Scene"+(j+1)).transform;
			scenery[j].SetParent(sceneryFolder.transform, false);
			scenery[j].localPosition = new Vector3(BG_CENTER_START + j*BG_CENTER_STEP, 0, SCENERY_MID_Z);
		}
	}

	IEnumerator AddEnemies() {
		WaitForSeconds addEnemiesWait = new WaitForSeconds(0.1f);
		Quaternion rot180 = Quaternion.AngleAxis(180, Vector3.up);
		while (true) {
			yield return addEnemiesWait;

			for (int i = 0; i < 3; ++i) {
				// For i = 0, 1, 2, j is the current scene, then the next scene, then the previous
				// one.
				int j = currSceneNum + (i+1)%3 - 1;
				if (j < 0 || j > MAX_SCENE_NUM || scenery[j] == null) continue;
				// Each scene gets at most one new enemy per 0.1 s tick until its list is used up.
				int spawnIdx = scenery[j].childCount;
				UnitType[] sceneEnemies = EnemyInfo.stageEnemies[j];
				if (spawnIdx >= sceneEnemies.Length) continue;
				
				// Spreads the enemies from x = -3.3 to 3.3. The z value cycles -3, 3, 0 for
				// spawnIdx 0, 1, 2.
				float x = 6.6f * spawnIdx / (sceneEnemies.Length - 1) - 3.3f;
				float z = (1 - (spawnIdx+2)%3) * 3;
				Vector3 spawnPos = new Vector3(x, 0, z);
				Vector3 adj;
				if (posAdj.TryGetValue(sceneEnemies[spawnIdx], out adj)) {
					spawnPos += adj;
				}
				// The enemy spawns at the origin, turned 180° about y, then is reparented and
				// placed locally.
				UnitController ec = EnemyManager.SpawnEnemy(sceneEnemies[spawnIdx], Vector3.zero, rot180, UnitStats.Build.None, 1);
				ec.transform.SetParent(scenery[j]);
				ec.transform.localPosition = spawnPos;
				Animator animator = ec.GetComponent<Animator>();
				// An idle speed of 0 holds the idle animation still.
				if (animator != null) animator.SetFloat("idlespeed", 0);
			}
		}
	}

	public void BattleClick(int idx) {
		battleIdx = idx;
		// GameManager decides when the battle is ready. BattleReady reads the index stored here.
		GameManager.CheckBattleReady(gameObject);
	}

	public void BattleReady() {
		BattlePoint bp = battleList[battleIdx];
		Vector2 anchoredPos = bp.transform.GetComponent<RectTransform>().anchoredPosition;
		float bpStartX = -battlePath.anchoredPosition.x;
		// This is the canvas width for a height of 600 at the screen's aspect ratio.
		float screenWidth = 600f * Screen.width / Screen.height;
		// Keeps the menu inside the visible area, with the left margin also clearing the 80-unit
		// side bar.
		anchoredPos.x = Mathf.Clamp(anchoredPos.x, bpStartX - screenWidth/2 + 80 + 150, bpStartX + screenWidth/2 - 150);
		anchoredPos.y = Mathf.Clamp(anchoredPos.y, -170, 130);

		leftScroll.SetActive(false);
		rightScroll.SetActive(false);
		selectDifficulty.anchoredPosition = anchoredPos;
		selectDifficulty.gameObject.SetActive(true);

		bool unlocked = true;
		// The first difficulty is always unlocked. Each later one unlocks only if the previous one
		// has at least one star.
		for (int i = 0; i < battleDifficulty.Length; ++i) {
			int stars = AchManager.GetCampStars(bp.stage, bp.wave, (GameManager.Difficulty)i);
			battleDifficulty[i].Init((GameManager.Difficulty)i, bp.boss, unlocked, stars);
			unlocked = (stars > 0);
		}

		// Pick stage music for fighting.
		GameManager.SelectStageMusic(bp.stage);
	}

	public void DifficultyClick(GameManager.Difficulty difficulty) {
		GameManager.difficulty = difficulty;
		BattlePoint bp = battleList[battleIdx];
		// Uses the point selected by the last BattleClick.
		GameManager.LoadCampaign(bp.stage, bp.wave);
	}
	
	public void ExitCampaign() {
		GameManager.LoadScene("MainTown", true);
	}
}
