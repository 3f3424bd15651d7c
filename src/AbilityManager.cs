/*
 * Tracks five ability slots for the player's action bar, four guild abilities and a potion in the
 * last slot, and runs them each frame: cooldown and duration timers, highlight state, and the
 * queued or targeted selection started by a click. The slot array, the selection indices, the
 * combo counters and the buff and flag arrays are all static, so any instance and any caller share
 * the same state. A click enters through ClickedAction, which either starts an action at once,
 * queues it for the next attack via StartQueuedAction, or waits for a ground click in
 * StartTargetedAction. UpdateAbilities rebuilds the buff and flag arrays that GetPassiveBuff,
 * GetActiveBuff and GetFlag read. SetManagedInfo assigns abilities to slots, SetManagedReqs
 * decides whether each slot is usable, and SaveState and LoadState write and read slots 0 to 3 as
 * text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;


public class AbilityManager : MonoBehaviour
{
    /// <summary>
    /// Slot count; slots 0 to 3 hold guild abilities and slot POTION_IDX holds the potion, which
    /// ResetState, SaveState and AutoHuntSelect's main loop leave out.
    /// </summary>
    public const int MAX_MANAGED = 5;
    public const int POTION_IDX = 4;


    public GameObject summonEffect;
    public Sprite potionSprite;
    [HideInInspector]
    public Sprite[] abilitySprites;
    [HideInInspector]
    public Sprite[] royalSprites;


    /// <summary>
    /// Indexed by ability level 0 to 12; a value of zero or more is the guild level needed, a
    /// negative value is the guild rank needed, so level 6 needs rank 2 and level 7 needs guild
    /// level 45.
    /// </summary>
    public static int[] levelReq = new int[] { 0, 1, 5, 10, 15, 20, -2, 45, -3, 75, -4, 105, -5 };
    public static bool[] flags = null;
    public static float[] passiveBuffs = null;
    public static float[] activeBuffs = null;
    /// <summary>
    /// Filled by the static constructor, so every element exists and callers never meet a null
    /// slot.
    /// </summary>
    public static Managed[] managed = null;

    /// <summary>
    /// Slot waiting for the next attack, or -1 for none.
    /// </summary>
    static int queuedIdx = -1;
    /// <summary>
    /// Slot waiting for a ground click, or -1 for none; while it is set the cursor is the target
    /// cursor.
    /// </summary>
    static int targetedIdx = -1;
    /// <summary>
    /// Number of Block3 flag queries left before the running Block3 action is ended early.
    /// </summary>
    static int blockCount = 0;
    /// <summary>
    /// Follow-up hits left in a Combo5 chain, the time of the last hit and the slot that started
    /// it.
    /// </summary>
    static int comboCount = 0;
    static float comboTime = 0f;
    static int comboIdx = 0;


    static AbilityManager()
    {
        managed = new Managed[MAX_MANAGED];
        for (int m = 0; m < MAX_MANAGED; m++)
            managed[m] = new Managed();
    }


    void Update()
    {
        if (HudController.inst != null)
            UpdateManagedActions();
    }


    /// <summary>
    /// Called only while a HUD exists, since every slot it touches drives HUD images.
    /// </summary>
    void UpdateManagedActions()
    {
        PlayerController player = PlayerManager.current;

        // A slot that is empty, barred, or lacks an action image drops any queued or targeted
        // selection, so a stale index never outlives its ability.
        for (int m = 0; m < MAX_MANAGED; m++)
        {
            Managed managed = AbilityManager.managed[m];
            AbilityInfo ability = managed.info;

            //  If this action isn't managed or player doesn't qualify to use it...
            if (ability == null || managed.reqState == ReqState.NotGuild || managed.actionImage == null)
            {
                //  ... remove queued/targeted state
                if (m == queuedIdx)
                    queuedIdx = -1;
                if (m == targetedIdx)
                {
                    GameManager.SetCursor(GameManager.CursorType.Default);
                    targetedIdx = -1;
                }

                if (managed.actionImage != null)
                    managed.actionImage.SetHighlight(ActionImage.Highlight.None);
            }
            else
            {
                //  Reduce cooldown time for this action
                if (managed.coolRemaining > 0f)
                {
                    // Clamping at zero makes the exact zero test on the duration below reliable
                    // and keeps the fill fraction from going negative.
                    managed.coolRemaining = Mathf.Max(managed.coolRemaining - Time.deltaTime, 0f);
                    managed.actionImage.SetCoolFill(managed.coolRemaining / ability.CalcCooldown());
                }

                //  Reduce duration time for this action
                if (managed.durRemaining > 0f)
                {
                    managed.durRemaining = Mathf.Max(managed.durRemaining - Time.deltaTime, 0f);
                    managed.activeImage.SetCoolFill(managed.durRemaining / ability.duration);
                    // The action ends only on the tick that reaches zero, so EndAction runs once
                    // per duration.
                    if (managed.durRemaining == 0f)
                    {
                        managed.activeImage.gameObject.SetActive(false);
                        managed.info.EndAction(player);
                    }
                }

                //  Choose highlight state for this action
                bool queued = ( m == queuedIdx || m == targetedIdx );
                // Precedence is missing item, then lacking resource, then selected; a targeted
                // slot that falls to a lower state, such as running out of mana, has its targeting
                // cancelled just below.
                ActionImage.Highlight highlight = managed.reqState == ReqState.NotItem ? ActionImage.Highlight.NoItem
                        : !ability.CheckCost(false) ? ActionImage.Highlight.NeedRes
                        : queued ? ActionImage.Highlight.Selected
                        : ActionImage.Highlight.None;

                //  If previous targeted action got clobbered...
                if (m == targetedIdx && highlight != ActionImage.Highlight.Selected)
                {
                    GameManager.SetCursor(GameManager.CursorType.Default);
                    targetedIdx = -1;
                }

                if (managed.actionImage != null)
                    managed.actionImage.SetHighlight(highlight);
            }
        }
    }


    /********************************************************************/
    /*** Managed actions                                              ***/
    /********************************************************************/

    public class Managed
    {
        /// <summary>
        /// Per-slot record: which guild and level it holds, the looked-up ability, its two HUD
        /// images, the seconds left on cooldown and duration, and whether the player may use it.
        /// </summary>
        public GuildInfo.Id guildId;
        public int abilityLevel;
        public AbilityInfo info;
        public ActionImage actionImage;
        public ActionImage activeImage;
        public float coolRemaining;
        public float durRemaining;
        public ReqState reqState;
    }

    /// <summary>
    /// NotGuild covers any bar on guild, resource or level and hides the icon; NotItem keeps the
    /// icon but marks a missing weapon or shield.
    /// </summary>
    public enum ReqState
    {
        Okay,
        NotGuild,
        NotItem
    }


    /// <summary>
    /// Puts Nomad level 1 in slot 0 and empties slots 1 to 3; the potion slot keeps its contents.
    /// </summary>
    public static void ResetState()
    {
        SetManagedInfo(0, GuildInfo.Id.Nomad, 1);
        for (int m = 1; m < MAX_MANAGED - 1; m++)
            SetManagedInfo(m, GuildInfo.Id.None, 0);
    }


    /// <summary>
    /// The first section, before the first ';', is skipped, so section s fills slot s - 1; a
    /// section "3,2" puts guild 3 level 2 in that slot, and a section that fails to parse leaves
    /// its slot unchanged.
    /// </summary>
    public static void LoadState(string state)
    {
        string[] sections = state.Split(';');
        for (int s = 1; s < sections.Length && s < MAX_MANAGED; s++)
        {
            string[] pieces = sections[s].Split(',');
            int gid;
            if (!int.TryParse(pieces[0], out gid))
                continue;
            int lvl;
            if (!int.TryParse(pieces[1], out lvl))
                continue;
            SetManagedInfo(s - 1, (GuildInfo.Id)gid, lvl);
        }
    }


    /// <summary>
    /// Appends ";guild,level" for slots 0 to 3, the layout LoadState reads back.
    /// </summary>
    public static StringBuilder SaveState(StringBuilder builder)
    {
        for (int m = 0; m < MAX_MANAGED - 1; m++)
        {
            builder.Append(';');
            builder.Append((int)managed[m].guildId).Append(',').Append(managed[m].abilityLevel);
        }
        return builder;
    }


    /********************************************************************/
    /*** Queries                                                      ***/
    /********************************************************************/

    public static float GetPassiveBuff(AbilityInfo.Buff id)
    {
        // Both buff arrays stay null until UpdateAbilities first runs, and read as zero until
        // then.
        return passiveBuffs != null ? passiveBuffs[(int)id] : 0f;
    }

    public static float GetActiveBuff(AbilityInfo.Buff id)
    {
        return activeBuffs != null ? activeBuffs[(int)id] : 0f;
    }

    /// <summary>
    /// Each Block3 query counts down blockCount; when it reaches zero, any slot holding a Block3
    /// flag action gets a tiny duration left, so the next Update ends it through EndAction.
    /// </summary>
    public static bool GetFlag(AbilityInfo.Flag id)
    {
        if (id == AbilityInfo.Flag.Block3)
        {
            blockCount--;
            if (blockCount <= 0)
            {
                for (int m = 0; m < MAX_MANAGED; m++)
                {
                    Managed managed = AbilityManager.managed[m];
                    AbilityInfo ability = managed.info;
                    if (ability == null)
                        continue;
                    if (ability.action == AbilityInfo.Action.Flag && (AbilityInfo.Flag)ability.actionVal == AbilityInfo.Flag.Block3)
                        managed.durRemaining = 0.001f;
                }
            }
        }

        // The value returned on the counting call still reflects flags as they stand, since the
        // flag is cleared only when the action ends.
        return flags != null ? flags[(int)id] : false;
    }


    /********************************************************************/
    /*** Unlocking                                                    ***/
    /********************************************************************/

    public static bool HaveResource(AbilityInfo info)
    {
        // An ability with no cost always passes; an energy cost needs a guild using energy or
        // both, a mana cost one using mana or both, and any other cost type fails.
        if (info.costType == AbilityInfo.CostType.None)
            return true;

        GuildInfo.ResType resType = PlayerGuild.current.info.resType;

        if (info.costType == AbilityInfo.CostType.Energy)
        {
            if (resType == GuildInfo.ResType.Energy || resType == GuildInfo.ResType.Both)
                return true;
        }

        if (info.costType == AbilityInfo.CostType.Mana)
        {
            if (resType == GuildInfo.ResType.Mana || resType == GuildInfo.ResType.Both)
                return true;
        }

        return false;
    }

    public static bool HaveItem(AbilityInfo info)
    {
        if (info.reqItems == ItemGrp.Id.None)
            return true;

        // A shield requirement looks at the off hand; every other requirement looks at the main
        // hand.
        Item item = PlayerManager.bags.EquippedItem(info.reqItems == ItemGrp.Id.Shield ? EquipLocn.OFF_HAND : EquipLocn.MAIN_HAND);
        // reqItems acts as a mask of allowed groups: the equipped item passes only when every bit
        // of its group id lies inside that mask.
        if (item != null && (item.grp.id & info.reqItems) == item.grp.id)
            return true;
        
        return false;
    }

    /// <summary>
    /// A slot with no guild, such as the potion, always qualifies; otherwise levelReq decides
    /// between a level and a rank test.
    /// </summary>
    public static bool HaveLevel(GuildInfo.Id guildId, int level)
    {
        if (guildId == GuildInfo.Id.None)
            return true;

        PlayerGuild guild = PlayerGuild.GetGuild(guildId);
        int reqLevel = levelReq[level];
        return reqLevel >= 0 ? guild.level >= reqLevel : guild.rank >= -reqLevel;
    }

    public static void ReportUnlocked(bool rankChanged)
    {
        PlayerGuild guild = PlayerGuild.current;
        GuildInfo.Id guildId = guild.info.id;
        // A rank change is matched as a negative value, so reaching rank 3 finds levelReq entry -3
        // at level 8, while reaching guild level 10 finds entry 10 at level 3; only the first
        // match is reported.
        int thisLevel = rankChanged ? -guild.rank : guild.level;
        for (int lvl = 1; lvl < levelReq.Length; lvl++)
        {
            if (levelReq[lvl] == thisLevel)
            {
                AbilityInfo ability = AbilityInfo.GetInfo(guildId, lvl);
                StringBuilder builder = new StringBuilder();
                builder.Append("New ")
                       .Append(ability.type == AbilityInfo.Type.Passive ? "passive" : "active")
                       .Append(" ability unlocked:\n\n")
                       .Append(ability.label);
                GameManager.ShowMessage("New Ability", builder.ToString());
                return;
            }
        }
    }


    /********************************************************************/
    /*** Calculations                                                 ***/
    /********************************************************************/

    public static void UpdateAbilities()
    {
        // The arrays are allocated once and then zeroed on every call, so each call rebuilds buffs
        // and flags from scratch rather than adding to old totals.
        if (passiveBuffs == null)
            passiveBuffs = new float[(int)AbilityInfo.Buff.LAST];
        for (int b = 0; b < passiveBuffs.Length; b++)
            passiveBuffs[b] = 0f;

        if (activeBuffs == null)
            activeBuffs = new float[(int)AbilityInfo.Buff.LAST];
        for (int b = 0; b < activeBuffs.Length; b++)
            activeBuffs[b] = 0f;

        if (flags == null)
            flags = new bool[(int)AbilityInfo.Flag.LAST];
        for (int f = 0; f < flags.Length; f++)
            flags[f] = false;

        // Actions still running in this scene keep their buff or flag, which EndAction takes off.
        foreach (Managed run in managed)
        {
            if (run.info == null || run.durRemaining <= 0f || run.activeImage == null)
                continue;
            if (run.info.action == AbilityInfo.Action.Buff)
                ((AbilityInfo.BuffSet)run.info.actionVal).Add(activeBuffs);
            else if (run.info.action == AbilityInfo.Action.Flag)
                flags[(int)(AbilityInfo.Flag)run.info.actionVal] = true;
        }

        // Walks every guild from Nomad to Hero in enum order, so shared abilities of other guilds
        // count too.
        for (GuildInfo.Id gid = GuildInfo.Id.Nomad; gid <= GuildInfo.Id.Hero; gid++)
        {
            // Only even levels are checked here, and of those only Passive abilities with a Buff
            // action add to passiveBuffs.
            for (int lvl = 2; lvl <= 12; lvl += 2)
            {
                AbilityInfo ability = AbilityInfo.GetInfo(gid, lvl);
                if (ability == null)
                    continue;
                if (gid != PlayerGuild.current.info.id && !ability.shared)
                    continue;
                if (!HaveResource(ability) || !HaveLevel(gid, lvl))
                    continue;

                if (ability.type == AbilityInfo.Type.Passive)
                {
                    if (ability.action == AbilityInfo.Action.Buff)
                        ((AbilityInfo.BuffSet)ability.actionVal).Add(passiveBuffs);
                }
            }
        }
    }
    

    /********************************************************************/
    /*** Managed actions                                              ***/
    /********************************************************************/
  
    public static void SetManagedInfo(int actionIdx, GuildInfo.Id guildId, int abilityLevel = 1)
    {
        // Clears any filled slot where keeping it would be wrong: the target slot holding some
        // other ability, or another slot already holding the ability being assigned, so one
        // ability never sits in two slots; empty slots, including the potion, are never touched.
        for (int m = 0; m < MAX_MANAGED; m++)
        {
            Managed managed = AbilityManager.managed[m];
            if (managed.guildId == GuildInfo.Id.None)
                continue;
        
            bool same = managed.guildId == guildId && managed.abilityLevel == abilityLevel;
            if ((m == actionIdx) == same)
                continue;
        
            // The cooldown is saved as an absolute expiry on the shared ability info, so
            // reassigning it later resumes the wait: 8 seconds left at time 100 saves 108, and
            // reassigning at time 105 gives 3 seconds.
            managed.info.savedCoolExpire = managed.coolRemaining > 0f ? Time.time + managed.coolRemaining : 0f;
            if (queuedIdx == m)
                queuedIdx = -1;
            
            if (targetedIdx == m)
            {
                GameManager.SetCursor(GameManager.CursorType.Default);
                targetedIdx = -1;
            }
            
            if (managed.activeImage != null)
            {
                managed.activeImage.gameObject.SetActive(false);
                managed.info.EndAction(PlayerManager.current);
            }

            if (managed.actionImage != null)
                managed.actionImage.SetCoolFill(0f);

            // Removing a summon ability also removes the followers of that summon type.
            if (managed.info.action == AbilityInfo.Action.Summon)
            {
                AbilityInfo.SummonInfo stats = (AbilityInfo.SummonInfo)managed.info.actionVal;
                PlayerManager.DestroyFollowers(stats.type);
            }

            managed.guildId = GuildInfo.Id.None;
            managed.abilityLevel = 0;
            managed.info = null;
            managed.coolRemaining = 0f;
            managed.durRemaining = 0f;
        }
    
        Managed actMan = managed[actionIdx];
        // An unchanged slot, like the potion on each PlayerGuild.UpdateStats, keeps its timers.
        if (actMan.guildId == guildId && actMan.abilityLevel == abilityLevel)
            return;
        actMan.guildId = guildId;
        actMan.abilityLevel = abilityLevel;
        actMan.info = AbilityInfo.GetInfo(guildId, abilityLevel);
        actMan.coolRemaining = 0f;
        actMan.durRemaining = 0f;

        // Restores the cooldown saved when this ability last left a slot; an expiry already past
        // gives zero.
        if (actMan.info != null && actMan.info.savedCoolExpire > 0f)
            actMan.coolRemaining = Mathf.Max(actMan.info.savedCoolExpire - Time.time, 0f);
    }


    /// <summary>
    /// Recomputes every slot's usability from the current guild, resource type, levels and equipped
    /// items; empty slots are left Okay.
    /// </summary>
    public static void SetManagedReqs()
    {
        for (int m = 0; m < MAX_MANAGED; m++)
        {
            Managed managed = AbilityManager.managed[m];
            AbilityInfo ability = managed.info;
            
            managed.reqState = ReqState.Okay;
            if (ability == null)
                continue;

            // Another guild's ability is barred unless shared, and missing resource or level bars
            // it the same way.
            if (managed.guildId != PlayerGuild.current.info.id && !ability.shared)
                managed.reqState = ReqState.NotGuild;
            else if (!HaveResource(ability) || !HaveLevel(managed.guildId, managed.abilityLevel))
                managed.reqState = ReqState.NotGuild;
            else if (!HaveItem(ability))
                managed.reqState = ReqState.NotItem;
        }
    }


    /// <summary>
    /// Binds HUD images by slot index, so both arrays need at least MAX_MANAGED entries; selections
    /// and all timers are reset with the new bindings.
    /// </summary>
    public void SetManagedImages(ActionImage[] actionImages, ActionImage[] activeImages)
    {
        queuedIdx = -1;
        targetedIdx = -1;

        for (int m = 0; m < MAX_MANAGED; m++)
        {
            Managed managed = AbilityManager.managed[m];
            managed.actionImage = actionImages[m];
            managed.activeImage = activeImages[m];
            managed.coolRemaining = 0f;
            managed.durRemaining = 0f;
        }

        UpdateManagedImages();
    }


    /// <summary>
    /// Slots without an action image are skipped; the active image is used unchecked, so a slot
    /// with one image needs the other too.
    /// </summary>
    public void UpdateManagedImages()
    {
        SetManagedReqs();

        for (int m = 0; m < MAX_MANAGED; m++)
        {
            Managed managed = AbilityManager.managed[m];
            if (managed == null || managed.actionImage == null)
                continue;

            GuildInfo.Id guildId = managed.guildId;
            int abilityLevel = managed.abilityLevel;
            Sprite icon = managed.reqState == ReqState.NotGuild ? null : GetSprite(guildId, abilityLevel);
            managed.actionImage.SetIcon(icon);
            if (managed.reqState == ReqState.NotItem)
                managed.actionImage.SetHighlight(ActionImage.Highlight.NoItem);
            // The click handler receives the slot index m.
            managed.actionImage.SetListener(gameObject, "ClickedAction", m);

            managed.activeImage.SetIcon(icon);
            managed.activeImage.ShowDuration(true);
        }
    }

    /// <summary>
    /// Each guild has twelve icons in order, with guild ids starting at 1: guild 2 level 3 gives
    /// index 12 + 2 = 14; a level of zero or less gives no icon.
    /// </summary>
    public Sprite GetSprite(GuildInfo.Id guildId, int abilityLevel)
    {
        if (abilityLevel <= 0)
            return null;

        if (guildId == GuildInfo.Id.None)
            return potionSprite;

        int iconNum = ( (int)guildId - 1) * 12 + ( abilityLevel - 1 );
        return abilitySprites[iconNum];
    }

    public Sprite GetRoyalSprite(int drgNum)
    {
        if (drgNum <= 0)
            return null;

        // Wraps every sixteen numbers, so 17 shows the same icon as 1.
        int iconNum = ( drgNum - 1 ) % 16;
        return royalSprites[iconNum];
    }

    /// <summary>
    /// A second click on the queued or targeted slot cancels it; otherwise the slot must be filled,
    /// off cooldown, usable and affordable before anything starts.
    /// </summary>
    public void ClickedAction(int actionIdx)
    {
        GameManager.ts.Hide();

        if (actionIdx == queuedIdx)
        {
            queuedIdx = -1;
            return;
        }

        if (actionIdx == targetedIdx)
        {
            GameManager.SetCursor(GameManager.CursorType.Default);
            targetedIdx = -1;
            return;
        }

        Managed managed = AbilityManager.managed[actionIdx];
        AbilityInfo ability = managed.info;
        if (ability == null || managed.coolRemaining > 0f)
            return;
        if (managed.reqState != ReqState.Okay)
            return;

        if (!ability.CheckCost(false))
            return;
        // Queued abilities wait for the next attack; if the player does not take the queue, the
        // action starts now.
        if (ability.type == AbilityInfo.Type.Queued || ability.type == AbilityInfo.Type.QueuedMulti)
        {
            queuedIdx = actionIdx;
            if (!PlayerManager.current.QueueSpecial())
                StartQueuedAction();
        }
        else if (ability.type == AbilityInfo.Type.Targeted)
        {
            // Targeted attacks are refused up front when the player cannot attack; otherwise the
            // slot waits for StartTargetedAction.
            if (ability.action == AbilityInfo.Action.Attack && PlayerManager.current.CannotAttack(null))
                return;

            targetedIdx = actionIdx;
            GameManager.SetCursor(GameManager.CursorType.Target);
        }
        else
        {
            StartAction(actionIdx, Vector3.zero);
            // Block3 arms three flag queries, which GetFlag counts down.
            if (ability.action == AbilityInfo.Action.Flag && (AbilityInfo.Flag)ability.actionVal == AbilityInfo.Flag.Block3)
                blockCount = 3;
        }
    }


    public MissileManager.MissileType QueuedMissile()
    {
        if (queuedIdx < 0)
            return MissileManager.MissileType.None;

        AbilityInfo info = managed[queuedIdx].info;
        if (info.type != AbilityInfo.Type.Queued && info.type != AbilityInfo.Type.QueuedMulti)
            return MissileManager.MissileType.None;
        if (info.action != AbilityInfo.Action.Attack)
            return MissileManager.MissileType.None;

        // Slot 0 maps to attack number 3, i.e. attacks[2], so slots 0 to 3 use attacks 3 to 6.
        int attackNum = queuedIdx + 3;
        UnitStats.Attack attack = PlayerManager.GetStats().attacks[attackNum - 1];
        return attack.missile;
    }


    /// <summary>
    /// A pending Combo5 chain takes priority: each call within one second of the last hit fires the
    /// next hit directly on the ability, passing no cost check and setting no cooldown here, and a
    /// gap of one second or more drops the chain.
    /// </summary>
    public void StartQueuedAction()
    {
        //  Handle multi-hit actions
        if (comboCount > 0)
        {
            if (Time.time - comboTime >= 1f)
                comboCount = 0;

            if (comboCount > 0)
            {
                comboCount--;
                comboTime = Time.time;
                managed[comboIdx].info.StartAction(PlayerManager.current, comboIdx, Vector3.zero);
                return;
            }
        }

        //  Queue up the special action
        if (queuedIdx < 0)
            return;

        AbilityInfo info = managed[queuedIdx].info;
        if (info.type != AbilityInfo.Type.Queued && info.type != AbilityInfo.Type.QueuedMulti)
            return;
        // Failing the cost stops the player's attack and leaves the slot queued.
        if (!info.CheckCost(false))
        {
            PlayerManager.current.StopAttack();
            return;
        }

        StartAction(queuedIdx, Vector3.zero);

        //  Handle post-initial attack combo flag
        if (info.action == AbilityInfo.Action.Attack && ((AbilityInfo.AttackInfo)info.actionVal).effect == UnitStats.Effect.Combo5)
        {
            // The first hit starts the chain with four follow-ups, five hits in all.
            comboCount = 4;
            comboTime = Time.time;
            comboIdx = queuedIdx;
        }

        // QueuedMulti stays queued, so it fires again on each call until cancelled or
        // unaffordable.
        if (info.type != AbilityInfo.Type.QueuedMulti)
            queuedIdx = -1;
    }


    /// <summary>
    /// Returns false only when no targeted action is waiting; true means the click was used, even
    /// when the point was rejected and the action stays targeted.
    /// </summary>
    public bool StartTargetedAction(Vector3 targetPos)
    {
        if (targetedIdx < 0)
            return false;

        AbilityInfo info = managed[targetedIdx].info;
        if (info.type != AbilityInfo.Type.Targeted)
            return false;

        NavMeshHit hit;
        // The point must lie within 1 unit of the navigation mesh.
        if (!NavMesh.SamplePosition(targetPos, out hit, 1f, NavMesh.AllAreas))
            return true;

        // On Plain stages a point below height 2.5 is rejected.
        if (GameManager.stageType == GameManager.StageType.Plain)
        {
            if (hit.position.y < 2.5f)
                return true;
        }

        StartAction(targetedIdx, hit.position);
        targetedIdx = -1;
        GameManager.SetCursor(GameManager.CursorType.Default);
        return true;
    }


    public void CancelTargetedAction()
    {
        GameManager.SetCursor(GameManager.CursorType.Default);
        targetedIdx = -1;
    }
    

    void StartAction(int actionIdx, Vector3 targetPos)
    {
        Managed managed = AbilityManager.managed[actionIdx];
        AbilityInfo ability = managed.info;
        PlayerController player = PlayerManager.current;
        
        // This first cost check only tests; the ability's own start comes next.
        if (ability == null || !ability.CheckCost(false))
            return;

        if (managed.durRemaining > 0f)
            managed.info.EndAction(player);

        // A running duration of the same slot is ended before restarting; if the start then fails,
        // nothing below runs.
        if (!ability.StartAction(player, actionIdx, targetPos))
            return;

        // CheckCost with true runs only after a successful start; if it fails, no cooldown,
        // duration or quest update is applied.
        if (!ability.CheckCost(true))
            return;
        HudController.UpdateEnergy(player);
        HudController.UpdateMana(player);

        // A zero cooldown leaves the slot instantly reusable.
        if (ability.CalcCooldown() > 0f)
        {
            managed.coolRemaining = ability.CalcCooldown();
            managed.actionImage.SetCoolFill(1f);
        }
        
        if (ability.duration > 0)
        {
            managed.durRemaining = ability.duration;
            managed.activeImage.gameObject.SetActive(true);
            managed.activeImage.SetCoolFill(1f);
        }

        // Only potion use counts toward the potion quest.
        if (actionIdx == POTION_IDX)
            QuestManager.UpdateQuests(QuestManager.Type.UsePotion, 1);
    }
    

    /********************************************************************/
    /*** Automation                                                   ***/
    /********************************************************************/

    public void AutoHuntSelect(PlayerController player, bool queued)
    {
        // With no target, the distance is zero and non-queued actions are aimed at the player's
        // own position.
        UnitController targUnit = player.GetTarget();
        float targDist = ( targUnit != null ? ( targUnit.transform.position - player.transform.position ).magnitude : 0f );

        int idx = -1;
        int cost = 0;

        for (int m = 0; m < POTION_IDX; m++)
        {
            Managed managed = AbilityManager.managed[m];
            AbilityInfo ability = managed.info;

            // Candidates come from slots 0 to 3 only; a running duration, barred slot or
            // unaffordable cost excludes a slot.
            if (ability == null || managed.durRemaining > 0f || managed.reqState != ReqState.Okay || !ability.CheckCost(false))
                continue;
            // Cooldown excludes a slot only for non-queued picks.
            if (managed.coolRemaining > 0f && !queued)
                continue;
            if (ability.type == AbilityInfo.Type.Immediate && ability.action == AbilityInfo.Action.Attack && !player.InMeleeRange(targDist))
                continue;
            if ((ability.type == AbilityInfo.Type.Queued || ability.type == AbilityInfo.Type.QueuedMulti) != queued)
                continue;
            if (ability.action == AbilityInfo.Action.Summon)
            {
                AbilityInfo.SummonInfo stats = (AbilityInfo.SummonInfo)ability.actionVal;
                if (PlayerManager.HasFollowers(stats.type))
                    continue;
            }
            if (ability.action == AbilityInfo.Action.Heal && player.health >= 0.75f * player.stats.maxHealth)
                continue;

            // Energy cost is weighted five to one, so an energy cost of 10 (50) beats a mana cost
            // of 40; the highest weight wins and ties keep the lower slot.
            int thisCost = ability.costType == AbilityInfo.CostType.Energy ? ability.cost * 5 : ability.cost;
            if (idx < 0 || thisCost > cost)
            {
                idx = m;
                cost = thisCost;
            }
        }

        if (idx >= 0)
        {
            if (queued)
            {
                queuedIdx = idx;
                if (!PlayerManager.current.QueueSpecial())
                    StartQueuedAction();
            }
            else
                StartAction(idx, (targUnit != null ? targUnit.transform.position : player.transform.position));
        }

        // Potion use is checked only on queued calls, below half health and with its cooldown at
        // exactly zero.
        if (queued && player.health < player.stats.maxHealth / 2)
        {
            Managed potion = AbilityManager.managed[POTION_IDX];
            if (potion.coolRemaining == 0f)
                StartAction(POTION_IDX, player.transform.position);
        }
    }
}
