// Names are also Resources paths ("Enemies/", "UnitObj/", "Followers/", "EnemyIcons/").
// Numbering (EnemyInfo.GetGrp): below 101 each type is its own group, from 101 groups of ten
// (the first of ten is the group head), 401-446 dragons, 2001-4000 own groups, 4001 on groups of ten.
public enum UnitType {
	None = 0,
	Player = 1,
	Unknown = 2,
	UNDEFINED = 3,
	Civilian = 4,
	Miner = 5,

	/// <summary>
	/// Members after the first take the next value, so the nine summons run from 11 to 19.
	/// </summary>
	SummonSlime = 11, SummonPhoenix, SummonGriffon, SummonLizardWarrior, SummonWolf,
	SummonUndead, SummonDemon, SummonDragonling, SummonCyclop,

	EnemyObject = 31, LavaPiller, FireSpawn, IceSpawn, DarkSpawn,

	/// <summary>
	/// ClubPickUp through SlidePiece take 41 to 50; a member added here would take 51 too, which C#
	/// allows without a warning, so it would share SlimeSwitch1's value.
	/// </summary>
	ClubPickUp = 41, GraveSwitch, CrystalSwitch, CrystalHole, CrystalPickUp,
	PipeEnd, PipeSingle, PipeLeft, SlideBase, SlidePiece,
	// same colour order as the chased slimes
	SlimeSwitch1 = 51, SlimeSwitch2, SlimeSwitch3, SlimeSwitch4, SlimeSwitch5, SlimeSwitch6,

	// regular enemies, by family
	Regular = 100,
	/// <summary>
	/// Each family starts on a multiple of ten plus one and must stay within ten members;
	/// Beholder's eight run from 351 to 358, so a ninth and tenth still fit before 361.
	/// </summary>
	Goblin = 101, GoblinShaman, GoblinLord,
	LargeSpider = 111, WarriorSpider, SpiderBoss,
	GiantBat = 121, BattleBat,
	Sarracenia = 131, DarkSarracenia, RedDionaea, BlueDionaea, Dionaea,
	GiantWasp = 141, SeaWasp, BullWasp, StoneWasp,
	GiantFrog = 151, SeaFrog, AncientFrog,
	YoungFishMan = 161, MatureFishMan, AncientFishMan,
	SeaSarracenia = 171, SeaMutant, SeaCerberus, SeaPharoah,
	Mermaid = 181, MermaidWarrior, MermaidBoss,
	GiantBeetle = 191, SnowBeetle, VenomBeetle,
	TreeScorpion = 201, IceScorpion, ToxicScorpion,
	OrcFighter = 211, OrcArcher, OrcHunter, OrcWarrior, FierceOrc, OrcBoss,
	ClayGolem = 221, StoneGolem, IceGolem, CrystalGolem, GolemBoss,
	Tauren = 231, TaurenWarrior,
	Gargoyle = 241, GargoyleBehemoth, DarkGargoyle, ChaosGargoyle, LavaGargoyle, ArcticGargoyle,
	Trent = 251, AncientTrent, MapleTrent,
	Therizino = 261, TherizinoBerserker, TherizinoDestroyer, PoisonTherizino,
	Harpy = 271, HarpyWarrior, SnowTipHarpy, FireHarpy,
	NightSinger = 281, IceSinger, BaneSinger, FireSinger,
	Dragonkin = 291, DarkDragonkin, MagmaDragonkin, DragonkinBoss,
	DarkGreyMantis = 301, PoisonMantis,
	IceHound = 311, HellHound, Cerberus,
	MudMan = 321, DarkMudMan,
	Lich = 331, ChaosLich, DeathLich, LichBoss,
	Yeti = 341, YetiWarrior, YetiBoss, ArcticYeti,
	Beholder = 351, DarkBeholder, VenomBeholder, InfernoBeholder, LavaBeholder, ArcticBeholder, DiabolicBeholder, EarthBeholder,
	EarthDullahan = 361, FireDullahan, IceDullahan, DarkDullahan,
	RegularLast = 400,

	/// <summary>
	/// The eighteen dragons take 401 to 418, and each boss closes its set, e.g. EarthDragonBoss is
	/// 403 and ChromaticDragonBoss is 418.
	/// </summary>
	NatureDragon = 401, EarthDragon, EarthDragonBoss, FireDragon, LavaDragon, FireDragonBoss,
	IceDragon, ArcticDragon, IceDragonBoss, UndeadDragon, BlackDragon, UndeadDragonBoss,
	RedDragon, BlueDragon, GreenDragon, YellowDragon, PurpleDragon, ChromaticDragonBoss,

	/// <summary>
	/// The nth chased slime and the nth slime switch share a colour, e.g. ChasedRedSlime at 2002
	/// goes with SlimeSwitch2 at 52.
	/// </summary>
	ChasedGreenSlime = 2001, ChasedRedSlime, ChasedBlueSlime, ChasedAmberSlime, ChasedPurpleSlime, ChasedGraySlime,

	// mine rocks in MineZoneController.RockType order
	GoldRock = 4001, PremiumRock, GuildPointRock, TicketRock, KeyRock, MineShard1, MineShard2, MineShard3, MineShard4,
	/// <summary>
	/// GoldRock to MineShard4 take 4001 to 4009; MineGold shares 4001, so turning 4001 into a name
	/// may give either one.
	/// </summary>
	MineGold = GoldRock,
	// IdleMineController.GatherType order
	MineTree = 4011, MineFood, MineFish, MineAnimal,
	/// <summary>
	/// LabyrinthBlock is 4022, inside the group headed by MineBlockage.
	/// </summary>
	MineBlockage = 4021, LabyrinthBlock,
	MineCart = 4031, WoodStore, FoodSilo,
	HelpBook = 4041,
	GateSwitch = 4051,
	Incubator = 4061,
}
