/*
 * Persistent singleton that creates the game's manager objects, loads and saves options and
 * progress, and drives scene changes and the end-of-wave flow. Awake keeps the first instance
 * across scenes, re-keys the obscured balances, reads options from PlayerPrefs, instantiates the
 * managers under itself and loads saved progress; Start then runs the auto-save and quest-banner
 * coroutines. Progress is one newline-separated text in which each subsystem writes and reads its
 * own section in a fixed order; it is packed into PlayerPrefs and also sent to cloud storage.
 * Scene changes go through LoadScene and SceneLoader, which flush a pending save and hold back a
 * remote-data prompt until loading ends.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using CodeStage.AntiCheat.ObscuredTypes;

public class GameManager : MonoBehaviour {
	public const float PLAIN_WATER_LEVEL = 2.5f;
	/// <summary>
	/// The numeric values are explicit, so the ordinals stay fixed if members are reordered.
	/// </summary>
	public enum StageType { None=0, Plain=1, Cavern=2, Tower=3,
		IdleMine=4, Labyrinth=5, RoyalDragons=6, Dev=7 };
	public enum Difficulty { Normal=0, Hard=1, VeryHard=2, Nightmare=3 };
	/// <summary>
	/// Each value indexes the confirmations array, and LAST gives that array its size, so new
	/// options must go before LAST.
	/// </summary>
	public enum ConfirmOption { BuyItem=0, SellItem=1, Abilities=2,
		Weapons=3, DmgNums=4, TrashItem=5, LAST=6 };
	public enum CursorType { Default=0, Target=1 };

	public PlayerManager playerManager;
	public AbilityManager abilityManager;
	public EnemyManager enemyManager;
	public ItemManager itemManager;
	public MissileManager missileManager;
	public TreasureManager treasureManager;
	public TutorialSystem tutorialSystem;
	public SoundManager soundManager;
	public Transform umaKitPrefab;
	public Texture2D[] cursors;
	public StageItems[] stageItems;
	public RectTransform[] reportPrefabs;
	public MessageBoxController msgBoxPrefab;
	public PrivacyController privacyPrefab;
	public XpGainBoxController xpGainPrefab;
	public Canvas loadingPrefab;
	public QuestBanner achBanner;
	public QuestBanner questBanner;
	public RateMeController rateMePrefab;
	public FPSDisplay fpsDisplay;

	/// <summary>
	/// The static fields below hold the one live instance and the manager copies that LoadManagers
	/// creates, so other code can reach them without a reference.
	/// </summary>
	public static GameManager inst = null;
	public static PlayerManager pm = null;
	public static AbilityManager am = null;
	public static EnemyManager em = null;
	public static ItemManager im = null;
	public static MissileManager mm = null;
	public static TreasureManager tm = null;
	public static Transform umaKit = null;
	public static SideBarController sideBar = null;
	public static TutorialSystem ts = null;
	public static SoundManager sm = null;
	public static Canvas loadingCanvas = null;
	/// <summary>
	/// Indexed by ConfirmOption. LoadOptions sets every entry to true, then applies any saved Y or
	/// N flags.
	/// </summary>
	public static bool[] confirmations = new bool[(int)ConfirmOption.LAST];
	public static Packer packer = new Packer();
	public static byte[] padding = { 7, 1, 5, 2, 3, 9, 1, 1 };
	/// <summary>
	/// Time.time deadline for the next automatic save; 0 means no save is pending. SaveSoon sets it
	/// and SaveState clears it.
	/// </summary>
	public static float autoSaveTime = 0f;
	public static Difficulty difficulty = Difficulty.Normal;
	public static StageType stageType = StageType.None;
	/// <summary>
	/// The stage and wave numbers are 1-based. LoadScene resets both to 1 unless it is told to keep
	/// them.
	/// </summary>
	public static int stage = 1;
	public static int wave = 1;
	public static int mapNum = 1;
	public static int towerFloor = 1;
	public static Quaternion cameraDir = Quaternion.identity;
	public static bool showMiniMap = true;
	/// <summary>
	/// PlayerPrefs keys for the packed save and its summary label. GetAllData builds its slot keys
	/// from the same letters through MakeKey.
	/// </summary>
	public static string storeDataKey = "S";
	public static string storeLabelKey = "L";
	/// <summary>
	/// Play time is tracked as the total loaded from the save plus the seconds since playStartTime.
	/// CurrPlayTime combines the two.
	/// </summary>
	public static long playStartTime = 0;
	public static long origPlayTime = 0;
	public static bool DEMO_MODE = false;
	public static int TUTORIAL_WAVE = 0;
	public static string[] STAGE_NAMES = { "The Meadow", "Hazard Beach",
		"Barren Land", "Rocky Way", "Frozen Valley", "Poison Waste",
		"Lava Lakes", "Earth Lair", "Fire Lair", "Ice Lair",
		"Undead Lair", "Chromatic Lair" };
	/// <summary>
	/// Pairs of a desktop word followed by its touch replacement, read two at a time by
	/// PlatformClickStr.
	/// </summary>
	private static string[] MOBILE_SUBS = { "Click", "Tap",
		"clicking", "tapping", "clicked", "tapped", "click", "tap" };
	/// <summary>
	/// True while SceneLoader waits on an async load. It blocks new loads and defers
	/// HandleDataChanged.
	/// </summary>
	private static bool loadingScene = false;
	private static bool dataChanged = false;
	private static GameObject battleReadyObj = null;

	// Awake is called when the script instance is being loaded
	void Awake() {
		// singleton-ize GameManager
		if (inst != null) {
			// After a scene reload the persistent instance already exists, so the copy placed in
			// that scene removes itself before any setup runs.
			Destroy(gameObject);
			return;
		}
		inst = this;
		DontDestroyOnLoad(gameObject);

		// new encryption key for this run, to stop cheaters
		ObscuredLong.SetNewCryptoKey(710688066);
		// The static obscured balances are re-keyed right after the new key is set and before Load
		// fills them.
		PlayerManager.coins.ApplyNewCryptoKey();
		PlayerManager.gems.ApplyNewCryptoKey();
		PlayerGuild.guildPoints.ApplyNewCryptoKey();

		// load settings
		LoadOptions();

		// load game managers
		LoadManagers();

		// load game state
		Load();
	}

	// Start is called on the frame when a script is enabled just before any of the Update methods is called the first time
	void Start() {
		// select music track for scene
		SelectMusic(SceneManager.GetActiveScene().name);

		// start/resume objects... mainly needed the first time
		AfterSceneLoad();

		// start auto-save coroutine
		StartCoroutine(AutoSaver());

		// start quest banner coroutine
		StartCoroutine(ShowQuestBanners());
	}

	// OnApplicationPause is called when one pauses or unpauses the app
	void OnApplicationPause(bool pauseStatus) {
		// Runs on both pause and resume, but only writes when a save is already pending.
		if (autoSaveTime > 0f) {
			SaveState();
		}
	}

	public static void SetCursor(CursorType cursorType) {
		// The target cursor uses a 32,32 pixel hotspot. The default cursor's hotspot is its
		// top-left corner.
		Vector2 h = cursorType == CursorType.Target ? new Vector2(32f, 32f) : Vector2.zero;
		Cursor.SetCursor(inst.cursors[(int)cursorType], h, CursorMode.Auto);
	}

	private static void LoadOptions() {
		// Every option starts as true, so an option missing from the saved string stays on.
		for (int i = 0; i < confirmations.Length; i++) {
			confirmations[i] = true;
		}
		string cfmStr = PlayerPrefs.GetString("Confirm");
		if (cfmStr != null) {
			for (int i = 0; i < confirmations.Length; ++i) {
				// A saved string shorter than the option count yields 'X' for the missing
				// positions, which matches neither branch and keeps the default.
				char c = i < cfmStr.Length ? cfmStr[i] : 'X';
				if (c == 'Y') {
					confirmations[i] = true;
				}
				if (c == 'N') {
					confirmations[i] = false;
				}
			}
		}

		string volStr = PlayerPrefs.GetString("Volume");
		if (volStr != null) {
			string[] vols = volStr.Split(',');
			float vol;
			// Invariant culture is used so the decimal separator can never be a comma that clashes
			// with the ',' between the two volumes. For example, "0.8,0.5" sets sound to 0.8 and
			// music to 0.5, and each value is clamped to 0–1.
			if (vols.Length > 0 && float.TryParse(vols[0], NumberStyles.Float, CultureInfo.InvariantCulture, out vol)) {
				SoundManager.soundVolume = Mathf.Clamp01(vol);
			}
			if (vols.Length > 1 && float.TryParse(vols[1], NumberStyles.Float, CultureInfo.InvariantCulture, out vol)) {
				SoundManager.musicVolume = Mathf.Clamp01(vol);
			}
		}

		string zoomStr = PlayerPrefs.GetString("Zoom");
		int zoom;
		if (zoomStr != null && int.TryParse(zoomStr, out zoom)) {
			CameraRig.MiniCamSize = zoom;
		}
	}

	/// <summary>
	/// Writes the same three keys that LoadOptions reads: one Y or N per ConfirmOption,
	/// "sound,music" volumes in invariant culture, and the zoom as an integer.
	/// </summary>
	public static void SaveOptions() {
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < confirmations.Length; i++) {
			sb.Append(confirmations[i] ? 'Y' : 'N');
		}
		PlayerPrefs.SetString("Confirm", sb.ToString());
		// Clears the builder so it can be reused for the volume string.
		sb.Length = 0;

		sb.Append(SoundManager.soundVolume.ToString(CultureInfo.InvariantCulture)).Append(',').Append(SoundManager.musicVolume.ToString(CultureInfo.InvariantCulture));
		PlayerPrefs.SetString("Volume", sb.ToString());

		PlayerPrefs.SetString("Zoom", CameraRig.MiniCamSize.ToString());
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Each manager prefab is instantiated as a child of this persistent object, so the managers
	/// survive scene loads with it. The static fields then point at these copies, not at the
	/// prefabs.
	/// </summary>
	private void LoadManagers() {
		pm = Instantiate(playerManager);
		pm.transform.SetParent(transform, false);

		am = Instantiate(abilityManager);
		am.transform.SetParent(transform, false);

		em = Instantiate(enemyManager);
		em.transform.SetParent(transform, false);

		im = Instantiate(itemManager);
		im.transform.SetParent(transform, false);

		mm = Instantiate(missileManager);
		mm.transform.SetParent(transform, false);

		tm = Instantiate(treasureManager);
		tm.transform.SetParent(transform, false);

		ts = Instantiate(tutorialSystem);
		ts.transform.SetParent(transform, false);

		sm = Instantiate(soundManager);
		sm.transform.SetParent(transform, false);

		umaKit = Instantiate(umaKitPrefab);
		umaKit.SetParent(transform, false);

		loadingCanvas = Instantiate(loadingPrefab);
		loadingCanvas.transform.SetParent(transform, false);
	}

	/// <summary>
	/// Restarts the play-time clock and returns every subsystem to its new-game state. Load calls
	/// this first, so any section that LoadState skips keeps these defaults.
	/// </summary>
	private static void ResetState() {
		playStartTime = UnixTime.CurrentTimeSecs();
		origPlayTime = 0;
		PlayerGuild.ResetState();
		PlayerManager.ResetState();
		ShopManager.ResetState();
		QuestManager.ResetState();
		TutorialSystem.ResetState();
		AbilityManager.ResetState();
		AchManager.ResetState();
		IdleMineController.ResetState();
		RoyalDragonController.ResetState();
	}

	/// <summary>
	/// Slot 1 uses the bare prefix and later slots append their number. For example, ("S", 1) gives
	/// "S" and ("S", 3) gives "S3".
	/// </summary>
	public static string MakeKey(string prefix, int num) {
		return num <= 1 ? prefix : prefix + num;
	}

	private static void LoadState() {
		string fromStore = PlayerPrefs.GetString(storeDataKey);
		// Stored data shorter than 20 characters is treated as no save, which leaves the state
		// that ResetState set.
		if (fromStore == null || fromStore.Length < 20) {
			return;
		}

		try {
			string saveData = packer.Unpack(fromStore);
			// Sections are read in the same order SaveState writes them. Only field 2 of the
			// header, the total play time, is used; the version and timestamp are skipped.
			string[] sections = saveData.Split('\n');
			// Each subsystem loads only if its section is present, so a save with fewer sections
			// still loads the sections it has.
			if (sections.Length >= 1) {
				string[] fields = sections[0].Split(',');
				if (fields.Length >= 3) {
					long.TryParse(fields[2], out origPlayTime);
				}
				if (origPlayTime < 0) {
					origPlayTime = 0;
				}
			}
			if (sections.Length >= 2) {
				PlayerGuild.LoadState(sections[1]);
			}
			if (sections.Length >= 3) {
				PlayerManager.LoadState(sections[2]);
			}
			if (sections.Length >= 4) {
				ShopManager.LoadState(sections[3]);
			}
			if (sections.Length >= 5) {
				QuestManager.LoadState(sections[4]);
			}
			if (sections.Length >= 6) {
				TutorialSystem.LoadState(sections[5]);
			}
			if (sections.Length >= 7) {
				AbilityManager.LoadState(sections[6]);
			}
			if (sections.Length >= 8) {
				AchManager.LoadState(sections[7]);
			}
			if (sections.Length >= 9) {
				IdleMineController.LoadState(sections[8]);
			}
			if (sections.Length >= 10) {
				RoyalDragonController.LoadState(sections[9]);
			}
		} catch (Exception exp) {
			// Any exception is logged and swallowed. Sections loaded before the failure keep their
			// values, and the rest keep their reset state.
			Debug.Log("LoadState exception: " + exp.ToString());
		}
	}

	private static void SaveState() {
		// calculate total playing time
		long now = UnixTime.CurrentTimeSecs();
		long currPlayTime = CurrPlayTime(now);

		// calculate save string
		StringBuilder sb = new StringBuilder();
		const int version = 1;
		// Header line: format version, save time in Unix seconds, and total play time. LoadState
		// reads back the third field.
		sb.Append(version).Append(',').Append(now).Append(',').Append(currPlayTime).Append('\n');
		PlayerGuild.SaveState(sb).Append('\n');
		PlayerManager.SaveState(sb).Append('\n');
		ShopManager.SaveState(sb).Append('\n');
		QuestManager.SaveState(sb).Append('\n');
		TutorialSystem.SaveState(sb).Append('\n');
		AbilityManager.SaveState(sb).Append('\n');
		AchManager.SaveState(sb).Append('\n');
		IdleMineController.SaveState(sb).Append('\n');
		// The last section has no trailing newline, so splitting yields exactly ten sections.
		RoyalDragonController.SaveState(sb);
		string str = sb.ToString();

		// encode and save it
		PlayerPrefs.SetString(storeDataKey, packer.Pack(str));

		// calculate and save label string
		sb.Length = 0;
		// The summary label holds guild id, rank, level, save time, play time, the main-hand
		// weapon's own state text (empty when nothing is equipped), and the total guild level.
		// GetAllData returns this label next to each slot's data.
		PlayerGuild guild = PlayerGuild.current;
		sb.Append((int)guild.info.id).Append(',').Append((int)guild.rank).Append(',')
				.Append((int)guild.level).Append(',').Append(now).Append(',')
				.Append(currPlayTime).Append(',');
		Item weapon = PlayerManager.bags.EquippedItem(EquipLocn.MAIN_HAND);
		if (weapon != null) {
			weapon.SaveState(sb);
		}
		sb.Append(',').Append(PlayerGuild.TotalLevel());
		string labelStr = sb.ToString();
		PlayerPrefs.SetString(storeLabelKey, labelStr);
		PlayerPrefs.Save();

		// Clearing the deadline here means AutoSaver and OnApplicationPause will not save again
		// until SaveSoon is called.
		autoSaveTime = 0;

		// cloud store
		CloudManager.CloudSave(new Dictionary<string,string>() {
			{ storeDataKey, str.Replace("\n", "||") },
			{ storeLabelKey, labelStr }
		});
	}

	public static Dictionary<string, string> GetAllData() {
		Dictionary<string, string> ret = new Dictionary<string, string>();
		// Checks save slots 1 to 4 and returns the label and unpacked data for each slot that has
		// data of at least 20 characters. The label defaults to "???" when it is missing.
		for (int i = 1; i <= 4; ++i) {
			string dataKey = MakeKey("S", i);
			if (PlayerPrefs.HasKey(dataKey)) {
				string fromStore = PlayerPrefs.GetString(dataKey);
				if (fromStore == null || fromStore.Length < 20) {
					continue;
				}

				try {
					string labelKey = MakeKey("L", i);
					ret.Add(labelKey, PlayerPrefs.GetString(labelKey, "???"));
					ret.Add(dataKey, packer.Unpack(fromStore).Replace("\n", "||"));
				} catch (Exception exp) {
					Debug.Log("GetAllData exception: " + exp.ToString());
				}
			}
		}
		return ret;
	}

	/// <summary>
	/// A value of 0 or less means the current time is used. For example, with origPlayTime 1000,
	/// playStartTime 5000 and now 5300, the result is 1300. A clock earlier than the start adds
	/// nothing.
	/// </summary>
	public static long CurrPlayTime(long now) {
		if (now <= 0) {
			now = UnixTime.CurrentTimeSecs();
		}
		long sinceStart = playStartTime > 0 && now > playStartTime ?
				now - playStartTime : 0;
		return origPlayTime + sinceStart;
	}

	public static void Reset() {
		ResetState();
	}

	public static void Load() {
		ResetState();
		LoadState();
	}

	public static void SaveNow() {
		SaveState();
	}

	/// <summary>
	/// Keeps the earliest deadline. For example, a call at time 100 with 60 sets 160; a call at 120
	/// with 10 replaces it with 130; a call at 120 with 60 would give 180 and is ignored.
	/// </summary>
	public static void SaveSoon(float maxDelay = 60f) {
		float time = Time.time + maxDelay;
		if (autoSaveTime <= 0f || time < autoSaveTime) {
			autoSaveTime = time;
		}
	}

	// AutoSaver is a coroutine that counts down the autoSaveTime timer
	// each second so we don't check in Update().
	IEnumerator AutoSaver() {
		// The wait object is created once and reused on every pass.
		WaitForSeconds saveWait = new WaitForSeconds(1f);
		while (true) {
			yield return saveWait;
			// Checked once a second, so a save can run up to about a second after its deadline.
			if (autoSaveTime > 0f && Time.time >= autoSaveTime) {
				SaveState();
			}
		}
	}

	public static StageItems GetStageItems(int stageNum) {
		// A value of 0 or less selects the current stage. The number is then clamped to the array
		// and converted to a 0-based index; for example, 0 with stage 4 returns stageItems[3].
		if (stageNum <= 0) {
			stageNum = stage;
		}
		stageNum = Mathf.Clamp(stageNum, 1, inst.stageItems.Length);
		return inst.stageItems[stageNum - 1];
	}

	/// <summary>
	/// Number of completed stages needed to unlock a scene. Unlisted scenes need none.
	/// </summary>
	public static int SceneReqStage(string sceneName) {
		switch (sceneName) {
			case "RoyalDragons":
				return 1;
			case "Labyrinth":
				return 2;
			case "TowerSel":
				return 3;
		}
		return 0;
	}

	/// <summary>
	/// Best campaign wave needed to unlock a scene. SceneLocked applies this only while no stage is
	/// completed.
	/// </summary>
	public static int SceneReqWave(string sceneName) {
		switch (sceneName) {
			case "Blacksmith":
				return 3;
			case "IdleMine":
				return 6;
		}
		return 0;
	}

	public static bool SceneLocked(string sceneName) {
		int numDone = AchManager.DoneStages();
		if (numDone < SceneReqStage(sceneName)) {
			return true;
		}
		// Once at least one stage is done, the wave requirement no longer applies. For example,
		// Blacksmith is locked while numDone is 0 and bestCampWave is below 3, and unlocked after
		// any stage is completed.
		if (numDone == 0 &&
				AchManager.bestCampWave < SceneReqWave(sceneName)) {
			return true;
		}
		return false;
	}

	public static bool IsCampaignStage() {
		return stageType == StageType.Plain || stageType == StageType.Cavern;
	}

	public static bool IsCombatStage() {
		return stageType == StageType.Plain || stageType == StageType.Cavern
				|| stageType == StageType.Tower || stageType == StageType.RoyalDragons
				|| stageType == StageType.Dev;
	}

	/// <summary>
	/// XP grows with level raised to the 3.5 power, then is scaled by the build's health
	/// multiplier. For example, level 10 gives 1.6^3.5 ≈ 5.18; a Critter at stage 7 or lower uses
	/// 0.10 and rounds to 1.
	/// </summary>
	public static long EnemyXP(long level, UnitStats.Build bossBuild) {
		float factor = UnitStats.HealthMulti[(int)bossBuild];
		if (bossBuild == UnitStats.Build.Critter) {
			factor = stage <= 7 ? 0.10f : 0.25f;
		}
		return (long)Mathf.Round(Mathf.Pow(1f + 0.06f * level, 3.5f) * factor);
	}

	private static void SelectMusic(string sceneName) {
		switch (sceneName) {
			// These scenes leave the current music playing.
			case "CampSel":
			case "TowerFloor":
				break;
			case "IdleMine":
				sm.SelectMusic(SoundManager.Music.GoldMine);
				break;
			case "Labyrinth":
				sm.SelectMusic(SoundManager.Music.Labyrinth);
				break;
			case "RoyalDragons":
				sm.SelectMusic(SoundManager.Music.RoyalExplore);
				break;
			default:
				// In a campaign stage the default case selects no track, so the music is left as
				// it is.
				if (!IsCampaignStage()) {
					sm.SelectMusic(SoundManager.Music.Town);
				}
				break;
		}
	}

	/// <summary>
	/// For example, stage 3 selects the track two entries after Meadow. Out-of-range numbers are
	/// clamped to 1 through 12 first.
	/// </summary>
	public static void SelectStageMusic(int stageNum) {
		// Stage music tracks run in order from Meadow, one for each of the 12 stages.
		stageNum = Mathf.Clamp(stageNum, 1, STAGE_NAMES.Length);
		sm.SelectMusic((SoundManager.Music)((int)SoundManager.Music.Meadow + stageNum - 1));
	}

	public static bool IsLoadScene() {
		return SceneManager.GetActiveScene().name.Equals("LoadGame");
	}

	/// <summary>
	/// A change made by another device arriving during a scene load is only recorded here;
	/// SceneLoader calls this again after loading so the prompt appears in the new scene.
	/// </summary>
	public void HandleDataChanged() {
		if (loadingScene) {
			dataChanged = true;
			return;
		}

		MessageBoxController mbc = ShowMessage("Progress Changed",
				"Current progress has been\nupdated by another device.");
		mbc.SetMsgObj(gameObject);
		mbc.SetClose("OK", "ReloadScene");
	}

	/// <summary>
	/// Reached by name from the message box set up in HandleDataChanged. It reloads the current
	/// scene but keeps stage, wave and camera direction.
	/// </summary>
	private void ReloadScene() {
		dataChanged = false;
		LoadScene(SceneManager.GetActiveScene().name, false);
	}

	public static void LoadScene(string sceneName, bool resetStage=true) {
		// The time scale is restored before the early return, so a game paused by a report is
		// unpaused even while another load is running.
		Time.timeScale = 1f;

		if (loadingScene) {
			return;
		}

		ts.Hide();

		// Passing false keeps the stage, wave and camera direction, which LoadCampaign and the
		// tower and reload paths set before calling this.
		if (resetStage) {
			stageType = StageType.None;
			stage = 1;
			wave = 1;
			cameraDir = Quaternion.identity;
		}

		SetCursor(CursorType.Default);
		Puzzle.curr = null;
		SelectMusic(sceneName);
		inst.StartCoroutine(inst.SceneLoader(sceneName));
	}

	IEnumerator SceneLoader(string sceneName) {
		AsyncOperation op = SceneManager.LoadSceneAsync(sceneName);
		// The flag is set as soon as the async load starts, so any LoadScene call made before it
		// finishes is ignored.
		loadingScene = true;
		loadingCanvas.gameObject.SetActive(true);

		// A pending save is written while the new scene loads, rather than waiting for its
		// deadline.
		if (autoSaveTime > 0f) {
			SaveState();
		}

		while (!op.isDone) {
			yield return null;
		}

		loadingCanvas.gameObject.SetActive(false);
		loadingScene = false;

		// When remote data arrived during the load, only the prompt is shown; AfterSceneLoad is
		// skipped on this path.
		if (dataChanged) {
			HandleDataChanged();
		} else {
			AfterSceneLoad();
		}
	}

	/// <summary>
	/// Also called from Start for the first scene, which is not loaded through SceneLoader.
	/// </summary>
	private void AfterSceneLoad() {
		Time.timeScale = 1f;

		// in new scene create any needed pool entries
		em.CreatePools();

		// try to show an interstitial ad
		AdManager.ShowIntersAd();
	}

	public static void LoadCampaign(int st, int wv) {
		stage = st;
		wave = wv;
		// Caverns are the stages listed in CAVERN_CAMPAIGNS; every other stage is treated as
		// plain.
		bool cavern = Array.IndexOf(CampSelController.CAVERN_CAMPAIGNS, stage) >= 0;
		stageType = cavern ? StageType.Cavern : StageType.Plain;
		int waveMap = CampSelController.WaveMap(stage, wave);
		// The wave map packs three digits. For example, 231 gives scene 2, map 3 and a 45-degree
		// camera turn. A map digit of 9 becomes 9 plus the stage, so stage 3 uses map 12.
		int sceneNum = (waveMap / 100) % 10;
		mapNum = (waveMap / 10) % 10;
		if (mapNum == 9) {
			mapNum = 9 + stage;
		}
		cameraDir = Quaternion.AngleAxis((waveMap % 10) * 45, Vector3.down);
		LoadScene("MapScene_" + sceneNum, false);
	}

	IEnumerator ShowQuestBanners() {
		while (true) {
			// Real-time waits keep banners moving while timeScale is 0 during reports.
			yield return new WaitForSecondsRealtime(0.2f);

			string bannerStr = QuestManager.GetOldestBanner(1.8f);
			if (bannerStr == null) {
				continue;
			}

			Canvas canvas = UIUtils.FindCanvas();
			if (canvas != null) {
				QuestBanner qb = Instantiate(questBanner);
				qb.transform.SetParent(canvas.transform, false);
				qb.SetTitle(bannerStr);
			}

			// After a banner is shown, the next check waits 3 more seconds so banners do not
			// overlap.
			yield return new WaitForSecondsRealtime(3f);
		}
	}

	public static void ShowAchBanner(string name) {
		Canvas canvas = UIUtils.FindCanvas();
		if (canvas == null) {
			return;
		}
		QuestBanner ab = Instantiate(inst.achBanner);
		ab.transform.SetParent(canvas.transform, false);
		ab.SetTitle(name);
	}

	/// <summary>
	/// Chooses a report prefab by stage type: 0 campaign, 1 labyrinth, 2 tower, 3 royal dragons.
	/// Other types leave the stage without a report.
	/// </summary>
	public static void ShowReport() {
		int rprtType;
		switch (stageType) {
			case StageType.Plain:
			case StageType.Cavern:
				Analytics.LogCampaign();
				rprtType = 0;
				break;
			case StageType.Labyrinth:
				rprtType = 1;
				break;
			case StageType.Tower:
				Analytics.LogTower();
				rprtType = 2;
				break;
			case StageType.RoyalDragons:
				Analytics.LogRoyalDragon();
				// A hidden report skips straight to the selection scene. A fight that ends with
				// the player still alive is marked ReportAndExit, so ReportDone leaves instead of
				// calling PostFight.
				if (RoyalDragonController.reportState ==
						RoyalDragonController.ReportState.Hidden) {
					inst.LoadSelScene();
					return;
				}
				if (RoyalDragonController.reportState ==
						RoyalDragonController.ReportState.Fighting &&
						PlayerManager.current.health > 0) {
					RoyalDragonController.reportState =
							RoyalDragonController.ReportState.ReportAndExit;
				}
				rprtType = 3;
				break;
			case StageType.Dev: {
				GameObject cheat = UIUtils.FindRootObj("Cheat Canvas");
				cheat.SendMessage("ShowSubMenu", 2);
				return;
			}
			default:
				inst.LoadSelScene();
				return;
		}

		Canvas canvas = UIUtils.FindCanvas();
		if (canvas == null) {
			return;
		}

		// The game is paused only after a canvas is found; LoadScene and AfterSceneLoad set
		// timeScale back to 1.
		Time.timeScale = 0;
		RectTransform rprt = Instantiate(inst.reportPrefabs[rprtType]);
		rprt.SetParent(canvas.transform, false);
	}

	public void ReportChest() {
		Canvas canvas = UIUtils.FindCanvas();
		if (canvas == null) {
			return;
		}

		// Reuses the labyrinth report prefab and does not pause the game.
		RectTransform rprt = Instantiate(inst.reportPrefabs[1]);
		rprt.SetParent(canvas.transform, false);
	}

	/// <summary>
	/// The checks run in order. Royal dragons either exit or continue the fight; a ready tutorial
	/// step or the labyrinth returns to selection; leaving a wave that is not completed while still
	/// alive also returns. Otherwise the player is asked whether to go on or retry.
	/// </summary>
	public void ReportDone() {
		if (stageType == StageType.RoyalDragons) {
			if (RoyalDragonController.reportState ==
					RoyalDragonController.ReportState.ReportAndExit) {
				LoadSelScene();
			} else {
				RoyalDragonController.inst.PostFight();
			}
			return;
		}

		if (TutorialSystem.IsReady(TutorialSystem.ID.QuestView) ||
				TutorialSystem.IsReady(TutorialSystem.ID.GuildHall)) {
			LoadSelScene();
			return;
		}

		if (stageType == StageType.Labyrinth) {
			LoadSelScene();
			return;
		}

		if (!EnemyManager.waveCompleted && PlayerManager.current != null &&
				PlayerManager.current.health > 0) {
			LoadSelScene();
			return;
		}

		string waveType = "Campaign Wave";
		if (stageType == StageType.Tower) {
			waveType = "Tower Floor";
		}
		MessageBoxController mbc = null;
		if (EnemyManager.waveCompleted) {
			mbc = ShowMessage("Next " + waveType,
					"Do you wish to continue to\nthe next " + waveType.ToLower() + "?");
		} else {
			mbc = ShowMessage("Retry " + waveType,
					"Do you wish to try this\n" + waveType.ToLower() + " again?");
		}
		mbc.SetMsgObj(gameObject);
		// The buttons call LoadNextScene or LoadSelScene by name on this object.
		mbc.AddButton("Yes", "LoadNextScene");
		mbc.SetClose("No", "LoadSelScene");
	}

	public void LoadSelScene() {
		switch (stageType) {
			case StageType.Plain:
			case StageType.Cavern:
				LoadScene("CampSel");
				break;
			case StageType.Tower:
				LoadScene("TowerSel");
				break;
			default:
				LoadScene("MainTown");
				break;
		}
	}

	public void LoadNextScene() {
		switch (stageType) {
			case StageType.Plain:
			case StageType.Cavern:
				if (EnemyManager.waveCompleted) {
					wave++;
					// Past the last wave, play moves to wave 1 of the next stage. At the last
					// stage the stage number stays the same, so play restarts that stage at wave
					// 1.
					if (wave > CampSelController.MaxWave(stage)) {
						stage = Mathf.Min(stage + 1, CampSelController.MaxStage());
						wave = 1;
					}
					// Difficulty steps down until the next easier level has stars for this wave.
					// For example, on Nightmare with no VeryHard stars it drops to VeryHard, then
					// checks Hard, and so on down to Normal.
					while (difficulty > 0 &&
							AchManager.GetCampStars(stage, wave, difficulty - 1) == 0) {
						difficulty = difficulty - 1;
					}
				}
				LoadCampaign(stage, wave);
				break;
			case StageType.Tower:
				// The floor only advances after a win and never goes past MAX_FLOOR_NUM. Otherwise
				// the same floor is loaded again.
				if (EnemyManager.waveCompleted && towerFloor < TowerSelController.MAX_FLOOR_NUM) {
					towerFloor++;
				}
				TowerSelController.SetFloor(towerFloor);
				cameraDir = Quaternion.identity;
				LoadScene("TowerFloor", false);
				break;
			default:
				LoadScene("MainTown");
				break;
		}
	}

	/// <summary>
	/// Returns null when no canvas is found. Callers then configure the returned box's buttons.
	/// </summary>
	public static MessageBoxController ShowMessage(string title, string msg) {
		Canvas canvas = UIUtils.FindCanvas();
		if (canvas == null) {
			return null;
		}
		MessageBoxController mbc = Instantiate(inst.msgBoxPrefab);
		mbc.transform.SetParent(canvas.transform, false);
		mbc.SetMessage(title, msg);
		return mbc;
	}

	public static void ShowXpGain(string title, string msg, int origLevel,
			long origXp, long gainXp) {
		Canvas canvas = UIUtils.FindCanvas();
		if (canvas == null) {
			return;
		}
		XpGainBoxController xpBox = Instantiate(inst.xpGainPrefab);
		xpBox.transform.SetParent(canvas.transform, false);
		xpBox.SetMessage(title, msg);
		xpBox.ShowGain(origLevel, origXp, gainXp);
	}

	/// <summary>
	/// The object is stored so that EquipReady, whether called directly or chosen from the prompt's
	/// No button, can send it BattleReady. Choosing Yes opens the equip menu and sends nothing.
	/// </summary>
	public static void CheckBattleReady(GameObject readyObj) {
		battleReadyObj = readyObj;
		if (confirmations[(int)ConfirmOption.Weapons] &&
				!PlayerManager.bags.FullyProficient()) {
			MessageBoxController mbc = ShowMessage("Item Proficiency",
					"You have non-proficient items equipped.\nDo you wish to change them?");
			mbc.SetMsgObj(inst.gameObject);
			mbc.AddButton("Yes", "ChangeEquip");
			mbc.SetClose("No", "EquipReady");
			mbc.SetAskOption(ConfirmOption.Weapons);
		} else {
			inst.EquipReady();
		}
	}

	private void ChangeEquip() {
		sideBar.ShowMenu((int)SideBarController.Menu.Equip);
	}

	private void EquipReady() {
		battleReadyObj.SendMessage("BattleReady");
	}

	public static string PlatformClickStr(string str) {
		// The order of the pairs matters. "clicking" must become "tapping" before the bare "click"
		// rule runs, since that rule alone would turn it into "taping".
		for (int i = 0; i < MOBILE_SUBS.Length; i += 2) {
			if (str.Contains(MOBILE_SUBS[i])) {
				str = str.Replace(MOBILE_SUBS[i], MOBILE_SUBS[i + 1]);
			}
		}
		return str;
	}

	/// <summary>
	/// Opens the store page for the detected platform using that store's own link scheme. One iOS
	/// id is mapped to a different store path, and unknown platforms fall back to the web store
	/// page.
	/// </summary>
	public static void ShowAppStore(string storeId) {
		switch (SocialAPI.CheckPlatform()) {
			case SocialAPI.Platform.Google:
				Application.OpenURL("market://details?id=" + storeId);
				break;
			case SocialAPI.Platform.Amazon:
				Application.OpenURL("amzn://apps/android?p=" + storeId);
				break;
			case SocialAPI.Platform.IOS:
				if (storeId == "com.belmerio.solsuite") {
					storeId = "150+-card-games-solitaire/id1045982280?mt=8";
				}
				Application.OpenURL("itms-apps://itunes.apple.com/us/app/" + storeId);
				break;
			default:
				Application.OpenURL("https://play.google.com/store/apps/details?id=" + storeId);
				break;
		}
	}

	public static void ShowRateMe() {
		Canvas canvas = UIUtils.FindCanvas();
		if (canvas == null) {
			return;
		}
		RateMeController rm = Instantiate(inst.rateMePrefab);
		rm.transform.SetParent(canvas.transform, false);
	}
}
