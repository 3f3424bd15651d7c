/*
 * Sets up a chase puzzle in which slimes spawn on shuffled inner spawn points, each paired by
 * array index with a switch on another point. IsDone polls UpdateDone at most every 0.2 seconds.
 * When a live slime comes within one unit of its own switch, its health is zeroed and EndSlime
 * runs as a coroutine that sinks the slime, shrinks the switch and destroys both. Destroyed slimes
 * then compare equal to null through Unity's object equality, so the puzzle finishes once every
 * slime is gone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class ChasePuzzle : Puzzle
{
    static string[] slimeHelp = new string[] {
        "Slime Chaser",
        "Chase the slimes into the matching colored holes.\n\nThe slimes will endeavor to slide away from you.",
        "",
    };
    static WaitForSeconds endSlimeWait = new WaitForSeconds(0.3f);

    public enum Mode
    {
        Slime,
    }

    Mode mode;
    /// <summary>
    /// Starts empty, so if no spawn container is found UpdateDone counts nothing and done becomes
    /// true at once.
    /// </summary>
    EnemyController[] enemies = new EnemyController[0];
    /// <summary>
    /// Kept in step with enemies: switches[i] is the target for enemies[i].
    /// </summary>
    SwitchController[] switches;
    bool done;
    /// <summary>
    /// Time.time before which IsDone skips re-checking.
    /// </summary>
    float nextCheck;

    public override void Setup(TowerMapController mapController, Transform map, object[] options)
    {
        mode = (Mode)options[0];
        switch (mode)
        {
            case Mode.Slime: AddSlimes(map); break;
        }
        UpdateDone();
    }

    public override string[] HelpText()
    {
        switch (mode)
        {
            case Mode.Slime: return slimeHelp;
        }
        return null;
    }

    void AddSlimes(Transform map)
    {
        Transform spawns = map.Find(Names.MapItems.InnerSpawns.ToString());
        if (spawns == null) return;

        int num = spawns.childCount;
        // Each position is swapped with a random one. Slime i then takes spawnIdx[2i] and its
        // switch spawnIdx[2i+1], so the container needs at least twice as many children as slimes.
        int[] spawnIdx = new int[num];
        for (int i = 0; i < num; i++) spawnIdx[i] = i;
        for (int i = 0; i < num; i++)
        {
            int j = UnityEngine.Random.Range(0, num);
            int tmp = spawnIdx[i];
            spawnIdx[i] = spawnIdx[j];
            spawnIdx[j] = tmp;
        }

        int numSlimes = TowerRange(3, 6);
        enemies = new EnemyController[numSlimes];
        switches = new SwitchController[numSlimes];

        for (int i = 0; i < numSlimes; i++)
        {
            Vector3 pos = spawns.GetChild(spawnIdx[i * 2]).position;
            // The same offset i is added to both enum bases, which is what pairs slime i with
            // switch i.
            enemies[i] = SpawnChased(pos, UnitType.ChasedGreenSlime + i);

            // The switch is placed by local position under map, slightly lowered, while the slime
            // uses world position.
            pos = spawns.GetChild(spawnIdx[i * 2 + 1]).localPosition + 0.1f * Vector3.down;
            switches[i] = EnemyManager.SpawnUnitObj(map, UnitStats.Build.SwitchObj, UnitType.SlimeSwitch1 + i, pos, Quaternion.identity) as SwitchController;
        }
    }

    EnemyController SpawnChased(Vector3 pos, UnitType type)
    {
        Quaternion rot = Quaternion.AngleAxis(UnityEngine.Random.Range(-180, 180), Vector3.up);
        EnemyController enemy = EnemyManager.SpawnEnemy(type, pos, rot, UnitStats.Build.None, 1);
        enemy.chased = true;
        enemy.unkillable = true;
        enemy.StartPlaying();
        return enemy;
    }

    void UpdateDone()
    {
        switch (mode)
        {
            case Mode.Slime:
                int count = 0;
                for (int i = 0; i < enemies.Length; i++)
                {
                    if (enemies[i] == null) continue;
                    count++;
                    // Health above zero stops a slime that is already sinking from starting a
                    // second EndSlime. sqrMagnitude < 1 means within one unit, e.g. an offset of
                    // (0.6, 0, 0.6) gives 0.72 and counts.
                    if (enemies[i].health > 0 &&
                        (enemies[i].transform.position - switches[i].transform.position).sqrMagnitude < 1)
                    {
                        enemies[i].health = 0;
                        PlayerManager.current.StartCoroutine(EndSlime(i));
                    }
                }
                // Progress counts destroyed slimes: with 4 slimes and 3 still present it shows 1
                // of 4.
                if (HudController.inst != null)
                {
                    HudController.inst.ShowProgress("Slimes", enemies.Length - count, enemies.Length);
                }
                done = count == 0;
                break;
        }
    }

    public IEnumerator EndSlime(int id)
    {
        // The slime is stunned and steered onto the switch for 0.3 seconds, then its agent is
        // disabled so the direct position changes below are not driven by navigation.
        enemies[id].Stun(switches[id], false, 3);
        enemies[id].GetComponent<NavMeshAgent>().SetDestination(switches[id].transform.position);
        yield return endSlimeWait;
        enemies[id].StopMove();
        enemies[id].AnimUpdate();
        enemies[id].GetComponent<NavMeshAgent>().enabled = false;
        // Scale drops by Time.deltaTime per frame, so over about one second the slime sinks one
        // unit while the switch shrinks to nothing, its height kept at a tenth of its width.
        float scale = 1;
        while (scale > 0)
        {
            enemies[id].transform.localPosition += Time.deltaTime * Vector3.down;
            scale = Mathf.Max(scale - Time.deltaTime, 0);
            switches[id].transform.localScale = new Vector3(scale, 0.1f * scale, scale);
            yield return null;
        }
        // Once destroyed, the slime reads as null in UpdateDone, which lowers the live count.
        UnityEngine.Object.Destroy(enemies[id].gameObject);
        UnityEngine.Object.Destroy(switches[id].gameObject);
    }

    public override bool IsDone()
    {
        // Checks are throttled to one per 0.2 seconds and stop once done is set.
        if (!done && Time.time >= nextCheck)
        {
            nextCheck = Time.time + 0.2f;
            UpdateDone();
        }
        return done;
    }
}
