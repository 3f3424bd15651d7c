/*
 * Holds the static enemy data for a stage-based game: level ranges for each stage, the ordered
 * enemy and wave-boss rosters, and one EnemyInfo record per unit type. The static constructor
 * indexes every record by type and then assigns levels by spreading each stage's range across its
 * roster order, so a type's position in a roster sets its difficulty. GetWaveBoss reads the boss
 * for a given stage and wave. Spawning a wave is a two-step sequence: SetWaveRange stores an
 * offset and a width taken from GameManager's current stage and wave, and GetWaveEnemy then maps a
 * position through those stored values to an enemy of the current stage. The other helpers load an
 * icon sprite, test whether a type is a dragon, and map a type onto a group type by its numeric
 * enum value.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Instances are created only through the private constructor, inside allInfo, so the set of
/// records is fixed when the type initializes. Within this class, level is the only field changed
/// after construction.
/// </summary>
public class EnemyInfo
{
	/// <summary>
	/// Cast to int to index the second dimension of stageLevels, as the static constructor does.
	/// </summary>
	public enum StageData { MinLevel, MaxLevel };	// the columns of stageLevels
	/// <summary>
	/// Row s holds stage s + 1, because the static constructor indexes rows from 0. Both bounds are
	/// inclusive: the first roster entry of a stage gets MinLevel and the last gets MaxLevel. There
	/// must be at least as many rows as stageEnemies has stages.
	/// </summary>
	public static int[,] stageLevels = {	{  1,  15},	// Stage  1: Levels  1-15
											{ 16,  30},	// Stage  2: Levels 16-30
											{ 31,  50},	// Stage  3: Levels 31-50
											{ 51,  75},	// Stage  4: Levels 51-75
											{ 76, 100},	// Stage  5: Levels 76-100
											{101, 125},	// Stage  6: Levels 101-125
											{126, 150},	// Stage  7: Levels 126-150
											{151, 170},	// Stage  8: Levels 151-170
											{171, 190},	// Stage  9: Levels 171-190
											{191, 210},	// Stage 10: Levels 191-210
											{211, 230},	// Stage 11: Levels 211-230
											{231, 250} };	// Stage 12: Levels 231-250

	/// <summary>
	/// GetWaveBoss indexes this as stageBosses[stage - 1][wave - 1], so each inner array's length
	/// is the number of waves that stage can look up. A type may repeat, as Mermaid does in stage 2
	/// and InfernoBeholder and MagmaDragonkin do in stage 7. Types that are also in stageEnemies
	/// keep the level set from that roster, because enemies are leveled first and only zero levels
	/// are filled in.
	/// </summary>
	public static UnitType[][] stageBosses =
		new UnitType[][]{
			new UnitType[]{	// Stage  1
				UnitType.Goblin, UnitType.LargeSpider, UnitType.GiantBat,
				UnitType.WarriorSpider, UnitType.Sarracenia, UnitType.BattleBat,
				UnitType.Dionaea, UnitType.GiantWasp, UnitType.SpiderBoss
			}, new UnitType[]{	// Stage  2
				UnitType.GiantFrog, UnitType.YoungFishMan, UnitType.SeaSarracenia,
				UnitType.SeaFrog, UnitType.MatureFishMan, UnitType.SeaWasp,
				UnitType.Mermaid, UnitType.AncientFrog, UnitType.Mermaid,
				UnitType.AncientFishMan, UnitType.MermaidWarrior, UnitType.MermaidBoss
			}, new UnitType[]{	// Stage  3
				UnitType.TreeScorpion, UnitType.OrcFighter, UnitType.OrcArcher,
				UnitType.Tauren, UnitType.RedDionaea, UnitType.BullWasp,
				UnitType.OrcWarrior, UnitType.OrcHunter, UnitType.TaurenWarrior,
				UnitType.OrcBoss
			}, new UnitType[]{	// Stage  4
				UnitType.Gargoyle, UnitType.Therizino, UnitType.Harpy,
				UnitType.NightSinger, UnitType.ClayGolem, UnitType.Dragonkin,
				UnitType.HarpyWarrior, UnitType.TherizinoBerserker, UnitType.Beholder,
				UnitType.StoneGolem, UnitType.GolemBoss
			}, new UnitType[]{	// Stage  5
				UnitType.IceScorpion, UnitType.BlueDionaea, UnitType.IceSinger,
				UnitType.SnowBeetle, UnitType.SnowTipHarpy, UnitType.TherizinoDestroyer,
				UnitType.Yeti, UnitType.DarkBeholder, UnitType.IceHound,
				UnitType.YetiWarrior, UnitType.IceGolem, UnitType.YetiBoss
			}, new UnitType[]{	// Stage  6
				UnitType.VenomBeetle, UnitType.BaneSinger, UnitType.Trent,
				UnitType.ToxicScorpion, UnitType.DarkSarracenia, UnitType.DarkGargoyle,
				UnitType.AncientTrent, UnitType.VenomBeholder, UnitType.DarkDragonkin,
				UnitType.Lich, UnitType.DragonkinBoss
			}, new UnitType[]{	// Stage  7
				UnitType.ChaosGargoyle, UnitType.FireSinger, UnitType.FireHarpy,
				UnitType.MudMan, UnitType.MapleTrent, UnitType.LavaGargoyle,
				UnitType.InfernoBeholder, UnitType.DarkMudMan, UnitType.InfernoBeholder,
				UnitType.MagmaDragonkin, UnitType.HellHound, UnitType.MagmaDragonkin,
				UnitType.ChaosLich, UnitType.LichBoss
			}, new UnitType[]{	// Stage  8
				UnitType.NatureDragon, UnitType.EarthBeholder, UnitType.EarthDullahan,
				UnitType.EarthDragon, UnitType.EarthDragonBoss
			}, new UnitType[]{	// Stage  9
				UnitType.FireDragon, UnitType.LavaBeholder, UnitType.FireDullahan,
				UnitType.LavaDragon, UnitType.FireDragonBoss
			}, new UnitType[]{	// Stage 10
				UnitType.IceDragon, UnitType.ArcticBeholder, UnitType.IceDullahan,
				UnitType.ArcticDragon, UnitType.IceDragonBoss
			}, new UnitType[]{	// Stage 11
				UnitType.DeathLich, UnitType.UndeadDragon, UnitType.DiabolicBeholder,
				UnitType.DarkDullahan, UnitType.BlackDragon, UnitType.UndeadDragonBoss
			}, new UnitType[]{	// Stage 12
				UnitType.RedDragon, UnitType.BlueDragon, UnitType.GreenDragon,
				UnitType.YellowDragon, UnitType.PurpleDragon, UnitType.ChromaticDragonBoss
			}
		};

	/// <summary>
	/// Order matters in two places. The static constructor gives later entries higher levels, and
	/// GetWaveEnemy indexes this array directly, so later waves, with a larger waveOffset, draw
	/// from further along the list. Each stage needs at least two entries, because leveling divides
	/// by Length - 1. If a type appears in more than one stage, the earliest stage decides its
	/// level.
	/// </summary>
	public static UnitType[][] stageEnemies =
		new UnitType[][]{
			new UnitType[]{	// Stage  1
				UnitType.Goblin, UnitType.LargeSpider, UnitType.GiantBat,
				UnitType.WarriorSpider, UnitType.Sarracenia, UnitType.BattleBat,
				UnitType.Dionaea, UnitType.GiantWasp
			}, new UnitType[]{	// Stage  2
				UnitType.GiantFrog, UnitType.YoungFishMan, UnitType.SeaSarracenia,
				UnitType.SeaFrog, UnitType.MatureFishMan, UnitType.SeaWasp,
				UnitType.Mermaid, UnitType.AncientFrog,
				UnitType.AncientFishMan, UnitType.MermaidWarrior
			}, new UnitType[]{	// Stage  3
				UnitType.GiantBeetle, UnitType.TreeScorpion, UnitType.OrcFighter,
				UnitType.OrcArcher, UnitType.Tauren, UnitType.RedDionaea,
				UnitType.BullWasp, UnitType.OrcWarrior, UnitType.OrcHunter,
				UnitType.TaurenWarrior
			}, new UnitType[]{	// Stage  4
				UnitType.Gargoyle, UnitType.Therizino, UnitType.Harpy,
				UnitType.NightSinger, UnitType.ClayGolem, UnitType.StoneWasp,
				UnitType.Dragonkin, UnitType.HarpyWarrior, UnitType.TherizinoBerserker,
				UnitType.Beholder, UnitType.StoneGolem
			}, new UnitType[]{	// Stage  5
				UnitType.IceScorpion, UnitType.BlueDionaea, UnitType.IceSinger,
				UnitType.SnowBeetle, UnitType.SnowTipHarpy, UnitType.TherizinoDestroyer,
				UnitType.Yeti, UnitType.DarkBeholder, UnitType.IceHound,
				UnitType.YetiWarrior, UnitType.IceGolem
			}, new UnitType[]{	// Stage  6
				UnitType.VenomBeetle, UnitType.BaneSinger, UnitType.Trent,
				UnitType.ToxicScorpion, UnitType.DarkSarracenia, UnitType.PoisonTherizino,
				UnitType.DarkGargoyle, UnitType.AncientTrent, UnitType.VenomBeholder,
				UnitType.DarkDragonkin, UnitType.Lich
			}, new UnitType[]{	// Stage  7
				UnitType.ChaosGargoyle, UnitType.FireSinger, UnitType.FireHarpy,
				UnitType.MudMan, UnitType.MapleTrent, UnitType.LavaGargoyle,
				UnitType.InfernoBeholder, UnitType.DarkMudMan,
				UnitType.MagmaDragonkin, UnitType.HellHound, UnitType.ChaosLich
			}, new UnitType[]{	// Stage  8
				UnitType.FierceOrc, UnitType.NatureDragon, UnitType.EarthBeholder,
				UnitType.EarthDullahan, UnitType.EarthDragon
			}, new UnitType[]{	// Stage  9
				UnitType.Cerberus, UnitType.FireDragon, UnitType.LavaBeholder,
				UnitType.FireDullahan, UnitType.LavaDragon
			}, new UnitType[]{	// Stage 10
				UnitType.ArcticYeti, UnitType.IceDragon, UnitType.ArcticBeholder,
				UnitType.IceDullahan, UnitType.ArcticDragon
			}, new UnitType[]{	// Stage 11
				UnitType.DeathLich, UnitType.UndeadDragon, UnitType.DiabolicBeholder,
				UnitType.DarkDullahan, UnitType.BlackDragon
			}, new UnitType[]{	// Stage 12
				UnitType.RedDragon, UnitType.BlueDragon, UnitType.GreenDragon,
				UnitType.YellowDragon, UnitType.PurpleDragon
			}
		};

	public static UnitType[][] stageCritters =
		new UnitType[][]{
			new UnitType[]{	// Stage 1
				UnitType.LargeSpider, UnitType.GiantBat, UnitType.GiantWasp
			}, new UnitType[]{	// Stage 2
				UnitType.GiantFrog, UnitType.SeaFrog, UnitType.SeaWasp
			}, new UnitType[]{	// Stage 3
				UnitType.GiantBeetle, UnitType.TreeScorpion, UnitType.BullWasp
			}, new UnitType[]{	// Stage 4
				UnitType.Gargoyle, UnitType.Harpy, UnitType.StoneWasp
			}, new UnitType[]{	// Stage 5
				UnitType.IceScorpion, UnitType.SnowBeetle, UnitType.SnowTipHarpy
			}, new UnitType[]{	// Stage 6
				UnitType.VenomBeetle, UnitType.ToxicScorpion, UnitType.DarkGargoyle
			}, new UnitType[]{	// Stage 7
				UnitType.ChaosGargoyle, UnitType.FireHarpy, UnitType.LavaGargoyle
			}, new UnitType[]{	// Stage 8
				UnitType.DarkGargoyle, UnitType.NatureDragon, UnitType.EarthDragon,
				UnitType.DarkGargoyle, UnitType.DarkGargoyle, UnitType.DarkGargoyle
			}, new UnitType[]{	// Stage 9
				UnitType.ChaosGargoyle, UnitType.FireDragon, UnitType.LavaDragon,
				UnitType.ChaosGargoyle, UnitType.ChaosGargoyle
			}, new UnitType[]{	// Stage 10
				UnitType.Gargoyle, UnitType.IceDragon, UnitType.ArcticDragon,
				UnitType.Gargoyle
			}, new UnitType[]{	// Stage 11
				UnitType.Gargoyle, UnitType.UndeadDragon, UnitType.BlackDragon
			}, new UnitType[]{	// Stage 12
				UnitType.RedDragon, UnitType.BlueDragon, UnitType.GreenDragon
			}
		};

	/// <summary>
	/// Each entry passes the type, a display label, an optional short label (null falls back to the
	/// label), a move speed and a stat build. It then passes any mix of missile type, effects and
	/// breath type, which the params constructor gathers into attackParams. Order in this array
	/// does not affect lookup, but a second entry for the same type would replace the first in
	/// infoDict. Types listed here but in no roster, such as the slimes at the end, keep level 0.
	/// </summary>
	public static EnemyInfo[] allInfo = new EnemyInfo[]{
		new EnemyInfo(UnitType.Goblin, "Goblin", null, 2.0f, UnitStats.Build.PhysDps,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.LargeSpider, "Large Spider", "Lrg Spider", 2.0f, UnitStats.Build.PhysDps,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.GiantBat, "Giant Bat", null, 3.0f, UnitStats.Build.PhysDps,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.WarriorSpider, "Warrior Spider", "Wr Spider", 2.0f, UnitStats.Build.PhysDps,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.Sarracenia, "Sarracenia", null, 0.5f, UnitStats.Build.PhysDps,
				MissileManager.MissileType.Pellet),
		new EnemyInfo(UnitType.BattleBat, "Battle Bat", null, 3.0f, UnitStats.Build.PhysDps,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.Dionaea, "Dionaea", null, 0.5f, UnitStats.Build.PhysDps,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.GiantWasp, "Giant Wasp", "Gnt Wasp", 3.0f, UnitStats.Build.PhysDps,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.SpiderBoss, "Spider Boss", "Boss", 2.0f, UnitStats.Build.Boss,
				MissileManager.MissileType.None),

		new EnemyInfo(UnitType.GiantFrog, "Giant Frog", null, 1.5f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.YoungFishMan, "Young Fishman", "Yg Fishm", 2.5f, UnitStats.Build.PhysDps,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.SeaSarracenia, "Sea Sarracenia", "Sea Sarra", 0.5f, UnitStats.Build.PhysDps,
				MissileManager.MissileType.Pellet),
		new EnemyInfo(UnitType.SeaFrog, "Sea Frog", null, 1.5f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.MatureFishMan, "Mature Fishman", "Mt Fishm", 2.5f, UnitStats.Build.PhysDps,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.SeaWasp, "Sea Wasp", null, 3.0f, UnitStats.Build.PhysDps,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.Mermaid, "Mermaid", null, 2.0f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.AncientFrog, "Ancient Frog", "Anc Frog", 1.5f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.AncientFishMan, "Ancient Fishman", "Anc Fishm", 2.5f, UnitStats.Build.PhysDps,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.MermaidWarrior, "Mermaid Warrior", "Merm Wr", 2.0f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.MermaidBoss, "Mermaid Boss", "Boss", 2.0f, UnitStats.Build.Boss,
				MissileManager.MissileType.None),

		new EnemyInfo(UnitType.GiantBeetle, "Giant Beetle", "Gnt Beetle", 1.5f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.TreeScorpion, "Tree Scorpion", "Tree Scorp", 1.5f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.OrcFighter, "Orc Fighter", null, 3.0f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.OrcArcher, "Orc Archer", null, 3.0f, UnitStats.Build.PhysDps,
				MissileManager.MissileType.Bolt),
		new EnemyInfo(UnitType.Tauren, "Tauren", null, 3.0f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.RedDionaea, "Red Dionaea", "Red Dion", 0.5f, UnitStats.Build.PhysDps,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.BullWasp, "Bull Wasp", null, 3.0f, UnitStats.Build.PhysDps,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.OrcWarrior, "Orc Warrior", null, 3.0f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.OrcHunter, "Orc Hunter", null, 3.0f, UnitStats.Build.PhysDps,
				MissileManager.MissileType.Bolt),
		new EnemyInfo(UnitType.TaurenWarrior, "Tauren Warrior", "Tauren Wr", 3.0f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.OrcBoss, "Orc Boss", "Boss", 3.0f, UnitStats.Build.Boss,
				MissileManager.MissileType.None),

		new EnemyInfo(UnitType.Gargoyle, "Gargoyle", null, 1.5f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.Therizino, "Therizino", null, 3.0f, UnitStats.Build.PhysDps,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.Harpy, "Harpy", null, 3.0f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.NightSinger, "Night Singer", "Night Sng", 1.5f, UnitStats.Build.MagicDps,
				MissileManager.MissileType.MagicBall),
		new EnemyInfo(UnitType.ClayGolem, "Clay Golem", "Cly Golem", 3.0f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.StoneWasp, "Stone Wasp", "Stn Wasp", 3.0f, UnitStats.Build.PhysDps,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.Dragonkin, "Dragonkin", null, 1.5f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.HarpyWarrior, "Harpy Warrior", "Harpy Wr", 3.0f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.TherizinoBerserker, "Therizino Berserker", "Theri Brsk", 3.0f, UnitStats.Build.PhysDps,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.Beholder, "Beholder", null, 2.0f, UnitStats.Build.MagicTank,
				MissileManager.MissileType.MagicBall),
		new EnemyInfo(UnitType.StoneGolem, "Stone Golem", "Stn Golem", 3.0f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.GolemBoss, "Golem Boss", "Boss", 3.0f, UnitStats.Build.Boss,
				MissileManager.MissileType.None, UnitStats.Effect.KnockBack,
				UnitStats.Effect.DblDmg),

		new EnemyInfo(UnitType.IceScorpion, "Ice Scorpion", "Ice Scorp", 1.5f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.BlueDionaea, "Blue Dionaea", "Blue Dion", 0.5f, UnitStats.Build.PhysDps,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.IceSinger, "Ice Singer", "Ice Sng", 1.5f, UnitStats.Build.MagicDps,
				MissileManager.MissileType.IceBall),
		new EnemyInfo(UnitType.SnowBeetle, "Snow Beetle", "Snw Beetle", 1.5f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.SnowTipHarpy, "Snow-Tip Harpy", "Snw Harpy", 3.0f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.TherizinoDestroyer, "Therizino Destroyer", "Theri Dstr", 3.0f, UnitStats.Build.PhysDps,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.Yeti, "Yeti", null, 2.5f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.DarkBeholder, "Dark Beholder", "Drk Behold", 2.0f , UnitStats.Build.MagicTank,
				MissileManager.MissileType.IceBall),
		new EnemyInfo(UnitType.IceHound, "Ice Hound", null, 3.0f , UnitStats.Build.PhysDps,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.YetiWarrior, "Yeti Warrior", "Yeti Warr", 2.5f , UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.IceGolem, "Ice Golem", null, 3.0f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.YetiBoss, "Yeti Boss", "Boss", 2.5f , UnitStats.Build.Boss,
				MissileManager.MissileType.None, UnitStats.Effect.KnockBack,
				MissileManager.BreathType.IceBreath),

		new EnemyInfo(UnitType.VenomBeetle, "Venom Beetle", "Vn Beetle", 1.5f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.BaneSinger, "Bane Singer", "Bane Sng", 1.5f, UnitStats.Build.MagicDps,
				MissileManager.MissileType.PoisonBall),
		new EnemyInfo(UnitType.Trent, "Trent", null, 0.5f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.ToxicScorpion, "Toxic Scorpion", "Txc Scorp", 1.5f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.DarkSarracenia, "Dark Sarracenia", "Drk Sarra", 0.5f, UnitStats.Build.PhysDps,
				MissileManager.MissileType.Pellet),
		new EnemyInfo(UnitType.PoisonTherizino, "Poison Therizino", "Psn Theri", 3.0f, UnitStats.Build.PhysDps,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.DarkGargoyle, "Dark Gargoyle", "Drk Gargyl", 1.5f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.AncientTrent, "Ancient Trent", "Anc Trent", 0.5f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.VenomBeholder, "Venom Beholder", "Vn Behold", 2.0f , UnitStats.Build.MagicTank,
				MissileManager.MissileType.PoisonBall),
		new EnemyInfo(UnitType.DarkDragonkin, "Dark Dragonkin", "Drk Drgkin", 1.5f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.Lich, "Lich", null, 2.0f , UnitStats.Build.MagicTank,
				MissileManager.MissileType.PoisonCloud),
		new EnemyInfo(UnitType.DragonkinBoss, "Dragonkin Boss", "Boss", 1.5f, UnitStats.Build.Boss,
				MissileManager.MissileType.None, UnitStats.Effect.KnockBack,
				UnitStats.Effect.DblDmg),

		new EnemyInfo(UnitType.ChaosGargoyle, "Chaos Gargoyle", "Chs Gargyl", 1.5f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.FireSinger, "Fire Singer", "Fire Sng", 1.5f, UnitStats.Build.MagicDps,
				MissileManager.MissileType.FireBall),
		new EnemyInfo(UnitType.FireHarpy, "Fire Harpy", null, 3.0f , UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.MudMan, "Mud Man", null, 1.5f, UnitStats.Build.PhysTank,
				UnitStats.Effect.KnockBack),
		new EnemyInfo(UnitType.MapleTrent, "Maple Trent", "Mpl Trent", 0.5f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.LavaGargoyle, "Lava Gargoyle", "Lav Gargyl", 1.5f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.InfernoBeholder, "Inferno Beholder", "Inf Behold", 2.0f , UnitStats.Build.MagicTank,
				MissileManager.MissileType.FireBall),
		new EnemyInfo(UnitType.DarkMudMan, "Dark Mud Man", "Drk Mud", 1.5f, UnitStats.Build.PhysTank,
				UnitStats.Effect.KnockBack),
		new EnemyInfo(UnitType.MagmaDragonkin, "Magma Dragonkin", "Mag Drgkin", 1.5f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.HellHound, "Hell Hound", null, 3.0f , UnitStats.Build.PhysDps,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.ChaosLich, "Chaos Lich", null, 2.0f , UnitStats.Build.MagicDps,
				MissileManager.MissileType.FireCloud),
		new EnemyInfo(UnitType.LichBoss, "Lich Boss", "Boss", 2.0f, UnitStats.Build.Boss,
				MissileManager.MissileType.FireCloud),

		new EnemyInfo(UnitType.FierceOrc, "Fierce Orc", null, 3.0f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.NatureDragon, "Nature Dragon", "Nature Drg", 3.0f , UnitStats.Build.PhysTank,
				MissileManager.MissileType.None, UnitStats.Effect.KnockBack,
				MissileManager.BreathType.PoisonBreath),
		new EnemyInfo(UnitType.EarthBeholder, "Earth Beholder", "Earth Bhld", 3.0f , UnitStats.Build.MagicTank,
				MissileManager.MissileType.PoisonCloud),
		new EnemyInfo(UnitType.EarthDullahan, "Earth Dullahan", "Earth Dull", 1.5f, UnitStats.Build.PhysDps,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.EarthDragon, "Earth Dragon", "Earth Drg", 3.0f , UnitStats.Build.PhysTank,
				MissileManager.MissileType.None, UnitStats.Effect.KnockBack,
				MissileManager.BreathType.PoisonBreath),
		new EnemyInfo(UnitType.EarthDragonBoss, "Earth Dragon Boss", "Boss", 3.0f , UnitStats.Build.Boss,
				MissileManager.MissileType.None, UnitStats.Effect.KnockBack,
				MissileManager.BreathType.PoisonBreath),

		new EnemyInfo(UnitType.Cerberus, "Cerberus", null, 3.0f, UnitStats.Build.PhysDps,
				MissileManager.MissileType.None, UnitStats.Effect.KnockBack),
		new EnemyInfo(UnitType.FireDragon, "Fire Dragon", "Fire Drg", 3.0f , UnitStats.Build.PhysTank,
				MissileManager.MissileType.None, UnitStats.Effect.KnockBack,
				MissileManager.BreathType.FireBreath),
		new EnemyInfo(UnitType.LavaBeholder, "Lava Beholder", "Lava Bhld", 3.0f , UnitStats.Build.MagicTank,
				MissileManager.MissileType.FireCloud),
		new EnemyInfo(UnitType.FireDullahan, "Fire Dullahan", "Fire Dull", 1.5f, UnitStats.Build.PhysDps,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.LavaDragon, "Lava Dragon", "Lava Drg", 3.0f , UnitStats.Build.PhysTank,
				MissileManager.MissileType.None, UnitStats.Effect.KnockBack,
				MissileManager.BreathType.FireBreath),
		new EnemyInfo(UnitType.FireDragonBoss, "Fire Dragon Boss", "Boss", 3.0f , UnitStats.Build.Boss,
				MissileManager.MissileType.None, UnitStats.Effect.KnockBack,
				MissileManager.BreathType.FireBreath),

		new EnemyInfo(UnitType.ArcticYeti, "Arctic Yeti", null, 2.5f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None, UnitStats.Effect.KnockBack,
				MissileManager.BreathType.IceBreath),
		new EnemyInfo(UnitType.IceDragon, "Ice Dragon", "Ice Drg", 3.0f , UnitStats.Build.PhysTank,
				MissileManager.MissileType.None, UnitStats.Effect.KnockBack,
				MissileManager.BreathType.IceBreath),
		new EnemyInfo(UnitType.ArcticBeholder, "Arctic Beholder", "Arct Bhld", 3.0f , UnitStats.Build.MagicTank,
				MissileManager.MissileType.IceBall),
		new EnemyInfo(UnitType.IceDullahan, "Ice Dullahan", "Ice Dull", 1.5f , UnitStats.Build.PhysDps,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.ArcticDragon, "Arctic Dragon", "Arctic Drg", 3.0f , UnitStats.Build.PhysTank,
				MissileManager.MissileType.None, UnitStats.Effect.KnockBack,
				MissileManager.BreathType.IceBreath),
		new EnemyInfo(UnitType.IceDragonBoss, "Ice Dragon Boss", "Boss", 3.0f , UnitStats.Build.Boss,
				MissileManager.MissileType.None, UnitStats.Effect.KnockBack,
				MissileManager.BreathType.IceBreath),

		new EnemyInfo(UnitType.DeathLich, "Death Lich", null, 2.0f , UnitStats.Build.MagicDps,
				MissileManager.MissileType.FireCloud),
		new EnemyInfo(UnitType.UndeadDragon, "Undead Dragon", "Und Drg", 3.0f , UnitStats.Build.PhysTank,
				MissileManager.MissileType.None, UnitStats.Effect.KnockBack,
				MissileManager.BreathType.PoisonBreath),
		new EnemyInfo(UnitType.DiabolicBeholder, "Diabolic Beholder", "Dblc Bhld", 3.0f , UnitStats.Build.MagicTank,
				MissileManager.MissileType.FireCloud),
		new EnemyInfo(UnitType.DarkDullahan, "Dark Dullahan", "Drk Dull", 1.5f , UnitStats.Build.PhysDps,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.BlackDragon, "Black Dragon", "Black Drg", 3.0f , UnitStats.Build.PhysTank,
				MissileManager.MissileType.None, UnitStats.Effect.KnockBack,
				MissileManager.BreathType.IceBreath),
		new EnemyInfo(UnitType.UndeadDragonBoss, "Undead Dragon Boss", "Boss", 3.0f , UnitStats.Build.Boss,
				MissileManager.MissileType.None, UnitStats.Effect.KnockBack,
				MissileManager.BreathType.IceBreath),

		new EnemyInfo(UnitType.RedDragon, "Red Dragon", "Red Drg", 3.0f , UnitStats.Build.PhysTank,
				MissileManager.MissileType.None, UnitStats.Effect.KnockBack,
				MissileManager.BreathType.FireBreath),
		new EnemyInfo(UnitType.BlueDragon, "Blue Dragon", "Blue Drg", 3.0f , UnitStats.Build.PhysTank,
				MissileManager.MissileType.None, UnitStats.Effect.KnockBack,
				MissileManager.BreathType.IceBreath),
		new EnemyInfo(UnitType.GreenDragon, "Green Dragon", "Green Drg", 3.0f , UnitStats.Build.PhysTank,
				MissileManager.MissileType.None, UnitStats.Effect.KnockBack,
				MissileManager.BreathType.PoisonBreath),
		new EnemyInfo(UnitType.YellowDragon, "Yellow Dragon", "Yellow Drg", 3.0f , UnitStats.Build.PhysTank,
				MissileManager.MissileType.None, UnitStats.Effect.KnockBack,
				MissileManager.BreathType.FireBreath),
		new EnemyInfo(UnitType.PurpleDragon, "Purple Dragon", "Purple Drg", 3.0f , UnitStats.Build.PhysTank,
				MissileManager.MissileType.None, UnitStats.Effect.KnockBack,
				MissileManager.BreathType.PoisonBreath),
		new EnemyInfo(UnitType.ChromaticDragonBoss, "Chromatic Dragon Boss", "Boss", 3.0f , UnitStats.Build.Boss,
				MissileManager.MissileType.None, UnitStats.Effect.KnockBack,
				MissileManager.BreathType.FireBreath),

		new EnemyInfo(UnitType.ChasedGreenSlime, "Green Slime", null, 5.0f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.ChasedRedSlime, "Red Slime", null, 5.0f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.ChasedBlueSlime, "Blue Slime", null, 5.0f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.ChasedAmberSlime, "Amber Slime", null, 5.0f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.ChasedPurpleSlime, "Purple Slime", null, 5.0f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None),
		new EnemyInfo(UnitType.ChasedGraySlime, "Gray Slime", null, 5.0f, UnitStats.Build.PhysTank,
				MissileManager.MissileType.None)
	};

	/// <summary>
	/// Filled by the static constructor from allInfo. For a type that is not a key here, GetInfo
	/// returns null.
	/// </summary>
	private static Dictionary<UnitType, EnemyInfo> infoDict = new Dictionary<UnitType, EnemyInfo>();
	/// <summary>
	/// Lower and upper bounds for waveRange. SetWaveRange moves it linearly from 2 at the first
	/// wave to 3 at maxWave.
	/// </summary>
	private const int WAVE_LOW_RANGE = 2;
	private const int WAVE_HIGH_RANGE = 3;
	/// <summary>
	/// Shared between SetWaveRange, which writes it, and GetWaveEnemy, which reads it. While it and
	/// waveRange are still zero, GetWaveEnemy always returns index 0 of the stage roster, since the
	/// position becomes rangePos * 0 + 0.
	/// </summary>
	private static float waveOffset = 0;
	/// <summary>
	/// Width of the index window that GetWaveEnemy spreads rangePos over, between WAVE_LOW_RANGE
	/// and WAVE_HIGH_RANGE.
	/// </summary>
	private static float waveRange = 0;

	/// <summary>
	/// Key under which the static constructor stores this record in infoDict.
	/// </summary>
	public UnitType type;
	/// <summary>
	/// Falls back to type.ToString() when the allInfo entry passes null.
	/// </summary>
	public string label;
	/// <summary>
	/// Falls back to the resolved label, so an entry with both null shows the enum name in both
	/// places.
	/// </summary>
	public string abbrev;
	/// <summary>
	/// Zero means unset. The static constructor only fills zero levels, so the first roster that
	/// lists a type decides its level.
	/// </summary>
	public int level;
	public float moveSpeed;
	public UnitStats.Build build;
	/// <summary>
	/// Holds boxed values of several enum types, in the order the allInfo entry lists them. Every
	/// entry shown passes between one and three of them.
	/// </summary>
	public object[] attackParams;	// [0] = missile type; [1]... = additional effects
	public bool seen;

	/// <summary>
	/// Runs once, before EnemyInfo is first used and after the static field initializers, so
	/// allInfo and infoDict already exist here. Within each stage, enemies are leveled before
	/// bosses. A boss that is also a regular enemy therefore keeps its enemy level, and only
	/// boss-only types get a level from their boss position.
	/// </summary>
	static EnemyInfo()
	{
		// If two entries share a type, the later one overwrites the earlier.
		foreach (EnemyInfo info in allInfo) {
			infoDict[info.type] = info;
		}

		// Set the levels for the enemies based on level ranges.
		for (int s = 0; s < stageEnemies.Length; ++s) {
			// For s = 2 (stage 3) this reads 31 and 50.
			int minLevel = stageLevels[s, (int)StageData.MinLevel];
			int maxLevel = stageLevels[s, (int)StageData.MaxLevel];

			// Interpolate the levels for basic enemies
			int numEnemies = stageEnemies[s].Length;
			// Integer arithmetic multiplies before dividing, so levels round down. Stage 3 (levels
			// 31-50) has 10 enemies, so index 1 gets 31 + 19 * 1 / 9 = 33 and index 9 gets 50.
			// Stage 1 with 8 enemies gives Goblin 1 and GiantWasp 15.
			for (int i = 0; i < numEnemies; ++i) {
				EnemyInfo info = GetInfo(stageEnemies[s][i]);
				// info is null for a type missing from allInfo. A nonzero level means an earlier
				// stage already leveled this type.
				if (info != null && info.level == 0) {
					info.level = minLevel + (maxLevel - minLevel) * i / (numEnemies - 1);
				}
			}

			// Interpolate the levels for wave bosses
			int numBosses = stageBosses[s].Length;
			// Bosses are spread over the length of their own list. Stage 1 has 9 bosses, so
			// SpiderBoss at index 8 gets 1 + 14 * 8 / 8 = 15, while the first eight already hold
			// their enemy levels. Stage 2's MermaidBoss at index 11 gets 16 + 14 * 11 / 11 = 30.
			for (int i = 0; i < numBosses; ++i) {
				EnemyInfo info = GetInfo(stageBosses[s][i]);
				if (info != null && info.level == 0) {
					info.level = minLevel + (maxLevel - minLevel) * i / (numBosses - 1);
				}
			}
		}
	}

	/// <summary>
	/// Private, so records only come from allInfo. The params parameter lets each entry list one to
	/// three trailing enum values without building an array.
	/// </summary>
	private EnemyInfo(UnitType type, string label, string abbrev, float moveSpeed,
			UnitStats.Build build, params object[] attackParams) {
		this.type = type;
		this.label = label != null ? label : type.ToString();
		this.abbrev = abbrev != null ? abbrev : this.label;
		// This zero is the unset marker that the static constructor checks before assigning a
		// level.
		this.level = 0;
		this.moveSpeed = moveSpeed;
		this.build = build;
		this.attackParams = attackParams;
	}

	/// <summary>
	/// Returns null for an unknown type instead of throwing, as the Dictionary indexer would with
	/// KeyNotFoundException. Callers, including the static constructor, test the result for null.
	/// </summary>
	public static EnemyInfo GetInfo(UnitType type)
	{
		EnemyInfo info;
		if (infoDict.TryGetValue(type, out info)) { return info; }
		return null;
	}

	/// <summary>
	/// Stage and wave are both 1-based. On stage 1 the tutorial wave returns Goblin before any
	/// indexing. Otherwise stage 1, wave 9 returns SpiderBoss, and a stage or wave outside the
	/// arrays throws IndexOutOfRangeException.
	/// </summary>
	public static UnitType GetWaveBoss(int stage, int wave)
	{
		if (stage == 1 && wave == GameManager.TUTORIAL_WAVE) { return UnitType.Goblin; }
		return stageBosses[stage - 1][wave - 1];
	}

	/// <summary>
	/// Loads from a Resources folder at EnemyIcons/ plus the enum name, for example
	/// EnemyIcons/GiantBat. The as cast gives null if nothing is found at that path or the asset is
	/// not a Sprite. Every call goes through Resources.Load, because this class keeps no cache.
	/// </summary>
	public static Sprite GetSprite(UnitType type)
	{
		Sprite sprite = Resources.Load("EnemyIcons/" + type.ToString(), typeof(Sprite)) as Sprite;
		return sprite;
	}

	/// <summary>
	/// Maps a type to a group type by its numeric enum value. Values below 101, and values from
	/// 2001 to 4000, map to themselves. Every type that IsDragon accepts maps to NatureDragon, and
	/// this check runs before the arithmetic below. Any other value rounds down to 101 plus a
	/// multiple of 10: 127 gives (127 - 101) / 10 = 2 and so 121, while 110 gives 101.
	/// </summary>
	public static UnitType GetGrp(UnitType type)
	{
		if ((int)type < 101) return type;
		if (IsDragon(type)) return UnitType.NatureDragon;
		if ((int)type >= 2001 && (int)type < 4001) return type;
		int grpIdx = ((int)type - 101) / 10;
		return (UnitType)(101 + grpIdx * 10);
	}

	/// <summary>
	/// Both ends are inclusive, so 401 and 446 count as dragons.
	/// </summary>
	public static bool IsDragon(UnitType type)
	{
		return (int)type >= 401 && (int)type <= 446;
	}

	/// <summary>
	/// Reads GameManager.stage and GameManager.wave, so call it once they hold the wave about to
	/// spawn and before GetWaveEnemy. For example, with maxWave 10, wave 4 and a stage of 11
	/// enemies: waveFrac = 3 / 9 ≈ 0.333, waveRange ≈ 2.333 and waveOffset ≈ 3.333.
	/// </summary>
	public static void SetWaveRange(int maxWave)
	{
		int stage = GameManager.stage;
		int numEnemies = stageEnemies[stage - 1].Length;
		// The 1f makes the division floating point; integer division would give 0 for every wave
		// before maxWave. Clamp01 keeps waves past maxWave at 1.
		float waveFrac = Mathf.Clamp01((GameManager.wave - 1f) / (maxWave - 1));
		waveRange = WAVE_LOW_RANGE + waveFrac * (WAVE_HIGH_RANGE - WAVE_LOW_RANGE);
		// At the last wave the offset reaches the final roster index. The window then extends past
		// the end, and GetWaveEnemy's mirroring folds those positions back into the roster.
		waveOffset = waveFrac * (numEnemies - 1);
	}

	/// <summary>
	/// Turns rangePos into a roster index for the current stage: rangePos 0 lands at waveOffset and
	/// rangePos 1 at waveOffset + waveRange. Continuing the SetWaveRange example, rangePos 0.5
	/// gives about 4.5, which is index 4.
	/// </summary>
	public static UnitType GetWaveEnemy(float rangePos)
	{
		float enemyPos = rangePos * waveRange + waveOffset;

		UnitType[] enemies = stageEnemies[GameManager.stage - 1];
		int count = enemies.Length;
		// Folds the integer part k of enemyPos back into the roster by mirroring it at both ends.
		// With count enemies, k from 0 to count - 1 stays k, k from count upward becomes 2 * count
		// - k - 1, and k from -count to -1 becomes -k - 1. With count 11, k = 12 gives 9 and k =
		// -2 gives 1. The + 0.5 keeps the value off integer boundaries, so the floor below
		// recovers the mirrored index. Only k from -2 * count to 2 * count - 1 lands inside the
		// array.
		enemyPos = count - Mathf.Abs(Mathf.Abs(Mathf.Floor(enemyPos) + 0.5f) - count);

		return enemies[Mathf.FloorToInt(enemyPos)];
	}
}
