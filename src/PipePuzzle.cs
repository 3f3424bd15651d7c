/*
 * Builds a pipe-connection puzzle on a grid whose entry lies west of row rows - 2 and whose exit
 * lies east of that same row. AssignPieces grows a random path of cells between those ends, gives
 * each cell on it a corner or straight piece in a random rotation, and fills the other cells
 * randomly. PlacePieces spawns the two end pipes and one rotatable piece per cell. Each touch
 * rotates a piece and calls UpdateDone, which traces flow from the entry, lights the pieces it
 * passes and sets done if the flow leaves through the exit; after that, touches are ignored.
 */
using System;
using UnityEngine;

public class PipePuzzle : Puzzle
{
    static string[] pipesHelp = new string[] {
        "Connect Pipes",
        "Connect the blue pipe on the left and the red pipe on the right with a continuous pipeline." +
        "\n\nTouch the individual pipe pieces to rotate them to create the pipeline." +
        "\n\nNote that the pipeline does not have to go through all the pipe pieces",
        "",
    };

    public enum Mode
    {
        Pipes,
    }

    [Flags]
    enum Dir
    {
        None = 0,
        North = 1 << 0,
        East = 1 << 1,
        South = 1 << 2,
        West = 1 << 3,
    }

    /// <summary>
    /// Indices 0 to 3 are one corner turned 90 degrees clockwise per step, and 4 and 5 are the
    /// straight piece vertical and horizontal. A piece's rotation is therefore (index % 4) × 90
    /// degrees.
    /// </summary>
    static Dir[] pipeDirs = new Dir[]
    {
        Dir.South | Dir.West,
        Dir.North | Dir.West,
        Dir.North | Dir.East,
        Dir.East | Dir.South,
        Dir.North | Dir.South,
        Dir.East | Dir.West,
    };

    Mode mode;
    int rows;
    int cols;
    /// <summary>
    /// Piece index per cell, row-major.
    /// </summary>
    int[] pieces;
    SwitchController[] switches;
    SwitchController endPipe;
    /// <summary>
    /// During generation, holds each cell's predecessor on the path (-2 for the start). UpdateDone
    /// reuses it as 1 for cells the flow reaches, else 0.
    /// </summary>
    int[] linked;
    bool done;

    public override void Setup(TowerMapController mapController, Transform map, object[] options)
    {
        mode = (Mode)options[0];
        switch (mode)
        {
            case Mode.Pipes:
                AssignPieces();
                PlacePieces(map);
                break;
        }
    }

    public override string[] HelpText()
    {
        switch (mode)
        {
            case Mode.Pipes: return pipesHelp;
        }
        return null;
    }

    // Randomly assign a sequence of pieces which connect the two pipe ends,
    // then fill in the remaining spots with random pieces.
    void AssignPieces()
    {
        // numDim 0 gives a 3x3 grid, 2 gives 4x4, and 6 gives 7 columns by 5 rows.
        int numDim = TowerRange(0, 6);
        cols = 3 + (numDim * 2 + 1) / 3;
        rows = 3 + (numDim + 1) / 3;
        pieces = new int[rows * cols];
        linked = new int[pieces.Length];
        for (int i = 0; i < linked.Length; i++)
        {
            pieces[i] = -1;         // Unknown
            linked[i] = -1;         // Not on the path
        }

        // Travel from West to East end.
        // -2 marks the start of the path.
        int lastPos = -2;
        // Column 0 of row rows - 2, next to the west end pipe; the walk stops at the last column
        // of that row.
        int currPos = (rows - 2) * cols;
        // Moves alternate between vertical and horizontal. Because the flag flips before the first
        // move, that move is vertical three times in four.
        bool vertical = UnityEngine.Random.Range(0, 4) == 0;
        while (true)
        {
            linked[currPos] = lastPos;
            lastPos = currPos;

            // Success!
            if (lastPos == (rows - 1) * cols - 1) break;

            // Candidates alternate between going forwards & up/down.
            int currRow = lastPos / cols;
            int currCol = lastPos % cols;
            vertical = !vertical;
            if (vertical)
            {
                // From row 0 the step must go to the next row, and from the last row it must go
                // back; otherwise it is random. Horizontal steps are bounded the same way by the
                // edge columns, so no step wraps to another row.
                bool toNextRow = (currRow == 0 ||
                    (currRow != rows - 1 && UnityEngine.Random.Range(0, 2) == 1));
                currPos = lastPos + (toNextRow ? cols : -cols);
            }
            else
            {
                bool east = (currCol == 0 ||
                    (currCol != cols - 1 && UnityEngine.Random.Range(0, 2) == 1));
                currPos = lastPos + (east ? 1 : -1);
            }

            // Accept the candidate spot if it is not yet assigned.
            if (linked[currPos] == -1) continue;

            // Otherwise restart from a free spot on the left edge next to an assigned one.
            bool found = false;
            // If the candidate is taken, a new branch starts from an existing path cell. The first
            // choice is a free left-edge cell beside one, entered vertically so the next move is
            // horizontal; failing that, any free cell east of one, entered horizontally. Abandoned
            // branches keep their links but are not on the chain traced back below.
            for (int i = 0; i < linked.Length; i += cols)
            {
                int pos = i < linked.Length - cols ? i + cols : i - cols;
                if (linked[i] == -1 && linked[pos] != -1)
                {
                    currPos = i;
                    lastPos = pos;
                    vertical = true;
                    found = true;
                    break;
                }
            }
            if (found) continue;

            // Otherwise restart from a free spot to the right of an assigned one.
            for (int i = 0; i < linked.Length; i++)
            {
                if (i % cols == 0) continue;
                int pos = i - 1;
                if (linked[i] == -1 && linked[pos] != -1)
                {
                    currPos = i;
                    lastPos = pos;
                    vertical = false;
                    break;
                }
            }
        }

        // Assign the links in linked to the pieces.
        vertical = false;
        while (lastPos >= 0)
        {
            currPos = linked[lastPos];
            // Walking back from the exit, a cell's entry axis comes from its predecessor: ±1 is
            // horizontal, ±cols is vertical, and the start is entered from the west. Its exit axis
            // comes from the cell after it. Differing axes need a corner (0 to 3) and equal axes a
            // straight (4 or 5), each in a random rotation.
            bool entryVertical = currPos != -2 && Mathf.Abs(currPos - lastPos) != 1;
            if (entryVertical != vertical)
            {
                pieces[lastPos] = UnityEngine.Random.Range(0, 4);
            }
            else
            {
                pieces[lastPos] = UnityEngine.Random.Range(4, 6);
            }
            lastPos = currPos;
            vertical = entryVertical;
        }

        // Fill the other spots with random pieces.
        for (int i = 0; i < pieces.Length; i++)
        {
            // Off-path cells may be any of the six pieces.
            if (pieces[i] == -1) pieces[i] = UnityEngine.Random.Range(0, pipeDirs.Length);
        }
    }

    void PlacePieces(Transform map)
    {
        // Place the end pipes.
        Quaternion camRot = TowerMapController.MapAngle();
        for (int i = 0; i < 2; i++)
        {
            int mult = 2 * i - 1;
            // End pipes sit one cell beyond each side, at x = ±(cols + 1). z = 3 - rows matches a
            // piece on row rows - 2, since -(2(rows - 2) - rows + 1) = 3 - rows. With 3 columns,
            // pieces lie at x -2, 0 and 2 and the ends at ±4, all scaled by 0.8.
            Vector3 pos = camRot * new Vector3(mult * (cols + 1), 0, 3 - rows) * 0.8f;
            Quaternion rot = camRot * Quaternion.AngleAxis(mult * 90, Vector3.up);
            SwitchController end = EnemyManager.SpawnUnitObj(map, UnitStats.Build.SwitchObj, UnitType.PipeEnd, pos, rot) as SwitchController;
            // The west end starts at value 1 and the east end at 0; UpdateDone sets the east end
            // to 1 once connected.
            end.Value = 1 - i;
            if (i == 1) endPipe = end;
        }

        // Place the moveable pipes.
        switches = new SwitchController[pieces.Length];
        for (int i = 0; i < switches.Length; i++)
        {
            if (pieces[i] < 0) continue;

            int r = i / cols;
            int c = i % cols;
            Vector3 pos = camRot * new Vector3(2 * c - cols + 1, 0, -(2 * r - rows + 1)) * 0.8f;
            // Corner indices use the PipeSingle unit and straights use PipeLeft.
            UnitType type = pieces[i] < 4 ? UnitType.PipeSingle : UnitType.PipeLeft;
            Quaternion rot = camRot * Quaternion.AngleAxis((pieces[i] % 4) * 90, Vector3.up);
            SwitchController switcher = EnemyManager.SpawnUnitObj(map, UnitStats.Build.RemoteObj, type, pos, rot) as SwitchController;
            switcher.id = i;
            switches[i] = switcher;
        }
        // An initial trace lights any pieces the random layout already connects to the entry.
        UpdateDone();
    }

    public override void PuzzleUpdate(UnitController targetUnit, UnitController carryUnit)
    {
        switch (mode)
        {
            // Piece touching updates its value.
            case Mode.Pipes:
                if (targetUnit is SwitchController && !done)
                {
                    int i = (targetUnit as SwitchController).id;
                    // Corners cycle 0→1→2→3→0 and straights swap 4↔5, e.g. 3 becomes 0 and 5
                    // becomes 4. The new rotation is applied relative to the map angle.
                    pieces[i] = pieces[i] < 4 ? (pieces[i] + 1) % 4 : 4 + (pieces[i] + 1) % 2;
                    switches[i].transform.localRotation = TowerMapController.MapAngle() * Quaternion.AngleAxis((pieces[i] % 4) * 90, Vector3.up);
                    GameManager.sm.PlaySound(SoundManager.Sound.MoveItem);
                    UpdateDone();
                }
                break;
        }
    }

    // Follow the pipeline from the blue pipe end to see if it reaches the red end.
    void UpdateDone()
    {
        switch (mode)
        {
            case Mode.Pipes:
                for (int i = 0; i < linked.Length; i++) linked[i] = 0;
                // Tracing starts just west of column 0 on row rows - 2, heading east.
                Dir dir = Dir.East;
                int row = rows - 2;
                int col = -1;
                while (!done)
                {
                    switch (dir)
                    {
                        // After stepping, dir names the side of the new cell the flow came in
                        // through.
                        case Dir.North: row--; dir = Dir.South; break;
                        case Dir.East: col++; dir = Dir.West; break;
                        case Dir.South: row++; dir = Dir.North; break;
                        case Dir.West: col--; dir = Dir.East; break;
                    }
                    if (col < 0 || col >= cols || row < 0 || row >= rows)
                    {
                        // Leaving the grid counts as success only through the east side of row
                        // rows - 2; any other exit just ends the trace.
                        if (col == cols && row == rows - 2) done = true;
                        break;
                    }
                    int i = row * cols + col;
                    int piece = pieces[i];
                    // The piece needs an opening on the entry side, or the flow stops. E.g.
                    // entering piece 5 (E|W) from the west leaves dir East, and entering piece 1
                    // (N|W) from the west turns it North.
                    if (piece < 0 || (pipeDirs[piece] & dir) == 0)
                    {
                        break;
                    }
                    dir = pipeDirs[piece] & ~dir;
                    linked[i] = 1;
                }
                // Traced pieces get value 1 and the rest 0.
                for (int i = 0; i < linked.Length; i++)
                {
                    if (switches[i] != null) switches[i].Value = linked[i];
                }
                endPipe.Value = done ? 1 : 0;
                break;
        }
    }

    public override bool IsDone()
    {
        return done;
    }
}
