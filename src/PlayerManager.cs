/*
 * Keeps the player's currencies, timers and bag contents in static fields and converts them to and
 * from a comma- and semicolon-separated text form through SaveState and LoadState. Builds the
 * player's UnitStats from the equipped hand items and the first four managed abilities, caches it
 * for GetStats, and pushes it onto both player controllers. Spawns players and followers;
 * followers sit under one shared "_Followers" object that the lookup, hit and cleanup methods
 * scan. Buy, sell, trash, tome and move actions change bags and currencies, then save and play a
 * sound, and moves touching bag 0 also refresh equipment visuals.
 */
using System.Text;
using UnityEngine;
using UnityEngine.AI;
using CodeStage.AntiCheat.ObscuredTypes;

// Various statics for handling items and triggering item-related events:
// Parent object of player objects.
//
public class PlayerManager : MonoBehaviour
{
    // A shared instance of the player controller.
    public static PlayerController current = null;
    /// <summary>
    /// Second player controller; InitStats and MoveItem update it the same way as current, and
    /// SpawnAnotherPlayer overwrites it on every call.
    /// </summary>
    public static PlayerController another = null;

    public const float DOUBLE_REWARD_EXPIRE = 1800.0f;

    /// <summary>
    /// Obscured types from the anti-cheat library keep their values encoded in memory, so the code
    /// casts them to long or int before formatting or subtracting.
    /// </summary>
    public static ObscuredLong coins = 0;
    public static ObscuredLong gems = 0;
    /// <summary>
    /// Four shard counts, saved together as one colon-separated field inside the comma list.
    /// </summary>
    public static ObscuredInt[] shards = new ObscuredInt[4];
    public static ObscuredInt keys = 0;
    public static ObscuredInt tickets = 0;
    public static ObscuredLong dust = 0;

    /// <summary>
    /// These times are saved and loaded as plain longs; nothing in this class interprets them.
    /// </summary>
    public static long labyrinthTime = 0;
    public static long royalDragonsTime = 0;
    public static long doubleRewardTime = 0;
    public static long questAdTime = 0;
    public static long shopAdTime = 0;

    public static int purSpecLevel = 0;
    public static int purSpecExpire = 0;

    // Storage for bags.
    public static PlayerBags bags = new PlayerBags();
    /// <summary>
    /// Count of item bags, clamped to 1..MAX_ITEM_BAG on load; LoadState's rune scan and BuyItem
    /// use it as the highest bag index.
    /// </summary>
    public static int numBags = 1;

    public static int viewBag = 1;
    /// <summary>
    /// Created lazily by SpawnFollower; while it is null the scanning methods act as if there are
    /// no followers.
    /// </summary>
    public static GameObject followerFolder = null;

    /// <summary>
    /// Instantiated by both SpawnPlayer and SpawnAnotherPlayer.
    /// </summary>
    public PlayerController playerPrefab;
    public Transform followerMiniMap;
    public Sprite[] guildSprites;
    [HideInInspector]
    public AnimationClip[] animClips;

    // Storage for stats.
    private static UnitStats stats = null;
    /// <summary>
    /// Attack lists for followers, chosen by unit type in SpawnFollower: one entry, two entries, or
    /// three with a fireball third; the same arrays are passed to every follower's UnitStats.
    /// </summary>
    private static object[] followerOneAtk = { MissileManager.MissileType.None };
    private static object[] followerTwoAtk = { MissileManager.MissileType.None, MissileManager.MissileType.None };
    private static object[] followerMultiFireAtk = { MissileManager.MissileType.None, MissileManager.MissileType.None, MissileManager.MissileType.FireBall };

    // Area of nav mesh where enemies can spawn.
    private int playerAreaMask = -1;

    /// <summary>
    /// Runs once when the component starts; the mask it adjusts is the one NearPlayer passes to
    /// NavMesh.Raycast and NavMesh.SamplePosition.
    /// </summary>
    void Start()
    {
        // Don't let player's target positions in places where enemies can be.
        // Doesn't always work in those places, but at least visibly reduces pathing onto them.
        playerAreaMask &= ~NavMesh.GetAreaFromName("EnemyOnly");
    }

    // Forget everything.
    public static void ResetState()
    {
        coins = 0L;
        gems = 0L;
        for (int ii = 0; ii < shards.Length; ii++)
            shards[ii] = 0;
        numBags = 1;
        keys = 0;
        tickets = 0;
        dust = 0L;
        labyrinthTime = 0L;
        royalDragonsTime = 0L;
        doubleRewardTime = 0L;
        questAdTime = 0L;
        shopAdTime = 0L;
        purSpecLevel = 0;
        purSpecExpire = 0;
        // Empties every slot of every bag, including bag 0, which MoveItem indexes by equipment
        // location.
        PlayerBags bb = bags;
        for (int ii = 0; ii < PlayerBags.MAX_BAGS; ii++)
        {
            for (int jj = 0; jj < PlayerBags.BAG_SIZE; jj++)
                bb.RemoveItem(ii, jj);
        }
        // Starter gear goes into bag 0, the same bag MoveItem treats as the equipped slots.
        bb.AddItem(0, new Item(ItemType.Id.Polearm, 1, 1, 0, 0));
        bb.AddItem(0, new Item(ItemType.Id.Leather1Head, 1, 1, 0, 0));
        bb.AddItem(0, new Item(ItemType.Id.Leather1Torso, 1, 1, 0, 0));
        bb.AddItem(0, new Item(ItemType.Id.Leather1Gloves, 1, 1, 0, 0));
        bb.AddItem(0, new Item(ItemType.Id.Leather1Legs, 1, 1, 0, 0));
        bb.AddItem(0, new Item(ItemType.Id.Leather1Feet, 1, 1, 0, 0));
    }

    // Restore items etc.
    public static void LoadState(string state)
    {
        // Part 0 holds the scalar fields in the order SaveState writes them; parts 1 and on hold
        // one bag each. A field that is missing or does not parse keeps its previous value, so
        // "100,5,3" sets coins 100, gems 5 and numBags 3 and leaves everything else as it was.
        string[] parts = state.Split(';');
        string[] words = parts[0].Split(',');
        long val;
        // First part: everything but items.
        if (words.Length > 0 && long.TryParse(words[0], out val)) coins = val;
        if (words.Length > 1 && long.TryParse(words[1], out val)) gems = val;
        // The long is cast to int before clamping, so a stored 0 becomes 1.
        if (words.Length > 2 && long.TryParse(words[2], out val)) numBags = Mathf.Clamp((int)val, 1, PlayerBags.MAX_ITEM_BAG);
        if (words.Length > 3 && long.TryParse(words[3], out val)) dust = val;
        if (words.Length > 4)
        {
            // Shards are colon-separated within field 4; "1:2:3" sets the first three and leaves
            // the fourth alone, and any extra values are ignored.
            string[] bits = words[4].Split(':');
            int bit;
            for (int ii = 0; ii < shards.Length && ii < bits.Length; ii++)
            {
                if (int.TryParse(bits[ii], out bit)) shards[ii] = bit;
            }
        }
        if (words.Length > 5 && long.TryParse(words[5], out val)) keys = (int)val;
        if (words.Length > 6 && long.TryParse(words[6], out val)) tickets = (int)val;
        if (words.Length > 7 && long.TryParse(words[7], out val)) labyrinthTime = val;
        if (words.Length > 8 && long.TryParse(words[8], out val)) royalDragonsTime = val;
        if (words.Length > 9 && long.TryParse(words[9], out val)) doubleRewardTime = val;
        if (words.Length > 10 && long.TryParse(words[10], out val)) questAdTime = val;
        if (words.Length > 11 && long.TryParse(words[11], out val)) shopAdTime = val;
        if (words.Length > 12 && long.TryParse(words[12], out val)) purSpecLevel = (int)val;
        if (words.Length > 13 && long.TryParse(words[13], out val)) purSpecExpire = (int)val;
        // Remaining parts: items (different bags separated with ';').
        PlayerBags bb = bags;
        Item[,] items = bb.items;
        // Part ii+1 fills bag ii; only as many bags as there are parts are touched.
        for (int ii = 0; ii < PlayerBags.MAX_BAGS && (ii + 1) < parts.Length; ii++)
        {
            words = parts[ii + 1].Split(',');
            for (int jj = 0; jj < words.Length; jj++)
            {
                Item item = null;
                // Strings shorter than five characters, including the empty strings SaveState
                // writes for empty slots, become empty slots; slots past the last word keep
                // whatever they held.
                if (words[jj].Length >= 5)
                    item = new Item(words[jj]);
                items[ii, jj] = item;
            }
        }
        // Migrate main bags runes to rune cabinet (in case a potential bug caused this).
        for (int bag = 1; bag <= numBags; bag++)
        {
            for (int jj = 0; jj < PlayerBags.BAG_SIZE; jj++)
            {
                Item item = items[bag, jj];
                if (item != null && item.IsRune())
                    bb.MoveItem(bag, jj, PlayerBags.RUNE_BAG, -1);
            }
        }
        // Runs after all bag contents are replaced so derived stats match the loaded items.
        bb.UpdateAllStats();
    }

    // All the state we need to persist.
    public static StringBuilder SaveState(StringBuilder builder)
    {
        // Writes fields 0 to 13 in exactly the order LoadState reads them. The trailing comma adds
        // an empty field 14, which LoadState never reads. Shards 1,0,2,0 come out as "1:0:2:0".
        builder.Append((long)coins).Append(',').Append((long)gems).Append(',').Append(numBags).Append(',');
        builder.Append((long)dust).Append(',');
        for (int ii = 0; ii < shards.Length; ii++)
        {
            if (ii > 0) builder.Append(':');
            builder.Append((int)shards[ii]);
        }
        builder.Append(',').Append((int)keys).Append(',').Append((int)tickets).Append(',').Append(labyrinthTime);
        builder.Append(',').Append(royalDragonsTime).Append(',').Append(doubleRewardTime).Append(',').Append(questAdTime);
        builder.Append(',').Append(shopAdTime).Append(',').Append(purSpecLevel).Append(',').Append(purSpecExpire).Append(',');
        Item[,] items = bags.items;
        // Every one of MAX_BAGS bags is written, even past numBags, each prefixed by ';' with
        // BAG_SIZE comma-separated slots and nothing written for an empty slot.
        for (int ii = 0; ii < PlayerBags.MAX_BAGS; ii++)
        {
            builder.Append(';');
            for (int jj = 0; jj < PlayerBags.BAG_SIZE; jj++)
            {
                Item item = items[ii, jj];
                if (jj > 0) builder.Append(',');
                if (item != null) item.SaveState(builder);
            }
        }
        return builder;
    }

    // Using the equipped state, update our stats to reflect current abilities.
    public static void InitStats()
    {
        // Abilities are refreshed first because the loop below reads AbilityManager.managed.
        // Attack 0 is the main hand, 1 the off hand, and 2 to 5 start as copies of the main hand's
        // missile; ability slot ii overrides attack ii+2. PlayerGuild.current must be set.
        AbilityManager.UpdateAbilities();
        object[] attackInfo = new object[6];
        PlayerBags bb = bags;
        Item mainHand = bb.EquippedItem(EquipLocn.MAIN_HAND);
        Item offHand = bb.EquippedItem(EquipLocn.OFF_HAND);
        attackInfo[0] = MissileManager.WeaponMissile(mainHand);
        attackInfo[1] = MissileManager.WeaponMissile(offHand);
        for (int ii = 2; ii < attackInfo.Length; ii++)
            attackInfo[ii] = attackInfo[0];
        stats = new UnitStats(UnitStats.Build.Player, UnitType.Player, (int)PlayerGuild.current.level, attackInfo);
        // Add info for custom attack entries (if any).
        for (int ii = 0; ii < 4; ii++)
        {
            AbilityInfo info = AbilityManager.managed[ii].info;
            if (info == null || info.action != AbilityInfo.Action.Attack)
                continue;
            AbilityInfo.AttackInfo atki = (AbilityInfo.AttackInfo)info.actionVal;
            UnitStats.Attack atk = stats.attacks[ii + 2];
            atk.magic = atki.magic;
            // An ability without its own missile inherits the main-hand missile.
            atk.missile = (atki.missile != MissileManager.MissileType.None) ? atki.missile : stats.attacks[0].missile;
            atk.effect = atki.effect;
            atk.aoe = atki.aoe;
            if (atki.magic)
            {
                // Magic attacks get a fixed SpellPower value, so min and max are equal.
                atk.minDamage = SpellPower(atki.damageFactor);
                atk.maxDamage = atk.minDamage;
            }
            else
            {
                // Physical attacks scale main-hand damage and round up: min 10, max 14 and factor
                // 1.5 give 15 and 21.
                atk.minDamage = (long)Mathf.Ceil(stats.attacks[0].minDamage * atki.damageFactor);
                atk.maxDamage = (long)Mathf.Ceil(stats.attacks[0].maxDamage * atki.damageFactor);
            }
            atk.atksPerSec = stats.attacks[0].atksPerSec * atki.speedFactor;
            if (atk.missile != MissileManager.MissileType.None)
                atk.triggerSound = MissileManager.ShotSound(atk.missile);
            else
                atk.triggerSound = SoundManager.Sound.PlayerMelee;
        }
        // Every call resets both controllers to full health, so GetCombatSummary, which calls
        // InitStats, also refills health.
        if (current != null)
        {
            current.stats = stats;
            current.health = stats.maxHealth;
        }
        if (another != null)
        {
            another.stats = stats;
            another.health = stats.maxHealth;
        }
    }

    // Get our current stats for attacking, etc.
    public static UnitStats GetStats()
    {
        // Builds stats on first use only; later calls return the cached object until InitStats
        // runs again.
        if (stats == null)
            InitStats();
        return stats;
    }

    // Create a player object.
    public PlayerController SpawnPlayer(Vector3 pos, Quaternion rot)
    {
        // Only one player active at a time.
        if (current == null)
        {
            // When a player already exists, nothing is instantiated and the existing controller is
            // returned without being moved.
            current = Instantiate(playerPrefab, pos, rot);
            InitStats();
        }
        return current;
    }

    public PlayerController SpawnAnotherPlayer(Vector3 pos, Quaternion rot)
    {
        // Replaces any previous second player reference on each call.
        another = Instantiate(playerPrefab, pos, rot);
        InitStats();
        return another;
    }

    // Find the closest controller to a position, including the player and followers.
    public static UnitController ClosestFriendly(Vector3 pos)
    {
        // With no follower folder the result is current, which may itself be null.
        if (followerFolder == null)
            return current; // must be.
        // Default.
        UnitController closest = current;
        // Distances are compared squared. When current is null, closest is null and the distance
        // check is skipped, so the first living follower is taken.
        float closeDist = (closest != null) ? (closest.transform.position - pos).sqrMagnitude : 0;
        // Loop in case some of our followers aren't valid.
        foreach (Transform child in followerFolder.transform)
        {
            float curDist = (child.position - pos).sqrMagnitude;
            // The cheap distance test comes before GetComponent; followers with no UnitController
            // or with zero health are skipped.
            if (closest != null && curDist >= closeDist)
                continue;
            UnitController ctrl = child.GetComponent<UnitController>();
            if (ctrl == null || ctrl.health <= 0)
                continue;
            closest = ctrl;
            closeDist = curDist;
        }
        return closest;
    }

    // Hit any close player or followers, for enemy AOE area effects.
    public static void HitCloseFriendlies(UnitController attacker, UnitStats.Attack attackInfo, Vector3 centerPos, float radius)
    {
        // Comparing squared distances avoids a square root; a unit exactly at radius is hit. The
        // player is hit only while alive.
        float rad2 = radius * radius;
        if (current != null && current.health > 0)
        {
            if ((current.transform.position - centerPos).sqrMagnitude <= rad2)
                current.TakeHit(attacker, attackInfo);
        }
        // Hit any visible followers as well.
        // (Don't think it's necessary to bother with another player.)
        if (followerFolder == null)
            return;
        foreach (Transform child in followerFolder.transform)
        {
            // Followers outside the radius, without a UnitController, or already dead are not hit.
            if ((child.position - centerPos).sqrMagnitude > rad2)
                continue;
            UnitController ctrl = child.GetComponent<UnitController>();
            if (ctrl != null && ctrl.health > 0)
                ctrl.TakeHit(attacker, attackInfo);
        }
    }

    // Get a random position near the player.
    public Vector3 NearPlayer(float minDist, float maxDist)
    {
        // Requires current to be set. The distance is random within the range, or just minDist if
        // the range is empty or reversed.
        float dist = (maxDist > minDist) ? Random.Range(minDist, maxDist) : minDist;
        Vector3 pos = current.transform.position;
        float maxRayLen = 0.0f;
        // See if we can reach any close position.
        int angle = Random.Range(0, 360);
        NavMeshHit hit;
        // Tries five directions from a random start, stepping 144 degrees: starting at 0 gives 0,
        // 144, 288, 72, 216, five evenly spaced directions. The first unobstructed ray wins;
        // otherwise the hit point that reached farthest is kept.
        for (int ii = 0; ii < 5; ii++)
        {
            Vector3 dir = Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward;
            Vector3 next = current.transform.position + dist * dir;
            angle = (angle + 144) % 360;
            if (!NavMesh.Raycast(current.transform.position, next, out hit, playerAreaMask))
            {
                pos = next;
                break;
            }
            else if (hit.distance > maxRayLen)
            {
                pos = hit.position;
                maxRayLen = hit.distance;
            }
        }
        // Snaps the result onto the nav mesh within 2 units; if nothing is found, pos is returned
        // unchanged, which may be the player's own position when every ray was blocked at once.
        if (NavMesh.SamplePosition(pos, out hit, 2.0f, playerAreaMask))
            pos = hit.position;
        return pos;
    }

    // Check if we have any followers of the given type type (none for UnitType.Unknown).
    public static bool HasFollowers(UnitType type)
    {
        // Matches by name prefix, as follower prefabs are loaded by the type name;
        // UnitType.Unknown matches any child.
        if (followerFolder == null)
            return false;
        string name = type.ToString();
        foreach (Transform child in followerFolder.transform)
        {
            if (type == UnitType.Unknown || child.name.StartsWith(name))
                return true;
        }
        return false;
    }

    // Clear followers of the given type or all.
    public static void DestroyFollowers(UnitType type)
    {
        if (followerFolder == null)
            return;
        string name = type.ToString();
        // Unity defers Destroy until the end of the frame, so removing children while iterating is
        // tolerated, though HasFollowers still sees them during the same frame.
        foreach (Transform child in followerFolder.transform)
        {
            if (type == UnitType.Unknown || child.name.StartsWith(name))
                GameObject.Destroy(child.gameObject);
        }
    }

    // Try to create a follower of the given type.
    public static FollowerController SpawnFollower(UnitType type, int level, Vector3 pos)
    {
        // The attack list length follows the unit type; types not listed get a single attack.
        object[] attackInfo = followerOneAtk;
        if (type == UnitType.SummonPhoenix || type == UnitType.SummonGriffon || type == UnitType.SummonUndead)
            attackInfo = followerTwoAtk;
        else if (type == UnitType.SummonDragonling)
            attackInfo = followerMultiFireAtk;
        UnitStats stats = new UnitStats(UnitStats.Build.Follower, type, level, attackInfo);
        // Ensure we have a root object.
        if (followerFolder == null)
        {
            // The folder is created before the prefab load, so it exists even when the load fails.
            followerFolder = new GameObject("_Followers");
            followerFolder.transform.localPosition = Vector3.zero;
        }
        // Returns null when no prefab of that type name exists under Resources/Followers.
        FollowerController prefab = Resources.Load("Followers/" + type.ToString(), typeof(FollowerController)) as FollowerController;
        if (prefab == null)
            return null;
        FollowerController follower = Instantiate(prefab, pos, Quaternion.identity);
        follower.transform.SetParent(followerFolder.transform);
        if (current != null)
            follower.LookTowards(current.transform.position);
        // Stats are built per follower at the given level and assigned after instantiation.
        follower.stats = stats;
        return follower;
    }

    // Calculate the current damage for spells, including percent buffs.
    public static long SpellPower(float magicFactor)
    {
        // Intellect times the factor, scaled by one plus the spell power buff and rounded up:
        // factor 2, intellect 50 and buff 0.2 give 120.
        float dam = magicFactor * PlayerGuild.current.attribs.intell;
        dam *= 1.0f + AbilityInfo.CalcBuff(AbilityInfo.Buff.SpellPower);
        return (long)Mathf.Ceil(dam);
    }

    // Try to purchase an item with coins or gems (price includes any buff percents).
    public static bool BuyItem(Item item, bool withGems, bool checkOnly)
    {
        // Clone item so purchase can be cancelled (restore original state after state change).
        item = new Item(item.typeId, item.tier, item.stars, item.pluses, item.runeAttrs);
        // The clone is what gets added, so the caller's item object is never placed in a bag.
        if (withGems)
        {
            long price = item.gemPrice;
            // With checkOnly, the method reports affordability and returns before adding anything
            // or charging.
            if (price > gems)
                return false;
            if (checkOnly)
                return true;
            // AddItem is called with 1 and numBags; if it fails, nothing is charged.
            if (!bags.AddItem(1, numBags, item))
                return false;
            gems = (long)gems - price;
        }
        else // costs coins
        {
            // Buying multiplies by (1 - discount buff), the price the shop shows.
            float priceBuff = 1.0f - AbilityInfo.CalcBuff(AbilityInfo.Buff.ItemDiscount);
            // A discount buff of 0.1 makes the multiplier 0.9.
            long price = item.GetPrice(priceBuff, Item.PriceType.Buy);
            if (price > coins)
                return false;
            if (checkOnly)
                return true;
            if (!bags.AddItem(1, numBags, item))
                return false;
            coins = (long)coins - price;
        }
        // A purchase saves immediately instead of scheduling a later save.
        GameManager.SaveNow();
        GameManager.sm.PlaySound(SoundManager.Sound.Coins);
        return true;
    }

    // Try to sell an item (price includes any buff percents).
    public static bool SellItem(int bag, int idx)
    {
        // The item leaves the bag before pricing; an empty slot returns false with no change.
        Item item = bags.RemoveItem(bag, idx);
        if (item == null)
            return false;
        bool rune = item.IsRune();
        // Runes pay out dust and other items pay coins, both computed with the same discount
        // multiplier used for buying.
        float priceBuff = 1.0f - AbilityInfo.CalcBuff(AbilityInfo.Buff.ItemDiscount);
        if (rune)
            dust += item.GetPrice(priceBuff, Item.PriceType.Sell);
        else
            coins += item.GetPrice(priceBuff, Item.PriceType.Sell);
        AchManager.AddTrophyGain(AchManager.TrophyType.Merchant, 1L);
        // Schedules a save with a shorter argument than trashing or moving uses.
        GameManager.SaveSoon(30.0f);
        GameManager.sm.PlaySound(rune ? SoundManager.Sound.Dust : SoundManager.Sound.Coins);
        return true;
    }

    // Try to trash (destroy) an item.
    public static bool TrashItem(int bag, int idx)
    {
        Item item = bags.RemoveItem(bag, idx);
        if (item == null)
            return false;
        GameManager.SaveSoon(60.0f);
        GameManager.sm.PlaySound(SoundManager.Sound.TrashItem);
        return true;
    }

    // Try to "consume" a tome for xp (prices unaffected).
    public static bool UseTome(int bag, int idx)
    {
        // The tome is removed before the xp is granted, and the item's type is not checked here.
        Item item = bags.RemoveItem(bag, idx);
        if (item == null)
            return false;
        // Save previous state for display.
        int prevLevel = (int)PlayerGuild.current.level;
        // Level and xp are captured before AddXp so the popup can show the change.
        long prevXp = (long)PlayerGuild.current.levelXp;
        long xpGain = item.GetTomeXp();
        PlayerGuild.AddXp(xpGain);
        GameManager.SaveNow();
        GameManager.ShowXpGain("Use Tome", "Used " + item.GetFullName(false), prevLevel, prevXp, xpGain);
        return true;
    }

    // Try to move an item within or between bags, swapping as needed (locations within).
    public static bool MoveItem(int fromBag, int fromIdx, int toBag, int toIdx)
    {
        // Bag 0 holds equipped items, indexed by EquipLocn values.
        if (toBag == 0)
        {
            Item item = bags.BagItem(fromBag, fromIdx);
            if (item == null)
                return false;
            // Pick location if none specified.
            if (toIdx <= 0)
                toIdx = (int)PickEquipLocn(item);
            // Check whether to-location is valid for item.
            if (toIdx <= 0 || !item.type.ValidLocn((EquipLocn)toIdx))
                return false;
            // Moving to "hand" slot, check for two-handing (need to swap both ways).
            if (toIdx == (int)EquipLocn.MAIN_HAND || toIdx == (int)EquipLocn.OFF_HAND)
            {
                // If either the incoming item or the one in the other hand is two-handed, the
                // other hand's item goes back to fromBag first, with target index -1, and that
                // hand's visual is refreshed.
                int alt = (toIdx == (int)EquipLocn.MAIN_HAND) ? (int)EquipLocn.OFF_HAND : (int)EquipLocn.MAIN_HAND;
                Item oldItem = bags.BagItem(toBag, alt);
                if (item != null && oldItem != null)
                {
                    if (item.twoHanded || oldItem.twoHanded)
                    {
                        if (!bags.MoveItem(toBag, alt, fromBag, -1))
                            return false;
                        // Set equipped visual to match item (have HandVisual take care of two-handing).
                        EquipLocn locn = (EquipLocn)alt;
                        if (current != null)
                            current.umaMaker.EquipItem(locn, bags.EquippedItem(locn));
                        if (another != null)
                            another.umaMaker.EquipItem(locn, bags.EquippedItem(locn));
                    }
                }
            }
        }
        // The main move happens only after any two-handed conflict is cleared; a failed move
        // returns false after that clearing has already been done.
        if (!bags.MoveItem(fromBag, fromIdx, toBag, toIdx))
            return false;
        // Visuals are refreshed for whichever side of the move was an equipment slot, on both
        // player controllers.
        if (fromBag == 0)
        {
            EquipLocn fromLocn = (EquipLocn)fromIdx;
            if (current != null)
                current.umaMaker.EquipItem(fromLocn, bags.EquippedItem(fromLocn));
            if (another != null)
                another.umaMaker.EquipItem(fromLocn, bags.EquippedItem(fromLocn));
        }
        if (toBag == 0)
        {
            EquipLocn toLocn = (EquipLocn)toIdx;
            if (current != null)
                current.umaMaker.EquipItem(toLocn, bags.EquippedItem(toLocn));
            if (another != null)
                another.umaMaker.EquipItem(toLocn, bags.EquippedItem(toLocn));
        }
        // Schedules a save and plays the move sound after the move succeeds.
        GameManager.SaveSoon(60.0f);
        GameManager.sm.PlaySound(SoundManager.Sound.MoveItem);
        return true;
    }

    // Pick the actual equipped slot to store an item in.
    public static EquipLocn PickEquipLocn(Item item)
    {
        if (item.type.locns == EquipLocn.NONE)
            return EquipLocn.NONE;
        // An either-hand item goes to the off hand only when the main hand holds a one-handed
        // item, the off hand is empty and the player is proficient in dual wield; otherwise it
        // goes to the main hand.
        if (item.type.locns == EquipLocn.EITHER_HAND)
        {
            Item orgMainHand = bags.EquippedItem(EquipLocn.MAIN_HAND);
            Item orgOffHand = bags.EquippedItem(EquipLocn.OFF_HAND);
            // Don't put in off-hand if that would un-two-hand anything.
            if (orgMainHand != null && !orgMainHand.twoHanded && orgOffHand == null
                && PlayerGuild.IsProficient(Proficiency.DualWield))
            {
                return EquipLocn.OFF_HAND;
            }
            return EquipLocn.MAIN_HAND;
        }
        // Two-handed items always occupy the main-hand slot.
        if (item.type.locns == EquipLocn.TWO_HANDS)
            return EquipLocn.MAIN_HAND;
        return item.type.locns;
    }

    // Clear carry items on current player object.
    public static void RemoveCarryItem()
    {
        // Ensure current player won't still be carrying the item.
        if (current != null)
            current.umaMaker.SetCarryItem(null);
    }

    // Given current weapons, estimate total damage per second.
    public static string GetDpsString()
    {
        // Reads the cached stats, so InitStats must have run first. Dual wielding scales pace by
        // 1/1.6 and sums both hands: main 16-32 and off 8-16 at one attack per second with a
        // factor of 1 give 15 and 30.
        float pace = stats.attackSpeedFactor * (stats.dualWielding ? (1.0f / 1.6f) : 1.0f);
        pace *= 1.0f + AbilityInfo.CalcBuff(AbilityInfo.Buff.WeaponDamage);
        float dmgLo = stats.attacks[0].minDamage * stats.attacks[0].atksPerSec * pace;
        float dmgHi = stats.attacks[0].maxDamage * stats.attacks[0].atksPerSec * pace;
        if (stats.dualWielding)
        {
            dmgLo += stats.attacks[1].minDamage * stats.attacks[1].atksPerSec * pace;
            dmgHi += stats.attacks[1].maxDamage * stats.attacks[1].atksPerSec * pace;
        }
        return FormatNum.Format(Mathf.Round(dmgLo), false) + " - " + FormatNum.Format(Mathf.Round(dmgHi), false);
    }

    public static string GetCombatSummary()
    {
        // Rebuilds stats first so the summary reflects the current gear.
        InitStats();
        StringBuilder builder = new StringBuilder();
        builder.Append("\n• Health: ").Append(FormatNum.Format(stats.maxHealth, false));
        if (stats.maxEnergy > 0)
            builder.Append("\n• Energy: ").Append(stats.maxEnergy);
        if (stats.maxMana > 0)
            builder.Append("\n• Mana: ").Append(stats.maxMana);
        builder.Append("\n• DPS: ").Append(GetDpsString());
        PlayerManager.AppendCombatPercent(builder, "Weapon crit: ", AbilityInfo.Buff.WeaponCrit);
        PlayerManager.AppendCombatPercent(builder, "Spell power: ", AbilityInfo.Buff.SpellPower);
        // Block amount is shown only when the block chance is above zero.
        if (PlayerManager.AppendCombatPercent(builder, "Block chance: ", AbilityInfo.Buff.BlockChance) > 0.0f)
            builder.Append("\n• Block amount: ").Append(FormatNum.Format(AbilityInfo.CalcBuff(AbilityInfo.Buff.BlockValue), false));
        PlayerManager.AppendCombatPercent(builder, "Physical res: ", AbilityInfo.Buff.PhysRes);
        PlayerManager.AppendCombatPercent(builder, "Magic res: ", AbilityInfo.Buff.MagicRes);
        return builder.ToString();
    }

    /// <summary>
    /// Appends the buff as a percent and returns the value it printed, including the +1 for spell
    /// power.
    /// </summary>
    public static float AppendCombatPercent(StringBuilder builder, string label, AbilityInfo.Buff buff)
    {
        float val = AbilityInfo.CalcBuff(buff);
        // A spell power buff of 0.25 is shown as 125%.
        if (buff == AbilityInfo.Buff.SpellPower) // +1 to drop the 1.0 damage multiplier in the field
            val += 1.0f;
        builder.Append("\n• ").Append(label).Append(FormatNum.Format(100.0f * val, false)).Append('%');
        return val;
    }
}
