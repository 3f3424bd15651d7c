/*
 * Holds a fixed table of armor looks, one per item type id. Each entry gives a per-tier color
 * palette, a covers flag and a list of slot and overlay name strings. The static constructor
 * indexes allSkins into a dictionary, so GetArmorSkin can find a skin by id and returns null for
 * ids with no entry. GetArmorColor then uses the item's tier to pick one of two colors from that
 * skin's palette, and falls back to white for any input it can't resolve. The tables are built
 * once, on first use of the class, and shared by every caller. Several skins point at the same
 * palette array, so writing into one array changes all of those skins.
 */
using UnityEngine;
using System.Collections.Generic;

public class ArmorSkin {
    /// <summary>
    /// Key under which the static constructor files this skin; GetArmorSkin finds a skin by this
    /// value alone.
    /// </summary>
    public ItemType.Id typeId;
    /// <summary>
    /// The constructor sets both sprites to null and nothing in this class assigns them, so they
    /// stay null until other code fills them in.
    /// </summary>
    public Sprite sprite;
    public Sprite sprite2;

    /// <summary>
    /// Set per entry in allSkins, where it is false for six head entries and for Leather2Torso, and
    /// true for every other entry.
    /// </summary>
    public bool covers;
    /// <summary>
    /// GetArmorColor reads this palette as consecutive pairs, one pair per tier: index (tier - 1) *
    /// 2 holds color 1 and the next index holds color 2. It is the shared static array, not a copy.
    /// </summary>
    public Color[] colors;

    /// <summary>
    /// Ten entries give five tiers. Here, as in leather1Colors, both colors of each tier are equal,
    /// so num 1 and num 2 return the same color.
    /// </summary>
    static Color[] cloth1Colors = new Color[] { 
        new Color(0.74f, 0.51f, 0.26f), new Color(0.74f, 0.51f, 0.26f), // 1 golden
        new Color(0.95f, 0.95f, 0.95f), new Color(0.95f, 0.95f, 0.95f), // 2 white
        new Color(0.80f, 0.25f, 0.80f), new Color(0.80f, 0.25f, 0.80f), // 3 magenta
        new Color(0.58f, 0.00f, 0.35f), new Color(0.58f, 0.00f, 0.35f), // 4 ruby
        new Color(0.20f, 0.64f, 0.68f), new Color(0.20f, 0.64f, 0.68f), // 5 teal
    };

    /// <summary>
    /// Unlike cloth1Colors, some tiers here pair two different colors. For example, tier 4 gives
    /// (0.7, 0.32, 1) for num 1 and (1, 0.16, 0.16) for num 2.
    /// </summary>
    static Color[] cloth2Colors = new Color[] {
        new Color(1, 1, 1), new Color(1, 1, 1),
        new Color(0.25f, 0.86f, 1), new Color(0.26f, 0.87f, 1),
        new Color(1, 0.9f, 0), new Color(0.94f, 0.8f, 0),
        new Color(0.7f, 0.32f, 1), new Color(1, 0.16f, 0.16f),
        new Color(0.6f, 0.17f, 0.73f), new Color(0.54f, 0.17f, 0.89f),
    };

    static Color[] leather1Colors = new Color[] { 
        new Color(0.74f, 0.60f, 0.24f), new Color(0.74f, 0.60f, 0.24f), // 1 brown
        new Color(0.56f, 0.74f, 0.20f), new Color(0.56f, 0.74f, 0.20f), // 2 green
        new Color(0.86f, 0.92f, 1.00f), new Color(0.86f, 0.92f, 1.00f), // 3 ice blue
        new Color(1.00f, 0.61f, 0.21f), new Color(1.00f, 0.61f, 0.21f), // 4 orange
        new Color(1.00f, 0.15f, 0.15f), new Color(1.00f, 0.15f, 0.15f), // 5 red
    };

    /// <summary>
    /// Each tier here pairs two shades. For example, tier 1 gives (0.81, 0.60, 0.36) for num 1 and
    /// (0.59, 0.4, 0.22) for num 2.
    /// </summary>
    static Color[] leather2Colors = new Color[] {
        new Color(0.81f, 0.60f, 0.36f), new Color(0.59f, 0.4f, 0.22f),
        new Color(0.86f, 0.86f, 0.86f), new Color(0.76f, 0.76f, 0.76f),
        new Color(1.00f, 0.84f, 0.00f), new Color(1.00f, 0.84f, 0.00f),
        new Color(1.00f, 0.00f, 0.00f), new Color(0.75f, 0.00f, 0.00f),
        new Color(0.19f, 0.19f, 0.19f), new Color(0.21f, 0.21f, 0.21f),
    };

    static Color[] plate1Colors = new Color[] {
        new Color(0.34f, 0.19f, 0.08f), new Color(0.37f, 0.25f, 0.00f),
        new Color(0.30f, 0.30f, 0.30f), new Color(0.22f, 0.30f, 0.36f),
        new Color(0.11f, 0.16f, 0.47f), new Color(0.15f, 0.23f, 0.67f),
        new Color(0.00f, 0.23f, 0.00f), new Color(0.00f, 0.29f, 0.00f),
        new Color(0.00f, 0.54f, 0.76f), new Color(0.00f, 0.62f, 1.00f),
    };

    static Color[] plate2Colors = new Color[] {
        new Color(0.67f, 0.60f, 0.20f), new Color(0.67f, 0.60f, 0.20f),
        new Color(1.00f, 1.00f, 1.00f), new Color(1.00f, 0.50f, 0.31f),
        new Color(1.00f, 0.84f, 0.00f), new Color(0.53f, 1.00f, 1.00f),
        new Color(0.60f, 0.17f, 0.73f), new Color(0.54f, 0.17f, 0.89f),
        new Color(0.07f, 0.33f, 0.53f), new Color(0.00f, 1.00f, 1.00f),
    };

    /// <summary>
    /// The three special tables hold the same values as plate2Colors but are separate arrays, so
    /// editing one leaves the others unchanged.
    /// </summary>
    static Color[] special1Colors = new Color[] {
        new Color(0.67f, 0.60f, 0.20f), new Color(0.67f, 0.60f, 0.20f),
        new Color(1.00f, 1.00f, 1.00f), new Color(1.00f, 0.50f, 0.31f),
        new Color(1.00f, 0.84f, 0.00f), new Color(0.53f, 1.00f, 1.00f),
        new Color(0.60f, 0.17f, 0.73f), new Color(0.54f, 0.17f, 0.89f),
        new Color(0.07f, 0.33f, 0.53f), new Color(0.00f, 1.00f, 1.00f),
    };

    static Color[] special2Colors = new Color[] {
        new Color(0.67f, 0.60f, 0.20f), new Color(0.67f, 0.60f, 0.20f),
        new Color(1.00f, 1.00f, 1.00f), new Color(1.00f, 0.50f, 0.31f),
        new Color(1.00f, 0.84f, 0.00f), new Color(0.53f, 1.00f, 1.00f),
        new Color(0.60f, 0.17f, 0.73f), new Color(0.54f, 0.17f, 0.89f),
        new Color(0.07f, 0.33f, 0.53f), new Color(0.00f, 1.00f, 1.00f),
    };

    static Color[] special3Colors = new Color[] {
        new Color(0.67f, 0.60f, 0.20f), new Color(0.67f, 0.60f, 0.20f),
        new Color(1.00f, 1.00f, 1.00f), new Color(1.00f, 0.50f, 0.31f),
        new Color(1.00f, 0.84f, 0.00f), new Color(0.53f, 1.00f, 1.00f),
        new Color(0.60f, 0.17f, 0.73f), new Color(0.54f, 0.17f, 0.89f),
        new Color(0.07f, 0.33f, 0.53f), new Color(0.00f, 1.00f, 1.00f),
    };

    /// <summary>
    /// The array length ranges from two to six across allSkins, and it may contain null entries
    /// (see Cloth1Torso). Code reading it can't assume a fixed shape or non-null strings.
    /// </summary>
    public string[] slotsAndOverlays;

    /// <summary>
    /// Stores the arrays by reference, so a palette passed in stays shared with every other skin
    /// built from the same table.
    /// </summary>
    public ArmorSkin(ItemType.Id typeId, bool covers, Color[] colors, string[] slotsAndOverlays) {
        this.typeId = typeId;
        sprite = null;
        sprite2 = null;
        this.covers = covers;
        this.colors = colors;
        this.slotsAndOverlays = slotsAndOverlays;
    }

    /// <summary>
    /// This field must stay below the palette fields: static field initializers run in textual
    /// order, so moving it above them would give every skin a null palette. Each ItemType.Id
    /// appears once, nine ids each for head, torso, gloves, legs and feet. Several glove entries
    /// reuse the same slot strings.
    /// </summary>
    public static ArmorSkin[] allSkins = new ArmorSkin[] {
        // -------- Head
        new ArmorSkin(ItemType.Id.Cloth1Head,   true, cloth1Colors,   new string[] { "M_cleric Hood", "M_Cleric Accessories" }),
        new ArmorSkin(ItemType.Id.Leather2Head, false, leather2Colors, new string[] { "M_Fighter Helmet", "M_Fighter 1 helmet" }),
        new ArmorSkin(ItemType.Id.Cloth2Head,   true, cloth2Colors,   new string[] { "M_Mage Hood", "M_Mage hood", "M_Mage hood Color" }),
        new ArmorSkin(ItemType.Id.Plate1Head,   false, plate1Colors,  new string[] { "M_Wolf Armor Helmet", "M_Wolf armor helmet", "M_Wolf armor helmet Color" }),
        new ArmorSkin(ItemType.Id.Leather1Head, false, leather1Colors, new string[] { "M_Wanderer Cap", "Wanderer cap" }),
        new ArmorSkin(ItemType.Id.Special1Head, true, special1Colors, new string[] { "M_Peasant Hood", "M_Peasant hood" }),
        new ArmorSkin(ItemType.Id.Plate2Head,   false, plate2Colors,  new string[] { "M_Dark Elf armor Helmet", "Dark Elf helmet", "Dark Elf helmet Color" }),
        new ArmorSkin(ItemType.Id.Special3Head, false, special3Colors, new string[] { "M_highelfarmor_Helmet", "High Elf Helmet" }),
          new ArmorSkin(ItemType.Id.Special2Head, false, special2Colors, new string[] { "M_Bard Hat", "Bard Hat overlay", "Bard Hat overlay" }),

        // ------ Torso
        new ArmorSkin(ItemType.Id.Cloth1Torso,   true, cloth1Colors,    new string[] { "M_Cleric Torso",  "Top M_Cleric", null, "M_Cleric Forearms",    "Top M_Cleric"}),
        new ArmorSkin(ItemType.Id.Leather2Torso, false, leather2Colors,  new string[] { "M_Fighter Upper", "M_Fighter 1 torso", "M_Fighter 1 torso Color",
                                                                         "M_Fighter Shoulders", "M_Fighter 1 shoulder", "M_Fighter 1 shoulder Color" }),
        new ArmorSkin(ItemType.Id.Cloth2Torso,   true, cloth2Colors,    new string[] { "M_Mage Torso",    "M_Mage torso", "M_Mage torso Color" }),
        new ArmorSkin(ItemType.Id.Plate1Torso,   true, plate1Colors,    new string[] { "M_Wolf Armor Torso", "M_Wolf armor torso", "M_Wolf armor torso Color",
                                                                         "M_Wolf Armor Shoulder", "M_Wolf armor shoulder", "M_Wolf armor shoulder Color" }),
        new ArmorSkin(ItemType.Id.Leather1Torso, true, leather1Colors,  new string[] { "M_Wanderer Torso", "Wanderer torso" }),

        new ArmorSkin(ItemType.Id.Special1Torso, true, special1Colors,  new string[] { "M_Peasant Upper", "M_Peasant torso", "M_Peasant torso Color",
                                                                         "M_Peasant Mantle", "M_Peasant mantle", "M_Peasant mantle Color" }),

        new ArmorSkin(ItemType.Id.Plate2Torso,   true, plate2Colors,    new string[] { "M_Dark Elf armor torso", "Dark Elf torso", "Dark Elf torso Color",
                                                                     "M_Dark Elf armor Shoulder", "Dark Elf shoulder", "Dark Elf shoulder Color" }),
        new ArmorSkin(ItemType.Id.Special3Torso, true, special3Colors,  new string[] { "M_highelfarmor_Top", "High Elf Torso", "High Elf Torso col",
                                                                         "M_highelfarmor_Shoulders", "High Elf Shoulder", "High Elf Shoulder col" }),

        new ArmorSkin(ItemType.Id.Special2Torso, true, special2Colors,    new string[] { "M_Bard Jacket", "Bard jacket overlay", "Bard jacket overlay Color" }),

        // ------ Gloves
        new ArmorSkin(ItemType.Id.Cloth1Gloves,   true, cloth1Colors,   new string[] { "M_Cleric Gloves", "Lower M_Cleric" }),
        new ArmorSkin(ItemType.Id.Leather2Gloves, true, leather2Colors, new string[] { "M_Fighter Gloves", "M_Fighter 1 glove" }),
        new ArmorSkin(ItemType.Id.Cloth2Gloves,   true, cloth2Colors,   new string[] { "M_Cleric Gloves", "Lower M_Cleric", "Lower M_Cleric" }),
        new ArmorSkin(ItemType.Id.Plate1Gloves,   true, plate1Colors,   new string[] { "M_Wolf Armor Glove", "M_Wolf armor glove", "M_Wolf armor glove Color" }),
        new ArmorSkin(ItemType.Id.Leather1Gloves, true, leather1Colors, new string[] { "M_Cleric Gloves", "Lower M_Cleric" }),
        new ArmorSkin(ItemType.Id.Special1Gloves, true, special1Colors, new string[] { "M_Cleric Gloves", "Lower M_Cleric" }),
        new ArmorSkin(ItemType.Id.Plate2Gloves,   true, plate2Colors,   new string[] { "M_Dark Elf armor Glove", "Dark Elf glove", "Dark Elf glove Color" }),
        new ArmorSkin(ItemType.Id.Special3Gloves, true, special3Colors,   new string[] { "M_highelfarmor_Gloves", "High Elf Gloves", "High Elf Gloves col" }),
        new ArmorSkin(ItemType.Id.Special2Gloves, true, special2Colors,   new string[] { "M_Bard Gloves", "Bard Gloves overlay 1" }),

        // ------ Legs
        new ArmorSkin(ItemType.Id.Cloth1Legs,   true, cloth1Colors,   new string[] { "M_Cleric Pants",   "Lower M_Cleric" }),
        new ArmorSkin(ItemType.Id.Leather2Legs, true, leather2Colors, new string[] { "M_Fighter Pants", "M_Fighter 1 lowerbody", "M_Fighter 1 lowerbody Color" }),
        new ArmorSkin(ItemType.Id.Cloth2Legs,   true, cloth2Colors,   new string[] { "M_Mage Lowerbody", "M_Mage lowerbody", "M_Mage lowerbody Color" }),
        new ArmorSkin(ItemType.Id.Plate1Legs,   true, plate1Colors,   new string[] { "M_Wolf Armor Lowerbody", "M_Wolf armor lowerbody", "M_Wolf armor lowerbody Color" }),
        new ArmorSkin(ItemType.Id.Leather1Legs, true, leather1Colors, new string[] { "M_Wanderer Lowerbody", "Wanderer lowerbody" }),
        new ArmorSkin(ItemType.Id.Special1Legs, true, special1Colors, new string[] { "M_Peasant Lower",       "M_Peasant lowerbody", "M_Peasant lowerbody Color" }),
        new ArmorSkin(ItemType.Id.Plate2Legs,   true, plate2Colors,   new string[] { "M_Dark Elf armor Lowerbody", "Dark Elf lowerbody", "Dark Elf lowerbody Color" }),
        new ArmorSkin(ItemType.Id.Special3Legs, true, special3Colors,   new string[] { "M_highelfarmor_Lower", "High Elf Lowerbody", "High Elf Lowerbody col" }),
        new ArmorSkin(ItemType.Id.Special2Legs, true, special2Colors,   new string[] { "M_Bard Pants",    "Bard lowerbody overlay" }),

        // ------ Feet
        new ArmorSkin(ItemType.Id.Cloth1Feet,   true, cloth1Colors,    new string[] { "M_Cleric Boots", "Boots M_Cleric" }),
        new ArmorSkin(ItemType.Id.Leather2Feet, true, leather2Colors,  new string[] { "M_Fighter Boots", "M_Fighter 1 boot" }),
        new ArmorSkin(ItemType.Id.Cloth2Feet,   true, cloth2Colors,    new string[] { "M_Mage Boot", "M_Mage boot", "M_Mage boot" }),
        new ArmorSkin(ItemType.Id.Plate1Feet,   true, plate1Colors,    new string[] { "M_Wolf Armor Boot", "M_Wolf armor boot" }),
        new ArmorSkin(ItemType.Id.Leather1Feet, true, leather1Colors,  new string[] { "M_Wanderer Boot", "Wanderer boot" }),
        new ArmorSkin(ItemType.Id.Special1Feet, true, special1Colors,  new string[] { "M_Peasant shoes", "M_Peasant shoe", "M_Peasant shoe" }),
        new ArmorSkin(ItemType.Id.Plate2Feet,   true, plate2Colors,    new string[] { "M_Dark Elf armor Boot", "Dark Elf boot", "Dark Elf boot Color" }),
        new ArmorSkin(ItemType.Id.Special3Feet, true, special3Colors,    new string[] { "M_highelfarmor_Boots", "High Elf Boots", "High Elf Boots col" }),
        new ArmorSkin(ItemType.Id.Special2Feet, true, special2Colors,    new string[] { "M_Bard boots", "Bard Boots overlay" }),
    };

    /// <summary>
    /// Filled once by the static constructor and only read afterwards; it is private, so lookups go
    /// through GetArmorSkin.
    /// </summary>
    private static Dictionary<ItemType.Id, ArmorSkin> skinDict;

    /// <summary>
    /// C# runs every static field initializer, including the palettes and allSkins, before this
    /// body. So allSkins is complete when it is walked here.
    /// </summary>
    static ArmorSkin() {
        skinDict = new Dictionary<ItemType.Id, ArmorSkin>();
        foreach (ArmorSkin a in allSkins) {
            // This uses indexer assignment, not Add. A duplicate id would therefore keep the later
            // entry silently instead of throwing during type initialization.
            skinDict[a.typeId] = a;
        }
    }

    /// <summary>
    /// Returns null for any id absent from allSkins, so callers must check the result before using
    /// the skin.
    /// </summary>
    public static ArmorSkin GetArmorSkin(ItemType.Id typeId) {
        ArmorSkin skin;
        if (skinDict.TryGetValue(typeId, out skin)) {
            return skin;
        }
        return null;
    }

    /// <summary>
    /// num selects the first (1) or second (2) color of the item's tier.
    /// </summary>
    public static Color GetArmorColor(Item item, ArmorSkin armorSkin, int num) {
        // Every unusable argument yields white instead of throwing, so a caller can pass the
        // result of GetArmorSkin straight in without checking it.
        if (item == null || armorSkin == null || num < 1 || num > 2) {
            return Color.white;
        }

        Color[] colors = armorSkin.colors;
        // The tier must lie in 1..colors.Length / 2. With ten entries that is 1 to 5, so tier 0 or
        // tier 6 gives white. An odd length rounds down, which leaves the last entry unreachable.
        if (colors == null || item.tier < 1 || item.tier > colors.Length / 2) {
            return Color.white;
        }

        // Example: tier 3 and num 2 give (3 - 1) * 2 + (2 - 1) = 5, which in cloth1Colors is
        // (0.80, 0.25, 0.80).
        return colors[(item.tier - 1) * 2 + (num - 1)];
    }
}
