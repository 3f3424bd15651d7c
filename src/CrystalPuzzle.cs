/*
 * Runs one of two crystal puzzles on a map. In Flip mode, a centred grid of crystal switches is
 * scrambled by random presses. An attack with nothing carried goes through FlipColors to the
 * target's orthogonal neighbours, while touching with a carried crystal copies that crystal's
 * value; UpdateDone finishes when every value is equal. In Grow mode, holes get random values from
 * 0 to 2, and planting a carried seed either deactivates a matching hole and grows a crystal there
 * or shows the seed withering. Both modes place respawning pick-ups, and PuzzleUpdate re-evaluates
 * done after each interaction, which IsDone then only reads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CrystalPuzzle : Puzzle
{
    static string[] flipHelp = new string[] {
        "Blue or Red",
        "Change all the big crystals to be the same color, so they are either all blue or all red." +
        "\n\nAttacking a big crystal will not only change the color of that crystal, but it will also change the colors of the crystals next to it." +
        "\n\nThis is the quickest way to change the color of several crystals.",
        "Around the outside of the platform some small crystals will appear, which can be picked up." +
        "\n\nBig crystals that are touched with a small crystal will change color to the same color as the small crystal. This will also destroy the small crystal." +
        "\n\nSmall crystals will only change the color of one big crystal.",
    };
    static string[] growHelp = new string[] {
        "Growing Crystals",
        "Grow crystals by picking up the small seedling crystals around the edge of the platform and then planting them in the dark vortex locations." +
        "\n\nEach dark vortex location will only grow crystals of a particular color.",
        "\nIf an incorrect color seedling crystal is planted in a particular dark vortex, the crystal seed will shrivel and die." +
        "\n\nTry diffenent colored crystal seeds on a dark vortex until the correct color is found.",
    };

    public enum Mode
    {
        Flip,
        Grow,
    }

    Mode mode;
    /// <summary>
    /// Grid shape for Flip mode; an index i decodes as row i / cols, column i % cols.
    /// </summary>
    int rows;
    int cols;
    /// <summary>
    /// Flip: one crystal per grid cell, row-major. Grow: one hole per spawn point used.
    /// </summary>
    SwitchController[] switches;
    bool done;

    public override void Setup(TowerMapController mapController, Transform map, object[] options)
    {
        mode = (Mode)options[0];
        switch (mode)
        {
            case Mode.Flip:
                AddFlippers(map);
                AddPickUps(map);
                break;

            case Mode.Grow:
                AddGrowSpots(map);
                AddPickUps(map);
                break;
        }
        UpdateDone();
    }

    public override string[] HelpText()
    {
        switch (mode)
        {
            case Mode.Flip: return flipHelp;
            case Mode.Grow: return growHelp;
        }
        return null;
    }

    void AddFlippers(Transform map)
    {
        // The grid grows with tower range: numDim 0 gives 3x3, 3 gives 5 columns by 4 rows (20
        // crystals), and 4 gives 5x5.
        int numDim = TowerRange(0, 4);
        cols = 3 + (numDim + 1) / 2;
        rows = 3 + numDim / 2;
        int numFlips = TowerRange(2, 12);
        switches = new SwitchController[rows * cols];
        Quaternion rot = TowerMapController.MapAngle();
        for (int i = 0; i < switches.Length; i++)
        {
            int row = i / cols;
            int col = i % cols;
            // Cells sit 2.8 units apart, centred on the origin: with 3 columns, x is -2.8, 0 and
            // 2.8. The grid is then turned by the map angle.
            Vector3 pos = new Vector3((2 * col - cols + 1) * 1.4f, 0, (2 * row - rows + 1) * 1.4f);
            Vector3 p = rot * pos;
            Quaternion r = Quaternion.AngleAxis(UnityEngine.Random.Range(-180f, 180f), Vector3.up);
            SwitchController switcher = EnemyManager.SpawnUnitObj(map, UnitStats.Build.SwitchObj, UnitType.CrystalSwitch, p, r) as SwitchController;
            switcher.id = i;
            switches[i] = switcher;
        }
        // Scramble with numFlips random presses; via idx -1, each one raises a random crystal and
        // its neighbours.
        for (int i = 0; i < numFlips; i++)
        {
            FlipColors(-1);
        }
        // If the scramble happened to leave a uniform board, one more random press breaks it, and
        // the lock that UpdateDone put on it comes off.
        if (UpdateDone())
        {
            FlipColors(-1);
            foreach (SwitchController s in switches) s.disabled = false;
        }
    }

    void AddGrowSpots(Transform map)
    {
        Transform spawns = map.Find(Names.MapItems.InnerSpawns.ToString());
        if (spawns == null) return;

        // Holes take the first spawn children in order, capped by how many exist. Each gets a
        // random value 0, 1 or 2 that a seed must match.
        int numSpots = Mathf.Min(TowerRange(4, 16), spawns.childCount);
        switches = new SwitchController[numSpots];
        for (int i = 0; i < numSpots; i++)
        {
            Transform t = spawns.GetChild(i);
            Quaternion r = Quaternion.AngleAxis(UnityEngine.Random.Range(-180f, 180f), Vector3.up);
            SwitchController switcher = EnemyManager.SpawnUnitObj(map, UnitStats.Build.SwitchObj, UnitType.CrystalHole, t.localPosition, r) as SwitchController;
            switcher.id = i;
            switcher.numVals = 3;
            switcher.Value = UnityEngine.Random.Range(0, 3);
            switches[i] = switcher;
        }
    }

    void AddPickUps(Transform map)
    {
        Transform spawns = map.Find(Names.MapItems.Enemies.ToString());
        if (spawns == null) return;

        // Starts at child 1, so child 0 of the Enemies container gets no pick-up.
        for (int i = 1; i < spawns.childCount; i++)
        {
            Transform t = spawns.GetChild(i);
            Quaternion r = Quaternion.AngleAxis(UnityEngine.Random.Range(-180f, 180f), Vector3.up);
            // The pick-up is instantiated at the spawn's local position one unit lower, then
            // parented with worldPositionStays false, so that vector becomes its position relative
            // to map.
            PickUpSpawn pu = Object.Instantiate(GameManager.em.pickUpSpawn, t.localPosition + Vector3.down, r);
            pu.pickUp = UnitType.CrystalPickUp;
            if (mode == Mode.Grow)
            {
                // Grow seeds use three values, the same count given to the holes.
                pu.switchNumVals = 3;
            }
            pu.respawnDelay = 3;
            pu.changeDelay = UnityEngine.Random.Range(8f, 10f);
            pu.transform.SetParent(map, false);
        }
    }

    public override void PuzzleUpdate(UnitController targetUnit, UnitController carryUnit)
    {
        switch (mode)
        {
            case Mode.Flip:
                // With a carried crystal, the target takes its value and the carried item is
                // removed. Without one, the hit goes to FlipColors using the target's grid id.
                if (carryUnit != null)
                {
                    (targetUnit as SwitchController).Value = (carryUnit as SwitchController).Value;
                    PlayerManager.RemoveCarryItem();
                    GameManager.sm.PlaySound(SoundManager.Sound.PlayerMelee);
                }
                else
                {
                    FlipColors((targetUnit as SwitchController).id);
                }
                break;

            case Mode.Grow:
                if (carryUnit != null)
                {
                    SwitchController seedSwitch = carryUnit as SwitchController;
                    SwitchController holeSwitch = targetUnit as SwitchController;
                    // A match hides the hole at once, so UpdateDone below already counts it as
                    // grown while the crystal animates. A mismatch leaves the hole active for
                    // another try.
                    bool grow = seedSwitch.Value == holeSwitch.Value;
                    if (grow)
                    {
                        holeSwitch.gameObject.SetActive(false);
                    }
                    PlayerManager.current.StartCoroutine(GrowCrystal(seedSwitch, holeSwitch, grow));
                    PlayerManager.RemoveCarryItem();
                    GameManager.sm.PlaySound(SoundManager.Sound.PlayerMelee);
                }
                break;
        }
        // Runs after every interaction; this is the only point, besides Setup, where done changes.
        UpdateDone();
    }

    IEnumerator GrowCrystal(SwitchController seed, SwitchController hole, bool grow)
    {
        Transform ht = hole.transform;
        Vector3 pos = ht.localPosition;
        Quaternion rot = ht.localRotation;
        if (grow)
        {
            // The grown crystal copies the hole's value count and value and is marked disabled.
            // Its scale rises from 0.3 to 1 over about 0.7 seconds.
            SwitchController crystal = EnemyManager.SpawnUnitObj(ht.parent, UnitStats.Build.SwitchObj, UnitType.CrystalSwitch, pos, rot) as SwitchController;
            crystal.numVals = hole.numVals;
            crystal.Value = hole.Value;
            crystal.disabled = true;
            float scale = 0.3f;
            while (scale < 1)
            {
                crystal.transform.localScale = Vector3.one * scale;
                yield return null;
                scale += Time.deltaTime;
            }
            crystal.transform.localScale = Vector3.one;
        }
        else
        {
            // On a mismatch, a copy of the seed appears at the hole, shrinks from full size to
            // nothing over about a second, and is destroyed.
            SwitchController crystal = EnemyManager.SpawnUnitObj(ht.parent, UnitStats.Build.SwitchObj, UnitType.CrystalPickUp, pos, rot) as SwitchController;
            crystal.numVals = seed.numVals;
            crystal.Value = seed.Value;
            crystal.disabled = true;
            float scale = 1;
            while (scale > 0)
            {
                crystal.transform.localScale = Vector3.one * scale;
                yield return null;
                scale -= Time.deltaTime;
            }
            Object.Destroy(crystal.gameObject);
        }
    }

    /// <summary>
    /// idx -1 picks a random crystal and raises it too; a given idx raises only its orthogonal
    /// neighbours. Neighbours are found by row and column distance 1, so edges don't wrap. With 3
    /// columns, idx 4 changes 1, 3, 5 and 7, and idx 0 changes 1 and 3.
    /// </summary>
    void FlipColors(int idx)
    {
        if (idx == -1)
        {
            idx = UnityEngine.Random.Range(0, switches.Length);
            switches[idx].Value++;
        }
        int row = idx / cols;
        int col = idx % cols;
        for (int i = 0; i < switches.Length; i++)
        {
            int r = i / cols;
            int c = i % cols;
            if (Mathf.Abs(r - row) + Mathf.Abs(c - col) == 1)
            {
                switches[i].Value++;
            }
        }
    }

    bool UpdateDone()
    {
        // Grow mode without a spawn container leaves switches null, and done keeps its prior
        // value.
        if (switches == null) return done;

        switch (mode)
        {
            case Mode.Flip:
                done = true;
                // Every crystal is compared with the first; once all agree, every crystal is
                // marked disabled.
                int v = switches[0].Value;
                for (int i = 1; i < switches.Length; i++)
                {
                    if (switches[i].Value != v) done = false;
                }
                if (done)
                {
                    for (int i = 0; i < switches.Length; i++)
                    {
                        switches[i].disabled = true;
                    }
                }
                break;

            case Mode.Grow:
                int count = 0;
                for (int i = 0; i < switches.Length; i++)
                {
                    // Active holes are still unplanted: with 6 holes and 2 active, progress reads
                    // 4 of 6, and done stays false until none remain.
                    if (switches[i].gameObject.activeSelf) count++;
                }
                if (HudController.inst != null)
                {
                    HudController.inst.ShowProgress("Grown", switches.Length - count, switches.Length);
                }
                done = count == 0;
                break;
        }
        return done;
    }

    /// <summary>
    /// Returns the flag from the last UpdateDone, run by Setup or PuzzleUpdate.
    /// </summary>
    public override bool IsDone()
    {
        return done;
    }
}
