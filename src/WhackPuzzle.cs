/*
 * Runs the whack-a-skeleton puzzle. Setup builds a grid of graves and starts two coroutines on the
 * map controller. AddClub waits until the player has a right hand, then gives them a club.
 * SkellyUpdate animates each grave from its raise timestamp every frame and, once a second, may
 * raise a skeleton at a random idle grave. PuzzleUpdate counts a hit and sends that skeleton
 * sinking. The puzzle is done when no hits remain and no skeleton is showing.
 */
using UnityEngine;
using System.Collections;


public class WhackPuzzle : Puzzle
{
	private Mode	mode;
	private int rows;
	private int cols;
	private SwitchController[] switches;
	private Transform[]		skellies;
	private GameObject[]	holes;
	/// <summary>
	/// Time.time when each grave's skeleton was raised, or 0 when the grave is idle.
	/// </summary>
	private float[]		skellyTime;
	private int totalSkelly = 10;
	/// <summary>
	/// Hits still needed; this also caps how many skeletons may show at once.
	/// </summary>
	private int numSkelly = 10;

	private const float SK_SHOW_TIME = 3.0f;
	private const float SK_TOTAL_TIME = 5.0f;
	private const float SK_RISE_TIME = 0.3f;
	private const float SK_Y_DOWN = -2.6f;
	private const float SK_Y_UP = -1.6f;
	/// <summary>
	/// (-1.6 - -2.6) / 0.3 ≈ 3.33 units per second.
	/// </summary>
	private const float SK_Y_SPEED = (SK_Y_UP - SK_Y_DOWN) / SK_RISE_TIME;
	/// <summary>
	/// Evaluates to -2.6 + 1.5*3.33 = 2.4, well above SK_Y_UP. Once clamped, the skeleton rises
	/// over 0..0.3 s, holds until 2.7 s and sinks by 3.0 s.
	/// </summary>
	private const float SK_Y_APEX = SK_Y_DOWN + SK_SHOW_TIME / 2.0f * SK_Y_SPEED;

	private bool done;

	public enum Mode
	{
		Skelly,
	}

	private static string[] skellyHelp = new string[]{
		"Whack-a-Skelly",
		"A given number of skeletons will pop up random out of the different graves.\n\nWith your club in hand, whack the skeletons before they sink back into the grave.",
		"\nOnce a particular skeleton has been whacked, it will not return.\n\nWhen all the skeletons have been whacked, the portal to the next platform will open.",
	};

	public override void Setup(TowerMapController mapController,
		Transform map, params object[] options)
	{
		mode = (Mode)options[0];
		switch (mode)
		{
		case Mode.Skelly:
			AddGraves(map);
			mapController.StartCoroutine(AddClub(map));
			mapController.StartCoroutine(SkellyUpdate());
			break;
		}
	}

	public override string[] HelpText()
	{
		switch (mode)
		{
		case Mode.Skelly: return skellyHelp;
		}
		return null;
	}

	private void AddGraves(Transform map)
	{
		int difficulty = TowerRange(0, 4);
		// Difficulty 0 to 4 gives grids of 3x2, 4x2, 4x3, 5x3 and 6x3 (cols x rows).
		cols = (difficulty < 2 ? 3 + difficulty : 2 + difficulty);
		rows = (difficulty < 2 ? 2 : 3);

		numSkelly = totalSkelly =
			TowerRange(10, 25);

		switches = new SwitchController[rows * cols];
		skellies = new Transform[switches.Length];
		holes = new GameObject[switches.Length];
		skellyTime = new float[switches.Length];
		Quaternion mapAngle = TowerMapController.MapAngle();
		for (int i = 0; i < switches.Length; i++)
		{
			int r = i / cols;
			int c = i % cols;
			// Graves are centred on the origin, 2 units apart across columns and 3.6 apart across
			// rows.
			Vector3 locn = new Vector3((2*c-cols+1) * 1.0f, 0.0f, (2*r-rows+1) * 1.8f);
			Vector3 pos = mapAngle * locn;

			SwitchController swobj = EnemyManager.SpawnUnitObj(map, UnitStats.Build.SwitchObj, UnitType.GraveSwitch, pos, mapAngle) as SwitchController;
			swobj.Value = Random.Range(0, swobj.numVals);
			swobj.id = i;
			switches[i] = swobj;
			skellies[i] = swobj.transform.Find("Skelly");
			holes[i] = swobj.transform.Find("Hole").gameObject;
		}

		if (HudController.inst != null)
		{
			HudController.inst.ShowProgress("Skeletons", 0, totalSkelly);
		}
	}

	private IEnumerator AddClub(Transform map)
	{
		bool added = false;
		while (!added)
		{
			// Yielding first, and then once per failed check, retries every frame until the
			// player's hand exists.
			yield return null;

			PlayerController player = PlayerManager.current;
			if (player == null || player.umaMaker == null || player.umaMaker.rightHand == null)
				continue;

			// since current player is initialized in a different thread we wait
			UnitController club = EnemyManager.SpawnUnitObj(map,
				UnitStats.Build.PickUpObj, UnitType.ClubPickUp, Vector3.zero, Quaternion.identity);
			player.SetCarryUnit(club);
			added = true;
		}
	}

	private IEnumerator SkellyUpdate()
	{
		float nextTime = 0.0f;
		while (!done)
		{
			yield return null;

			for (int i = 0; i < skellies.Length; i++)
			{
				// check if skelly not in use
				if (skellyTime[i] == 0.0f) continue;

				// check for time to turn off the skelly
				float time = Time.time - skellyTime[i];
				// A grave stays busy for 5 s (3 s shown plus 2 s rest) before it can be raised
				// again.
				if (time >= SK_TOTAL_TIME)
				{
					skellyTime[i] = 0.0f;
				}

				// show the hole if shown
				bool show = (time < SK_SHOW_TIME);
				if (holes[i].activeSelf != show)
					holes[i].SetActive(show);

				// apply y change (rise, hold, sink)
				float y = Mathf.Clamp(SK_Y_APEX - Mathf.Abs(time - (SK_SHOW_TIME / 2.0f)) * SK_Y_SPEED, SK_Y_DOWN, SK_Y_UP);
				// update y position
				if (skellies[i].localPosition.y != y)
					skellies[i].localPosition = new Vector3(0, y, 0);

				// update visibility
				if (skellies[i].gameObject.activeSelf != show)
					skellies[i].gameObject.SetActive(show);
			}

			// A raise is tried at most once per second. If the random grave is busy, that second
			// passes with no new skeleton.
			if (Time.time >= nextTime)
			{
				nextTime = Time.time + 1.0f;
				int cnt = 0;
				for (int i = 0; i < skellies.Length; i++)
				{
					// Only skeletons still within their 3 s show window count as visible.
					if (skellyTime[i] > 0.0f && Time.time < skellyTime[i] + SK_SHOW_TIME)
					{
						cnt++;
					}
				}

				// if count is not maximum, add things
				if (cnt < numSkelly)
				{
					int which = Random.Range(0, skellies.Length);
					if (skellyTime[which] == 0.0f)
					{
						// turn on skelly
						skellyTime[which] = Time.time;
					}
				}

				// check if end condition is satisfied
				if (numSkelly <= 0 && cnt == 0)
				{
					done = true;
				}
			}
		}
	}

	public override void PuzzleUpdate(UnitController targetUnit, UnitController carryUnit)
	{
		switch (mode)
		{
		case Mode.Skelly:
			if (targetUnit is SwitchController)
			{
				// if skelly is visible and not yet sinking, hit it and reduce the skelly count
				int index = (targetUnit as SwitchController).id;
				// A hit counts only while the skeleton has not started sinking, before 2.7 s.
				if (skellyTime[index] > 0.0f && Time.time < skellyTime[index] + SK_SHOW_TIME - SK_RISE_TIME)
				{
					// modify time to shorten it
					skellyTime[index] = Time.time - SK_SHOW_TIME + SK_RISE_TIME;
					numSkelly--;
					if (HudController.inst != null)
					{
						HudController.inst.ShowProgress("Skeletons", totalSkelly - numSkelly, totalSkelly);
					}
					GameManager.sm.PlaySound(SoundManager.Sound.PlayerMelee);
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
