/*
 * Tracks progress through a fixed set of tutorials and shows their hint box and pointer arrows.
 * Each ID holds a New, Ready or Done state in a static array shared by every instance. Marking one
 * Done turns its listed successors from New to Ready, and the array round-trips through an
 * ID=letter text list. Show clears the previous hint and starts a coroutine that builds the box a
 * frame later. AddArrow calls must follow Show, because Show's Hide empties the arrow list first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class TutorialSystem : MonoBehaviour
{
	public enum ID
	{
		Campaign,			// 0
		QuestView,
		GuildHall,
		GuildMaster,
		GuildSummary,
		ChangeAbility,
		QuestDone,
		EquipView,
		EquipPlayer,
		EquipCoins,
		TownShop,
		CompareItem,
		DragItem,
		TrophyRoom,
		Library,
		OtherSideBar,
		MainDone,
		Blacksmith,
		InvFull,
		GoldMine,
		GatherFood,
		MineCollect,
		RoyalDragons,
		Labyrinth,
		TheTower,
		LAST
	};

	public enum State
	{
		New,			// 0
		Ready,
		Done
	};

	/// <summary>
	/// LAST counts the real IDs, which gives one slot per tutorial.
	/// </summary>
	static State[] states = new State[(int) ID.LAST];

	/// <summary>
	/// Read as (finished, unlocked) pairs. One ID can head several pairs; for example, TownShop
	/// unlocks CompareItem, DragItem and TrophyRoom.
	/// </summary>
	static ID[] chain = new ID[]
	{
		ID.Campaign, ID.QuestView,
		ID.QuestView, ID.GuildHall,
		ID.QuestView, ID.GuildMaster,
		ID.QuestView, ID.GuildSummary,
		ID.GuildHall, ID.ChangeAbility,
		ID.GuildHall, ID.QuestDone,
		ID.QuestDone, ID.EquipView,
		ID.EquipView, ID.EquipPlayer,
		ID.EquipPlayer, ID.EquipCoins,
		ID.EquipCoins, ID.TownShop,
		ID.TownShop, ID.CompareItem,
		ID.TownShop, ID.DragItem,
		ID.TownShop, ID.TrophyRoom,
		ID.TrophyRoom, ID.Library,
		ID.Library, ID.OtherSideBar,
		ID.OtherSideBar, ID.MainDone,
		ID.Library, ID.Blacksmith,
		ID.Blacksmith, ID.InvFull,
		ID.Blacksmith, ID.GoldMine,
		ID.GoldMine, ID.GatherFood,
		ID.GoldMine, ID.RoyalDragons,
		ID.GatherFood, ID.MineCollect,
		ID.RoyalDragons, ID.Labyrinth,
		ID.Labyrinth, ID.TheTower
	};

	public RectTransform arrowPrefab;
	public TutorialTextBox textBoxPrefab;

	static TutorialTextBox currTextBox = null;
	static List<Arrow> currArrows = new List<Arrow>();

	static TutorialSystem()
	{
		// Starts with Campaign Ready and every other tutorial New.
		SetAllDone(false);
	}

	public static void ResetState()
	{
		SetAllDone(false);
	}

	// Load a list of the form: ID=D,ID=R,ID=N...
	// Not all IDs need to be present.
	public static void LoadState(string stateStr)
	{
		// IDs missing from the string keep the state they already held, so the load is applied on
		// top of the current array.
		string[] tutorials = stateStr.Split(',');

		for (int i = 0; i < tutorials.Length; ++i)
		{
			try
			{
				string[] parts = tutorials[i].Split('=');
				// Enum.Parse throws on an unknown name, and the catch below skips that entry.
				ID id = (ID) Enum.Parse(typeof(ID), parts[0]);
				// An unknown or missing state leaves the entry unchanged.
				char state = parts.Length >= 2 && parts[1].Length > 0 ? parts[1][0] : 'X';
				int index = (int) id;

				// Only the first letter counts, so Library=Done sets Library to Done, and any
				// other letter changes nothing.
				if (state == 'N')
				{
					states[index] = State.New;
				}
				if (state == 'R')
				{
					states[index] = State.Ready;
				}
				if (state == 'D')
				{
					states[index] = State.Done;
				}
			}
			catch
			{
				// Not an ID, do nothing.
			}
		}
	}

	// Save in a list of the form: ID=D,ID=R,ID=N...
	public static StringBuilder SaveState(StringBuilder builder)
	{
		// Writes every ID in enum order with no trailing comma, such as
		// Campaign=D,QuestView=R,..., appending to the caller's builder and returning that builder
		// for chaining.
		for (int i = 0; i < states.Length; ++i)
		{
			if (i > 0)
			{
				builder.Append(',');
			}

			ID id = (ID) i;
			State state = states[i];
			char stateChar = state == State.Done ? 'D' : (state == State.Ready ? 'R' : 'N');
			builder.Append(id).Append('=').Append(stateChar);
		}

		return builder;
	}

	/// <summary>
	/// A queued arrow request holding its attach point, whether to lift it to the canvas, and its z
	/// rotation in degrees. rt stays null until ShowTextBox creates the object.
	/// </summary>
	public class Arrow
	{
		public Transform arrowParent;
		public bool foreground;
		public float arrowAngle;

		public RectTransform rt = null;

		public Arrow(Transform arrowParent, bool foreground, float arrowAngle)
		{
			this.arrowParent = arrowParent;
			this.foreground = foreground;
			this.arrowAngle	= arrowAngle;
		}
	}

	public static bool IsReady(ID tutorial)
	{
		return states[(int) tutorial] == State.Ready;
	}

	public static bool IsDone(ID tutorial)
	{
		return states[(int) tutorial] == State.Done;
	}

	public static void SetDone(ID tutorial)
	{
		states[(int) tutorial] = State.Done;

		// Only direct successors of this tutorial are promoted, and only from New, so successors
		// already Done stay Done. For example, SetDone(GuildHall) readies ChangeAbility and
		// QuestDone.
		for (int i = 0; i < chain.Length - 1; i += 2)
		{
			if (chain[i] == tutorial)
			{
				int index = (int) chain[i + 1];

				if (states[index] == State.New)
				{
					states[index] = State.Ready;
				}
			}
		}
	}

	public static void SetReady(ID tutorial)
	{
		// Unlike SetDone, this overrides any state, including Done, and unlocks nothing.
		states[(int) tutorial] = State.Ready;
	}

	public static void SetAllDone(bool done)
	{
		for (int i = 0; i < states.Length; ++i)
		{
			// Passing false restores the starting state, with Campaign Ready rather than New.
			states[i] = done ? State.Done : (i == (int) ID.Campaign ? State.Ready : State.New);
		}
	}

	public void Hide()
	{
		// A box still being built by ShowTextBox is not built.
		StopAllCoroutines();
		// Arrows that were queued but never built have a null rt and are dropped along with the
		// list.
		for (int i = 0; i < currArrows.Count; ++i)
		{
			RectTransform rt = currArrows[i].rt;

			if (rt != null)
			{
				Destroy(rt.gameObject);
			}
		}
		currArrows.Clear();

		if (currTextBox != null)
		{
			Destroy(currTextBox.gameObject);
		}
	}

	public TutorialSystem Show(TutorialTextBox.Position boxPos, string textStr, bool withOK = false)
	{
		Hide();
		StartCoroutine(ShowTextBox(boxPos, textStr, withOK));

		return this;
	}

	public TutorialSystem AddArrow(Transform arrowParent, bool foreground, float arrowAngle = 0f)
	{
		currArrows.Add(new Arrow(arrowParent, foreground, arrowAngle));

		return this;
	}

	IEnumerator ShowTextBox(TutorialTextBox.Position boxPos, string textStr, bool withOK)
	{
		// Waiting one frame means arrows added right after Show are already in the list when they
		// are built.
		yield return null;

		Canvas mainCanvas = UIUtils.FindCanvas();
		if (mainCanvas == null)
		{
			// With no canvas, nothing is shown and queued arrows stay unbuilt.
			yield break;
		}

		currTextBox = Instantiate(textBoxPrefab);
		currTextBox.transform.SetParent(mainCanvas.transform, false);
		currTextBox.SetUp(boxPos, textStr, withOK);
		currTextBox.gameObject.SetActive(false);

		yield return null;

		// OK button's active flag isn't right for next frame, so need to wait.
		// Delay activation of text box to allow active flag to come into sync.
		currTextBox.gameObject.SetActive(true);

		for (int i = 0; i < currArrows.Count; ++i)
		{
			Arrow arrow = currArrows[i];

			// Arrows that are already built are skipped, so they are not created twice.
			if (arrow.rt != null)
			{
				continue;
			}
			arrow.rt = Instantiate(arrowPrefab);
			arrow.rt.SetParent(arrow.arrowParent, false);
			// The rotation is set in the target's local space before any move to the canvas.
			arrow.rt.localRotation = Quaternion.AngleAxis(arrow.arrowAngle, Vector3.forward);

			if (arrow.foreground)
			{
				// worldPositionStays true keeps the arrow over its target while moving it under
				// the canvas root.
				arrow.rt.SetParent(mainCanvas.transform, true);
			}
		}
	}
}
