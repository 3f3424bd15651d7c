/*
 * Shared constants: layer, tag, navigation and scene names as strings, and Animator parameter IDs
 * precomputed from their names, so other code refers to fields instead of literals.
 */
using UnityEngine;

public class Names{
	public enum MapItems{ Trees, Rocks, Decos, Treasures, Enemies, Critters, EndPoints, InnerSpawns };
	/// <summary>
	/// Layer and tag strings must match the project's settings exactly for name-based lookups to
	/// resolve.
	/// </summary>
	public const string DefaultLayer="Default",TerrainLayer="Terrain",PlayerLayer="Player",EnemyLayer="Enemy",PlayerShotLayer="PlayerShot",
						EnemyShotLayer="EnemyShot",EnemyObjectLayer="EnemyObject";
	public const string PlayerTag="Player",EnemyTag="Enemy",FollowerTag="Follower";
	public const string NavEnemyOnly="EnemyOnly";
    public const string LoadGameScene="LoadGame",LoadGameAddOn="LoadGameAddOn";
    /// <summary>
    /// Each scene name must match a scene in the build to load.
    /// </summary>
    public const string TownScene="MainTown",CampSelScene="CampSel",GuildHallScene="GuildHall",TownShopScene="TownShop",TrophyRoomScene="TrophyRoom",
						LibraryScene="TownLibrary",BlacksmithScene="Blacksmith",IdleMineScene="IdleMine",LabyrinthScene="Labyrinth",
						RoyalDragonsScene="RoyalDragons";
	public const string TowerSelScene="TowerSel",TowerFloorScene="TowerFloor";
	/// <summary>
	/// Hashed once when the class is first used; Animator accepts these IDs instead of names, which
	/// avoids repeated string hashing. The fields are not readonly, so reassigning one changes
	/// every lookup that reads it.
	/// </summary>
	public static int AnimMoving=Animator.StringToHash("moving");
	public static int AnimAttacking=Animator.StringToHash("attacking");
	public static int AnimDead=Animator.StringToHash("dead");
	public static int AnimIdleSpeed=Animator.StringToHash("idlespeed");
	public static int AnimMoveSpeed=Animator.StringToHash("movespeed");
	public static int AnimAtkSpeed=Animator.StringToHash("attackspeed");
	public static int AnimAttackNum=Animator.StringToHash("attacknum");
	public static int AnimSpecAttack=Animator.StringToHash("specattack");
	public static int AnimDualWield=Animator.StringToHash("dualwield");
	public static int AnimShortMove=Animator.StringToHash("shortmove");
	public static int AnimMotionNum=Animator.StringToHash("motionnum");
	public static int AnimMotion=Animator.StringToHash("motion");
	public static int AnimLandingTime=Animator.StringToHash("landingtime");
}
