/*
 * Shows the chest rewards from a run. Start grants each collected item's reward, records the
 * amount per item, sizes the box, resets the treasure counts and saves, and then a coroutine lists
 * the items one at a time. Clearing doingDisp skips the remaining waits and sounds, and a press
 * after the listing closes the report.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class ChestReportController : MonoBehaviour {

	public AudioSource aud;
	public RectTransform box, entry;

	/// <summary>
	/// Parallel lists: numList[i] is the amount granted for itemList[i].
	/// </summary>
	private List<Item> itemList = new List<Item>();
	private List<long> numList = new List<long>();
	private bool doingDisp = true;

	// Use this for initialization
	void Start() {
		foreach (var item in TreasureManager.collectedItems) {
			itemList.Add(item);
			long num = 0;
			switch (item.typeId) {
			case ItemType.Id.BagOfCoins:
				num = GameManager.EnemyXP(item.pluses, UnitStats.Build.None);
				// Coin bags pay a random amount between two and five times the enemy xp value for
				// the item's pluses.
				num = (long)UnityEngine.Random.Range(2 * num, 5 * num + 1);
				PlayerManager.coins = (long)PlayerManager.coins + num;
				AchManager.AddTrophyGain(AchManager.TrophyType.CoinCollect, num);
				break;
			case ItemType.Id.BagOfPoints:
				// Tiers are 1-based, so tier 1 reads index 0.
				num = TreasureManager.tierPoints[item.tier - 1];
				PlayerGuild.guildPoints = (long)PlayerGuild.guildPoints + num;
				break;
			case ItemType.Id.BagOfGems:
				num = TreasureManager.tierGems[item.tier - 1];
				PlayerManager.gems = (long)PlayerManager.gems + num;
				break;
			case ItemType.Id.RuneDust:
				// Dust is 0.5 to 1.5 times the gold price of an attack rune whose value rises with
				// RoyalDragonController.hatched.
				var dummy = new Item(ItemType.Id.AtkRune, 1, 1, RoyalDragonController.hatched * 2 + 1, 0);
				num = Mathf.RoundToInt(dummy.goldPrice * UnityEngine.Random.Range(0.5f, 1.5f));
				PlayerManager.dust = (long)PlayerManager.dust + num;
				break;
			case ItemType.Id.ChestKey:
				// The int overload excludes the upper bound, so this gives 2 or 3 keys.
				num = UnityEngine.Random.Range(2, 4);
				PlayerManager.keys = (int)PlayerManager.keys + (int)num;
				break;
			}
			// Other item types grant nothing here and are listed with an amount of 0.
			numList.Add(num);
			if (GameManager.stageType == GameManager.StageType.Labyrinth) {
				AchManager.AddTrophyGain(AchManager.TrophyType.Labyrinth, 1);
			}
		}

		// At least one row is sized so the empty message fits, and more than ten items use two
		// columns. For example, 13 items give 2 columns of 7 rows and a 760 by 490 box, with
		// height capped at 600.
		var num_items = Math.Max(itemList.Count, 1);
		var num_cols = num_items > 10 ? 2 : 1;
		var num_rows = Mathf.CeilToInt((float)num_items / num_cols);
		int width = 360 * num_cols + 40;
		int height = Mathf.Min(50 * num_rows + 140, 600);
		box.offsetMin = new Vector2(-width / 2, -height / 2);
		box.offsetMax = new Vector2(width / 2, height / 2);

		// The reset follows the loop because the loop reads TreasureManager.collectedItems.
		TreasureManager.ResetCounts();
		GameManager.SaveNow();
		StartCoroutine(Display());
	}

	IEnumerator Display() {
		if (itemList.Count == 0) {
			var ent = Instantiate(entry);
			ent.SetParent(entry.parent, false);
			ent.gameObject.SetActive(true);
			// Child 0 holds the item image and child 1 the text; the empty case hides the image
			// and appears without delay.
			ent.GetChild(0).gameObject.SetActive(false);
			ent.GetChild(1).GetComponent<Text>().text = "No chests were opened";
		} else {
			for (var i = 0; i < itemList.Count; i++) {
				var item = itemList[i];
				if (doingDisp) yield return new WaitForSecondsRealtime(0.7f);
				if (doingDisp) GameManager.sm.PlaySound3D(aud, SoundManager.Sound.MoveItem);
				var ent = Instantiate(entry);
				ent.SetParent(entry.parent, false);
				ent.gameObject.SetActive(true);
				ent.GetChild(0).GetComponent<ItemImage>().SetItem(item);
				ent.GetChild(1).GetComponent<Text>().text = TreasureManager.TreasureName(item, numList[i]);
			}
		}
		doingDisp = false;
	}

	// Listener for button that is pressed
	public void ButtonPressed() {
		if (doingDisp) {
			doingDisp = false;
			aud.enabled = false;
		} else {
			GameManager.inst.ReportDone();
			Destroy(gameObject);
		}
	}

}
