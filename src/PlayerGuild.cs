/*
 * Tracks the player's progress in a fixed table of 14 guild records, one of them selected as
 * current, plus a shared guild points counter. The static constructor builds one record per
 * GuildInfo id from 1 to 14, selects Nomad and computes stats. State is restored and written
 * through ResetState, LoadState and SaveState in a semicolon-separated text form. AddXp levels up
 * the current guild. UpdateStats recomputes nextXp and attributes for every guild, then pushes the
 * results to bags and shop.
 */
using UnityEngine;
using System;
using System.Text;
using LitJson;

public class PlayerGuild {

    public GuildInfo info;
    public static PlayerGuild current = null;
    /// <summary>
    /// Slot i holds the guild whose id is i + 1, which is the mapping GetGuild relies on.
    /// </summary>
    public static PlayerGuild[] allGuilds = new PlayerGuild[14];

    public static CodeStage.AntiCheat.ObscuredTypes.ObscuredLong guildPoints = 0;

    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt level;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredLong levelXp;
    /// <summary>
    /// Unlike the obscured fields, this is a plain derived value that UpdateStats and AddXp
    /// recompute and SaveState never writes.
    /// </summary>
    public long nextXp;

    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt rank;

    public PlayerAttribs guildAttribs;
    public PlayerAttribs attribs;

    static PlayerGuild() {
        for (int i = 0; i < allGuilds.Length; i++) {
            // Ids start at 1 because GetGuild treats id 0 as no guild.
            GuildInfo.Id id = (GuildInfo.Id)(i + 1);
            GuildInfo info = GuildInfo.GetInfo(id);
            allGuilds[i] = new PlayerGuild(info);
        }
        SetCurrent(GuildInfo.Id.Nomad);
        UpdateStats();
    }
    public PlayerGuild(GuildInfo info) {
        this.info = info;
        level = 0;
        levelXp = 0;
        nextXp = 0;
        rank = 0;
    }
    public static void ResetState() {
        SetCurrent(GuildInfo.Id.Nomad);
        guildPoints = 0;
        foreach (PlayerGuild guild in allGuilds) {
            // Nomad restarts at level 1 and rank 1. Every other guild drops to level 0, which the
            // counting and stat code treat as not joined.
            int n = (guild.info.id == GuildInfo.Id.Nomad) ? 1 : 0;
            guild.level = n;
            guild.levelXp = 0;
            guild.rank = n;
        }
        UpdateStats();
    }
    /// <summary>
    /// Expects "currentId,points;id,level,xp,rank;...". For example "3,120;3,2,40,1" selects guild
    /// 3, sets points to 120 and gives guild 3 level 2, xp 40 and rank 1. Any entry with an
    /// unparsable field or id 0 is skipped, and guilds not listed keep their existing values.
    /// </summary>
    public static void LoadState(string state) {
        string[] split = state.Split(';');
        string[] pair = split[0].Split(',');
        long n64;
        if (long.TryParse(pair[0], out n64)) {
            SetCurrent((GuildInfo.Id)n64);
        }
        if (long.TryParse(pair[1], out n64)) {
            guildPoints = n64;
        }
        for (int i = 1; i < split.Length; i++) {
            pair = split[i].Split(',');
            int guildId;
            if (!int.TryParse(pair[0], out guildId))
                continue;
            int level;
            if (!int.TryParse(pair[1], out level))
                continue;
            long levelXp;
            if (!long.TryParse(pair[2], out levelXp))
                continue;
            int rank;
            if (!int.TryParse(pair[3], out rank))
                continue;
            // These values are applied after SetCurrent, so a loaded level or rank overwrites the
            // minimum of 1 that SetCurrent set on the current guild.
            PlayerGuild guild = GetGuild((GuildInfo.Id)guildId);
            if (guild == null)
                continue;
            guild.level = level;
            guild.levelXp = levelXp;
            guild.rank = rank;
        }
        UpdateStats();
    }
    public static StringBuilder SaveState(StringBuilder builder) {
        builder.Append((int)current.info.id).Append(',').Append((long)guildPoints);
        for (int i = 0; i < allGuilds.Length; i++) {
            PlayerGuild guild = allGuilds[i];
            // Guilds at level 0 are not written, so loading the result leaves them as they already
            // are.
            if (guild.level == 0)
                continue;
            builder.Append(';');
            builder.Append((int)guild.info.id).Append(',').Append((int)guild.level).Append(',').Append((long)guild.levelXp).Append(',').Append((int)guild.rank);
        }
        return builder;
    }
    public static int TopLevel() {
        int top = 0;
        for (int i = 0; i < allGuilds.Length; i++) {
            if (top < allGuilds[i].level)
                top = allGuilds[i].level;
        }
        return top;
    }
    public static int TotalLevel() {
        int total = 0;
        for (int i = 0; i < allGuilds.Length; i++) {
            total += allGuilds[i].level;
        }
        return total;
    }
    public static void SetCurrent(GuildInfo.Id id) {
        current = GetGuild(id);
        // Selecting a guild joins it at level 1 and rank 1 at least.
        if (current.level < 1) current.level = 1;
        if (current.rank < 1) current.rank = 1;
    }
    public static PlayerGuild GetGuild(GuildInfo.Id id) {
        // Any nonzero id indexes the array directly as id minus 1.
        return id == 0 ? null : allGuilds[(int)id - 1];
    }
    public static void AddXp(long xp) {
        bool levelChanged = false;
        // This matches only an untouched starting Nomad, so the call happens before the first xp
        // lands.
        if (current.level == 1 && current.levelXp == 0 && current.info.id == GuildInfo.Id.Nomad)
            Analytics.LogRank();
        current.levelXp += xp;
        // Loops so one large gain can cross several levels. For example, levelXp 90 plus 30
        // against nextXp 100 gives one level and 20 carried over. A nextXp of 0 or less stops any
        // level gain.
        while (current.nextXp > 0 && current.levelXp >= current.nextXp) {
            levelChanged = true;
            current.level++;
            current.levelXp -= current.nextXp;
            current.nextXp = current.info.NextLevelXp(current.level);
        }
        if (levelChanged) {
            UpdateStats();
            QuestManager.UpdateQuests(QuestManager.Type.GainLevel);
            // Same sum as TotalLevel.
            int totalLevel = 0;
            for (int i = 0; i < allGuilds.Length; i++){
                totalLevel += allGuilds[i].level;
            }
            AchManager.SetTrophyValue(AchManager.TrophyType.Knowledge, totalLevel);
            CloudManager.ReportScores();
        }
    }
    public static void IncRank() {
        current.rank++;
    }
    public static int JoinCount() {
        int count = 0;
        for (int i = 0; i < allGuilds.Length; i++) {
            if (allGuilds[i].level > 0)
                count++;
        }
        return count;
    }
    public static void UpdateStats() {
        AbilityManager.UpdateAbilities();
        AbilityManager.SetManagedInfo(AbilityManager.POTION_IDX, GuildInfo.Id.None);
        // The fraction of the other joined guilds' attributes that each guild also receives.
        float attribBuff = 0.05f + AbilityInfo.CalcBuff(AbilityInfo.Buff.Attribs);
        PlayerAttribs totalAttribs = new PlayerAttribs();
        for (int i = 0; i < allGuilds.Length; i++) {
            PlayerGuild guild = allGuilds[i];
            GuildInfo guildInfo = guild.info;
            guild.nextXp = guildInfo.NextLevelXp(guild.level);
            guild.guildAttribs = new PlayerAttribs();
            // Own attributes are (incAttribs × max(level, 1) + baseAttribs) × RankMulti(rank).
            // Level 0 guilds are still computed this way but are kept out of the total.
            guild.guildAttribs.Add(guildInfo.incAttribs).Multiply(Mathf.Max(guild.level, 1)).Add(guildInfo.baseAttribs);
            guild.guildAttribs.Multiply(guildInfo.RankMulti(guild.rank));
            if (guild.level > 0)
                totalAttribs.Add(guild.guildAttribs);
        }
        // Each guild gets its own attributes plus attribBuff times the sum of the other joined
        // guilds. For example, a total of 100 with 40 of its own gives 40 + 0.05 × 60 = 43 when
        // CalcBuff adds nothing.
        for (int i = 0; i < allGuilds.Length; i++) {
            PlayerGuild guild = allGuilds[i];
            PlayerAttribs otherAttribs = new PlayerAttribs();
            otherAttribs.Add(totalAttribs);
            if (guild.level > 0)
                otherAttribs.Subtract(guild.guildAttribs);
            guild.attribs = new PlayerAttribs();
            guild.attribs.Add(otherAttribs).Multiply(attribBuff);
            guild.attribs.Add(guild.guildAttribs);
        }
        PlayerManager.bags.UpdateAllStats();
        ShopManager.UpdateAllStats();
    }
    public static bool IsProficient(Proficiency reqProf) {
        // True only when every flag in reqProf is set on the current guild.
        return (current.info.proficient & reqProf) == reqProf;
    }
    public static string GetProfSummary() {
        StringBuilder builder = new StringBuilder();
        // Hero gets a fixed list instead of one line per flag.
        if (current.info.id == GuildInfo.Id.Hero) {
            builder.Append("\n• All armor types");
            builder.Append("\n• All weapon types");
            builder.Append("\n• ").Append(GuildInfo.ProficiencyName(Proficiency.DualWield));
            builder.Append("\n• ").Append(GuildInfo.ProficiencyName(Proficiency.Shield));
            builder.Append("\n• ").Append(GuildInfo.ProficiencyName(Proficiency.Orb));
        } else {
            foreach (Proficiency value in Enum.GetValues(typeof(Proficiency))) {
                // A zero value would always pass the mask test, so it is skipped.
                if (value == 0)
                    continue;
                if ((current.info.proficient & value) == value)
                    builder.Append("\n• ").Append(GuildInfo.ProficiencyName(value));
            }
        }
        return builder.ToString();
    }
    public static string GetAttribSummary() {
        StringBuilder builder = new StringBuilder();
        // Reads attribs of the current guild as last computed by UpdateStats.
        builder.Append("\n• Strength: ").Append(current.attribs.strength);
        builder.Append("\n• Agility: ").Append(current.attribs.agility);
        builder.Append("\n• Intelligence: ").Append(current.attribs.intell);
        builder.Append("\n• Stamina: ").Append(current.attribs.stamina);
        return builder.ToString();
    }
}
