/*
 * Runs a mine area where blockages between zones are chipped open by hits, and opening one unlocks
 * the zones it joins so their rocks get miners. Per-blockage damage lives in static arrays shared
 * by every instance, and SaveState and LoadState store it as comma-separated numbers. Start calls
 * CalcZones to turn that progress into unlocked zones and per-type rock counts, then sets up the
 * scene's blockage and rock children by index. UpdateZones then hides opened blockages and starts
 * a coroutine that spawns one miner per rock in each unlocked zone. HitBlockage adds damage, and
 * once a blockage breaks it reruns CalcZones and UpdateZones.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.AI;

public class MineZoneController : MonoBehaviour
{
    public SwitchController pickaxePrefab;
    public Material[] rockMaterials;

    /// <summary>
    /// Both arrays use the blockage index shared with blockageInfo and progress; a health bar is
    /// only created on that blockage's first hit.
    /// </summary>
    private SwitchController[] blockages = new SwitchController[blockageInfo.Length];
    private HealthBar[] healthBars = new HealthBar[blockageInfo.Length];
    /// <summary>
    /// Both arrays use the rock numbers listed in zoneInfo; a miners entry stays null until a miner
    /// has been spawned for that rock.
    /// </summary>
    private SwitchController[] rocks = new SwitchController[rockTypes.Length];
    private FollowerController[] miners = new FollowerController[rockTypes.Length];

    /// <summary>
    /// LAST is only a count used to size activeRocks; the ordinals also index rockYields and
    /// rockMaterials and offset UnitType.GoldRock in Start.
    /// </summary>
    public enum RockType { Gold, Premium, GuildPoint, EventTicket, ChestKey, Shard1, Shard2, Shard3, Shard4, LAST };
    public static string[] rockYields = { "gold coins", "premium gems", "guild points", "event tickets", "chest keys", "small shards", "medium shards", "large shards", "huge shards" };
    /// <summary>
    /// Holds the type of each of the 100 rocks, by rock number; Start reads entry i for the i-th
    /// child under Rocks.
    /// </summary>
    private static RockType[] rockTypes = {
        RockType.Gold,
        RockType.Gold,
        RockType.Gold,
        RockType.Gold,
        RockType.Gold,
        RockType.Gold,
        RockType.Gold,
        RockType.Gold,
        RockType.Gold,
        RockType.Shard1,
        RockType.Shard1,
        RockType.Gold,
        RockType.Premium,
        RockType.Gold,
        RockType.GuildPoint,
        RockType.Gold,
        RockType.Shard1,
        RockType.Gold,
        RockType.Gold,
        RockType.Gold,
        RockType.Gold,
        RockType.Shard1,
        RockType.Gold,
        RockType.Shard2,
        RockType.GuildPoint,
        RockType.Gold,
        RockType.Gold,
        RockType.GuildPoint,
        RockType.Gold,
        RockType.ChestKey,
        RockType.Shard2,
        RockType.Gold,
        RockType.Gold,
        RockType.Shard3,
        RockType.Gold,
        RockType.GuildPoint,
        RockType.Gold,
        RockType.Gold,
        RockType.EventTicket,
        RockType.Gold,
        RockType.Gold,
        RockType.Shard2,
        RockType.Premium,
        RockType.Gold,
        RockType.Shard3,
        RockType.Gold,
        RockType.Gold,
        RockType.Shard1,
        RockType.Shard2,
        RockType.Gold,
        RockType.Premium,
        RockType.Gold,
        RockType.Gold,
        RockType.Gold,
        RockType.Premium,
        RockType.Shard2,
        RockType.Gold,
        RockType.Gold,
        RockType.GuildPoint,
        RockType.Gold,
        RockType.Gold,
        RockType.Shard3,
        RockType.GuildPoint,
        RockType.Gold,
        RockType.Gold,
        RockType.Shard4,
        RockType.Premium,
        RockType.Gold,
        RockType.Gold,
        RockType.Gold,
        RockType.Premium,
        RockType.Gold,
        RockType.Gold,
        RockType.GuildPoint,
        RockType.Shard3,
        RockType.ChestKey,
        RockType.Gold,
        RockType.Gold,
        RockType.Shard4,
        RockType.Gold,
        RockType.Premium,
        RockType.Gold,
        RockType.Gold,
        RockType.Shard3,
        RockType.Gold,
        RockType.GuildPoint,
        RockType.GuildPoint,
        RockType.EventTicket,
        RockType.Gold,
        RockType.Gold,
        RockType.Shard4,
        RockType.Gold,
        RockType.Shard4,
        RockType.Premium,
        RockType.Premium,
        RockType.Premium,
        RockType.EventTicket,
        RockType.ChestKey,
        RockType.GuildPoint,
        RockType.Shard4
    };
    /// <summary>
    /// zone1 and zone2 are zoneInfo indices of the two zones the blockage joins, where -1 means no
    /// zone on that side; level is 1-based into blockageHealth.
    /// </summary>
    private class BlockageInfo
    {
        public int zone1, zone2, level;

        public BlockageInfo(int zone1, int zone2, int level)
        {
            this.zone1 = zone1;
            this.zone2 = zone2;
            this.level = level;
        }
    };

    /// <summary>
    /// Lists the rock numbers in each of the 28 zones; its length also sizes unlockedZones.
    /// </summary>
    private static int[][] zoneInfo = {
        new int[] { 0, 1, 2, 3, 4, 5 },
        new int[] { 6, 7 },
        new int[] { 8, 9 },
        new int[] { 10, 11, 12 },
        new int[] { 13, 14 },
        new int[] { 15, 16, 17, 18 },
        new int[] { 19, 20, 21 },
        new int[] { 22, 23, 24 },
        new int[] { 25, 26, 27 },
        new int[] { 47, 48, 49 },
        new int[] { 28, 29, 30, 31, 32 },
        new int[] { 39, 40, 41, 42 },
        new int[] { 33, 34 },
        new int[] { 43, 44, 45, 46 },
        new int[] { 35, 36, 37, 38 },
        new int[] { 57, 58 },
        new int[] { 53, 54, 55, 56 },
        new int[] { 50, 51, 52 },
        new int[] { 59, 60, 61 },
        new int[] { 66, 67, 68 },
        new int[] { 62, 63, 64, 65 },
        new int[] { 69, 70, 71, 72 },
        new int[] { 86, 87, 88 },
        new int[] { 83, 84, 85 },
        new int[] { 73, 74, 75, 76, 77 },
        new int[] { 78, 79, 80, 81, 82 },
        new int[] { 89, 90, 91, 92, 93 },
        new int[] { 94, 95, 96, 97, 98, 99 }
    };

    /// <summary>
    /// There are 40 entries, matched by index to the children under Blockages; the first, with
    /// zone1 -1, is the only way into zone 0.
    /// </summary>
    private static BlockageInfo[] blockageInfo =
    {
        // Zone numbers connected by this blockage.
        // Blockage level.
        // 1 = Pickaxe
        // 2 = 1-handed sword
        // 3 = bow
        // 4 = 2-handed sword
        // 5 = hammer
        // 6 = staff
        // 7 = staff+pickaxe
        // 8 = staff+hammer
        // 9 = staff+pickaxe+hammer
        // 10 = staff+pickaxe+hammer+sword
        // 11 = staff+pickaxe+hammer+bow
        new BlockageInfo(-1, 0, 1), new BlockageInfo(0, 1, 2), new BlockageInfo(1, 2, 3), new BlockageInfo(2, 3, 4),
        new BlockageInfo(0, 4, 2), new BlockageInfo(2, 4, 3), new BlockageInfo(4, 5, 3), new BlockageInfo(4, 6, 3),
        new BlockageInfo(6, 7, 4), new BlockageInfo(5, 8, 4), new BlockageInfo(6, 9, 5), new BlockageInfo(8, 9, 5),
        new BlockageInfo(8, 10, 5), new BlockageInfo(10, 11, 6), new BlockageInfo(10, 12, 6), new BlockageInfo(11, 12, 6),
        new BlockageInfo(12, 13, 8), new BlockageInfo(12, 14, 7), new BlockageInfo(11, 13, 8), new BlockageInfo(11, 15, 8),
        new BlockageInfo(13, 15, 8), new BlockageInfo(9, 17,  7), new BlockageInfo(9, 16, 6), new BlockageInfo(15, 17, 8),
        new BlockageInfo(9, 18, 7), new BlockageInfo(15, 19, 9), new BlockageInfo(18, 19, 9), new BlockageInfo(18, 20, 8),
        new BlockageInfo(20, 21, 9), new BlockageInfo(21, 22, 10), new BlockageInfo(21, 23, 10), new BlockageInfo(19, 23, 10),
        new BlockageInfo(13, 24, 9), new BlockageInfo(19, 24, 9), new BlockageInfo(24, 25, 10), new BlockageInfo(23, 25, 10),
        new BlockageInfo(22, 26, 11), new BlockageInfo(23, 26, 11), new BlockageInfo(25, 27, 11), new BlockageInfo(26, 27, 11)
    };

    /// <summary>
    /// Indexed by level minus one, so a level 3 blockage gets 1000 health.
    /// </summary>
    private static long[] blockageHealth =
    {
        // Health of each blockage level.
        25,  // Pickaxe
        150,
        1000,
        7500,
        60000,
        400000,
        3000000,
        20000000,
        150000000, // Staff+Pickaxe+Hammer
        900000000,
        5000000000 // Staff+Pickaxe+Hammer+Bow
    };

    /// <summary>
    /// Holds the damage dealt to each blockage so far, or -1 once it is open. Being static, it
    /// outlives any one controller and is the state that is saved.
    /// </summary>
    private static long[] progress = new long[blockageInfo.Length];
    /// <summary>
    /// Set by CalcZones as blockages open; cleared by ResetState.
    /// </summary>
    private static bool[] unlockedZones = new bool[zoneInfo.Length];
    /// <summary>
    /// Counts the rocks of each type in unlocked zones. GetActiveRocks hands out this same array,
    /// so callers see later recounts.
    /// </summary>
    private static int[] activeRocks = new int[(int)RockType.LAST];
    /// <summary>
    /// -1 means CalcZones has not run yet, which GetNumMiners checks.
    /// </summary>
    private static int numMiners = -1;

    /// <summary>
    /// Zeroing progress marks every blockage as intact, and clearing unlockedZones is needed
    /// because CalcZones only ever sets zones, never unsets them.
    /// </summary>
    public static void ResetState()
    {
        // The counts keep their values until CalcZones runs again.
        for (int i = 0; i < progress.Length; i++) { progress[i] = 0; }
        System.Array.Clear(unlockedZones, 0, unlockedZones.Length);
    }

    /// <summary>
    /// Values are read in order, so "25,-1,40" sets blockages 0 to 2 to 25, open and 40. Surplus
    /// sections are ignored, and unparseable ones leave the old value. Zones are not recomputed
    /// here.
    /// </summary>
    public static void LoadState(string stateStr)
    {
        var sections = stateStr.Split(',');
        long p;
        var count = Mathf.Min(sections.Length, progress.Length);
        for (int i = 0; i < count; i++)
        {
            if (!long.TryParse(sections[i], out p)) { continue; }
            progress[i] = p;
        }
    }

    /// <summary>
    /// Writes every blockage's progress with commas only between values, the format LoadState
    /// reads, and returns the same builder.
    /// </summary>
    public static StringBuilder SaveState(StringBuilder builder)
    {
        for (int i = 0; i < progress.Length; i++)
        {
            if (i > 0) { builder.Append(','); }
            builder.Append(progress[i]);
        }
        return builder;
    }

    private void Start()
    {
        // Must run before UpdateZones so unlockedZones and activeRocks reflect the loaded
        // progress.
        CalcZones();

        var parent = transform.parent;
        var blockagesParent = parent.Find("Blockages");
        // Stops at whichever runs out first, the table or the scene children.
        for (int j = 0; j < blockageInfo.Length && j < blockagesParent.childCount; j++)
        {
            var level = blockageInfo[j].level;
            UnitStats stats = new UnitStats(UnitStats.Build.SwitchObj, UnitType.MineBlockage, level, MissileManager.MissileType.None);
            stats.maxHealth = blockageHealth[level - 1];
            var blk = blockagesParent.GetChild(j).GetComponent<SwitchController>();
            blk.stats = stats;
            // Remaining health is max minus damage, so a level 2 blockage with progress 40 shows
            // 150 - 40 = 110.
            blk.health = stats.maxHealth - progress[j];
            blockages[j] = blk;
        }

        var rocksParent = parent.Find("Rocks");
        for (int i = 0; i < rocksParent.childCount; i++)
        {
            // Picks GoldRock plus the rock type's ordinal, so Premium gives GoldRock + 1.
            var unitType = UnitType.GoldRock + (int)rockTypes[i];
            UnitStats stats = new UnitStats(UnitStats.Build.SwitchObj, unitType, 1, MissileManager.MissileType.None);
            stats.maxHealth = 100;
            var rock = rocksParent.GetChild(i).GetComponent<SwitchController>();
            rock.stats = stats;
            rock.health = stats.maxHealth;
            // Gold rocks keep their existing material; the other types take rockMaterials at their
            // type ordinal.
            if (rockTypes[i] != RockType.Gold)
            {
                rock.GetComponentInChildren<Renderer>().material = rockMaterials[(int)rockTypes[i]];
            }
            rocks[i] = rock;
        }

        // A warm update spaces miners 0.1 s apart and places each one beside its rock.
        UpdateZones(true);
    }

    public int[] GetActiveRocks()
    {
        return activeRocks;
    }

    public void HitBlockage(SwitchController blk, int dmg)
    {
        // A blockage not in the array, or one already opened (progress -1), ignores the hit.
        var i = System.Array.IndexOf(blockages, blk);
        if (i < 0 || progress[i] < 0) { return; }

        HealthBar healthBar = healthBars[i];
        // The bar is parented beside the blockage and placed 2.5 units above it, then reused for
        // every later hit.
        if (healthBar == null)
        {
            healthBar = Instantiate(GameManager.em.healthBar);
            healthBar.SetColor(new Color(0, 0, 0.8f));
            healthBar.SetBarScale(1.6f);
            healthBar.transform.SetParent(blk.transform.parent);
            healthBar.transform.localScale = new Vector3(0.02f, 0.02f, 1);
            healthBar.transform.localPosition = blk.transform.localPosition + Vector3.up * 2.5f;
            healthBar.gameObject.SetActive(true);
            healthBars[i] = healthBar;
        }

        // Damage adds up until it reaches maxHealth. For a level 1 blockage (25), hits of 10, 10
        // and 10 reach 30 on the third hit, which opens it.
        progress[i] += dmg;
        GameManager.sm.PlaySound(SoundManager.Sound.PlayerMelee);
        if (progress[i] >= blk.stats.maxHealth)
        {
            // Open the blockage fully.
            PlayerManager.current.SetTarget(null);
            // The -1 is what CalcZones, HitBlockage and the saved state treat as open.
            progress[i] = -1;
            healthBar.gameObject.SetActive(false);
            blk.gameObject.SetActive(false);
            // Zones are recounted first so UpdateZones can spawn miners for any zone this blockage
            // just unlocked; the non-warm spawn uses the 0.4 s spacing and the fixed start point.
            CalcZones();
            UpdateZones(false);
            // Mark the gold mine tutorial step as done.
            if(TutorialSystem.IsReady(TutorialSystem.ID.GoldMine)) 
            {
                GameManager.ts.Hide();
                TutorialSystem.SetDone(TutorialSystem.ID.GoldMine);
            }
            // Opening saves at once, while partial damage only schedules a save with a 120 s
            // delay.
            GameManager.SaveNow();
            // numMiners already includes the zones CalcZones just unlocked.
            Analytics.LogMines("miners_" + numMiners);
        } 
        else
        {
            // Open the blockage a little bit.
            blk.health = blk.stats.maxHealth - progress[i];
            HudController.UpdateTargetView(blk);
            // The fill is the fraction of health left, for example 110 / 150 ≈ 0.73.
            healthBar.SetFill((float)blk.health / blk.stats.maxHealth);
            healthBar.ShowHit(dmg, DamageText.Type.Normal);
            GameManager.SaveSoon(120f);
        }
    }

    /// <summary>
    /// Derives everything from progress, so it can be rerun at any time; the counts are rebuilt
    /// from zero, but unlockedZones only gains entries.
    /// </summary>
    private static void CalcZones()
    {
        // Check which blockages are opened.
        for (int i = 0; i < progress.Length; i++)
        {
            // Skip intact blockages.
            if (progress[i] >= 0) { continue; }
            // The zones that connect to this blockage are unlocked.
            int zone = blockageInfo[i].zone1;
            // The -1 side of the entry blockage is skipped here.
            if (zone >= 0) { unlockedZones[zone] = true; }
            zone = blockageInfo[i].zone2;
            if (zone >= 0) { unlockedZones[zone] = true; }
        }
        numMiners = 0;
        int numUnlockedZones = 0;
        // Counts are cleared so a rerun never adds on top of old totals.
        for (int i = 0; i < (int)RockType.LAST; i++) { activeRocks[i] = 0; }
        // Check which zones are unlocked.
        for (int i = 0; i < unlockedZones.Length; i++)
        {
            if (!unlockedZones[i]) { continue; }
            numUnlockedZones++;
            // Every rock in an unlocked zone is counted once per zone that lists it, so numMiners
            // ends up as the sum of activeRocks.
            foreach (int rockNum in zoneInfo[i])
            {
                // Zone is unlocked, this rock has a miner.
                RockType rockType = rockTypes[rockNum];
                // Count the number of rocks of each type there should be.
                activeRocks[(int)rockType]++;
                numMiners++;
            }
        }
        // The DeepMine trophy receives the number of unlocked zones, not the number of miners.
        AchManager.SetTrophyValue(AchManager.TrophyType.DeepMine, numUnlockedZones);
    }

    public static int GetNumMiners()
    {
        // Computes lazily when nothing has run CalcZones yet; otherwise it returns the last count.
        if (numMiners < 0) { CalcZones(); }
        return numMiners;
    }

    /// <summary>
    /// Hides each blockage whose progress is -1, and activeSelf keeps already hidden ones from
    /// being touched again.
    /// </summary>
    private void UpdateZones(bool warm)
    {
        // Remove opened blockages.
        // Only hides objects; miners are added by the coroutine below.
        for (int i = 0; i < progress.Length; i++)
        {
            // Only opened blockages that are still shown.
            if (progress[i] < 0 && blockages[i].gameObject.activeSelf)
            {
                // Remove it.
                blockages[i].gameObject.SetActive(false);
            }
        }

        // Each call starts its own coroutine, so two can overlap after blockages open in quick
        // succession.
        StartCoroutine(UpdateMiners(warm));
    }

    IEnumerator UpdateMiners(bool warm)
    {
        // One wait object is reused for every yield: 0.1 s on a warm start, otherwise 0.4 s.
        var createDelay = new WaitForSeconds(warm ? 0.1f : 0.4f);
        for (int i = 0; i < unlockedZones.Length; i++)
        {
            if (!unlockedZones[i]) { continue; }

            foreach (int rockNum in zoneInfo[i])
            {
                // Add new miners.
                if (miners[rockNum] != null) { continue; }
                // The wait comes before each new miner, so none spawns in the same frame; another
                // run of this coroutine may have filled the rock meanwhile.
                yield return createDelay;
                if (miners[rockNum] == null) { AddMiner(rockNum, warm); }
            }
        }
    }

    private void AddMiner(int rockNum, bool warm)
    {
        // Add a new miner.
        var rockPos = rocks[rockNum].transform.position;
        // When not warm, every miner spawns at this fixed world point and is then given its rock
        // as its target.
        Vector3 minerPos = new Vector3(80, 0, 35);
        if (warm)
        {
            // Spawns on nav mesh edge facing rock.
            NavMeshHit hit;
            // Offsets 1.4 units from the rock along the normal of the nearest nav mesh edge; if no
            // edge is found, the miner goes one unit along world forward.
            if (NavMesh.FindClosestEdge(rockPos, out hit, NavMesh.AllAreas))
            {
                minerPos = rockPos + hit.normal * 1.4f;
            }
            else { minerPos = rockPos + Vector3.forward; }
        }
        var miner = PlayerManager.SpawnFollower(UnitType.Miner, 1, minerPos);
        miner.SetScale(1, 6);
        // The miner is made unkillable, turned to face the rock, and set on it as its target.
        miner.unkillable = true;
        miner.LookTowards(rockPos);
        miner.StartPlaying();
        miner.SetTarget(rocks[rockNum]);
        // Recording the miner here is what makes UpdateMiners skip this rock later.
        miners[rockNum] = miner;

        // Turns on carving for the obstacle on the rock's first child, which cuts it out of the
        // nav mesh; this only happens when a miner arrives and the component exists.
        var obstacle = rocks[rockNum].transform.GetChild(0).GetComponent<NavMeshObstacle>();
        if (obstacle != null) { obstacle.carving = true; }
    }
}
