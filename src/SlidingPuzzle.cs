/*
 * Runs the sliding picture puzzle. Setup shows an enemy, frozen in an idle pose, in the PaperBooth
 * as the picture subject. It then lays out a grid of slide pieces, each textured with its own UV
 * cell of the picture, and scrambles them. slideId maps each grid slot to the piece occupying it,
 * and piece 0 is the hidden blank. The blank is scrambled only through legal moves, so the puzzle
 * can always be solved. PuzzleUpdate slides a touched piece that lies next to the blank and sets
 * done when every slot holds its own piece.
 */
using UnityEngine;


public class SlidingPuzzle : Puzzle
{
	private Mode	mode;
	private int rows;
	private int cols;
	private SwitchController[] switches;
	private Vector3[]		slidePos;
	/// <summary>
	/// Indexed by grid slot, holding a piece id. 0 marks the empty slot.
	/// </summary>
	private int[]			slideId;
	private EnemyController		enemy;

	private bool done;

	/// <summary>
	/// One row of candidate subjects per stage, read at GameManager.stage-1, so the stage must be
	/// between 1 and 12.
	/// </summary>
	private UnitType[][] enemyIds = new UnitType[][]{
		new UnitType[]{UnitType.Goblin, UnitType.Sarracenia, UnitType.Dionaea},
		new UnitType[]{UnitType.SeaSarracenia, UnitType.Mermaid, UnitType.MermaidWarrior},
		new UnitType[]{UnitType.OrcFighter, UnitType.Tauren, UnitType.OrcWarrior, UnitType.TaurenWarrior},
		new UnitType[]{UnitType.Gargoyle, UnitType.Therizino, UnitType.ClayGolem, UnitType.TherizinoBerserker, UnitType.StoneGolem},
		new UnitType[]{UnitType.BlueDionaea, UnitType.TherizinoDestroyer, UnitType.Yeti, UnitType.IceHound, UnitType.YetiWarrior},
		new UnitType[]{UnitType.Trent, UnitType.DarkSarracenia, UnitType.PoisonTherizino, UnitType.DarkGargoyle, UnitType.AncientTrent, UnitType.Lich},
		new UnitType[]{UnitType.ChaosGargoyle, UnitType.MapleTrent, UnitType.LavaGargoyle, UnitType.HellHound, UnitType.ChaosLich},
		new UnitType[]{UnitType.FierceOrc, UnitType.EarthBeholder, UnitType.EarthDullahan},
		new UnitType[]{UnitType.Cerberus, UnitType.LavaBeholder, UnitType.FireDullahan},
		new UnitType[]{UnitType.ArcticYeti, UnitType.ArcticBeholder, UnitType.IceDullahan},
		new UnitType[]{UnitType.DeathLich, UnitType.DiabolicBeholder, UnitType.DarkDullahan},
		new UnitType[]{UnitType.RedDragon, UnitType.BlueDragon, UnitType.GreenDragon, UnitType.YellowDragon, UnitType.PurpleDragon}
	};

	public enum Mode
	{
		Picture,
	}

	private static string[] pictHelp = new string[]{
		"Sliding Picture",
		"Slide the picture pieces into their correct locations to make the complete picture.\n\nSelect the picture pieces you wish to move. The picture pieces can only be slid into the empty space if they are next to the empty space.",
		"\nWhen completing the picture, the empty space should finish in the top left corner.\n\n\nHint, moving the bottom pieces of the picture into place first can generally be a helpful approach.",
	};

	public override void Setup(TowerMapController mapController,
		Transform map, params object[] options)
	{
		mode = (Mode)options[0];
		switch (mode)
		{
		case Mode.Picture:
			SetEnemyPicture();
			PlacePieces(map);
			break;
		}
	}

	public override string[] HelpText()
	{
		switch (mode)
		{
		case Mode.Picture: return pictHelp;
		}
		return null;
	}

	private void SetEnemyPicture()
	{
		GameObject booth = UIUtils.FindRootObj("PaperBooth");
		booth.SetActive(true);
		UnitType[] enemyList = enemyIds[GameManager.stage-1];
		UnitType etype = enemyList[Random.Range(0, enemyList.Length)];
		// Setup can run again on the same instance, so any earlier subject is removed first.
		if (enemy != null) Object.Destroy(enemy.gameObject);
		enemy = EnemyManager.SpawnEnemy(etype,
			booth.transform.position,
			booth.transform.rotation,
			UnitStats.Build.None, 0);
		enemy.transform.localPosition += Vector3.down;
		// The scale and offset tweaks below test ranges of UnitType, so they depend on the enum's
		// declaration order.
		if (etype == UnitType.Goblin || etype >= UnitType.GoblinShaman && etype <= UnitType.GoblinLord)
			enemy.transform.localScale = 1.5f * Vector3.one;
		if (etype >= UnitType.SeaSarracenia && etype <= UnitType.SeaMutant ||
			etype >= UnitType.SeaCerberus && etype <= UnitType.SeaPharoah ||
			etype >= UnitType.Trent && etype <= UnitType.Therizino ||
			etype >= UnitType.OrcWarrior && etype <= UnitType.CrystalGolem)
			enemy.transform.localScale = 1.2f * Vector3.one;
		if (etype >= UnitType.DarkGreyMantis && etype <= UnitType.PoisonMantis ||
			etype >= UnitType.GargoyleBehemoth && etype <= UnitType.ArcticGargoyle ||
			etype >= UnitType.Sarracenia && etype <= UnitType.Dionaea)
			enemy.transform.localScale = 0.9f * Vector3.one;
		if (etype == UnitType.Lich || etype >= UnitType.ArcticYeti && etype <= UnitType.DiabolicBeholder)
			enemy.transform.localPosition += 0.5f * Vector3.down;
		if (etype == UnitType.ChaosLich || etype == UnitType.DeathLich || etype == UnitType.Cerberus)
			enemy.transform.localPosition += 0.2f * Vector3.down;
		if (etype == UnitType.HellHound || etype == UnitType.ArcticYeti)
			enemy.transform.localPosition += -0.2f * Vector3.down;
		if (etype >= UnitType.EarthBeholder && etype <= UnitType.EarthDullahan)
			enemy.transform.localPosition += 0.1f * Vector3.down;

		Animator anim = enemy.GetComponent<Animator>();
		if (anim != null)
		{
			// Setting the idle speed to zero freezes the pose so the picture stays still.
			anim.SetFloat("idlespeed", 0.0f);
		}
	}

	private void PlacePieces(Transform map)
	{
		// Difficulty 0, 1 and 2 give grids of 2x3, 3x3 and 3x4 (cols x rows).
		int difficulty = TowerRange(0, 2);
		cols = 2 + (difficulty + 1) / 2;
		rows = 3 + (difficulty) / 2;

		// Each entry is the picture's UV window per difficulty. x and y bound u; z is used as the
		// lowest v and w as the highest.
		Vector4[] uvLocn = new Vector4[]{
			new Vector4(0f, 1f, 0f, 1f), // left, right, top, bottom in UV
			new Vector4(0f, 1f, 0.2f, 0.9f), // left, right, top, bottom in UV
			new Vector4(0f, 1f, 0.1f, 1f), // left, right, top, bottom in UV
		};

		Quaternion mapAngle = TowerMapController.MapAngle();
		SwitchController swobj = EnemyManager.SpawnUnitObj(map, UnitStats.Build.SwitchObj, UnitType.SlideBase,
			Vector3.zero, mapAngle) as SwitchController;
		// The base plate is stretched to cols by rows to match the 2-unit piece spacing.
		swobj.transform.localScale = new Vector3(cols, 1.0f, rows);

		// compute slide positions in a grid pattern
		slidePos = new Vector3[rows * cols];
		slideId = new int[slidePos.Length];
		for (int i = 0; i < slidePos.Length; i++)
		{
			int r = i / cols;
			int c = i % cols;
			// Slot centres are 2 units apart around the origin with row 0 at +z. For 3 columns, c
			// = 0, 1, 2 give x = -2, 0, 2; for 3 rows, r = 0 gives z = 2.
			Vector3 locn = new Vector3(2*c-cols+1, 0.0f, -(2*r-rows+1));
			slidePos[i] = mapAngle * locn;
			slideId[i] = i;
		}

		// slide the switches around to randomize the grid
		int m = 0;
		int n = 0;
		bool horiz = Random.Range(0, 2) == 1; // horizontal or vertical movement
		for (int i = 0; i < 50+30*difficulty; i++)
		{
			int mr = m / cols;
			int mc = m % cols;
			// When horiz is set the blank moves a whole row (±cols); otherwise it moves one
			// column. The two kinds of move alternate.
			if (horiz)
			{
				// switch to a direction to move within bounds
				bool down = (mr == 0 || mr != rows-1 && Random.Range(0, 2) == 1);
				n = m + (down ? cols : -cols);
			}
			else
			{
				// switch to a direction to move within bounds
				bool right = (mc == 0 || mc != cols-1 && Random.Range(0, 2) == 1);
				n = m + (right ? 1 : -1);
			}
			// The piece in slot n moves into the blank's slot and the blank moves to n.
			slideId[m] = slideId[n];
			slideId[n] = 0;
			m = n;
			horiz = !horiz;
		}

		// set the switches in their initial positions
		switches = new SwitchController[slidePos.Length];
		for (int i = 0; i < slidePos.Length; i++)
		{
			int id = slideId[i];
			swobj = EnemyManager.SpawnUnitObj(map, UnitStats.Build.RemoteObj, UnitType.SlidePiece, slidePos[i], mapAngle) as SwitchController;
			swobj.Value = Random.Range(0, swobj.numVals);
			swobj.id = id;
			// switches is indexed by piece id, so PuzzleUpdate can move a piece by its id.
			switches[id] = swobj;
			// Piece 0 is the blank and stays hidden until the puzzle is solved.
			if (id == 0) swobj.gameObject.SetActive(false);

			// modify the mesh UV to remove part of the pattern (skip at the end)
			int row = id / cols;
			int col = id % cols;
			Mesh quad = swobj.transform.Find("Picture").GetComponent<MeshFilter>().mesh;
			float width = (uvLocn[difficulty].y - uvLocn[difficulty].x) / cols;
			float height = (uvLocn[difficulty].w - uvLocn[difficulty].z) / rows;
			float left = uvLocn[difficulty].x + col * width;
			// Row 0 gets the highest v band. Example: difficulty 1 uses 3x3 over v 0.2..0.9, so
			// each cell is 1/3 wide and 0.7/3 tall, and row 0 starts at v 0.2 + 2*0.7/3.
			float bottom = uvLocn[difficulty].z + (rows-1 - row) * height;
			MeshUtils.SetQuadUV(quad, left, left + width, bottom, bottom + height);
		}
	}

	public override void PuzzleUpdate(UnitController targetUnit, UnitController carryUnit)
	{
		switch (mode)
		{
		case Mode.Picture:
			if (targetUnit is SwitchController)
			{
				int id = (targetUnit as SwitchController).id;

				// find the empty switch and selected switch
				int empty = 0;
				int select = 0;
				// Both slots are found by a linear scan, since slideId is stored by slot and not
				// by piece.
				for (int i = 0; i < slideId.Length; i++)
				{
					if (slideId[i] == 0) empty = i;
					if (slideId[i] == id) select = i;
				}

				// check if the empty switch next to this switch
				bool allow = Mathf.Abs(select % cols - empty % cols) +
					Mathf.Abs(select / cols - empty / cols) == 1;
				if (!allow) break;

				// swap the switches
				slideId[empty] = slideId[select];
				slideId[select] = 0;
				// Only the moved piece is repositioned; the hidden blank's transform is left where
				// it is.
				switches[id].transform.localPosition = slidePos[empty];
				GameManager.sm.PlaySound(SoundManager.Sound.MoveItem);

				// check if the puzzle is completed
				bool completed = true;
				for (int i = 0; i < slideId.Length; i++)
				{
					// Solved means slot i holds piece i, which leaves the blank in slot 0 at the
					// top left.
					if (slideId[i] != i) completed = false;
				}

				if (completed)
				{
					// The blank piece is revealed in slot 0 to complete the picture.
					switches[0].transform.localPosition = slidePos[0];
					switches[0].gameObject.SetActive(true);
					done = true;
				}
			}
			break;
		}
	}

	public override bool IsDone()
	{
		return done;
	}
}
