/*
 * Defines the catalog of purchasable packs, runs in-app purchases through Unity IAP and grants
 * their contents to the player. Each entry of allInfo is registered as a consumable product whose
 * id is its array index. A completed purchase is parsed back to that index and rewarded from the
 * same entry, so the order of allInfo must stay fixed. Start initializes the store once on Google,
 * Amazon or iOS, and the price and purchase calls read the controller that OnInitialized stores.
 * Time-limited special bundles are unlocked by tutorial and guild progress and tracked in
 * PlayerManager.purSpecLevel and purSpecExpire.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.Purchasing;

public class PurchaseManager : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Display names in the same order as Part and as the positions in Info.parts; PurchaseMenu
    /// also uses them for its details lines.
    /// </summary>
    public static string[] partNames = { "premium gems", "guild points", "gold coins", "rune dust", "chest keys", "event tickets",
                                "small shards", "medium shards", "large shards", "huge shards" };

    /// <summary>
    /// None means no group is chosen yet; the other values start at 1, so a tab index in
    /// PurchaseMenu is the group value minus one.
    /// </summary>
    public enum Grp { None, Gems, Points, Bundles };

    /// <summary>
    /// Position of each amount in Info.parts; RewardPurchase casts the array index to this enum, so
    /// this order must match partNames and the menu's icon sprites.
    /// </summary>
    public enum Part
    {
        Gems, Points, Coins, Dust, Keys, Tickets, Shard1, Shard2, Shard3, Shard4
    }

    public class Info
    {
        public Grp grp;
        public string desc;
        public string googleId;
        public string amazonId;
        public string iosId;
        /// <summary>
        /// 0 for ordinary packs; 1 to 4 marks a special offer, shown only while it equals the level
        /// GetCurrSpecial returns.
        /// </summary>
        public int specialNum;
        /// <summary>
        /// Amounts by Part index; trailing parts may be left off and zeros are skipped, e.g. {0,
        /// 15000} grants only 15000 guild points.
        /// </summary>
        public int[] parts;

        /// <summary>
        /// The single store id is used for all three stores.
        /// </summary>
        public Info(Grp grp, string desc, string storeId, int specialNum, int[] parts)
        {
            this.grp = grp;
            this.desc = desc;
            googleId = storeId;
            amazonId = storeId;
            iosId = storeId;
            this.specialNum = specialNum;
            this.parts = parts;
        }
    }

    /// <summary>
    /// The array index of each entry is its product id, both when registering products and when
    /// rewarding a purchase.
    /// </summary>
    public static Info[] allInfo = {
        new Info (Grp.Gems,    "\n<size=160%>1500</size>\nPremium Gems",
                               "com.belmerio.dragonarena.gems1", 0, new int[] {1500}),
        new Info (Grp.Gems,    "<s> 3500 </s> +100\n<size=160%>3600</size>\nPremium Gems",
                               "com.belmerio.dragonarena.gems2", 0, new int[] {3600}),
        new Info (Grp.Gems,    "<s> 8000 </s> +10%\n<size=160%>9000</size>\nPremium Gems",
                               "com.belmerio.dragonarena.gems3", 0, new int[] {9000}),
        new Info (Grp.Gems,    "<s> 16500 </s> +20%\n<size=160%>20000</size>\nPremium Gems",
                               "com.belmerio.dragonarena.gems4", 0, new int[] {20000}),
        new Info (Grp.Gems,    "<s> 35000 </s> +40%\n<size=160%>50000</size>\nPremium Gems",
                               "com.belmerio.dragonarena.gems5", 0, new int[] {50000}),

        new Info (Grp.Points,  "\n<size=160%>15000</size>\nGuild Points",
                               "com.belmerio.dragonarena.points1", 0, new int[] {0, 15000}),
        new Info (Grp.Points,  "<s> 35000 </s> +1000\n<size=160%>36000</size>\nGuild Points",
                               "com.belmerio.dragonarena.points2", 0, new int[] {0, 36000}),
        new Info (Grp.Points,  "<s> 80000 </s> +10%\n<size=160%>90000</size>\nGuild Points",
                               "com.belmerio.dragonarena.points3", 0, new int[] {0, 90000}),
        new Info (Grp.Points,  "<s> 165000 </s> +20%\n<size=160%>200000</size>\nGuild Points",
                               "com.belmerio.dragonarena.points4", 0, new int[] {0, 200000}),
        new Info (Grp.Points,  "<s> 350000 </s> +40%\n<size=160%>500000</size>\nGuild Points",
                               "com.belmerio.dragonarena.points5", 0, new int[] {0, 500000}),

        new Info (Grp.Bundles, "<size=120%>Special Offer\nfor Beginners</size>",
                               "com.belmerio.dragonarena.spec1", 1, new int[] {2500, 25000, 1000}),
        new Info (Grp.Bundles, "<size=120%>Special Offer\nfor Experts</size>",
                               "com.belmerio.dragonarena.spec2", 2, new int[] {5000, 50000, 0, 1000, 0, 0, 500, 500}),
        new Info (Grp.Bundles, "<size=120%>Special Offer\nfor Masters</size>",
                               "com.belmerio.dragonarena.spec3", 3, new int[] {10000, 100000, 0, 0, 25, 0, 0, 2000, 2000}),
        new Info (Grp.Bundles, "<size=120%>Special Offer\nfor Elites</size>",
                               "com.belmerio.dragonarena.spec4", 4, new int[] {25000, 250000, 0, 0, 0, 25, 0, 0, 10000, 10000}),

        new Info (Grp.Bundles, "<size=130%>Small\nBundle</size>",
                               "com.belmerio.dragonarena.prem1", 0, new int[] {1500, 15000}),
        new Info (Grp.Bundles, "<size=130%>Medium\nBundle</size>",
                               "com.belmerio.dragonarena.prem2", 0, new int[] {3200, 32000}),
        new Info (Grp.Bundles, "<size=130%>Large\nBundle</size>",
                               "com.belmerio.dragonarena.prem3", 0, new int[] {7000, 70000}),
        new Info (Grp.Bundles, "<size=130%>Huge\nBundle</size>",
                               "com.belmerio.dragonarena.prem4", 0, new int[] {20000, 200000})
 };

    /// <summary>
    /// Offer duration in days indexed by special level, e.g. level 3 lasts 14 days.
    /// </summary>
    public static int[] specExpiry = { 0, 3, 7, 14, 30 };

    /// <summary>
    /// Set in Start; until then HaveNewSpecial returns false.
    /// </summary>
    public static PurchaseManager inst = null;

    /// <summary>
    /// Kept static so a store that is already initialized is reused, and Start skips initializing
    /// again.
    /// </summary>
    private static IStoreController storeController = null;
    private static IExtensionProvider storeExtensionProvider = null;

    void Start ()
    {
        inst = this;

        if (storeController == null)
        {
            SocialAPI.Platform platform = SocialAPI.CheckPlatform();
            // Other platforms never initialize, so IsInitialized stays false and the menu shows
            // its connection failure panel.
            if (platform == SocialAPI.Platform.Google || platform == SocialAPI.Platform.Amazon || platform == SocialAPI.Platform.IOS)
            {
                InitializePurchasing();
            }
        }
    }

    void InitializePurchasing()
    {
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        for (int i = 0; i < allInfo.Length; i++)
        {
            // The product id is the index as a string, and IDs maps it to the store-specific id
            // for each store.
            builder.AddProduct(i.ToString(), ProductType.Consumable, new IDs {
                { allInfo[i].googleId, GooglePlay.Name },
                { allInfo[i].amazonId, AmazonApps.Name },
                { allInfo[i].iosId, AppleAppStore.Name } });
        }

        // Initialization is asynchronous; the result arrives through OnInitialized or
        // OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        storeController = controller;
        storeExtensionProvider = extensions;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("Could not access purchase store: " + error.ToString());
    }

    public bool IsInitialized()
    {
        // Both fields are set only by OnInitialized.
        if (storeController != null && storeExtensionProvider != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reads the controller stored by OnInitialized; returns null when the product is unknown or
    /// has no positive price, and the menu leaves such items out.
    /// </summary>
    public string GetPriceString (int itemNum)
    {
        Product prod = storeController.products.WithID(itemNum.ToString());
        if (prod != null && prod.metadata.localizedPrice > 0)
        {
            return prod.metadata.localizedPriceString;
        }
        return null;
    }

    /// <summary>
    /// Starts at 1 once the side-bar tutorial is done; each guild with level above 0 and tier 1 or
    /// more then sets tier plus one, the last such guild in allGuilds deciding, e.g. a tier 2 guild
    /// gives 3.
    /// </summary>
    private int GetAvailSpecial()
    {
        int spec = 0;
        if (TutorialSystem.IsDone(TutorialSystem.ID.OtherSideBar))
        {
            spec = 1;
        }

        foreach (PlayerGuild pg in PlayerGuild.allGuilds)
        {
            if (pg.level > 0 && (int)pg.info.tier >= 1)
            {
                spec = (int)pg.info.tier + 1;  // Special packages are Tiers 2-5 for Guilds 2-5.
            }
        }

        return spec;
    }

    /// <summary>
    /// True when progress has unlocked a level above the stored purSpecLevel, that is, before
    /// GetCurrSpecial records it.
    /// </summary>
    public static bool HaveNewSpecial()
    {
        if (inst == null) { return false; }

        int avail = inst.GetAvailSpecial();
        if (avail > PlayerManager.purSpecLevel)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Records a newly unlocked level and starts its timer, then returns 0 once that timer has run
    /// out. Example: purSpecLevel 1, avail 3 and day 100 give level 3 expiring on day 114; from day
    /// 115 it returns 0 until a higher level unlocks.
    /// </summary>
    public int GetCurrSpecial()
    {
        int avail = GetAvailSpecial();
        int today = UnixTime.LocalTimeDays();

        if (avail > PlayerManager.purSpecLevel)
        {
            PlayerManager.purSpecLevel = avail;
            PlayerManager.purSpecExpire = today + specExpiry[avail];
            GameManager.SaveSoon(60f);
        }

        // Strictly greater, so the offer is still shown on its expiry day.
        if (avail > 0 && today > PlayerManager.purSpecExpire)
        {
            avail = 0;
        }

        return avail;
    }

    // Attempts to initiate a purchase of some resource or resource packs.
    // Called when the user clicks on a BUY button in the Shop screen, etc.
    // Returns false if itemNum isn't currently available for purchase.

    public bool PurchaseItem (int itemNum)
    {
        // Returns false for an unknown or unpurchasable product; otherwise the outcome arrives
        // later through ProcessPurchase or OnPurchaseFailed.
        Product prod = storeController.products.WithID(itemNum.ToString());
        if (prod == null || !prod.availableToPurchase)
        {
            return false;
        }

        storeController.InitiatePurchase(prod);
        return true;
    }

    // Called by the backend after a successful purchase from the app store.
    // Checks if the given item has a time-limited special offer attached.
    // Adds the resources for item to the player's persistent inventory.

    public PurchaseProcessingResult ProcessPurchase (PurchaseEventArgs args)
    {
        // The id is the index string registered in InitializePurchasing; when it is not numeric,
        // TryParse leaves itemNum at 0.
        string storeId = args.purchasedProduct.definition.id;
        int itemNum;
        int.TryParse(storeId, out itemNum);

        RewardPurchase(itemNum);

        // Complete tells Unity IAP that the consumable has been delivered.
        return PurchaseProcessingResult.Complete;
    }

    // Called when a purchase was successfully completed.
    private bool RewardPurchase (int itemNum)
    {
        Info info = allInfo[itemNum];
        // An expiry of 0 makes GetCurrSpecial return 0 from now on, while purSpecLevel stays, so a
        // special shows again only after a higher level unlocks.
        if (info.specialNum > 0)
        {
            PlayerManager.purSpecExpire = 0;  // Immediately expire deal if special offer bought.
        }

        List<string> report = new List<string>();
        int i = 0;
        // i counts every position, zeros included, so it stays equal to the Part index.
        foreach (int delta in info.parts)
        {
            if (delta > 0)
            {
                Part p = (Part) i;
                switch (p)
                {
                    case Part.Gems:     PlayerManager.gems += delta; break;
                    case Part.Points:   PlayerGuild.guildPoints += delta; break;
                    case Part.Coins:    PlayerManager.coins += delta; break;
                    case Part.Dust:     PlayerManager.dust += delta; break;
                    case Part.Keys:     PlayerManager.keys += delta; break;
                    case Part.Tickets:  PlayerManager.tickets += delta; break;
                    case Part.Shard1:
                    case Part.Shard2:
                    case Part.Shard3:
                    // The four shard parts map to shards 0 to 3, e.g. Shard3 adds to shards[2].
                    case Part.Shard4:   PlayerManager.shards[p - Part.Shard1] += delta; break;
                }
                // Example: the Experts offer reports 5000 premium gems, 50000 guild points, 1000
                // rune dust, 500 small shards and 500 medium shards.
                report.Add(delta + " " + partNames[i]);
            }
            i++;
        }

        // Saved at once rather than through SaveSoon, so the grant is stored before the message is
        // shown.
        GameManager.SaveNow();

        System.Text.StringBuilder message = new System.Text.StringBuilder("You purchased");
        int max = report.Count;
        // Commas join the entries and " and" comes before the last: three entries give "You
        // purchased A, B and C", one gives "You purchased A"; each nobr pair keeps an amount and
        // its name on one line.
        for (i = 0; i < max; i++)
        {
            if (i > 0)
            {
                message.Append(i == max - 1 ? " and" : ",");
            }
            message.Append(" <nobr>").Append(report[i]).Append("</nobr>");
        }
        GameManager.ShowMessage("Purchase Completed", message.ToString());

        GameManager.sm.PlaySound(SoundManager.Sound.Coins);

        // Only an open menu is told, so it can hide the bought offer and refresh its totals.
        if (PurchaseMenu.inst != null) { PurchaseMenu.inst.PurchaseDone(itemNum, info); }

        return true;
    }

    public void OnPurchaseFailed (Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log("Could not purchase item: " + failureReason.ToString());
    }

    public void RestorePurchases()
    {
    }
}
