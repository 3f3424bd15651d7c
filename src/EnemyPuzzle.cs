/*
 * Sets up a fight puzzle from the map's EnemySpawn points and finishes when EnemyManager's kill
 * total reaches its enemy total. Setup hides every spawn point, then fills two groups starting at
 * spawn index 0 and 3. Boss types are spawned directly at a spawn point, while enemy and critter
 * types re-enable three spawn points with reduced limits. If any point was re-enabled, the map
 * controller is asked to configure puzzle enemies at the chosen enemy level.
 */
using UnityEngine;

public class EnemyPuzzle : Puzzle
{
    public enum Mode
    {
        Enemies,
        Boss,
    }
    enum SpawnType
    {
        Boss,
        MiniBoss,
        Enemy,
        Critter,
    }

    Mode mode;
    int enemyLevel;
    Transform spawnParent;
    EnemySpawn[] spawns;

    // Set when spawn points are enabled, so the map sets up their enemies.
    bool needMapConfig;

    public override void Setup(TowerMapController mapController, Transform map, object[] options)
    {
        mode = (Mode)options[0];
        // Read once and used both for the bosses spawned here and for SetupPuzzleEnemies.
        enemyLevel = EnemyLevel();

        // Ready the enemy spawns.
        spawnParent = map.Find(Names.MapItems.Enemies.ToString());
        if (spawnParent == null) return;
        spawns = spawnParent.GetComponentsInChildren<EnemySpawn>();
        for (int i = 0; i < spawns.Length; i++)
        {
            spawns[i].gameObject.SetActive(false);
        }

        // Set up first pair of enemies.
        switch (mode)
        {
            // Integer Random.Range excludes its top, so this group is MiniBoss or Enemy, and the
            // second group below may also be Critter.
            case Mode.Enemies: SetupEnemies(map, (SpawnType)((int)SpawnType.MiniBoss + UnityEngine.Random.Range(0, 2)), 0); break;
            case Mode.Boss: SetupEnemies(map, SpawnType.Boss, 0); break;
        }

        // Set up second pair of enemies.
        switch (mode)
        {
            case Mode.Enemies: SetupEnemies(map, (SpawnType)((int)SpawnType.MiniBoss + UnityEngine.Random.Range(0, 3)), 3); break;
            case Mode.Boss: SetupEnemies(map, SpawnType.Enemy, 3); break;
        }

        if (needMapConfig)
        {
            mapController.SetupPuzzleEnemies(map, enemyLevel);
        }

        HudController.inst.ShowProgress("Enemies", EnemyManager.totalKills, EnemyManager.totalCount);
        EnemyManager.showProgress = true;
    }

    void SetupEnemies(Transform map, SpawnType spawnType, int firstIdx)
    {
        switch (spawnType)
        {
            case SpawnType.Boss:
            case SpawnType.MiniBoss:
                SpawnBosses(map, spawnType, firstIdx);
                break;

            case SpawnType.Enemy:
            case SpawnType.Critter:
                ConfigSpawns(map, spawnType, firstIdx);
                break;
        }
    }

    void SpawnBosses(Transform map, SpawnType spawnType, int firstIdx)
    {
        // When only one boss is spawned, it has a 40% chance of using the next spawn point; with
        // two or more, all use firstIdx.
        int numBosses = TowerRange(1, 3);
        for (int i = 0; i < numBosses; i++)
        {
            int spawn = firstIdx + (numBosses == 1 && UnityEngine.Random.Range(0, 100) < 40 ? 1 : 0);
            // stage is used as a 1-based index into the per-stage boss lists.
            UnitType[] bossTypes = EnemyInfo.stageBosses[GameManager.stage - 1];
            UnitType type = bossTypes[UnityEngine.Random.Range(0, bossTypes.Length)];
            UnitStats.Build build = spawnType == SpawnType.MiniBoss ? UnitStats.Build.MiniBoss : UnitStats.Build.Boss;
            UnitController unit = EnemyManager.SpawnEnemy(type, spawns[spawn].transform.position, Quaternion.identity, build, enemyLevel);
            unit.LookTowards(map.position);
            unit.alwaysAgro = true;
            // Registering the boss raises the totals that IsDone compares.
            EnemyManager.AddedEnemies(build, type, 1);
            unit.StartPlaying();
        }
    }

    void ConfigSpawns(Transform map, SpawnType spawnType, int firstIdx)
    {
        // The limit scale comes from tower range, times 0.6 from stage 8 on: e.g. a range of 20
        // gives 0.4, and at stage 8 that becomes 0.24, turning a limit of 10 into 2.
        float factor = TowerRange(10, 30) / 50f;
        if (GameManager.stage >= 8) factor *= 0.6f;

        // Three consecutive points from firstIdx, so the two groups use indices 0 to 5.
        for (int i = 0; i < 3; i++)
        {
            int spawn = firstIdx + i;
            spawns[spawn].spawnLimit = Mathf.RoundToInt(spawns[spawn].spawnLimit * factor);

            if (spawnType == SpawnType.Critter)
            {
                spawns[spawn].enemyState = EnemySpawn.EnemyState.Critter;
                // Critter points get 3 to 5 critters.
                spawns[spawn].numCritters = UnityEngine.Random.Range(3, 6);
            }

            spawns[spawn].gameObject.SetActive(true);
        }

        spawnParent.gameObject.SetActive(true);
        // Tells Setup to run the map's enemy configuration for the points just enabled.
        needMapConfig = true;
    }

    public override bool IsDone()
    {
        // Done as soon as recorded kills reach the recorded count.
        return EnemyManager.totalKills >= EnemyManager.totalCount;
    }
}
