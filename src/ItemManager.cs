/*
 * A Unity component that maps item types and tiers to icon sprites, tint colors, attachable
 * prefabs and shard counts, using skin arrays assigned in the inspector. GetWeaponSkins routes
 * each weapon type to its array, and GetMaxTier, GetIconInfo and CreateAttach index that array
 * with tier minus one. Orbs instead pack a sprite index and a color pair into one tier, decoded as
 * tier-1 = spriteIdx*4 + colorIdx in both GetIconInfo and CreateAttach. Awake copies armor sprites
 * into the ArmorSkin objects that GetIconInfo later reads.
 */
using UnityEngine;

public class ItemManager: MonoBehaviour
{
	[System.Serializable]
	public class ArmorSprites
	{
		public ItemType.Id id;
		public Sprite sprite;
		public Sprite sprite2;
	}

	public class ImproveShards
	{
		public int shardIdx;
		public int numShards;
	}

	public class IconInfo
	{
		public Sprite sprite;
		public Sprite sprite2;
		/// <summary>
		/// Defaults to white, so sprites are left untinted unless a branch of GetIconInfo sets a
		/// color.
		/// </summary>
		public Color color = Color.white;
		public Color color2 = Color.white;
	}

	[System.Serializable]
	public class ItemSprites
	{
		public ItemType.Id id;
		public Sprite sprite;
	}

	public ArmorSprites[] armors;
	public OrbSkin[] axes;
	public OrbSkin[] bows;
	public OrbSkin[] daggers;
	public OrbSkin[] maces;
	public OrbSkin[] polearms;
	public OrbSkin[] shields;
	public OrbSkin[] staffs;
	public OrbSkin[] swords;
	public OrbSkin[] axes2H;
	public OrbSkin[] maces2H;
	public OrbSkin[] swords2H;
	public OrbSkin[] wands;
	public OrbSkin[] orbs;
	public ItemSprites[] items;
	public Sprite[] runes;

    /// <summary>
    /// Read as consecutive pairs (primary, then secondary), so the eight entries give four color
    /// variants; every orb calculation divides the length by two to get that count.
    /// </summary>
    private static Color[] orbColors = new Color[] {
        new Color(1f, 0.6f, 0f), new Color(0f, 0f, 1f),
        new Color(0f, 1f, 0.6f), new Color(0f, 0f, 1f),
        new Color(1f, 0.6f, 0f), new Color(1f, 0f, 0f),
        new Color(0f, 1f, 0f), new Color(1f, 1f, 1f)
    };

    /// <summary>
    /// Indexed by how far a rune's type id lies past AtkRune; the three entries cover offsets 0 to
    /// 2.
    /// </summary>
    private static Color[] runeColors = new Color[] {
        new Color(1f, 0.2f, 0.2f),
        new Color(0.2f, 1f, 0.2f),
        new Color(0.9f, 0.8f, 0),
    };

	/// <summary>
	/// Indexed by stars - 1 in GetImproveShards, which only admits stars 2 to 5, so the bases used
	/// there are 2, 3, 4 and 6.
	/// </summary>
	private static int[] basicImprove = new int[] { 0, 2, 3, 4, 6, 0 };

	void Awake()
	{
		// Entries whose id has no ArmorSkin are skipped rather than treated as errors.
		foreach (var armor in armors)
		{
			var sk = ArmorSkin.GetArmorSkin(armor.id);
			if (sk == null)
				continue;

			sk.sprite = armor.sprite;
			sk.sprite2 = armor.sprite2;
		}
	}

	public int GetMaxTier(ItemType.Id type)
	{
		var skins = GetWeaponSkins(type);
		if (skins != null)
			return skins.Length;
		// Each orb sprite comes in four color variants, so two orb skins give eight tiers. Types
		// with neither weapon skins nor orb handling default to five tiers.
		if (type == ItemType.Id.Orb)
			return orbs.Length * (orbColors.Length / 2);
		else
			return 5;
	}

	public ImproveShards GetImproveShards(Item item)
	{
		var info = new ImproveShards();
		// Outside stars 2 to 5, both fields stay 0. For 3 stars, tier 1 gives 3 shards, while the
		// top tier gives shardInc 10, and 3 * 10^2.5 rounds to 949.
		if (item.stars >= 2 && item.stars <= 5)
		{
			info.shardIdx = item.stars - 2;
			// This maps tier 1 to a multiplier of 1 and the top tier to 10, linearly. For example,
			// tier 5 of 9 gives 9*4/8+1 = 5.5. A maximum tier of 1 gives a multiplier of 1.
			float shardInc = (9f * (item.tier - 1) / Mathf.Max(GetMaxTier(item.typeId) - 1, 1)) + 1f;
			info.numShards = Mathf.RoundToInt(basicImprove[item.stars - 1] * Mathf.Pow(shardInc, 2.5f));
		}
		return info;
	}

	public IconInfo GetIconInfo(Item item)
	{
		var info = new IconInfo();
		var skins = GetWeaponSkins(item.typeId);
		if (skins != null)
		{
			// A tier past the end of the skin array leaves sprite null rather than throwing.
			if (item.tier <= skins.Length)
				info.sprite = skins[item.tier - 1].sprite;
			return info;
		}
		var sk = ArmorSkin.GetArmorSkin(item.typeId);
		if (sk != null)
		{
			info.sprite = sk.sprite;
			info.sprite2 = sk.sprite2;

			info.color = ArmorSkin.GetArmorColor(item, sk, 1);
			info.color2 = ArmorSkin.GetArmorColor(item, sk, 2);

			return info;
		}

		// The inspector list is checked before the orb and rune branches, so an entry here for a
		// type takes precedence over them.
		for (int i = 0; i < items.Length; i++)
		{
			if (items[i].id == item.typeId)
			{
				info.sprite = items[i].sprite;
				return info;
			}
		}

		if (item.typeId == ItemType.Id.Orb)
		{
			// For example, tier 6 becomes 5, giving colorIdx 1 (orbColors[2] and [3]) and sprite
			// index 1.
			int tier = item.tier - 1;
			int colorIdx = tier % (orbColors.Length / 2);
			tier /= (orbColors.Length / 2);

			info.color = orbColors[2 * colorIdx];
			info.color2 = orbColors[2 * colorIdx + 1];

			if (tier < orbs.Length)
			{
				info.sprite = orbs[tier].sprite;
				info.sprite2 = orbs[tier].sprite2;
			}

			return info;
		}
		else if (item.IsRune())
		{
			if (item.tier <= runes.Length)
				info.sprite = runes[item.tier - 1];

			info.color = runeColors[(int)item.typeId - (int)ItemType.Id.AtkRune];

			return info;
		}

		return info;
	}

	public Transform CreateAttach(Item item, Transform hand, Vector3 offset, Quaternion rot, float scale)
	{
		Transform prefab = null;
		var skins = GetWeaponSkins(item.typeId);

		if (skins != null)
		{
			if (item.tier > skins.Length)
				return null;
			prefab = skins[item.tier - 1].prefab;
		}
		else if (item.typeId == ItemType.Id.Orb)
		{
			// The same decoding as GetIconInfo: integer division by the four color variants
			// selects the orb skin.
			int orbTier = (item.tier - 1) / (orbColors.Length / 2);
			if (orbTier >= orbs.Length)
				return null;

			prefab = orbs[orbTier].prefab;
		}
		else
		{
			return null;
		}

		var clone = Object.Instantiate(prefab);

		// SetParent keeps the world position by default, so the local values below overwrite it to
		// place the clone relative to the hand.
		clone.SetParent(hand);
		clone.localPosition = offset;
		clone.localRotation = rot;
		clone.localScale = Vector3.one * scale;

		if (item.typeId == ItemType.Id.Orb)
		{
			int colorIdx = (item.tier - 1) % (orbColors.Length / 2);
			var color = orbColors[2 * colorIdx];
			var color2= orbColors[2 * colorIdx + 1];
			SetOrbColors(clone, color, color2);
			// Only orb clones are explicitly activated, and only after their particle colors are
			// set.
			clone.gameObject.SetActive(true);
		}

		return clone;
	}

	void SetOrbColors(Transform orb, Color color, Color color2)
	{
		int childCount = orb.childCount;
		for (int i = 0; i < childCount; i++)
		{
			var child = orb.GetChild(i);
			var parts = child.GetComponent<ParticleSystem>();
			if (parts == null)
				continue;

			// The first child takes the primary color and every later child the secondary. Alpha
			// is kept from the existing start color so only RGB changes.
			var c = i > 0 ? color2 : color;
			var main = parts.main;
			c.a = main.startColor.color.a;
			main.startColor = c;
		}
	}

	/// <summary>
	/// Orb, armor and all other types return null, which the callers use to fall through to their
	/// non-weapon branches.
	/// </summary>
	OrbSkin[] GetWeaponSkins(ItemType.Id type)
	{
		switch (type)
		{
			case ItemType.Id.Axe: return axes;
			case ItemType.Id.Bow: return bows;
			case ItemType.Id.Dagger: return daggers;
			case ItemType.Id.Mace: return maces;
			case ItemType.Id.Polearm: return polearms;
			case ItemType.Id.Shield: return shields;
			case ItemType.Id.Staff: return staffs;
			case ItemType.Id.Sword: return swords;
			case ItemType.Id.Axe2H: return axes2H;
			case ItemType.Id.Mace2H: return maces2H;
			case ItemType.Id.Sword2H: return swords2H;
			case ItemType.Id.Wand: return wands;
		}
		return null;
	}
}
