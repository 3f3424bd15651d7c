/*
 * Tracks the player's furthest campaign stage and wave, best tower floor, per-level star ratings
 * and trophy counters, and turns trophy levels into buff bonuses. Progress is persisted as one
 * string: SaveState writes best values, star entries and trophy values as three
 * semicolon-separated groups, and LoadState reads them back in that order. Trophy changes flow
 * through SetValue, which raises a trophy's level, and then UpdateTrophyBuffs, which rebuilds the
 * shared buff table that GetTrophyBuff reads. All state is static, so ResetState must run before
 * loading a different save.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using System.Text;

public class AchManager
{
	public enum TrophyType { Hatchling, RuneCraft, DeepMine, Labyrinth, Blacksmith, EnemyKills,
							CoinCollect, TowerFloor, Knowledge, Merchant, Lumberjack };

	/// <summary>
	/// goals and buffVals are parallel: reaching goals[i] unlocks buffVals[i], and level counts how
	/// many goals have been reached.
	/// </summary>
	public class TrophyInfo
	{
		public string name, task, reward;

		public int level;
		public long value;
		public long[] goals;

		public AbilityInfo.Buff buff;
		public float[] buffVals;
		
		public TrophyInfo(string name, string task, long[] goals, string reward, AbilityInfo.Buff buff, float[] buffVals)
		{
			this.name = name;
			this.task = task;
			this.goals = goals;
			this.reward = reward;
			this.buff = buff;
			this.buffVals = buffVals;
		}

		/// <summary>
		/// Advances level past every goal the new value meets and returns true only if the level
		/// rose; a lower value never lowers the level. Example: goals {1,2,5,10,16}, level 0, val 6
		/// raises the level to 3.
		/// </summary>
		public bool SetValue(long val)
		{
			value = val;
			bool changed = false;
			while (level < goals.Length && val >= goals[level])
			{
				level++;
				changed = true;
			}
			return changed;
		}
	}

	public static TrophyInfo[] allTrophyInfo =
	{
		new TrophyInfo("Hatchling", "royal dragon hatchling egg%s%", 
						new long[] { 1, 2, 5, 10, 16 }, "summoned pet health", AbilityInfo.Buff.SummonHealth,
						new float[] { 0.04f, 0.10f, 0.18f, 0.30f, 0.45f }),

		new TrophyInfo("Rune Craft", "blacksmith rune upgrade%s%", 
						new long[] { 5, 20, 60, 200, 500 }, "less upgrade dust", AbilityInfo.Buff.LessUpgradeDust,
						new float[] { 0.02f, 0.05f, 0.08f, 0.12f, 0.18f }),

		new TrophyInfo("Deep Mine", "gold mine area%s% unblocked", 
						new long[] { 2, 6, 12, 20, 28 }, "less mine food needed", AbilityInfo.Buff.LessFoodCost,
						new float[] { 0.03f, 0.07f, 0.12f, 0.18f, 0.25f }),

		new TrophyInfo("Labyrinth", "labyrinth chest%s% opened",
						new long[] { 10, 50, 200, 1000 }, "coins from chests", AbilityInfo.Buff.ChestCoins,
						new float[] { 0.05f, 0.10f, 0.25f, 0.45f }),

		new TrophyInfo("Blacksmith", "blacksmith item upgrade%s%",
						new long[] { 5, 20, 60, 200, 500 }, "less upgrade coins", AbilityInfo.Buff.LessUpgradeCoins,
						new float[] { 0.02f, 0.05f, 0.08f, 0.12f, 0.18f }),

		new TrophyInfo("Slayer", "enemy kill%s%",
						new long[] { 200, 1000, 5000, 10000, 25000, 50000, 200000, 1000000 }, "xp from kills", AbilityInfo.Buff.WaveExp,
						new float[] { 0.02f, 0.05f, 0.10f, 0.15f, 0.20f, 0.25f, 0.35f, 0.50f }),

		new TrophyInfo("Coin Collector", "gathered coin%s%", 
						new long[] { 1000, 10000, 100000, 1000000, 5000000, 25000000, 150000000 }, "coins from kills", AbilityInfo.Buff.WaveCoins,
						new float[] { 0.02f, 0.05f, 0.10f, 0.15f, 0.25f, 0.35f, 0.50f }),

		new TrophyInfo("Tower Floor", "tower level%s% completed",	
						new long[] { 10, 30, 50, 70 }, "movement speed", AbilityInfo.Buff.MoveSpeed,
						new float[] { 0.02f, 0.05f, 0.08f, 0.12f }),

		new TrophyInfo("Knowledge", "guild hall total level%s%",
						new long[] { 5, 20, 100, 300, 1000 }, "less guild points needed", AbilityInfo.Buff.LessGuildPoints,
						new float[] { 0.02f, 0.05f, 0.08f, 0.12f, 0.18f }),

		new TrophyInfo("Merchant", "item%s% sold to the shop",
						new long[] { 20, 80, 300, 1200, 5000 }, "less shop coin costs", AbilityInfo.Buff.ItemDiscount,
						new float[] { 0.02f, 0.04f, 0.06f, 0.08f, 0.10f}),

		new TrophyInfo("Lumberjack", "gathered gold mine wood",
						new long[] { 100, 1000, 10000, 100000, 1000000 }, "less mine wood needed", AbilityInfo.Buff.LessWoodCost,
						new float[] { 0.04f, 0.08f, 0.14f, 0.20f, 0.30f }),
	};

	public static ObscuredInt bestCampStage = 0, bestCampWave = 0, bestTowerFloor = 0;

	// Save data maintained as 2 ints for each camp level. Low 16-bit word has 3 diffficulty scores
	// Difficulties are Easy (0,1), Normal(2,3) and Hard(4,5), completed by a bit pair of:
	// 0 - incomplete, 1 - 1 star, 2 - 2 stars, 3 - 3 stars.
	static Dictionary<int, int> campStars = new Dictionary<int, int>();

	/// <summary>
	/// Indexed by buff id and null until the first UpdateTrophyBuffs call.
	/// </summary>
	static float[] trophyBuffs = null;

	public static void ResetState()
	{
		bestCampStage = 0;
		bestCampWave = 0;
		bestTowerFloor = 0;
		campStars.Clear();

		SetAllTrophies(false);
	}

	/// <summary>
	/// Missing or unparsable fields are skipped and keep their current values, so trailing empty
	/// entries left by SaveState's trailing commas are harmless.
	/// </summary>
	public static void LoadState(string state)
	{
		string[] stateParts = state.Split(';');
		if (stateParts.Length <= 0)
			return;

		string[] allStars, allBestValues = stateParts[0].Split(',');
		int idx, stars;
		if (allBestValues.Length > 0 && int.TryParse(allBestValues[0], out idx))
			bestCampStage = idx;
		if (allBestValues.Length > 1 && int.TryParse(allBestValues[1], out idx))
			bestCampWave = idx;
		if (allBestValues.Length > 2 && int.TryParse(allBestValues[2], out idx))
			bestTowerFloor = idx;

		if (stateParts.Length > 1)
		{
			allStars = stateParts[1].Split(',');
			for (int a = 0; a < allStars.Length; a++)
			{
				string[] parts = allStars[a].Split(':');
				if (parts.Length < 2)
					continue;

				if (!int.TryParse(parts[0], out idx))
					continue;
				if (int.TryParse(parts[1], out stars))
					campStars[idx] = stars;				
			}
		}

		if (stateParts.Length > 2)
		{
			string[] allTrophies = stateParts[2].Split(',');
			// Trophy values are matched to allTrophyInfo by position, and entries beyond the array
			// are ignored.
			for (int a = 0; a < allTrophies.Length; a++)
			{
				long trophyValue;
				if (!long.TryParse(allTrophies[a], out trophyValue))
					continue;
				if (a >= allTrophyInfo.Length)
					continue;

				allTrophyInfo[a].SetValue(trophyValue);
			}

			UpdateTrophyBuffs();
		}
	}

	/// <summary>
	/// Example output: "3,5,12,;207:6,;4,0,...," with each group ending in a comma.
	/// </summary>
	public static StringBuilder SaveState(StringBuilder builder)
	{
		builder.Append((int)bestCampStage).Append(',');
		builder.Append((int)bestCampWave).Append(',');
		builder.Append((int)bestTowerFloor).Append(',');
		builder.Append(';');

		foreach (int key in campStars.Keys)
		{
			builder.Append(key).Append(':').Append(campStars[key]).Append(',');
		}

		builder.Append(';');
		for (int a = 0; a < allTrophyInfo.Length; a++)
		{
			builder.Append(allTrophyInfo[a].value).Append(',');
		}

		return builder;
	}

	/// <summary>
	/// A stage counts as done only if its best wave reached the stage's final wave. Example: best
	/// stage 3, wave 5, MaxWave(3) = 10 gives 2.
	/// </summary>
	public static int DoneStages()
	{
		int stage = (int)bestCampStage;
		int wave = (int)bestCampWave;
		return stage > 0 && wave < CampSelController.MaxWave(stage) ? stage - 1 : stage;
	}

	public static int GetCampStars(int stage, int wave, GameManager.Difficulty difficulty)
	{
		// Example: stage 2, wave 7 gives key 207; with difficulty index 1 the shift is 2, and
		// (stars >> 2) & 3 reads that difficulty's rating.
		int levelKey = stage * 100 + wave;		// Note that number of waves per stage <= 100
		int shift = (int)difficulty * 2;
		int stars;
		return campStars.TryGetValue(levelKey, out stars) ? (stars >> shift) & 3 : 0;
	}

	/// <summary>
	/// Adds up the four 2-bit fields in the low 8 bits of every stored level.
	/// </summary>
	public static int TotalCampStars()
	{
		int starCount = 0, stars;
		foreach (int levelKey in campStars.Keys)
		{
			campStars.TryGetValue(levelKey, out stars);
			for (int a = 0; a < 8; a += 2)
				starCount += (stars >> a) & 3;
		}
		return starCount;
	}

	public static void SetCampStars(int stage, int wave, GameManager.Difficulty difficulty, int stars)
	{
		// The best position moves only when the level lies strictly further along, so replaying
		// earlier levels leaves it unchanged.
		if (stage > (int)bestCampStage || (stage == (int)bestCampStage && wave > (int)bestCampWave))
		{
			bestCampStage = stage;
			bestCampWave = wave;
		}

		int levelKey = stage * 100 + wave;		// Note that number of waves per stage <= 100
		int shift = (int)difficulty * 2;
		int oldStars;
		if (!campStars.TryGetValue(levelKey, out oldStars))
			oldStars = 0;

		// Clears this difficulty's two bits and writes the new rating, replacing the old one even
		// if it is lower.
		oldStars = (oldStars & ~(3 << shift)) | (stars << shift);
		campStars[levelKey] = oldStars;

		CloudManager.ReportScores();
	}

	/// <summary>
	/// Only a new best floor updates the trophy, and the trophy value is set to that floor rather
	/// than added to.
	/// </summary>
	public static void DoneTowerFloor(int floor)
	{
		if (floor > (int)bestTowerFloor)
		{
			bestTowerFloor = floor;
			SetTrophyValue(TrophyType.TowerFloor, (int)bestTowerFloor);
		}
	}

#region TROPHIES	
	/// <summary>
	/// Zero or negative gains are ignored, so a trophy counter never drops here.
	/// </summary>
	public static void AddTrophyGain(TrophyType trType, long gain)
	{
		if (gain <= 0)
			return;
		TrophyInfo trophy = allTrophyInfo[(int)trType];
		SetTrophyValue(trType, trophy.value + gain);
	}

	/// <summary>
	/// When the trophy levels up, buffs are recomputed, a banner is shown, and the trophy-room
	/// tutorial is marked ready if it is neither ready nor done.
	/// </summary>
	public static void SetTrophyValue(TrophyType trType, long val)
	{
		TrophyInfo trophy = allTrophyInfo[(int)trType];
		if (trophy.SetValue(val))
		{
			UpdateTrophyBuffs();
			GameManager.ShowAchBanner(trophy.name + " Trophy");
			if (!TutorialSystem.IsReady(TutorialSystem.ID.TrophyRoom) &&
				!TutorialSystem.IsDone(TutorialSystem.ID.TrophyRoom))
				TutorialSystem.SetReady(TutorialSystem.ID.TrophyRoom);
		}
	}

	/// <summary>
	/// Setting the last goal as the value pushes every trophy to its maximum level, while false
	/// zeroes value and level directly, because SetValue cannot lower a level.
	/// </summary>
	public static void SetAllTrophies(bool done)
	{
		for (int a = 0; a < allTrophyInfo.Length; a++)
		{
			TrophyInfo info = allTrophyInfo[a];
			if (done)
				info.SetValue(info.goals[info.goals.Length - 1]);
			else
			{
				info.value = 0;
				info.level = 0;
			}
		}

		UpdateTrophyBuffs();
	}

	public static float GetTrophyBuff(AbilityInfo.Buff id)
	{
		return trophyBuffs == null ? 0 : trophyBuffs[(int)id];
	}

	/// <summary>
	/// Rebuilds the table from zero on each call, so buffs never accumulate twice; trophies that
	/// share a buff add together. Example: a level-3 Hatchling trophy contributes 0.18 to
	/// SummonHealth.
	/// </summary>
	static void UpdateTrophyBuffs()
	{
		if (trophyBuffs == null)
			trophyBuffs = new float[(int)AbilityInfo.Buff.LAST];
		for (int a = 0; a < trophyBuffs.Length; a++)
			trophyBuffs[a] = 0;

		for (int a = 0; a < allTrophyInfo.Length; a++)
		{
			TrophyInfo info = allTrophyInfo[a];
			if (info.level > 0)
				trophyBuffs[(int)info.buff] += info.buffVals[info.level - 1];
		}
	}
#endregion  // TROPHIES
	
}
