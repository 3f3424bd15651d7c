/*
 * Builds the end-of-wave campaign report. Start grants the wave's experience and coins at once,
 * updates stars, quests and trophies, saves, and then starts a coroutine that replays those gains
 * as a timed animation. Display chains the smaller coroutines in order. Each of them waits 0.7
 * seconds and plays a sound only while doingDisp is true, so clearing that flag makes the rest run
 * without pauses. origLevel and origXp hold the guild state before the grant, and the XP bar
 * animates from there. An optional rewarded advert grants the difference between doubled and
 * normal rewards and animates it the same way.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.UI;
using System.Collections;

public class CampReportController : MonoBehaviour {

	public AudioSource aud;
	public Text expVal, coinVal;
	public GameObject notComplete, boss;
	public GameObject[] stars;
	public Text boostVal;
	public GameObject doubleLbl, doubleBtn;
	public Text levelVal;
	public Image xpMask;
	public Text xpVal;
	public GameObject noChests;
	public RectTransform chest;

	private GuildInfo guildInfo;
	/// <summary>
	/// Guild level and xp before this report's grant; the XP bar animation starts from these
	/// values.
	/// </summary>
	private int origLevel;
	private long origXp;
	/// <summary>
	/// True while the report is animating. ButtonPressed clears it to skip the remaining waits and
	/// sounds, and DisplayDoubleNow sets it again.
	/// </summary>
	private bool doingDisp = true;
	private long killExp, killCoins;
	/// <summary>
	/// Values currently on screen, with -1 meaning nothing is shown yet. A first value of 0
	/// therefore differs by one and is set without the flip animation.
	/// </summary>
	private long dispExp = -1, dispCoins = -1;
	private bool doubleReward;
	private int numStars, numChests;

	/// <summary>
	/// Reward multiplier indexed by star count 0 to 3; for example, two stars give 1.5 times the
	/// kill rewards.
	/// </summary>
	private static float[] starMulti = {0.5f, 1f, 1.5f, 2f};

	void Start() {
		var pg = PlayerGuild.current;
		guildInfo = pg.info;
		origLevel = pg.level;
		origXp = pg.levelXp;
		numChests = TreasureManager.collectedChests;
		// Kill totals are raised by the matching ability buff and rounded up; for example, 200 xp
		// with a 0.25 buff gives 250.
		killExp = (long)Mathf.Ceil(EnemyManager.killsXp * (1 + AbilityInfo.CalcBuff(AbilityInfo.Buff.WaveExp)));
		killCoins = (long)Mathf.Ceil(EnemyManager.killsCoins * (1 + AbilityInfo.CalcBuff(AbilityInfo.Buff.WaveCoins)));
		AchManager.AddTrophyGain(AchManager.TrophyType.CoinCollect, killCoins);
		// A failed wave counts as zero stars, which still earns half rewards through starMulti.
		numStars = EnemyManager.waveCompleted ? Mathf.FloorToInt(EnemyManager.StarProgress()) : 0;
		var multi = starMulti[numStars];
		// The double-reward window lasts 30 minutes from the time stored in DisplayDoubleNow.
		doubleReward = UnixTime.CurrentTimeSecs() < PlayerManager.doubleRewardTime + 30*60;
		if (doubleReward) {
			multi *= 2;
		}
		if (EnemyManager.waveCompleted) {
			var prev = AchManager.GetCampStars(GameManager.stage, GameManager.wave, GameManager.difficulty);
			// Only a better result replaces the stored best star count for this stage, wave and
			// difficulty.
			if (numStars > prev) {
				AchManager.SetCampStars(GameManager.stage, GameManager.wave, GameManager.difficulty, numStars);
			}
			QuestManager.UpdateQuests(QuestManager.Type.CampWaves, 1);
			QuestManager.UpdateQuests(QuestManager.Type.CampStars, numStars);
			if (numStars >= 3) {
				QuestManager.UpdateQuests(QuestManager.Type.Camp3Stars, 1);
			}
			if (GameManager.difficulty >= GameManager.Difficulty.Hard) {
				QuestManager.UpdateQuests(QuestManager.Type.CampHard, 1);
			}
		}
		// Rewards are granted here, before any animation, so skipping or leaving the report does
		// not lose them.
		PlayerGuild.AddXp((long)Mathf.Ceil(killExp * multi));
		PlayerManager.coins = (long)PlayerManager.coins + (long)Mathf.Ceil(killCoins * multi);
		EnemyManager.ResetCounts();
		GameManager.SaveNow();
		AdManager.PrepIntersAd();
		StartCoroutine(Display());
	}

	IEnumerator Display() {
		SetXpBar(origLevel, origXp, guildInfo.NextLevelXp(origLevel));
		// First shows the raw kill totals; the later call with multiplied totals flips from these
		// values.
		yield return DisplayXpCoins(killExp, killCoins);
		var rewardMulti = starMulti[numStars];
		yield return DisplayStars();
		yield return DisplayMulti(rewardMulti);
		if (doubleReward) {
			yield return DisplayDoubleLbl();
			rewardMulti *= 2;
		}
		var rewardExp = (long)Mathf.Ceil(killExp * rewardMulti);
		var rewardCoins = (long)Mathf.Ceil(killCoins * rewardMulti);
		yield return DisplayXpCoins(rewardExp, rewardCoins);
		yield return DisplayXpBar(rewardExp);
		yield return DisplayChests();
		doingDisp = false;
		// ReportUnlocked is called only when this grant raised the guild level.
		if (PlayerGuild.current.level != origLevel) {
			AbilityManager.ReportUnlocked(false);
		}
		// The double button is offered only when no double window is active and a rewarded advert
		// is allowed.
		if (!doubleReward && AdManager.AllowRewardAd()) {
			doubleBtn.SetActive(true);
		}
	}

	IEnumerator DisplayStars() {
		if (numStars == 0) {
			// Fail
			if (doingDisp) yield return new WaitForSecondsRealtime(0.7f);
			if (doingDisp) GameManager.sm.PlaySound3D(aud, SoundManager.Sound.MoveItem);
			// A failed wave shows the not-complete marker instead of stars.
			notComplete.SetActive(true);
		} else if (GameManager.wave == CampSelController.MaxWave(GameManager.stage)) {
			// Boss wave
			if (doingDisp) yield return new WaitForSecondsRealtime(0.7f);
			if (doingDisp) GameManager.sm.PlaySound3D(aud, SoundManager.Sound.MoveItem);
			// The last wave of a stage shows the boss badge instead of individual stars.
			boss.SetActive(true);
		} else {
			// Not boss wave
			for (var s = 0; s < numStars; s++) {
				if (doingDisp) yield return new WaitForSecondsRealtime(0.7f);
				if (doingDisp) GameManager.sm.PlaySound3D(aud, SoundManager.Sound.MoveItem);
				stars[s].SetActive(true);
			}
		}
	}

	IEnumerator DisplayMulti(float multi) {
		if (doingDisp) yield return new WaitForSecondsRealtime(0.7f);
		if (doingDisp) GameManager.sm.PlaySound3D(aud, SoundManager.Sound.MoveItem);
		// The label reflects only the star multiplier, so 1.5 becomes 150% Reward; doubling is
		// shown separately by doubleLbl.
		boostVal.text = FormatNum.Format(100*starMulti[numStars], false) + "%\nReward";
		boostVal.gameObject.SetActive(true);
	}

	IEnumerator DisplayDoubleLbl() {
		if (doingDisp) yield return new WaitForSecondsRealtime(0.7f);
		if (doingDisp) GameManager.sm.PlaySound3D(aud, SoundManager.Sound.MoveItem);
		doubleLbl.SetActive(true);
	}

	IEnumerator DisplayXpCoins(long showExp, long showCoins) {
		// When the exp already on screen matches, returns at once and leaves the coin text as it
		// is.
		if (showExp == dispExp) yield break;
		if (doingDisp) yield return new WaitForSecondsRealtime(0.7f);
		if (Mathf.Abs(showExp - dispExp) <= 1) {
			// Display immediately
			if (doingDisp) GameManager.sm.PlaySound3D(aud, SoundManager.Sound.MoveItem);
			expVal.text = FormatNum.Format(showExp, false);
			coinVal.text = FormatNum.Format(showCoins, false);
			dispExp = showExp;
			dispCoins = showCoins;
			yield break;
		}
		// Flip change
		var duration = doingDisp ? GameManager.sm.PlaySound3D(aud, SoundManager.Sound.FlipItems) : 0f;
		// Ten steps per second of the duration PlaySound3D returns, at least one, so when skipping
		// the new values appear in a single step.
		var steps = (int)(duration * 10);
		if (steps < 1) steps = 1;
		var period = duration / steps;
		for (var s = 1; s <= steps; s++) {
			if (doingDisp) yield return new WaitForSecondsRealtime(period);
			// Cosine easing from 0 to 1, with the last step forced to exactly 1; with four steps,
			// step 2 gives 0.5.
			var delta = s == steps ? 1f : 0.5f - 0.5f * Mathf.Cos(Mathf.PI * s / steps);
			expVal.text = FormatNum.Format(Mathf.Ceil(dispExp + (showExp - dispExp) * delta), false);
			coinVal.text = FormatNum.Format(Mathf.Ceil(dispCoins + (showCoins - dispCoins) * delta), false);
		}
		dispExp = showExp;
		dispCoins = showCoins;
	}

	IEnumerator DisplayXpBar(long exp) {
		if (exp <= 0) yield break;
		// Animates from the pre-grant level and xp, since the guild already holds the new totals.
		var level = origLevel;
		float xp = origXp;
		var duration = doingDisp ? GameManager.sm.PlaySound3D(aud, SoundManager.Sound.FlipItems) : 0f;
		var steps = Mathf.Max((int)(duration * 10), 1);
		var period = duration / steps;
		var xpRate = (float)exp / steps;
		for (var s = 1; s <= steps; s++) {
			if (doingDisp) yield return new WaitForSecondsRealtime(period);
			xp += xpRate;
			var nlXp = guildInfo.NextLevelXp(level);
			// Rolls over as many levels as needed; for example, 90 of 100 xp plus 30 becomes the
			// next level with 20.
			while (Mathf.Round(xp) >= nlXp) {
				xp -= nlXp;
				level += 1;
				nlXp = guildInfo.NextLevelXp(level);
			}
			SetXpBar(level, (long)Mathf.Round(xp), nlXp);
		}
	}

	IEnumerator DisplayChests() {
		if (numChests == 0) {
			if (doingDisp) yield return new WaitForSecondsRealtime(0.7f);
			if (doingDisp) GameManager.sm.PlaySound3D(aud, SoundManager.Sound.MoveItem);
			noChests.SetActive(true);
		} else {
			// Chests are spaced up to 70 units apart within 360 units centred on zero. Three
			// chests sit at -70, 0 and 70, and seven run from -180 to 180 by 60. A single chest
			// divides by zero, giving infinity, which Min caps at 70, and the zero offset centres
			// it.
			var span = Mathf.Min(360f / (numChests - 1), 70f);
			var left = -span * (numChests - 1) / 2;
			for (var i = 0; i < numChests; i++) {
				if (doingDisp) yield return new WaitForSecondsRealtime(0.7f);
				if (doingDisp) GameManager.sm.PlaySound3D(aud, SoundManager.Sound.MoveItem);
				// Each chest is a copy of the template placed under the template's parent.
				var ch = Instantiate(chest);
				ch.SetParent(chest.parent, false);
				ch.anchoredPosition = new Vector2(left + i*span, -310);
				ch.gameObject.SetActive(true);
			}
		}
	}

	void SetXpBar(int level, long xp, long maxXp) {
		levelVal.text = "Level\n" + level;
		// Fill is the fraction of the current level completed.
		xpMask.fillAmount = (float)xp / maxXp;
		xpVal.text = FormatNum.Format(xp, false) + " / " + FormatNum.Format(maxXp, false);
	}

	public void DoublePressed() {
		// The tower part of the offer appears only when the TowerSel scene is unlocked.
		var str = "Watch a complete advert to earn double experience and coins from campaigns" + 
			(GameManager.SceneLocked("TowerSel") ? "" : " and tower") +
			" for the next 30 minutes.";
		var mb = GameManager.ShowMessage("Double Rewards", str);
		// The Yes button names DoubleAdvert, to be invoked on this object as the message target.
		mb.SetMsgObj(gameObject);
		mb.AddButton("Yes", "DoubleAdvert");
		mb.SetClose("No");
	}

	public void DoubleAdvert() {
		// Hidden before the advert so the offer cannot be started twice.
		doubleBtn.SetActive(false);
		AdManager.ShowRewardAd("campaign_double", gameObject);
	}

	public void RewardAdResult(AdManager.Result result) {
		// Any result other than Skipped grants the doubled reward.
		if (result == AdManager.Result.Skipped) {
			GameManager.ShowMessage("Advert Skipped", "Skipped watching complete advert.");
		} else {
			StartCoroutine(DisplayDoubleNow());
		}
	}

	IEnumerator DisplayDoubleNow() {
		var pg = PlayerGuild.current;
		// Rebases the bar start on the current guild state so only the extra xp is animated.
		origLevel = pg.level;
		origXp = pg.levelXp;
		doingDisp = true;
		// Starts the 30-minute double window that Start checks on later reports.
		PlayerManager.doubleRewardTime = UnixTime.CurrentTimeSecs();
		doubleReward = true;
		var rewardMulti = starMulti[numStars];
		// Only the difference between doubled and single reward is granted, since Start already
		// added the single reward. For example, 101 kill xp at 1.5 gives 152, then 303 when
		// doubled, adding 151.
		var oldRewardExp = (long)Mathf.Ceil(killExp * rewardMulti);
		var oldRewardCoins = (long)Mathf.Ceil(killCoins * rewardMulti);
		rewardMulti *= 2;
		var rewardExp = (long)Mathf.Ceil(killExp * rewardMulti);
		var rewardCoins = (long)Mathf.Ceil(killCoins * rewardMulti);
		PlayerGuild.AddXp(rewardExp - oldRewardExp);
		PlayerManager.coins = (long)PlayerManager.coins + (rewardCoins - oldRewardCoins);
		GameManager.SaveNow();
		// Sound is turned back on in case an earlier skip disabled it.
		aud.enabled = true;
		yield return DisplayDoubleLbl();
		// With no extra xp there is nothing to animate, so only the label appears.
		if (rewardExp > oldRewardExp) {
			yield return DisplayXpCoins(rewardExp, rewardCoins);
			yield return DisplayXpBar(rewardExp - oldRewardExp);
		}
		doingDisp = false;
	}

	// Listener for button that is pressed
	public void ButtonPressed() {
		// The first press during an animation skips it and mutes the sound. A later press leaves
		// the report, reporting chests when any were collected and done otherwise.
		if (doingDisp) {
			doingDisp = false;
			aud.enabled = false;
		} else {
			if (numChests > 0) {
				GameManager.inst.ReportChest();
			} else {
				GameManager.inst.ReportDone();
			}
			Destroy(gameObject);
		}
	}

}
