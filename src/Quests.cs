/*
 * Keeps up to three quest slots in static state, fills them from a weighted table of quest kinds,
 * and turns quest progress into rewards and banner text. A small rating prompt class sits
 * alongside. Game code reports activity through UpdateQuests, which advances every matching
 * unfinished quest. PrepareQuests fills empty slots through ReplaceQuest and ChooseType. Quest
 * rolls its level and goal when it is built, and Reward scales payouts by comparing that rolled
 * goal with the level's full goal. LoadState and SaveState read and write the slots as
 * ';'-separated entries of comma fields, and each entry keeps its slot number.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

// ---- Class -------------------------------------

public class QuestManager
{
	private const int MAX_QUESTS = 3;
	/// <summary>
	/// Four hours in seconds; GetDiscardTime adds it to a quest's creation time.
	/// </summary>
	private const long DISCARD_TIME = 4 * 60 * 60;
	
	/// <summary>
	/// Both arrays are indexed by quest level minus one. Level 3 asks three times the base goal but
	/// carries a reward multiplier of ten, which Reward folds into mod.
	/// </summary>
	public static int[] goalMulti = { 1, 2, 3 };
	public static int[] rewardMulti = { 1, 3, 10 };
	
	public enum RewardType
	{
		JoinGuild, Gems, Shards, RuneDust
	};
	
	/// <summary>
	/// Values double as indexes into allInfo, so this order must match that table's order.
	/// </summary>
	public enum Type
	{
		JoinGuild,
		EnemyKills,
		RoyalDragons,
		CampWaves,
		Camp3Stars,
		GatherWood,
		UpgradeItem,
		UpgradeRune,
		SellItems,
		GainLevel,
		ReduceRune,
		Labyrinth,
		CollectRunes,
		GatherFood,
		CollectShards,
		CampHard,
		CampChests,
		UsePotion,
		CampStars,
		LabyChests,
		TowerFloors,
		UpgradeTools,
		UpgradeStorage,
		ResearchMine,
	};

	// ---- Info Class -------------------------------------

	public class Info
	{
		public Type type;
		/// <summary>
		/// Relative chance in ChooseType; a weight of zero keeps the kind out of random picks, so
		/// it only appears when constructed explicitly.
		/// </summary>
		public int weight;
		/// <summary>
		/// Level 1 base goal, before goalMulti and the random spread applied in Quest.
		/// </summary>
		public long goalPrime;
		/// <summary>
		/// Scene name checked with GameManager.SceneLocked; null means the kind has no scene gate.
		/// </summary>
		public string reqScene;
		public RewardType rewardType;
		/// <summary>
		/// Text templates where %x% becomes a count (or 'progress of goal' in the banner) and %s%
		/// becomes a plural suffix.
		/// </summary>
		public string label;
		public string banner;
		public string desc;
		
		public Info(Type type, int weight, long goalPrime, string reqScene,
			RewardType rewardType, string label, string banner, string desc)
		{
			this.type = type;
			this.weight = weight;
			this.goalPrime = goalPrime;
			this.reqScene = reqScene;
			this.rewardType = rewardType;
			this.label = label;
			this.banner = banner;
			this.desc = desc;
		}
	}

	/// <summary>
	/// One entry per Type, placed at that Type's integer value, because Quest and ChooseType look
	/// entries up by position.
	/// </summary>
	public static Info[] allInfo = {
		new Info(Type.JoinGuild, 0, 1, null,
			RewardType.JoinGuild,
			"Join another guild", "Joined %x% guild%s%", "Join another guild in the Guild Hall."
		),
		new Info(Type.EnemyKills, 10, 300, null,
			RewardType.Gems,
			"Kill %x% enemies", "Killed %x% enemies", "Kill any %x% enemies."
		),
		new Info(Type.RoyalDragons, 5, 2, "RoyalDragons",
			RewardType.Gems,
			"%x% dragon attempt%s%", "Attempted %x% dragon%s%", "Make %x% attempt%s% at Royal Dragons."
		),
		new Info(Type.CampWaves, 5, 5, null,
			RewardType.Gems,
			"%x% campaign wave%s%", "Completed %x% wave%s%", "Complete any %x% campaign wave%s%."
		),
		new Info(Type.Camp3Stars, 5, 3, null,
			RewardType.Shards,
			"Get %x% all-stars", "Got %x% all-stars", "Get all 3 stars in any %x% campaign wave%s%."
		),
		new Info(Type.GatherWood, 5, 1000, "IdleMine",
			RewardType.Shards,
			"Gather %x% wood", "Gathered %x% wood", "Gather %x% wood in the Gold Mine."
		),
		new Info(Type.UpgradeItem, 2, 3, "Blacksmith",
			RewardType.Shards,
			"Upgrade %x% item%s%", "Upgraded %x% item%s%", "Upgrade %x% item%s% at the Blacksmith."
		),
		new Info(Type.UpgradeRune, 2, 3, "TowerSel",
			RewardType.RuneDust,
			"Upgrade %x% rune%s%", "Upgraded %x% rune%s%", "Upgrade %x% rune%s% at the Blacksmith."
		),
		new Info(Type.SellItems, 5, 8, "Blacksmith",
			RewardType.Shards,
			"Sell %x% item%s%", "Sold %x% item%s%", "Sell %x% item%s% at the shop."
		),
		new Info(Type.GainLevel, 5, 2, null,
			RewardType.Gems,
			"Gain %x% level%s%", "Gained %x% level%s%", "Gain experience to gain %x% level%s%."
		),
		new Info(Type.ReduceRune, 2, 3, "TowerSel",
			RewardType.RuneDust,
			"Reduce %x% rune%s%", "Reduced %x% rune%s%", "Reduce %x% rune%s% to dust at the Blacksmith."
		),
		new Info(Type.Labyrinth, 5, 3, "Labyrinth",
			RewardType.Gems,
			"Visit %x% labyrinth%s%", "Visited %x% labyrinth%s%", "Visit the labyrinth %x% time%s%."
		),
		new Info(Type.CollectRunes, 5, 5, "TowerSel",
			RewardType.RuneDust,
			"Collect %x% rune%s%", "Collected %x% rune%s%", "Collect %x% rune%s% from The Tower."
		),
		new Info(Type.GatherFood, 10, 300, "IdleMine",
			RewardType.Shards,
			"Gather %x% food", "Gathered %x% food", "Gather %x% food in the Gold Mine."
		),
		new Info(Type.CollectShards, 5, 200, "IdleMine",
			RewardType.Shards,
			"Get %x% shard%s%", "Got %x% shard%s%", "Get %x% shard%s% from the Gold Mine."
		),
		new Info(Type.CampHard, 2, 3, "Blacksmith",
			RewardType.Gems,
			"%x% hard campaign%s%", "Done %x% hard wave%s%", "Complete %x% hard campaign wave%s%."
		),
		new Info(Type.CampChests, 5, 10, null,
			RewardType.Gems,
			"%x% campaign chest%s%", "Opened %x% chest%s%", "Open %x% chest%s% in campaign waves."
		),
		new Info(Type.UsePotion, 2, 12, null,
			RewardType.Gems,
			"%x% healing potion%s%", "Drank %x% potion%s%", "Use healing potion %x% time%s%."
		),
		new Info(Type.CampStars, 5, 10, null,
			RewardType.Shards,
			"Get %x% star%s%", "Got %x% star%s%", "Get %x% stars in campaign wave%s%."
		),
		new Info(Type.LabyChests, 5, 20, "Labyrinth",
			RewardType.Gems,
			"%x% labyrinth chest%s%", "Opened %x% chest%s%", "Open %x% chest%s% in the Labyrinth."
		),
		new Info(Type.TowerFloors, 5, 5, "TowerSel",
			RewardType.RuneDust,
			"%x% tower floor%s%", "Done %x% floor%s%", "Complete %x% floor%s% in The Tower."
		),
		new Info(Type.UpgradeTools, 2, 1, "IdleMine",
			RewardType.Gems,
			"Upgrade %x% tool%s%", "Upgraded %x% tool%s%", "Upgrade %x% tool%s% in the Gold Mine."
		),
		new Info(Type.UpgradeStorage, 2, 1, "IdleMine",
			RewardType.Gems,
			"Upgrade %x% storage%s%", "Upgraded %x% storage%s%", "Upgrade %x% storage%s% in the Gold Mine."
		),
		new Info(Type.ResearchMine, 5, 2, "IdleMine",
			RewardType.Shards,
			"Research %x% mining", "Researched %x% mining", "Research %x% mining rock%s% in the Gold Mine."
		),
	};

	// ---- Quest Class -------------------------------------

	public class Quest
	{
		public Type type;
		public int level;
		public long goal;
		public long progress;
		/// <summary>
		/// Time.time of the last progress that GetOldestBanner has not yet shown; zero means
		/// nothing is pending.
		/// </summary>
		public float progressTime;
		/// <summary>
		/// Unix seconds.
		/// </summary>
		public long created;
		/// <summary>
		/// Set on every construction, loaded quests included; PrepareQuests clears it on slots it
		/// finds already filled.
		/// </summary>
		public bool isNew;
		
		public Info info;
		
		/// <summary>
		/// A level, goal or created value of zero or less means roll or stamp a fresh one, so
		/// loaded quests keep their saved values while new ones are randomized.
		/// </summary>
		public Quest(Type type, int level = 0, long goal = 0, long progress = 0, long created = 0)
		{
			info = allInfo[(int) type];
			
			if (level <= 0) {
				int topLevel = PlayerGuild.TopLevel();
				int whim = UnityEngine.Random.Range(0, 100);
				
				// Whim runs 0 to 99. With topLevel 30 or more, 0-3 gives level 3 and 4-19 gives
				// level 2. From 15 to 29, only 0-19 gives level 2. Everything else gives level 1.
				if (topLevel >= 30 && whim < 4) {
					level = 3;
				} else if (topLevel >= 15 && whim < 20) {
					level = 2;
				} else {
					level = 1;
				}
			}
			
			if (goal <= 0) {
				goal = info.goalPrime * goalMulti[level - 1];
				
				// A goal of 1 stays exact. Below 10, the goal is drawn uniformly between its
				// rounded half and one and a half; e.g. 5 becomes 2 through 8, since RoundToInt
				// rounds 2.5 and 7.5 to even and the +1 makes the top inclusive. From 10 up, the
				// goal is scaled by 0.5 to 1.5 in tenths; e.g. 300 becomes 150, 180 and so on up
				// to 450.
				if (goal > 1) {
					goal = (goal < 10 ?
						UnityEngine.Random.Range(Mathf.RoundToInt(0.5f * goal),
							Mathf.RoundToInt(1.5f * goal) + 1) :
						Mathf.RoundToInt(UnityEngine.Random.Range(5, 16) * 0.1f * goal));
				}
			}
			
			if (created <= 0) {
				created = UnixTime.CurrentTimeSecs();
			}
			
			this.type = type;
			this.level = level;
			this.goal = goal;
			this.progress = progress;
			this.progressTime = 0;
			this.created = created;
			this.isNew = true;
		}
		
		public string GetLabel()
		{
			string label = info.label;
			
			// Placeholders are replaced only when %x% is present. In all three getters the plural
			// suffix follows the goal, not the progress.
			if (label.Contains("%x%")) {
				label = label.Replace("%x%", goal.ToString()).Replace("%s%", goal == 1 ? string.Empty : "s");
			}
			
			return label;
		}
		
		public string GetBanner()
		{
			string banner = info.banner;
			
			if (banner.Contains("%x%")) {
				// Produces, e.g., 'Killed 120 of 300 enemies'.
				banner = banner.Replace("%x%", progress.ToString() + " of " + goal.ToString()).Replace(
					"%s%", goal == 1 ? string.Empty : "s");
			}
			
			return banner;
		}
		
		public string GetDesc()
		{
			string desc = info.desc;
			
			if (desc.Contains("%x%")) {
				desc = desc.Replace("%x%", goal.ToString()).Replace("%s%", goal == 1 ? string.Empty : "s");
			}
			
			return desc;
		}
		
		public long GetDiscardTime()
		{
			// Returns -1 until the QuestDone tutorial step is finished, signalling that no discard
			// time applies yet.
			if (!TutorialSystem.IsDone(TutorialSystem.ID.QuestDone)) {
				return -1;
			}
			
			return created + QuestManager.DISCARD_TIME;
		}
		
		public Reward GetReward()
		{
			// Builds a new Reward from current guild state on every call, so the amounts follow
			// changes in guild level, join count and tower floor.
			return new Reward(info, level, goal);
		}
	}
	
	// ---- Reward Class -------------------------------------

	public class Reward
	{
		/// <summary>
		/// Reward amounts; any that stay zero are left out of AppendDesc.
		/// </summary>
		public long points, xp, coins, dust;
		public int gems, shard1, shard2;
		
		public Reward(Info info, int level, long goal)
		{
			int joinCount = PlayerGuild.JoinCount();
			
			// goalMax is the unrandomized goal for this level, so mod measures the roll. E.g.
			// level 2 EnemyKills has goalMax 600, and a goal of 450 gives 0.75 × 3 = 2.25.
			long goalMax = info.goalPrime * goalMulti[level - 1];
			float mod = (float) goal / goalMax * rewardMulti[level - 1];
			
			int guildLevel = Mathf.Clamp((int) PlayerGuild.current.level, 1, 100);
			// At guild level 1, 2^(26^0.655) is roughly 349, giving about 74. The value climbs
			// steeply with level, and the clamp to 1-100 bounds it.
			float levelMod = Mathf.Pow(2, Mathf.Pow(guildLevel + 25, 0.655f)) - 275;
			
			points = 15 * joinCount * Mathf.Clamp(AchManager.DoneStages() + 1, 1, 8);
			xp = (long) Mathf.Round(mod * levelMod);
			// Coins are an eighth of xp before rounding.
			coins = (long) Mathf.Round(mod * levelMod / 8);
			
			int basePoints = Mathf.RoundToInt(25 * mod);
			// Guild points are 25 × mod rounded, multiplied by join count; e.g. mod 2.25 gives 56
			// per join.
			points = basePoints * joinCount;
			
			switch (info.rewardType) {
				// Join quests pay a flat 2000 coins with no points or xp. The other kinds keep the
				// shared points and xp.
				case RewardType.JoinGuild:
					points = 0;
					xp = 0;
					coins = 2000;
					break;
				
				case RewardType.Gems:
					// Level 1 gem quests keep their coins. At level 2 the gems are 1 × joinCount ×
					// mod, and at level 3 they are 3 ×, replacing coins.
					if (level >= 2) {
						coins = 0;
						gems = Mathf.RoundToInt((2 * level - 3) * joinCount * mod);
					}
					break;
				
				case RewardType.Shards:
					// Level 2 pays small shards and level 3 medium shards, both replacing coins;
					// level 1 keeps coins.
					if (level >= 2) {
						coins = 0;
						if (level == 2) {
							shard1 = Mathf.RoundToInt(joinCount * mod);
						} else if (level == 3) {
							shard2 = Mathf.RoundToInt(joinCount * mod);
						}
					}
					break;
				
				case RewardType.RuneDust:
					coins = 0;
					// Rune dust replaces coins at every level and grows 10% per best tower floor;
					// the cast truncates toward zero.
					dust = (long) (50 * mod * Mathf.Pow(1.1f, (int) AchManager.bestTowerFloor));
					break;
			}
		}
		
		/// <summary>
		/// Appends one bullet line per positive reward. Xp and coins are shown with the wave buffs
		/// applied and rounded up; the stored fields are not changed.
		/// </summary>
		public StringBuilder AppendDesc(StringBuilder builder)
		{
			if (points > 0) {
				builder.Append("\n• ").Append(FormatNum.Format(points, false)).Append(" guild points");
			}
			
			if (xp > 0) {
				long buffXP = (long) Mathf.Ceil(xp * (1f + AbilityInfo.CalcBuff(AbilityInfo.Buff.WaveExp)));
				builder.Append("\n• ").Append(FormatNum.Format(buffXP, false)).Append(" experience points");
			}
			
			if (coins > 0) {
				long buffCoins = (long) Mathf.Ceil(coins * (1f + AbilityInfo.CalcBuff(AbilityInfo.Buff.WaveCoins)));
				builder.Append("\n• ").Append(FormatNum.Format(buffCoins, false)).Append(" gold coins");
			}
			
			if (dust > 0) {
				builder.Append("\n• ").Append(FormatNum.Format(dust, false)).Append(" rune dust");
			}
			
			if (gems > 0) {
				builder.Append("\n• ").Append(FormatNum.Format(gems, false)).Append(" premium gem" +
					(gems > 1 ? "s" : string.Empty));
			}
			
			if (shard1 > 0) {
				builder.Append("\n• ").Append(FormatNum.Format(shard1, false)).Append(" small shard" +
					(shard1 > 1 ? "s" : string.Empty));
			}
			
			if (shard2 > 0) {
				builder.Append("\n• ").Append(FormatNum.Format(shard2, false)).Append(" medium shard" +
					(shard2 > 1 ? "s" : string.Empty));
			}
			
			return builder;
		}
	}
	
	/// <summary>
	/// Slot n lives at index n - 1; null marks an empty slot.
	/// </summary>
	public static Quest[] quests = new Quest[MAX_QUESTS];
	
	public QuestManager() { }
	
	public static void ResetState()
	{
		quests = new Quest[MAX_QUESTS];
	}
	
	/// <summary>
	/// Each ';'-separated entry reads 'slot,type,goal,progress[,created[,level]]'. Entries with a
	/// bad number, or a type past allInfo, are skipped, and slots not named keep their current
	/// quest. A missing created becomes 0, so the constructor stamps the current time. A missing
	/// level becomes 1. A saved goal of 0 makes the constructor roll a new goal.
	/// </summary>
	public static void LoadState(string state)
	{
		string[] questsState = state.Split(new char[] { ';' });
		
		for (int i = 0; i < questsState.Length; i++) {
			string[] parts = questsState[i].Split(new char[] { ',' });
			
			int num;
			if (!int.TryParse(parts[0], out num)) {
				continue;
			}
			
			int type;
			if (!int.TryParse(parts[1], out type) || type >= allInfo.Length) {
				continue;
			}
			
			long goal;
			if (!long.TryParse(parts[2], out goal)) {
				continue;
			}
			
			long progress;
			if (!long.TryParse(parts[3], out progress)) {
				continue;
			}
			
			long created = 0;
			if (parts.Length > 4) {
				long.TryParse(parts[4], out created);
			}
			
			int level;
			if (parts.Length <= 5 || !int.TryParse(parts[5], out level)) {
				level = 1;
			}
			
			Quest quest = new QuestManager.Quest((Type) type, level, goal, progress, created);
			
			// Slot numbers outside 1 to MAX_QUESTS are parsed but then dropped.
			if (num >= 1 && num <= MAX_QUESTS) {
				quests[num - 1] = quest;
			}
		}
	}
	
	public static StringBuilder SaveState(StringBuilder builder)
	{
		// ';' goes only between entries.
		bool wroteAny = false;
		
		for (int i = 0; i < quests.Length; i++) {
			Quest quest = quests[i];
			if (quest == null) {
				continue;
			}
			
			if (wroteAny) {
				builder.Append(';');
			}
			
			wroteAny = true;
			
			// The slot number is written explicitly because empty slots are skipped, so entry
			// order alone cannot place quests.
			int num = i + 1;
			builder.Append(num).Append(',').Append((int) quest.type).Append(',').Append(
				quest.goal).Append(',').Append(quest.progress).Append(',').Append(
				quest.created).Append(',').Append(quest.level);
		}
		
		return builder;
	}
	
	/// <summary>
	/// Clears isNew on existing quests, fills empty slots, and saves immediately whenever any slot
	/// was refilled. Before the quest tutorials, ReplaceQuest can leave a slot null; this still
	/// triggers a save, and the slot is retried on the next call.
	/// </summary>
	public static void PrepareQuests()
	{
		bool refreshed = false;
		
		for (int num = 1; num <= MAX_QUESTS; num++) {
			if (quests[num - 1] == null) {
				ReplaceQuest(num);
				refreshed = true;
			} else {
				quests[num - 1].isNew = false;
			}
		}

		if (refreshed) {
			GameManager.SaveNow();
		}
	}
	
	/// <summary>
	/// Gains of zero or less are ignored. Each slot holding this type and not yet complete
	/// advances, is clamped to its goal, and is stamped with Time.time so GetOldestBanner can
	/// report it. Completed quests are left untouched.
	/// </summary>
	public static void UpdateQuests(Type type, long gain = 1)
	{
		if (gain <= 0) {
			return;
		}
		
		for (int num = 0; num < MAX_QUESTS; num++) {
			if (quests[num] == null) {
				continue;
			}
			
			if (quests[num].type != type || quests[num].progress >= quests[num].goal) {
				continue;
			}
			
			quests[num].progress += gain;
			quests[num].progressTime = Time.time;
			
			if (quests[num].progress > quests[num].goal) {
				quests[num].progress = quests[num].goal;
			}
		}
	}
	
	public static Quest GetQuest(int questNum)
	{
		return quests[questNum - 1];
	}
	
	/// <summary>
	/// ChooseType runs while the slot still holds the old quest, so ValidType rejects that type too
	/// and the replacement always differs from it. Before QuestDone, only scripted tutorial quests
	/// are created: slot 1 gets an 80-kill quest, and slot 2 gets a join quest while JoinCount is
	/// 1. Any other slot is set to empty.
	/// </summary>
	public static void ReplaceQuest(int questNum)
	{
		Quest quest = null;
		
		if (TutorialSystem.IsDone(TutorialSystem.ID.QuestDone)) {
			Type type = ChooseType();
			quest = new Quest(type);
		} else if (TutorialSystem.IsReady(TutorialSystem.ID.QuestView) ||
		TutorialSystem.IsDone(TutorialSystem.ID.QuestView)) {
			if (questNum == 1) {
				quest = new Quest(Type.EnemyKills, 1, 80);
			}
			
			if (questNum == 2 && PlayerGuild.JoinCount() == 1) {
				quest = new Quest(Type.JoinGuild, 1, 1);
			}
		}
		
		quests[questNum - 1] = quest;
	}
	
	/// <summary>
	/// Picks by weight over running totals, with invalid kinds adding zero. E.g. if only EnemyKills
	/// (10) and RoyalDragons (5) were valid, rolls 0-9 give EnemyKills and 10-14 give RoyalDragons.
	/// If no total exceeds the roll, EnemyKills is returned.
	/// </summary>
	static Type ChooseType()
	{
		int[] totals = new int[allInfo.Length];
		
		for (int i = 0; i < allInfo.Length; i++) {
			Info info = allInfo[i];
			
			bool valid = ValidType(info);
			totals[i] = (i > 0 ? totals[i - 1] : 0) + (valid ? info.weight : 0);
		}
		
		int roll = UnityEngine.Random.Range(0, totals[totals.Length - 1]);
		
		for (int i = 0; i < allInfo.Length; i++) {
			if (roll < totals[i]) {
				return allInfo[i].type;
			}
		}
		
		return allInfo[(int) Type.EnemyKills].type;
	}
	
	static bool ValidType(Info info)
	{
		// Rejects kinds whose scene is locked, mine kinds whose upgrades or research already
		// average high enough, and any kind a slot already holds.
		if (info.reqScene != null && GameManager.SceneLocked(info.reqScene)) {
			return false;
		}
		
		switch (info.type) {
			case Type.GatherWood:
				// Wood quests stop only once both upgrade averages reach 9; tools, storage and
				// research quests stop at 6.
				if (IdleMineController.AverageUpgrade(false) >= 9 &&
				IdleMineController.AverageUpgrade(true) >= 9) {
					return false;
				}
				break;
				
			case Type.UpgradeTools:
				if (IdleMineController.AverageUpgrade(false) >= 6) {
					return false;
				}
				break;
				
			case Type.UpgradeStorage:
				if (IdleMineController.AverageUpgrade(true) >= 6) {
					return false;
				}
				break;
				
			case Type.ResearchMine:
				if (IdleMineController.AverageResearch() >= 6) {
					return false;
				}
				break;
		}
		
		for (int num = 0; num < quests.Length; num++) {
			if (quests[num] != null && quests[num].type == info.type) {
				return false;
			}
		}
		
		return true;
	}
	
	public static bool DoneQuest()
	{
		for (int num = 0; num < quests.Length; num++) {
			Quest quest = quests[num];
			
			if (quest != null && quest.progress >= quest.goal) {
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Considers only the quest with the earliest pending progress, and returns its banner only
	/// after at least minAge seconds have passed since that progress. A completed quest's banner
	/// gets a green rich-text colour tag. Resetting progressTime marks the banner as shown, so each
	/// stretch of progress yields one banner; null means nothing is ready.
	/// </summary>
	public static string GetOldestBanner(float minAge)
	{
		Quest result = null;
		
		for (int num = 1; num <= MAX_QUESTS; num++) {
			Quest quest = quests[num - 1];
			
			if (quest == null || quest.progressTime <= 0) {
				continue;
			}
			
			if (result == null || quest.progressTime < result.progressTime) {
				result = quest;
			}
		}
		
		if (result != null && result.progressTime <= Time.time - minAge) {
			string banner = "Quest: " + result.GetBanner();
			
			if (result.progress >= result.goal) {
				banner = "<color=#66FF66>" + banner + "</color>";
			}
			
			result.progressTime = 0;
			
			return banner;
		}
		
		return null;
	}
};

// ---- Rate Me Controller -------------------------------------

public class RateMeController : MonoBehaviour
{
	const string RATE_ME_STATE = "RateMeState";
	const string RATE_ME_ASKED = "RateMeAsked";
	const int ASK_DELAY = 72000;
	
	/// <summary>
	/// Returns true at most once per ASK_DELAY seconds (20 hours), and only on English systems on
	/// the Google platform while no answer is stored. A missing or unparsable last-asked value
	/// counts as 0, so the first check passes. Returning true records the current time as the last
	/// ask.
	/// </summary>
	public static bool Check()
	{
		if (Application.systemLanguage != SystemLanguage.English) {
			return false;
		}
		
		SocialAPI.Platform platform = SocialAPI.CheckPlatform();
		
		if (platform != SocialAPI.Platform.Google) {
			return false;
		}
		
		int state = PlayerPrefs.GetInt(RATE_ME_STATE, 0);
		
		if (state != 0) {
			return false;
		}
		
		long timeLastAsked = 0;
		
		long.TryParse(PlayerPrefs.GetString(RATE_ME_ASKED, string.Empty), out timeLastAsked);
		
		long now = UnixTime.CurrentTimeSecs();
		
		if (now < timeLastAsked + ASK_DELAY) {
			return false;
		}
		
		PlayerPrefs.SetString(RATE_ME_ASKED, now.ToString());
		PlayerPrefs.Save();
		
		return true;
	}

	/// <summary>
	/// Button 1 opens the store listing and stores state 1; button 3 stores -1. Either nonzero
	/// state stops Check for good. Button 2 stores nothing, so the prompt can return after the
	/// delay. The prompt object is destroyed in every case.
	/// </summary>
	public void ButtonPressed(int num)
	{
		switch (num) {
			case 1:
				GameManager.ShowAppStore("com.belmerio.dragonarena");
				PlayerPrefs.SetInt(RATE_ME_STATE, 1);
				PlayerPrefs.Save();
				break;
			
			case 2:
				break;
			
			case 3:
				PlayerPrefs.SetInt(RATE_ME_STATE, -1);
				PlayerPrefs.Save();
				break;
		}
		
		Destroy(gameObject);
	}
}
