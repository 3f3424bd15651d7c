/*
 * Computes and grants a tower floor's rewards once, in Start, then animates the breakdown. Start
 * takes the floor's xp and coins and applies ability buffs. It scales them by a multiplier chosen
 * from the platform count, doubled inside the advert window, and on a completed wave grants a rune
 * or its dust value. It then saves and starts Display, which replays the same arithmetic step by
 * step through helper coroutines that share the floor totals, platform count and recorded starting
 * level. The doingDisp flag gates every wait and sound: ButtonPressed clears it to skip the
 * animation, and a later press closes the screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class TowerReportController : MonoBehaviour {

	public AudioSource aud;
	public Text expVal;
	public Text coinVal;
	public GameObject zeroPlatforms;
	public GameObject[] platforms;
	public Text boostVal;
	public GameObject doubleLbl;
	public GameObject doubleBtn;
	public Text levelVal;
	public Image xpMask;
	public Text xpVal;
	public GameObject noRune;
	public Image runeIcon;
	public Text runeText;

	/// <summary>
	/// Indexed by numPlatforms, which is mapNum - 1, so map numbers 1 to 8 fit; map 3 gives 2
	/// platforms and 0.1, a 10% reward.
	/// </summary>
	private static float[] floorMulti = new float[] {
		0.02f, 0.05f, 0.1f, 0.2f, 0.35f, 0.5f, 0.7f, 1f
	};

	private GuildInfo guildInfo;
	private int origLevel;
	private long origXp;

	private long floorExp;
	private long floorCoins;
	private bool doubleReward;
	private int numPlatforms;
	private Item rune;
	private long dust;

	/// <summary>
	/// Starts true so the first report plays with pauses and sounds; when false, each helper skips
	/// its waits and sounds and finishes in the same frame.
	/// </summary>
	private bool doingDisp = true;
	/// <summary>
	/// -1 means nothing shown yet, so the first DisplayXpCoins call with a non-negative xp never
	/// takes the early exit.
	/// </summary>
	private long dispExp = -1;
	private long dispCoins = -1;

	void Start() {
		PlayerGuild pg = PlayerGuild.current;
		// Record previous level and xp
		guildInfo = pg.info;
		origLevel = (int)pg.level;
		origXp = pg.levelXp;

		// What floor are we calculating gain for?
		floorExp = TowerMapController.rewardXp + EnemyManager.killsXp;
		floorCoins = TowerMapController.rewardCoins + EnemyManager.killsCoins;

		// Any ability multipliers?
		floorExp = (long)Mathf.Ceil(
			floorExp * (1 + AbilityInfo.CalcBuff(AbilityInfo.Buff.WaveExp))
		);
		floorCoins = (long)Mathf.Ceil(
			floorCoins * (1 + AbilityInfo.CalcBuff(AbilityInfo.Buff.WaveCoins))
		);

		// Update achievements and quests
		AchManager.AddTrophyGain(AchManager.TrophyType.CoinCollect, floorCoins);

		// Number of platforms shown
		numPlatforms = GameManager.mapNum - 1;

		float rewardMulti = floorMulti[numPlatforms];

		// Double reward for 30 minutes after watching an advert
		doubleReward =
			UnixTime.CurrentTimeSecs() < PlayerManager.doubleRewardTime + 1800;
		if (doubleReward) rewardMulti *= 2;

		// Completed?
		if (EnemyManager.waveCompleted) {
			// Update achievements and quests
			AchManager.DoneTowerFloor(GameManager.towerFloor);
			QuestManager.UpdateQuests(QuestManager.Type.TowerFloors, 1);

			// Got runes?
			int type = Random.Range(1, 18);
			ItemType.Id typeId = (ItemType.Id)(1101 + (type - 1) / 6);
			int level = GameManager.towerFloor / 2;
			rune = new Item(typeId, type, 1, level);

			// Add to collection
			PlayerBags bags = PlayerManager.bags;
			// When the rune bag does not accept it, the rune is sold instead: dust gets its
			// discounted sell price and rune becomes a dust item only for the icon; dust stays 0
			// otherwise, which DisplayRune relies on.
			if (bags.AddItem(PlayerBags.RUNE_BAG, rune)) {
				QuestManager.UpdateQuests(QuestManager.Type.CollectRunes, 1);
			} else {
				float discount = 1 - AbilityInfo.CalcBuff(
					AbilityInfo.Buff.ItemDiscount
				);
				dust = rune.GetPrice(discount, Item.PriceType.Sell);
				rune = new Item(ItemType.Id.RuneDust, 0, 0, 0);
				rune.stars = 0;
				PlayerManager.dust += dust;
			}
		}

		// Gain xp and coins
		PlayerGuild.AddXp((long)(Mathf.Ceil(floorExp * rewardMulti)));
		PlayerManager.coins +=
			(long)(Mathf.Ceil(floorCoins * rewardMulti));
		// Reset after the kill totals have been read, so they are not counted again.
		EnemyManager.ResetCounts();

		GameManager.SaveNow();

		// Prep ad
		AdManager.PrepIntersAd();

		StartCoroutine(Display());
	}

	System.Collections.IEnumerator Display() {
		SetXpBar(origLevel, origXp, guildInfo.NextLevelXp(origLevel));

		// Shows the unscaled totals first; the later reward figures use the same formula as Start
		// so the shown numbers match what was granted.
		yield return DisplayXpCoins(floorExp, floorCoins);

		float rewardMulti = floorMulti[numPlatforms];

		// Show amount of platforms
		yield return DisplayPlatforms();
		yield return DisplayMulti(rewardMulti);

		// Double rewards
		if (doubleReward) {
			yield return DisplayDoubleLbl();
			rewardMulti *= 2;
		}
		long rewardExp = (long)Mathf.Ceil(floorExp * rewardMulti);
		long rewardCoins = (long)Mathf.Ceil(floorCoins * rewardMulti);
		yield return DisplayXpCoins(rewardExp, rewardCoins);

		yield return DisplayXpBar(rewardExp);

		yield return DisplayRune();

		doingDisp = false;

		// Guild levelup
		if ((int)PlayerGuild.current.level != origLevel) {
			AbilityManager.ReportUnlocked(false);
		}

		// Display double rewards button
		if (!doubleReward && AdManager.AllowRewardAd()) {
			doubleBtn.SetActive(true);
		}
	}

	System.Collections.IEnumerator DisplayPlatforms() {
		// With no platforms a single placeholder is shown after one pause.
		if (numPlatforms == 0) {
			if (doingDisp) {
				yield return new WaitForSecondsRealtime(0.7f);
			}
			if (doingDisp) {
				GameManager.sm.PlaySound3D(aud, SoundManager.Sound.MoveItem);
			}
			zeroPlatforms.SetActive(true);
			yield break;
		}
		for (int s = 0; s < numPlatforms; ++s) {
			if (doingDisp) {
				yield return new WaitForSecondsRealtime(0.7f);
			}
			if (doingDisp) {
				GameManager.sm.PlaySound3D(aud, SoundManager.Sound.MoveItem);
			}
			platforms[s].SetActive(true);
		}
	}

	System.Collections.IEnumerator DisplayMulti(float multi) {
		if (doingDisp) {
			yield return new WaitForSecondsRealtime(0.7f);
		}
		if (doingDisp) {
			GameManager.sm.PlaySound3D(aud, SoundManager.Sound.MoveItem);
		}
		// Shows the base multiplier without doubling, e.g. 0.35 shows as 35%.
		boostVal.text = FormatNum.Format(
			100 * floorMulti[numPlatforms]
		) + "%\nReward";
		boostVal.gameObject.SetActive(true);
	}

	System.Collections.IEnumerator DisplayDoubleLbl() {
		if (doingDisp) {
			yield return new WaitForSecondsRealtime(0.7f);
		}
		if (doingDisp) {
			GameManager.sm.PlaySound3D(aud, SoundManager.Sound.MoveItem);
		}
		doubleLbl.SetActive(true);
	}

	System.Collections.IEnumerator DisplayXpCoins(long showExp,
		long showCoins) {
		// Only xp is compared; an unchanged xp value skips the update even if coins differ.
		if (showExp == dispExp) yield break;

		if (doingDisp) yield return new WaitForSecondsRealtime(0.7f);

		// A change of at most 1 is written directly without the counting animation.
		if (Mathf.Abs(showExp - dispExp) <= 1) {
			if (doingDisp) {
				GameManager.sm.PlaySound3D(aud, SoundManager.Sound.MoveItem);
			}
			expVal.text = FormatNum.Format(showExp);
			coinVal.text = FormatNum.Format(showCoins);
			dispExp = showExp;
			dispCoins = showCoins;
			yield break;
		}

		// The animation lasts as long as the flip sound; when skipping, duration is 0, giving one
		// step with no wait.
		float duration = (
			doingDisp ? GameManager.sm.PlaySound3D(
				aud, SoundManager.Sound.FlipItems
			) : 0
		);
		// Ten updates per second, e.g. a 1.25 s sound gives 12 steps about 0.104 s apart.
		int steps = (int)(duration * 10.0f);
		if (steps < 1) steps = 1;
		float period = duration / steps;

		for (int s = 1; s <= steps; ++s) {
			if (doingDisp) yield return new WaitForSecondsRealtime(period);
			// Cosine easing starts and ends slowly; with 4 steps, step 2 gives 0.5. The last step
			// is forced to exactly 1 so the final text equals the target.
			float delta = (
				s == steps ? 1 : (
					0.5f - 0.5f * Mathf.Cos(
						Mathf.PI * s / steps
					)
				)
			);
			expVal.text = FormatNum.Format(
				Mathf.Ceil(dispExp + (showExp - dispExp) * delta)
			);
			coinVal.text = FormatNum.Format(
				Mathf.Ceil(dispCoins + (showCoins - dispCoins) * delta)
			);
		}

		dispExp = showExp;
		dispCoins = showCoins;
	}

	System.Collections.IEnumerator DisplayXpBar(long exp) {
		if (exp <= 0) yield break;

		int level = origLevel;
		float xp = origXp;
		float duration = (
			doingDisp ? GameManager.sm.PlaySound3D(
				aud, SoundManager.Sound.FlipItems
			) : 0
		);
		int steps = Mathf.Max((int)(duration * 10.0f), 1);
		float period = duration / steps;
		// The gain is spread evenly over the steps; the while loop below carries leftover xp
		// through as many levels as one step crosses, and comparing the rounded value stops float
		// drift from leaving the bar one point short.
		float xpRate = (float)exp / steps;
		for (int s = 1; s <= steps; ++s) {
			if (doingDisp) yield return new WaitForSecondsRealtime(period);
			xp += xpRate;
			long nlXp = guildInfo.NextLevelXp(level);
			while (Mathf.Round(xp) >= nlXp) {
				xp -= nlXp;
				++level;
				nlXp = guildInfo.NextLevelXp(level);
			}
			SetXpBar(level, (long)Mathf.Round(xp), nlXp);
		}
	}

	System.Collections.IEnumerator DisplayRune() {
		if (doingDisp) {
			yield return new WaitForSecondsRealtime(0.7f);
		}
		if (doingDisp) {
			GameManager.sm.PlaySound3D(aud, SoundManager.Sound.MoveItem);
		}
		// An incomplete wave earns no rune, so only the placeholder is shown.
		if (!EnemyManager.waveCompleted) {
			noRune.SetActive(true);
			yield break;
		}
		ItemManager.IconInfo iconInfo = GameManager.im.GetIconInfo(rune);
		runeIcon.sprite = iconInfo.sprite;
		runeIcon.color = iconInfo.color;
		runeIcon.gameObject.SetActive(true);
		// Zero dust means the rune went into the bag, so its name is shown.
		if (dust == 0) {
			runeText.text = rune.GetFullName(false);
		} else {
			runeText.text = FormatNum.Format(dust) + " rune dusts";
		}
		runeText.gameObject.SetActive(true);
	}

	private void SetXpBar(int level, long xp, long maxXp) {
		levelVal.text = "Level\n" + level;
		xpMask.fillAmount = (float)xp / maxXp;
		xpVal.text =
			FormatNum.Format(xp) + " / " + FormatNum.Format(maxXp);
	}

	// Called by Unity
	public void DoublePressed() {
		// The Yes button is registered with the name DoubleAdvert against this object; No only
		// closes the box.
		string msg = "Watch a complete advert to earn double experience " +
			"and coins from tower and campaigns for the " +
			"next 30 minutes.";
		MessageBoxController mbc = GameManager.ShowMessage(
			"Double Rewards", msg
		);
		mbc.SetMsgObj(gameObject);
		mbc.AddButton("Yes", "DoubleAdvert", false);
		mbc.SetClose("No", null);
	}

	// Called by Unity
	public void DoubleAdvert() {
		// Hidden first so a second advert cannot be started from this screen.
		doubleBtn.SetActive(false);
		AdManager.ShowRewardAd("tower_double", gameObject);
	}

	// Called by Unity
	public void RewardAdResult(AdManager.Result result) {
		// A skipped advert grants nothing; any other result grants the bonus.
		if (result == AdManager.Result.Skipped) {
			GameManager.ShowMessage(
				"Advert Skipped", "Skipped watching complete advert."
			);
			return;
		}
		StartCoroutine(DisplayDoubleNow());
	}

	System.Collections.IEnumerator DisplayDoubleNow() {
		PlayerGuild pg = PlayerGuild.current;
		// Re-recorded because Start already granted the normal reward; the bar now animates only
		// the extra.
		origLevel = (int)pg.level;
		origXp = pg.levelXp;

		doingDisp = true;

		PlayerManager.doubleRewardTime = UnixTime.CurrentTimeSecs();
		doubleReward = true;

		float rewardMulti = floorMulti[numPlatforms];
		// Only the difference is granted, e.g. 112 xp at 0.2: old reward 23, doubled ceil(44.8) =
		// 45, so 22 more.
		long oldRewardExp = (long)Mathf.Ceil(floorExp * rewardMulti);
		long oldRewardCoins = (long)Mathf.Ceil(floorCoins * rewardMulti);

		rewardMulti *= 2;
		long rewardExp = (long)Mathf.Ceil(floorExp * rewardMulti);
		long rewardCoins = (long)Mathf.Ceil(floorCoins * rewardMulti);

		PlayerGuild.AddXp(rewardExp - oldRewardExp);
		PlayerManager.coins += (rewardCoins - oldRewardCoins);

		GameManager.SaveNow();

		// ButtonPressed may have disabled the source while skipping, which would silence the
		// sounds here.
		aud.enabled = true;

		yield return DisplayDoubleLbl();
		// When doubling adds no xp, e.g. floor xp of 0, the counters and bar are left as they are.
		if (rewardExp > oldRewardExp) {
			yield return DisplayXpCoins(rewardExp, rewardCoins);
			yield return DisplayXpBar(rewardExp - oldRewardExp);
		}
		doingDisp = false;
	}

	// Called by Unity
	public void ButtonPressed() {
		// The first press during the animation only skips it; the running helpers then finish
		// without waits. A press after that ends the report and destroys the screen.
		if (doingDisp) {
			doingDisp = false;
			aud.enabled = false;
			return;
		}
		GameManager.inst.ReportDone();
		Destroy(gameObject);
	}

}
