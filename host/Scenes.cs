// Unity's part in building a scene: the scenes src/ loads, each a few root objects with their
// controllers, and every serialized field still empty filled with a blank placeholder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Scenes {
	// Scene name -> objects, "path: Component field=value @x,y,z". The first part of a path is a
	// root object. An object named after a serialized field is used for that field.
	static readonly string[] Base = { "EventSystem: EventSystem" };
	static readonly string[] Startup = { "Main Camera: Camera AudioListener", "Canvas: Canvas StartupController",
		"Canvas/progressView/progressBar: Image", "Canvas/progressView/progressText: Text" };
	static readonly string[] SideBar = { "Main Camera: Camera AudioListener", "Canvas/SideBar: SideBarController",
		"Canvas/SideBar/ShopButton: Button", "Canvas/SideBar/LeaderButton: Button", "Canvas/SideBar/SettingsButton: Button" };
	// A building's inside: what a click can hit has a Collider one level below the object the code matches.
	static readonly string[] Room = Join(SideBar, new[] { "Room/DOORS/Door: Collider" });
	static readonly string[] Rig = { "CameraRig: CameraRig", "CameraRig/MainRig/Main Camera: Camera AudioListener",
		"CameraRig/MiniRig/miniCamera: Camera" };
	static readonly string[] Battle = Join(Rig, new[] { "Terrain: Terrain Collider", "Canvas: Canvas HudController" });

	public static readonly Dictionary<string, string[]> Table = new Dictionary<string, string[]> {
		["LoadGame"] = Startup,
		["LoadGameAddOn"] = new[] { "GameManager: GameManager AdManager PurchaseManager",
			"LoadGameCanvas: Canvas sortingOrder=1 LoadGameController" },
		// The town's buildings spread across the screen, between its scroll buttons.
		["MainTown"] = Join(new[] { "Canvas: Canvas TownController", "Canvas/rightScroll: @" + Screen.width + ",0,0" }, SideBar,
			Enumerable.Range(0, 10).Select(i => "Town/controlItems[" + i + "]: @" + (100 * i + 100) + ",0,30").ToArray(),
			Enumerable.Range(0, 10).SelectMany(i => new[] { "Town/controlItems[" + i + "]/Open", "Town/controlItems[" + i + "]/Closed" }).ToArray()),
		["CampSel"] = Join(new[] { "Terrain: Terrain Collider", "Canvas: Canvas CampSelController",
			"Canvas/selectDifficulty/battleDifficulty[*4]: BattleDifficulty" }, SideBar),
		["MapScene_1"] = MapScene(), ["MapScene_2"] = MapScene(), ["MapScene_3"] = MapScene(), ["MapScene_4"] = MapScene(),
		["TowerSel"] = Join(new[] { "Canvas: Canvas TowerSelController" }, SideBar),
		// The seven platforms apart, so that the player warps to the next one's start.
		["TowerFloor"] = Join(Battle, new[] { "TowerMap: TowerMapController", "PaperBooth" },
			Enumerable.Range(1, 7).SelectMany(n => Markers("Maps/Map" + n + "/", " spawnType=Limited spawnLimit=25").Prepend("Maps/Map" + n + ": @" + 100 * n + ",0,0")).ToArray()),
		["IdleMine"] = Join(Battle, new[] { "IdleMine: IdleMineController", "MenuCanvas: Canvas MineMenuController",
			// the report panel: five fixed children (MineMenuController.ClearReport keeps them), then the rows
			"MenuCanvas/report/title: Text", "MenuCanvas/report/reportTemplate: Text", "MenuCanvas/report/upgradeTemplate: RectTransform",
			"MenuCanvas/report/actionButton/actionText: Text", "MenuCanvas/report/closeButton: Button",
			"Map/EndPoint: EndSpawn spawnType=Player @0,1,-10", "Map/Zones: MineZoneController",
			"Map/Blockages/Blockage*40: SwitchController tag=Enemy", "Map/Rocks/Rock*100: SwitchController tag=Enemy",
			"Map/Rocks/Rock*100/Base: NavMeshObstacle Renderer",
			"Map/WoodStore: SwitchController numVals=10 tag=Enemy", "Map/WoodStore/*10", "Map/FoodSilo: SwitchController numVals=10 tag=Enemy",
			"Map/FoodSilo/*10", "Map/MineCarts/Cart*10: SwitchController tag=Enemy", "Map/Trees/Tree1_*3: SwitchController tag=Enemy",
			"Map/Trees/Tree3_*1: SwitchController tag=Enemy",
			"Map/Foods/Food1_*3: SwitchController tag=Enemy", "Map/Fish/Fish1_*3: SwitchController tag=Enemy",
			"Map/Animals/Animal1_*3: SwitchController tag=Enemy" }),
		["Labyrinth"] = Join(Battle, new[] { "Labyrinth: LabyrinthController", "Map/EndPoint: EndSpawn spawnType=Player",
			"Map/Walls/Blockages/Block*6: SwitchController", "Map/Chests/Chest*4: TreasureController", "Map/Enemies" }),
		["RoyalDragons"] = Join(Battle, new[] { "RoyalDragons: RoyalDragonController", "Map", "RoyalDragons/dragonSpawn: @0,0,20",
			"RoyalDragons/Gates: @-8,0,8", "RoyalDragons/Gates/gates[*2]: SwitchController",
			"RoyalDragons/Incubators: @8,0,0", "RoyalDragons/Incubators/incubators[*2]: SwitchController" }),
		// The exchanger's buttons sit outside the hidden shard menu: ShowShardMenu finds their
		// texts (active objects only) before it opens the menu.
		["Blacksmith"] = Join(new[] { "Canvas: Canvas BlacksmithController", "Room/workStations[*3]/Station: Collider",
			"Canvas/smithMenu/equipSlotParent1", "Canvas/smithMenu/equipSlotParent2", "Canvas/smithMenu/invSlotParent",
			"Canvas/smithMenu/invTabParent", "Canvas/smithMenu/runeMenu", "Canvas/shardBtns[*6]", "Canvas/shardMenu/exchanger",
			"Canvas/shardMenu/exchanger/exchFrom", "Canvas/shardMenu/exchanger/exchTo" }, Room),
		["GuildHall"] = Join(new[] { "Canvas: Canvas GuildHallController", "Canvas/buyMenu: GuildShopController",
			"Canvas/buyMenu/buyShops/Tab*6", "Room/guilds[*14]/Guild: Collider", "Room/guildShop/Open", "Room/guildShop/Closed",
			"Room/SHOP/Shop: Collider", "Room/PATHS/Path: Collider" }, GuildPaths(), Room),
		["TownShop"] = Join(new[] { "Canvas: Canvas TownShopController", "Room/counters[*5]/Counter: Collider",
			"Room/counters[*5]/Open", "Room/counters[*5]/Closed", "Canvas/buyMenu/buyInstr", "Canvas/buyMenu/freeText",
			"Canvas/buyMenu/buyTOC/Entry*7", "Canvas/buyMenu/buyRibbons[*7]", "Canvas/buyMenu/buyLists[*2]",
			"Canvas/sellMenu/invSlotParent", "Canvas/sellMenu/invTabParent" }, Room),
		["TrophyRoom"] = Join(new[] { "Canvas: Canvas TrophyRoomController",
			"Room/trophies[*" + Enum.GetValues(typeof(AchManager.TrophyType)).Length + "]: SwitchController" }, Room),
		["TownLibrary"] = Join(new[] { "Canvas: Canvas LibraryController", "Room/bookStands[*4]/Stand: Collider" }, Room),
		["Cheat"] = Join(new[] { "Terrain: Terrain Collider", "Booth", "Booth/photoMenu: PhotoShot mode=Player", "Pigs/pigPrefab: EnemyController",
			"Cheat Canvas: Canvas CheatMenuController",
			"Cheat Canvas/colorMenu: CheatColorController", "Cheat Canvas/damageMenu: CheatDamageController",
			"Cheat Canvas/fightMenu: CheatFightController", "cameraRig: CameraRig",
			"cameraRig/MainRig/Main Camera: Camera AudioListener", "cameraRig/MiniRig/miniCamera: Camera" }),
	};

	static string[] Join(params string[][] parts) => parts.SelectMany(p => p).ToArray();

	// The guild hall's camera paths between its zones (x >= 10: right side, y >= 3: upper floor), in
	// GuildHallController.zoneInfo's numbering: 1, 2 across the ground floor, 3, 4 up and down, 5, 6
	// across the upper floor (the last node only sets the facing); the clickable path walks path 1.
	// Guilds 8 to 14 stand on the upper floor.
	static string[] GuildPaths() {
		string[] nodes = { "10,0,0 20,0,0 20,0,5", "10,0,0 0,0,0 0,0,5", "0,2,0 0,4,0 0,4,5", "0,2,0 0,0,0 0,0,5",
			"10,4,0 20,4,0 20,4,5", "10,4,0 0,4,0 0,4,5" };
		return Enumerable.Range(0, 7).SelectMany(p => nodes[p % 6].Split(' ').Select((v, n) =>
			(p < 6 ? "Room/paths[" + p + "]" : "Room/PATHS/Path") + "/Node" + n + ": @" + v))
			.Concat(Enumerable.Range(7, 7).Select(i => "Room/guilds[" + i + "]: @0,4," + 10 * i)).ToArray();
	}

	// Maps/Map<n> for the map numbers GameManager.LoadCampaign picks (0..8 and 9+stage), each with
	// the groups of Names.MapItems: two end points (start and boss), the spawn markers and the
	// scenery markers. The ground lies above the 2.5 m water line of the plains (lava, targeted spells).
	static string[] MapScene() {
		var list = new List<string>(Battle) { "CampMap: CampMapController", "Maps: @0,3.5,0" };
		for (int n = 0; n <= 9 + GameManager.STAGE_NAMES.Length; n++)
			list.AddRange(Markers("Maps/Map" + n + "/").Concat(Route("Maps/Map" + n + "/")).Concat(new[] { "Maps/Map" + n + "/Trees/Tree_*3",
				"Maps/Map" + n + "/Rocks/Rock_*2", "Maps/Map" + n + "/Decos/Deco_*2" }));
		return list.ToArray();
	}

	// A campaign map's route: the start and the boss's end point at its two ends, 250 m apart, and
	// the groups of beasts 25 m apart between them (two of enemies, then critters), met one after
	// another; the treasures beside it. It runs slanted (x = z / 2), so that each of the camera's
	// eight directions puts one end in front (CampMapController.SelectPlayerSpawn).
	static string[] Route(string map) {
		Func<float, float, string> at = (z, side) => " @" + (z / 2 + side).ToString(System.Globalization.CultureInfo.InvariantCulture) + ",0," + z;
		var list = new List<string> { map + "EndPoints/End_0:" + at(0, 0), map + "EndPoints/End_1:" + at(250, 0),
			map + "Treasures/Treasure_0:" + at(60, 8), map + "Treasures/Treasure_1:" + at(160, -8) };
		for (int i = 0, e = 0, c = 0; i < 9; i++)
			list.Add(i % 3 == 2 ? map + "Critters/Critter_" + c++ + ":" + at(25 * (i + 1), 0) : map + "Enemies/Enemy_" + e++ + ":" + at(25 * (i + 1), 0));
		return list.ToArray();
	}

	// A campaign map's enemy markers spawn once; a tower platform's are limited spawners, whose
	// limit EnemyPuzzle.ConfigSpawns scales.
	static string[] Markers(string map, string enemySpawn = "") => Enum.GetNames(typeof(Names.MapItems)).Select(g => map + g).Concat(new[] {
		map + "EndPoints/End_*2: EndSpawn", map + "Enemies/Enemy_*6: EnemySpawn" + enemySpawn, map + "Critters/Critter_*3: EnemySpawn",
		map + "Treasures/Treasure_*2", map + "InnerSpawns/Spawn_*16" }).ToArray();

	// The controller of the UMA avatars' animators (the player, NPCs and followers): the game's state
	// behaviour on each attack and motion state, and the clips' events. Swings alternate hands when
	// dual wielding; a special attack (an ability's attack 3 and up) follows its trigger; a motion
	// plays on while the game sets its number again at the start of each loop (AnimStartMotion).
	public static AnimatorControllerState[] Controller(Animator a) {
		if (a.GetComponentInParent<UMAMaker>() == null) return new AnimatorControllerState[0];
		Func<Animator, string> swing = x => x.GetBool("attacking") ? "Attack1" : null;
		var states = new List<AnimatorControllerState> {
			new AnimatorControllerState { name = "Attack1", when = x => x.state == null && x.GetBool("attacking"),
				behaviours = new[] { new PlayerAnimSM { attackNum = 1 } }, speedParameter = "atkspeed", clipEvent = "AnimHit",
				next = x => x.GetBool("attacking") ? x.GetBool("dualwield") ? "Attack2" : "Attack1" : null },
			new AnimatorControllerState { name = "Attack2", behaviours = new[] { new PlayerAnimSM { attackNum = 2 } },
				speedParameter = "atkspeed", clipEvent = "AnimHit", next = swing },
		};
		for (int n = 3; n < 3 + AbilityManager.MAX_MANAGED; n++) {
			int num = n;
			states.Add(new AnimatorControllerState { name = "Special" + n, trigger = "specattack", when = x => x.GetInteger("attacknum") == num,
				behaviours = new[] { new PlayerAnimSM { attackNum = n } }, speedParameter = "atkspeed", clipEvent = "AnimHit", next = swing });
		}
		foreach (PlayerController.MotionType m in Enum.GetValues(typeof(PlayerController.MotionType)))
			if (m != PlayerController.MotionType.None)
				states.Add(new AnimatorControllerState { name = "Motion" + (int)m, trigger = "motion", when = x => x.GetInteger("motionnum") == (int)m,
					behaviours = new[] { new PlayerAnimSM { motionNum = (int)m } }, clipEvent = "AnimMotion",
					next = x => "Motion" + x.GetInteger("motionnum"), keep = x => x.WasSet("motionnum") });
		return states.ToArray();
	}

	// Array lengths the code needs (type.field); others get DefaultLength.
	const int DefaultLength = 4;
	static readonly Dictionary<string, Func<int>> Lengths = new Dictionary<string, Func<int>> {
		["StartupController.dragonSkins"] = () => 4,	// NUM_DRAGONS
		["LoadGameController.loadBtns"] = () => 4,	// GameManager.GetAllData's slots
		["TownController.controlItems"] = () => TownController.controls.Length,
		["PlayerManager.guildSprites"] = () => (int)GuildInfo.Id.Hero,
		["AbilityManager.abilitySprites"] = () => (int)GuildInfo.Id.Hero * 12,
		["AbilityManager.royalSprites"] = () => 16,
		["SoundManager.soundClips"] = () => Enum.GetValues(typeof(SoundManager.Sound)).Length,
		["SoundManager.musicClips"] = () => Enum.GetValues(typeof(SoundManager.Music)).Length,
		["GameManager.cursors"] = () => Enum.GetValues(typeof(GameManager.CursorType)).Length,
		["GameManager.stageItems"] = () => GameManager.STAGE_NAMES.Length,
		["MissileManager.missiles"] = () => Enum.GetValues(typeof(MissileManager.MissileType)).Length,
		["ItemManager.swords"] = () => Tiers(ItemGrp.Id.Sword), ["ItemManager.axes"] = () => Tiers(ItemGrp.Id.Axe),
		["ItemManager.maces"] = () => Tiers(ItemGrp.Id.Mace), ["ItemManager.daggers"] = () => Tiers(ItemGrp.Id.Dagger),
		["ItemManager.wands"] = () => Tiers(ItemGrp.Id.Wand), ["ItemManager.polearms"] = () => Tiers(ItemGrp.Id.Polearm),
		["ItemManager.swords2H"] = () => Tiers(ItemGrp.Id.Sword2H), ["ItemManager.axes2H"] = () => Tiers(ItemGrp.Id.Axe2H),
		["ItemManager.maces2H"] = () => Tiers(ItemGrp.Id.Mace2H), ["ItemManager.staffs"] = () => Tiers(ItemGrp.Id.Staff),
		["ItemManager.bows"] = () => Tiers(ItemGrp.Id.Bow), ["ItemManager.shields"] = () => Tiers(ItemGrp.Id.Shield),
		["ItemManager.runes"] = () => 18,
		["ItemManager.armors"] = () => 0, ["ItemManager.items"] = () => 0,
		["MessageBoxController.btnText"] = () => 3,
		["CampSelController.battleDifficulty"] = () => (int)GameManager.Difficulty.Nightmare + 1,
		["TownShopController.counters"] = () => ShopManager.NUM_SHOPS,
		["TownShopController.buyRibbons"] = () => ShopManager.NUM_BAGS + 1,
		["GuildHallController.guilds"] = () => (int)GuildInfo.Id.Hero,
		["GuildHallController.paths"] = () => 6,
		["GuildShopController.buyRibbons"] = () => 5,
		["TrophyRoomController.trophies"] = () => Enum.GetValues(typeof(AchManager.TrophyType)).Length,
		["LibraryController.beastButtons"] = () => EnemyInfo.stageEnemies.Max(e => e.Length) + 1,	// a stage's beasts and its boss
		["InvMenuController.suppliesText"] = () => 10,
		["AbilityMenuController.listButtons"] = () => 3,
		["PurchaseMenu.tabButtons"] = () => 3,
		["PurchaseMenu.iconSprites"] = () => Enum.GetValues(typeof(PurchaseManager.Part)).Length,
		["TowerReportController.platforms"] = () => 7,
		["IdleMineController.carryPrefabs"] = () => 5,
		["MineZoneController.rockMaterials"] = () => 9, ["MineMenuController.resourceSprites"] = () => 9,
		["MineMenuController.upgradeSprites"] = () => 6,
		["CheatDamageController.rankButtons"] = () => GuildInfo.MAX_RANK,
		["CheatColorController.colorSliders"] = () => 6, ["CheatColorController.colorText"] = () => 6,	// 2 colours x RGB
		["SideBarController.questTexts"] = () => 3, ["SideBarController.questButtons"] = () => 3,	// quest slots
		["BlacksmithController.shardBtns"] = () => 6, ["BlacksmithController.workStations"] = () => 3,
		["CampReportController.stars"] = () => 3, ["HudController.progressStars"] = () => 3,
		["RoyalDragonController.gates"] = () => 2, ["RoyalDragonController.incubators"] = () => 2,
	};
	static int Tiers(ItemGrp.Id id) => ItemGrp.GetGrp(id).tierNames.Length;

	// Fields the code instantiates whose names don't say "prefab".
	static readonly HashSet<string> Prefabs = new HashSet<string> {
		"GameManager.playerManager", "GameManager.abilityManager", "GameManager.enemyManager", "GameManager.itemManager",
		"GameManager.missileManager", "GameManager.treasureManager", "GameManager.tutorialSystem", "GameManager.soundManager",
		"GameManager.stageItems", "GameManager.achBanner", "GameManager.questBanner", "GameManager.fpsDisplay",
		"EnemyManager.healthBar", "EnemyManager.damageText", "EnemyManager.exitPortal", "EnemyManager.pickUpSpawn",
		"MissileManager.missiles", "MissileManager.breaths", "AbilityManager.summonEffect",
		"TreasureManager.treasureMiniMap", "TreasureManager.treasureItem", "TreasureManager.treasureLabel",
		"StageItems.trees", "StageItems.rocks", "StageItems.decos",
	};

	// Fields that hold state the code sets at run time (or where null means "none"): left empty.
	static readonly HashSet<string> Runtime = new HashSet<string> {
		"SideBarController.activeMenu", "PlayerController.carryUnit", "UnitController.healthBar",
		"UMAMaker.leftHand", "UMAMaker.rightHand", "EnemySpawn.spawnCenter",
	};

	// Children a placeholder needs because the code looks them up by name (type.field or a
	// Resources path or folder -> "name: Comp field=value, name"; no name: the placeholder itself).
	static readonly Dictionary<string, string> Shapes = new Dictionary<string, string> {
		["StartupController.dragonPrefab"] = "Dragon: Renderer",
		["SideBarController.equipPrefab"] = ": Canvas", ["SideBarController.abilityPrefab"] = ": Canvas",	// menus open as their own canvases
		["CampSelController.labelPrefab"] = "Text: Text",
		["CampSelController.cloudPrefab"] = "Text: Text", ["AbilityMenuController.listButtons"] = "Text: Text",
		["HudController.autoHuntImage"] = "Text: Text", ["SideBarController.questButtons"] = "Text: Text",
		["BlacksmithController.shardBtns"] = "Text: TextMeshProUGUI", ["PurchaseEntry.iconTemplate"] = "Text: Text",
		["LibraryController.sectionButtons"] = "Back: Image, Label: Text", ["LibraryController.beastButtons"] = "Back: Image, Label: Text, Icon: Image",
		["MineMenuController.reportTemplate"] = "Image: Image", ["MineMenuController.upgradeTemplate"] = "Upgrade: MineUpgradeButton", ["PurchaseMenu.detailsTemplate"] = "Image: Image",
		["PurchaseMenu.detailsReport"] = "buyButton: Button",	// with the title, price and template: the four fixed rows of the details
		["PurchaseMenu.tabButtons"] = ": Image",
		["GameManager.reportPrefabs[0]"] = ": CampReportController", ["GameManager.reportPrefabs[1]"] = ": ChestReportController",
		["GameManager.reportPrefabs[2]"] = ": TowerReportController", ["GameManager.reportPrefabs[3]"] = ": CampReportController",
		["ChestReportController.entry"] = "Icon: ItemImage, Text: Text",
		["Followers/Miner"] = ": FollowerController isMiner=True, Mesh",	// a miner keeps to its rock; its mesh is its first child
		["UnitObj"] = ": SwitchController, 0, 1", ["UnitObj/GraveSwitch"] = "Skelly, Hole", ["UnitObj/SlidePiece"] = "Picture: MeshFilter",
	};

	// Controls the code finds together under one parent (type.field -> panel name).
	static readonly Dictionary<string, string> Panels = new Dictionary<string, string> {
		["InvMenuController.suppliesText"] = "supplies", ["InvMenuController.xpMask"] = "playerInfo/playerInfo",
		["InvMenuController.xpVal"] = "playerInfo/playerInfo", ["InvMenuController.playerText1"] = "playerInfo/playerInfo",
		["InvMenuController.playerText2"] = "playerInfo/playerInfo",
		// inside the boxes that the code opens and closes (a GameObject field's object is <field>/<field>)
		["HudController.targetIcon"] = "targetView/targetView", ["HudController.targetBar"] = "targetView/targetView",
		["HudController.targetText"] = "targetView/targetView",
		["LeaderMenuController.reportPlayerText"] = "reportPlayerBox/reportPlayerBox",
		["PurchaseMenu.detailsTitle"] = "detailsReport/detailsReport", ["PurchaseMenu.detailsPrice"] = "detailsReport/detailsReport",
		["PurchaseMenu.detailsTemplate"] = "detailsReport/detailsReport",
		["GuildHallController.summaryList"] = "summaryMenu/summaryMenu",
		["GuildHallController.actionText"] = "guildMenu/guildMenu/actionButton",	// the code toggles its parent
	};

	static Scenes() {
		foreach (string f in new[] { "guildStats", "guildTOC", "ribbons", "guildPoints", "guildIcon", "guildTitle", "statsText", "xpBar",
				"xpMask", "xpVal", "genInfo", "genText", "abilityHeading", "abilityLists" })
			Panels["GuildHallController." + f] = "guildMenu/guildMenu";
	}

	// Components the code gets from a component's own object (by component type or a base type).
	static readonly Dictionary<string, string> Companions = new Dictionary<string, string> {
		["AbilityInfoBox"] = "CanvasGroup", ["ItemInfoBox"] = "CanvasGroup", ["ItemImage"] = "CanvasGroup",
		["BattleLine"] = "Image", ["BattlePoint"] = "Image", ["MissileController"] = "AudioSource",
		["UnitController"] = "NavMeshAgent AudioSource Animator", ["SwitchController"] = "Collider",
		["RollingBallController"] = "NavMeshAgent", ["NpcController"] = "UMAMaker", ["PlayerController"] = "UMAMaker Collider", ["MiniMapCamera"] = "Camera",
		["EnemyController"] = "Collider", ["ExitPortal"] = "Collider", ["TreasureController"] = "Collider",
	};
	// Tags the code checks on a component's object (clicks on enemies, triggers by the player).
	static readonly Dictionary<string, string> Tags = new Dictionary<string, string> {
		["PlayerController"] = "Player", ["EnemyController"] = "Enemy", ["SwitchController"] = "Enemy",
	};

	// Engine data a scene's component holds.
	static readonly Dictionary<string, Action<Component>> Setups = new Dictionary<string, Action<Component>> {
		["Terrain"] = c => ((Terrain)c).terrainData.splatPrototypes =
			Enumerable.Range(0, 4).Select(i => new SplatPrototype()).ToArray(),	// CampSelController's 4 splats
	};

	// Texts a placeholder starts with, and placeholders that start inactive (type.field or
	// type.field[i]; ^: its parent).
	static readonly Dictionary<string, string> Texts = new Dictionary<string, string> {
		["LoadGameBtn.title"] = "New Game", ["MessageBoxController.btnText[1]"] = "OK",
		// A book of the library (the books' own texts are not in src/): sections "+<depth> <title>".
		["LibraryController.books"] = "+0 Library\nBooks of the town.\n+1 Guilds\nThe guilds.\n+2 Nomads\n%GUILD Nomad\n" +
			"+1 Your Stats\n%STATS\nATTRIBS)Attributes: %X%\nHealth)Health: %X%\n+1 Beasts\nThe beasts.\n+2 Stage 1\n%BEASTS Plain 1\n+2 Stage 2\n%BEASTS Plain 2",
	};
	static readonly HashSet<string> Inactive = new HashSet<string> {
		"MessageBoxController.btnText[0]^", "MessageBoxController.btnText[2]^", "MessageBoxController.askCheck^",
		"MessageBoxController.timeText", "TownButton.cloud", "LoadGameBtn.trash", "LoadGameBtn.icon",
		// panels the code opens
		"BlacksmithController.shardMenu", "BlacksmithController.smithMenu", "GuildHallController.buyMenu",
		"GuildHallController.guildMenu", "GuildHallController.summaryMenu", "HudController.targetView",
		"LeaderMenuController.editNameBox", "LeaderMenuController.reportPlayerBox",
		"LeaderMenuController.playerNameText", "PurchaseMenu.detailsReport", "PurchaseMenu.connectFail", "LibraryController.bookMenu",
		"SideBarController.questMenu", "InvMenuController.suppliesText^", "TowerSelController.floorMenu", "TownShopController.buyMenu",
		"TownShopController.sellMenu", "TownShopController.shopOption", "BlacksmithController.runeMenu", "BlacksmithController.exchanger", "TrophyRoomController.trophyMenu",
		"CheatMenuController.colorMenu", "CheatMenuController.damageMenu", "CheatMenuController.fightMenu",
		"CheatMenuController.weaponMenu", "CheatMenuController.photoMenu", "CampSelController.selectDifficulty",
		"MineMenuController.report", "MineMenuController.upgradeTemplate", "CheatFightController.pigPrefab",
	};

	const int MaxDepth = 4;
	static readonly Dictionary<string, UnityEngine.Object> prefabCache = new Dictionary<string, UnityEngine.Object>();
	static Dictionary<string, Type> types;
	static readonly HashSet<GameObject> tableMade = new HashSet<GameObject>();
	static readonly List<GameObject> built = new List<GameObject>();

	// The root objects the scenes were built with that still exist.
	public static IEnumerable<GameObject> Built() {
		built.RemoveAll(g => !g);
		return built;
	}

	// An object the scene table made below the owner, for the field of that name.
	static GameObject Made(GameObject owner, string name) {
		foreach (Transform c in owner.transform) {
			if (c.name == name && tableMade.Contains(c.gameObject)) return c.gameObject;
			GameObject g = Made(c.gameObject, name);
			if (g != null) return g;
		}
		return null;
	}

	// Builds a scene's root objects and fills their fields (EngineHost.SceneBuilder: Awake runs
	// after it returns); null for a scene that isn't in the table.
	public static GameObject[] Build(string scene) {
		if (!Table.TryGetValue(scene, out string[] spec)) return null;
		var roots = new List<GameObject>();
		tableMade.Clear();
		foreach (string line in scene == "LoadGameAddOn" ? spec : Base.Concat(spec)) {
			string[] parts = line.Split(':');
			string[] path = parts[0].Trim().Split('/');
			GameObject root = roots.Find(r => r.name == path[0]);
			if (root == null) roots.Add(root = new GameObject(path[0]));
			tableMade.Add(root);
			foreach (GameObject go in Objects(root, path, 1)) {
				if (go.name == "Main Camera") go.tag = "MainCamera";
				Component last = null;
				if (parts.Length > 1)
					foreach (string t in parts[1].Split(' ', StringSplitOptions.RemoveEmptyEntries))
						if (t[0] == '@') go.transform.localPosition = Vec(t.Substring(1));
						else if (t.Contains('=')) Set(last, t);
						else if (TypeOf(t, false) is Type type) last = Add(go, type);
						else Debug.LogWarning("Host: no component " + t + " for " + line);
			}
		}
		foreach (GameObject root in roots)
			foreach (Component c in root.GetComponentsInChildren<Component>(true)) Fill(c, null, 0);
		built.AddRange(roots);
		return roots.ToArray();
	}

	// "field=value" on a component.
	static void Set(Component c, string assignment) {
		string[] kv = assignment.Split('=');
		FieldInfo f = c.GetType().GetField(kv[0]);
		PropertyInfo p = c.GetType().GetProperty(kv[0]);
		Type vt = f?.FieldType ?? p.PropertyType;
		object v = vt.IsEnum ? Enum.Parse(vt, kv[1]) : System.Convert.ChangeType(kv[1], vt, System.Globalization.CultureInfo.InvariantCulture);
		if (f != null) f.SetValue(c, v); else p.SetValue(c, v);
	}

	public static Vector3 Vec(string s) {
		float[] v = s.Split(',').Select(x => float.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
		return new Vector3(v[0], v[1], v[2]);
	}

	// The objects a table path names; "Name*3" stands for Name0, Name1 and Name2 ("A*3B": A0B...),
	// 10 m apart in z.
	static IEnumerable<GameObject> Objects(GameObject go, string[] path, int i) {
		if (i == path.Length) return new[] { go };
		var rep = System.Text.RegularExpressions.Regex.Match(path[i], @"^(.*)\*(\d+)(.*)$");
		int n = rep.Success ? int.Parse(rep.Groups[2].Value) : 1;
		return Enumerable.Range(0, n).SelectMany(k => {
			GameObject c = Child(go, rep.Success ? rep.Groups[1].Value + k + rep.Groups[3].Value : path[i]);
			tableMade.Add(c);
			if (rep.Success) c.transform.localPosition = new Vector3(0f, 0f, 10f * k);
			return Objects(c, path, i + 1);
		}).ToList();
	}

	// Resources.Load: a placeholder named after the path.
	public static UnityEngine.Object Load(string path, Type type) {
		string key = path + ":" + type.Name;
		if (!prefabCache.TryGetValue(key, out UnityEngine.Object o) || !Alive(o))
			prefabCache[key] = o = Make(type, null, path.Substring(path.LastIndexOf('/') + 1), path, true, 0);
		return o;
	}

	static Type TypeOf(string name, bool needed = true) {
		if (types == null) {
			types = new Dictionary<string, Type>();
			foreach (Assembly a in new[] { typeof(GameObject).Assembly, typeof(GameManager).Assembly })
				foreach (Type t in a.GetTypes()) types[t.Name] = t;
		}
		return types.TryGetValue(name, out Type r) || !needed ? r : throw new ArgumentException("No type " + name);
	}

	static GameObject Child(GameObject parent, string name) {
		int slash = name.IndexOf('/');
		if (slash > 0) return Child(Child(parent, name.Remove(slash)), name.Substring(slash + 1));
		Transform t = parent.transform.Find(name);
		if (t != null) return t.gameObject;
		var go = new GameObject(name);
		if (parent.transform is RectTransform || parent.GetComponent<Canvas>() != null) go.AddComponent<RectTransform>();
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	static Component Add(GameObject go, Type type) {
		type = Concrete(type);
		if (type == typeof(Transform)) return go.transform;
		if (type == typeof(Canvas)) go.AddComponent<RectTransform>();
		Component c = Comp(go, type);
		if (c == null && Setups.TryGetValue(type.Name, out Action<Component> setup)) setup(c = go.AddComponent(type));
		c = c ?? go.AddComponent(type);
		if (Tags.TryGetValue(type.Name, out string tag)) go.tag = tag;
		for (Type b = type; b != null; b = b.BaseType)
			if (Companions.TryGetValue(b.Name, out string with))
				foreach (string w in with.Split(' ')) if (TypeOf(w, false) is Type wt) Add(go, wt);
		return c;
	}

	static Type Concrete(Type t) {
		if (!t.IsAbstract) return t;
		if (t == typeof(TMPro.TMP_Text)) return typeof(TMPro.TextMeshProUGUI);
		if (typeof(UnityEngine.UI.Graphic).IsAssignableFrom(t)) return typeof(UnityEngine.UI.Image);
		TypeOf(t.Name, false);
		return types.Values.FirstOrDefault(s => t.IsAssignableFrom(s) && !s.IsAbstract) ?? t;
	}

	static bool Alive(UnityEngine.Object o) => o && (!(o is Component c) || c.gameObject);

	static bool FromGame(Type t) => t.Assembly == typeof(GameManager).Assembly;

	static bool Serialized(FieldInfo f) =>
		!f.IsStatic && !f.IsInitOnly && !f.Attributes.HasFlag(FieldAttributes.NotSerialized) &&
		(f.IsPublic || f.GetCustomAttributes().Any(a => a.GetType().Name == "SerializeField"));

	static Component Comp(GameObject go, Type t) => Host.Own<Component>(go).FirstOrDefault(c => t.IsInstanceOfType(c));

	// Fills each empty serialized field of a game component (or [Serializable] game object):
	// strings and arrays are never null, as in Unity.
	static void Fill(object obj, GameObject owner, int depth) {
		if (!FromGame(obj.GetType())) return;
		owner = (obj as Component)?.gameObject ?? owner;
		for (Type t = obj.GetType(); t != null && FromGame(t); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
				string key = t.Name + "." + f.Name;
				if (!Serialized(f) || Runtime.Contains(key)) continue;
				// a template the scene table made (a scene object the code clones) is no prefab
				bool prefab = (Prefabs.Contains(key) || f.Name.ToLower().Contains("prefab")) && !tableMade.Any(g => g.name == f.Name);
				Type ft = f.FieldType;
				object v = f.GetValue(obj);
				if (ft == typeof(string) && v == null) f.SetValue(obj, "");
				if (ft.IsArray || ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) {
					Type et = ft.IsArray ? ft.GetElementType() : ft.GetGenericArguments()[0];
					if (v != null && (((IList)v).Count > 0 || !Fillable(et))) continue;
					int n = Lengths.TryGetValue(key, out Func<int> len) ? len() : Fillable(et) ? DefaultLength : 0;
					IList list = ft.IsArray ? Array.CreateInstance(et, n) : (IList)Activator.CreateInstance(ft);
					for (int i = 0; i < n; i++) {
						object e = Fillable(et) ? Element(et, owner, f.Name + "[" + i + "]", key, prefab, depth)
							: et.IsValueType ? Activator.CreateInstance(et) : null;
						if (ft.IsArray) list[i] = e; else list.Add(e);
					}
					f.SetValue(obj, list);
				} else if (Fillable(ft) && (v == null || v is UnityEngine.Object o && !o)) {
					f.SetValue(obj, Element(ft, owner, f.Name, key, prefab, depth));
				}
			}
	}

	static bool Fillable(Type t) =>
		typeof(UnityEngine.Object).IsAssignableFrom(t) || FromGame(t) && t.IsClass && t.Attributes.HasFlag(TypeAttributes.Serializable) && !t.IsAbstract;

	static object Element(Type t, GameObject owner, string name, string key, bool prefab, int depth) {
		if (!typeof(UnityEngine.Object).IsAssignableFrom(t)) {
			object o = Activator.CreateInstance(t, true);
			if (depth < MaxDepth) Fill(o, owner, depth + 1);
			return o;
		}
		if (!prefab || depth >= MaxDepth) return Make(t, owner, name, key, false, depth);
		string pk = key + name.Substring(name.IndexOf('[') < 0 ? name.Length : name.IndexOf('['));
		if (!prefabCache.TryGetValue(pk, out UnityEngine.Object p) || !Alive(p)) prefabCache[pk] = p = Make(t, null, name, key, true, depth);
		return p;
	}

	// A blank asset, a child of the owner carrying the type, or a prefab (EngineHost.Prefab),
	// which never runs but whose clones do.
	static UnityEngine.Object Make(Type t, GameObject owner, string name, string key, bool prefab, int depth) {
		if (!typeof(Component).IsAssignableFrom(t) && t != typeof(GameObject)) {
			UnityEngine.Object asset;
			try { asset = (UnityEngine.Object)Activator.CreateInstance(Concrete(t), true); }
			catch (MissingMethodException) { asset = (UnityEngine.Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
			asset.name = name;
			if (asset is TextAsset ta && Texts.TryGetValue(key, out string book)) ta.text = book;
			if (depth < MaxDepth) Fill(asset, null, depth + 1);
			return asset;
		}
		GameObject go;
		if (prefab || owner == null) {
			go = EngineHost.Prefab(name);
			if (typeof(UnityEngine.EventSystems.UIBehaviour).IsAssignableFrom(t) || FromGame(t)) go.AddComponent<RectTransform>();
		} else {
			// A control sits under its own parent named after the field, as the code often toggles
			// a control's parent; an object the table made for the field is used as it is.
			// Controls listed in Panels sit together in one shared panel instead.
			bool inPanel = Panels.TryGetValue(key, out string panel);
			go = inPanel ? Child(Child(owner, panel), name) : Made(owner, name) ?? tableMade.FirstOrDefault(g => g.name == name) ?? Child(owner, name);
			if (!inPanel && (t == typeof(GameObject) ? !tableMade.Contains(go) : !typeof(Transform).IsAssignableFrom(t) && Comp(go, Concrete(t)) == null))
				go = Child(go, t == typeof(GameObject) ? name : t.Name);
		}
		if (typeof(RectTransform).IsAssignableFrom(t)) go.AddComponent<RectTransform>();
		string ek = key + name.Substring(name.IndexOf('[') < 0 ? name.Length : name.IndexOf('['));
		foreach (string sk in new[] { key.Contains('/') ? key.Remove(key.LastIndexOf('/')) : "", key, ek })
			if (Shapes.TryGetValue(sk, out string shape)) foreach (string part in shape.Split(',')) {
				string[] p = part.Split(':');
				GameObject c = p[0].Trim() == "" ? go : Child(go, p[0].Trim());
				Component last = null;
				if (p.Length > 1) foreach (string tn in p[1].Split(' ', StringSplitOptions.RemoveEmptyEntries))
					if (tn.Contains('=')) Set(last, tn); else last = Add(c, TypeOf(tn));
			}
		UnityEngine.Object r = t == typeof(GameObject) ? go : Add(go, t);
		if (r is UnityEngine.UI.Text text && (Texts.TryGetValue(ek, out string s) || Texts.TryGetValue(key, out s))) text.text = s;
		GameObject self = r as GameObject ?? ((Component)r).gameObject;
		if (Inactive.Contains(ek) || Inactive.Contains(key)) self.SetActive(false);
		if (Inactive.Contains(ek + "^") || Inactive.Contains(key + "^")) self.transform.parent.gameObject.SetActive(false);
		if (depth < MaxDepth)
			foreach (Component c in go.GetComponentsInChildren<Component>(true)) Fill(c, null, depth + 1);
		return r;
	}
}
