/*
 * Spawns projectiles from prefabs and maps missile and breath kinds to the sounds played when they
 * fire, travel or hit. The static helpers reach the scene instance through GameManager.mm for the
 * prefab array, while layer numbers are cached in static fields when an instance is enabled.
 * ShootMissiles spawns a centred missile through SpawnMissile, plays the trigger sound, and adds
 * two angled shots when the player has multi-shot.
 */
using UnityEngine;

//=========================================================================

public class MissileManager : MonoBehaviour
{
	public enum BreathType
	{
		None,
		IceBreath,
		FireBreath,
		PoisonBreath
	}

	/// <summary>
	/// SpawnMissile indexes missiles by the int value of this enum, so the prefab array must follow
	/// this order exactly; inserting a member shifts every later index.
	/// </summary>
	public enum MissileType
	{
		None,

		// Weapons
		Bolt,
		MagicBall,
		Pellet,

		// Mage Area Attacks
		IceBall,
		PoisonBall,
		PoisonCloud,

		// Elementalist Area Attacks
		FireBall,
		FireCloud,
		ElectricBall,
		FrostNova,
		FireRain,
		Eruption,

		// Archer
		Piercing,
		MagicBolt,

		// Thief
		Disguise,

		// Cleric Area Attacks
		HolyBlast,
		HolyQuake,
		HealingMist,

		// Executioner Traps
		FrostTrap,
		FlameTrap,
		ViperSting,

		// Necro
		ShadowBolt,
		Plague,
		Curse,
		DarkBlaze,
		Destruction,
		DrainLife,
		InfernalBlast,
		DarkPrison,
		Shock,
		FlameWave,
		AstralBlades,
		EarthQuake,

		IceCloud,
		FlameArea,
	}

	//---------------------------------------------------------

	public static GameObject missileFolder = null;

	[HideInInspector]
	public MissileController[] missiles;
	[HideInInspector]
	public Transform[] breaths;

	/// <summary>
	/// These stay 0 until OnEnable runs on some instance, so missiles spawned before that get layer
	/// 0.
	/// </summary>
	static int playerShotLayer, enemyShotLayer;
	
	void OnEnable ()
	{
		playerShotLayer = LayerMask.NameToLayer("PlayerShot");
		enemyShotLayer = LayerMask.NameToLayer("EnemyShot");
	}

	/// <summary>
	/// Only wands and bows map to a missile here; any other item, or a null item, gives None.
	/// </summary>
	public static MissileType WeaponMissile(Item item)
	{
		if (item == null)
		{
			return MissileType.None;
		}
		else if (item.type.id == ItemType.Id.Wand)
		{
			return MissileType.MagicBall;
		}
		else if (item.type.id == ItemType.Id.Bow)
		{
			return MissileType.Bolt;
		}
		return MissileType.None;
	}

	/// <summary>
	/// Only None, Bolt and Pellet count as non-magic; every other value, including Piercing and the
	/// traps, is treated as magic.
	/// </summary>
	public static bool IsMagic(MissileType type)
	{
		switch (type)
		{
			case MissileType.None:
			case MissileType.Bolt:
			case MissileType.Pellet:
				return false;
		}
		return true;
	}

	public static MissileController SpawnMissile(Vector3 position, UnitController attacker,
		UnitStats.Attack attackInfo, UnitController target, float angleOffset)
	{
		if (missileFolder == null)
		{
			missileFolder = new GameObject("_Missiles");
			missileFolder.transform.localPosition = Vector3.zero;
		}
		MissileController missilePrefab = GameManager.mm.missiles[(int)attackInfo.missile];
		MissileController missile = Instantiate(missilePrefab, position, Quaternion.identity);
		missile.transform.SetParent(missileFolder.transform);
		missile.SetTarget(attacker, attackInfo, target, angleOffset);
		// The layer follows the attacker's side: PlayerShot when friendly, otherwise EnemyShot.
		missile.gameObject.layer = attacker.stats.IsFriendly() ?
			playerShotLayer : enemyShotLayer;
		return missile;
	}

	public static void ShootMissiles(Vector3 position, UnitController attacker,
		UnitStats.Attack attackInfo, UnitController target)
	{
		// Spawn centered missile
		MissileController missile = SpawnMissile(position, attacker, attackInfo, target, 0f);

		// Play sound
		if (attacker != null)
		{
			GameManager.sm.PlaySound3D(attacker.GetAudSource(), attackInfo.triggerSound);
		}

		// Spawn diagonal missiles (multi-shot)
		if (attacker != null && attacker.stats.type == UnitType.Player &&
			AbilityManager.GetFlag (AbilityInfo.Flag.MultiShot))
		{
			// Multi-shot adds one missile at +30 and one at -30 degrees with the same attack info,
			// three in all, while the trigger sound plays once.
			SpawnMissile(position, attacker, attackInfo, target, 30f);
			SpawnMissile(position, attacker, attackInfo, target, -30f);
		}
	}

	//---------------------------------------------------------

	public static SoundManager.Sound BreathSound(BreathType type)
	{
		// Each breath reuses the matching ball sound; None gives no sound.
		switch (type)
		{
			case BreathType.IceBreath:
				return SoundManager.Sound.IceBall;
			case BreathType.FireBreath:
				return SoundManager.Sound.FireBall;
			case BreathType.PoisonBreath:
				return SoundManager.Sound.PoisonBall;
		}
		return SoundManager.Sound.None;
	}

	public static SoundManager.Sound ShotSound(MissileType type)
	{
		switch (type)
		{
			case MissileType.Bolt:
			case MissileType.Piercing:
			case MissileType.MagicBolt:
				return SoundManager.Sound.BoltShot;
			case MissileType.Pellet:
				return SoundManager.Sound.PelletShot;
		}
		return SoundManager.Sound.None;
	}
	/// <summary>
	/// Several dark spells share the ice sound and traps share their element's sound; unlisted
	/// kinds such as Bolt give None.
	/// </summary>
	public static SoundManager.Sound MissileSound(MissileType type)
	{
		switch (type)
		{
			case MissileType.MagicBall:
			case MissileType.ElectricBall:
				return SoundManager.Sound.ElectBall;
			case MissileType.FireBall:
			case MissileType.FireCloud:
			case MissileType.FireRain:
			case MissileType.FlameTrap:
			case MissileType.InfernalBlast:
			case MissileType.FlameWave:
				return SoundManager.Sound.FireBall;
			case MissileType.IceBall:
			case MissileType.FrostNova:
			case MissileType.FrostTrap:
			case MissileType.ShadowBolt:
			case MissileType.DarkBlaze:
			case MissileType.DrainLife:
			case MissileType.DarkPrison:
				return SoundManager.Sound.IceBall;
			case MissileType.PoisonBall:
			case MissileType.PoisonCloud:
			case MissileType.Plague:
			case MissileType.Curse:
				return SoundManager.Sound.PoisonBall;
			case MissileType.Eruption:
			case MissileType.HolyBlast:
			case MissileType.HolyQuake:
			case MissileType.Destruction:
			case MissileType.EarthQuake:
				return SoundManager.Sound.Eruption;
			case MissileType.HealingMist:
				return SoundManager.Sound.BuffUp;
		}
		return SoundManager.Sound.None;
	}
	
	/// <summary>
	/// Set only for the same kinds that have a shot sound.
	/// </summary>
	public static SoundManager.Sound HitSound(MissileType type)
	{
		switch (type)
		{
			case MissileType.Bolt:
			case MissileType.Piercing:
			case MissileType.MagicBolt:
				return SoundManager.Sound.BoltHit;
			case MissileType.Pellet:
				return SoundManager.Sound.PelletHit;
		}
		return SoundManager.Sound.None;
	}
}
