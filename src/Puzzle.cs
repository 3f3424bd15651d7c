/*
 * Base class and registry for tower puzzles. allInfo pairs each puzzle Type with a map Layout, a
 * concrete class and its options; the first option is the Mode each subclass reads in Setup.
 * Create picks a random entry for the requested layout, builds it by reflection, stores it in the
 * static curr and calls Setup. After that the caller polls IsDone and forwards interactions
 * through PuzzleUpdate. TowerRange and EnemyLevel scale puzzle size and enemy level with
 * GameManager.towerFloor.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class Puzzle
{
	public enum Type
	{
		ColorFlip,
		GrowColor,
		SkellyWhack,
		SlidePict,
		CatchSlime,
		Civilians,
		Pipes,
		Boss,
		Enemies,
	}

	public enum Layout
	{
		ENEMY,
		CIRCLE,
		RECT,
		HOLEY,
		LAST,
	}

	public static Puzzle		curr = null;
	public Type	puzzleType;

	public class Info
	{
		public Type		type;
		public Layout	layout;
		public System.Type	puzzleClass;
		public object[]	options;

		public Info(Type type, Layout layout, System.Type puzzleClass, params object[] options)
		{
			this.type = type;
			this.layout = layout;
			this.puzzleClass = puzzleClass;
			this.options = options;
		}
	}
	/// <summary>
	/// CIRCLE, RECT and HOLEY each have several candidates; ENEMY and LAST each map to a single
	/// entry.
	/// </summary>
	public static Info[] allInfo = new Info[]{
		new Info(Type.ColorFlip, Layout.CIRCLE, typeof(CrystalPuzzle), CrystalPuzzle.Mode.Flip),
		new Info(Type.GrowColor, Layout.HOLEY, typeof(CrystalPuzzle), CrystalPuzzle.Mode.Grow),
		new Info(Type.SkellyWhack, Layout.RECT, typeof(WhackPuzzle), WhackPuzzle.Mode.Skelly),
		new Info(Type.SlidePict, Layout.RECT, typeof(SlidingPuzzle), SlidingPuzzle.Mode.Picture),
		new Info(Type.CatchSlime, Layout.CIRCLE, typeof(ChasePuzzle), ChasePuzzle.Mode.Slime),
		new Info(Type.Civilians, Layout.HOLEY, typeof(ProtectPuzzle), ProtectPuzzle.Mode.Civilians),
		new Info(Type.Pipes, Layout.RECT, typeof(PipePuzzle), PipePuzzle.Mode.Pipes),
		new Info(Type.Boss, Layout.LAST, typeof(EnemyPuzzle), EnemyPuzzle.Mode.Boss),
		new Info(Type.Enemies, Layout.ENEMY, typeof(EnemyPuzzle), EnemyPuzzle.Mode.Enemies),
	};

	public abstract void Setup(TowerMapController mapController,
		Transform map, params object[] options);
	public abstract bool IsDone();

	public static Puzzle Create(TowerMapController mapController,
		Transform map, Layout layout)
	{
		// collect puzzles of the right layout
		Info info = null;
		List<Info> possible = new List<Info>();
		for (int i = 0; i < allInfo.Length; i++)
		{
			if (allInfo[i].layout == layout)
			{
				possible.Add(allInfo[i]);
			}
		}
		// If no entry had the layout, possible would be empty and indexing it would throw.
		info = possible[Random.Range(0, possible.Count)];

		// create the puzzle for this info option
		curr = System.Activator.CreateInstance(info.puzzleClass) as Puzzle;
		curr.puzzleType = info.type;
		curr.Setup(mapController, map, info.options);
		return curr;
	}

	// virtual functions
	public virtual string[] HelpText() { return null; }
	public virtual void PuzzleUpdate(UnitController targetUnit, UnitController carryUnit) {}

	// utility functions
	protected int TowerRange(int min, int max)
	{
		// Interpolates from min at floor 0 to max at floor 100, jitters by ±20% and clamps.
		// Example: min 0, max 4, floor 25 gives 1, jittered to 0.8..1.2, which rounds to 1. Floors
		// past 100 stay at max.
		float val = min + (GameManager.towerFloor / 100.0f) * (max - min);
		return Mathf.RoundToInt(Mathf.Clamp(val * Random.Range(0.8f, 1.2f), min, max));
	}
	/// <summary>
	/// Example: floor 10 gives level 80.
	/// </summary>
	protected int EnemyLevel()
	{
		// recommended level now by floor
		return 40 + 4 * GameManager.towerFloor;
	}

	public void GiveReward()
	{
		// can't give rewards for these puzzle types
		if (puzzleType == Type.Civilians ||
			puzzleType == Type.Enemies ||
			puzzleType == Puzzle.Type.Boss)
		{
			return;
		}

		// since these rewards happen vary rapidly and you don't know the next
		// floor you will come up to, give the player the rewards for the
		// difficulty of this floor after completing the puzzle
		long xp = GameManager.EnemyXP(EnemyLevel(), UnitStats.Build.Boss);
		// Coins are half the XP, rounded up: 7 XP gives 4 coins.
		long coin = (xp + 1) / 2;
		TowerMapController.rewardXp += xp;
		TowerMapController.rewardCoins += coin;
		PlayerController player = PlayerManager.current;
		if (player != null)
			player.StartCoroutine(player.ShowReward(xp, coin));
	}

}
