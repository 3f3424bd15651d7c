/*
 * Stages one subject for a screenshot, chosen by the inspector mode in Start. The subject is a
 * child object, a spawned player, a spawned enemy or a created item. Each coroutine places its
 * subject under this object or the booth and usually freezes animation. It then waits a frame and
 * the end of that frame before calling UIUtils.TakeScreenshot with a filename, the same clear
 * color and a black threshold. The coroutines share the booth transform, Camera.main settings, the
 * static UMAMaker.armorPhoto and the player's equip bag.
 */
using System.Collections;
using UnityEngine;

// Generate images of items, enemies, and player with different equipment.
public class PhotoShot : MonoBehaviour {
    /// <summary>
    /// Read only in Start, so changing it after the scene starts has no effect.
    /// </summary>
    public Mode mode;

    /// <summary>
    /// EnemyPhotos shoots only regular enemies whose group, from EnemyInfo.GetGrp, equals this
    /// value.
    /// </summary>
    private const UnitType EnemyGrp = UnitType.LargeSpider;

    /// <summary>
    /// Found by name in Start. The enemy, dragon and icon coroutines parent their subjects to it
    /// and move or rotate it to frame them.
    /// </summary>
    private Transform booth;

    /// <summary>
    /// Starts one coroutine, matching the mode. Every Mode value has a case.
    /// </summary>
    private void Start() {
        booth = UIUtils.FindRootObj("Booth").transform;

        switch (mode) {
            case Mode.Manual: StartCoroutine(ManualPhoto()); break;
            case Mode.Player: StartCoroutine(PlayerPhoto()); break;
            case Mode.Enemies: StartCoroutine(EnemyPhotos()); break;
            case Mode.Dragon: StartCoroutine(DragonPhoto()); break;
            case Mode.Icon: StartCoroutine(IconPhoto()); break;
            case Mode.FeatureLeft: StartCoroutine(FeatureCharacters()); break;
            case Mode.FeatureRight: StartCoroutine(FeatureDragons()); break;
        }
    }

    /// <summary>
    /// Photographs the first child of this object, named after that child. It warns and stops if
    /// there is no child.
    /// </summary>
    private IEnumerator ManualPhoto() {
        if (transform.childCount < 1) {
            Debug.LogWarning("Missing manual item in the booth");
            yield break;
        }
        var manual = transform.GetChild(0);
        var filename = manual.name;
        var anim = manual.GetComponent<Animator>();
        if (anim != null) {
            anim.speed = 0.0f;
        }
        // Waiting one frame and then the end of a frame lets the staged subject finish rendering
        // before the screenshot.
        yield return null;
        yield return new WaitForEndOfFrame();

        var clearColor = new Color32(18, 52, 0, 255);
        UIUtils.TakeScreenshot(filename, clearColor, 0);
    }

    private IEnumerator PlayerPhoto() {
        // Nine head items, each captured twice.
        var itemList = new ItemType.Id[] {
            ItemType.Id.Cloth1Head,
            ItemType.Id.Leather2Head,
            ItemType.Id.Cloth2Head,
            ItemType.Id.Plate1Head,
            ItemType.Id.Leather1Head,
            ItemType.Id.Plate2Head,
            ItemType.Id.Special3Head,
            ItemType.Id.Special2Head,
            ItemType.Id.Special1Head
        };

        // Switching between 1 and 2 gives two captures per item. The value goes at the end of the
        // filename, e.g. Cloth1Head1 and Cloth1Head2.
        UMAMaker.armorPhoto = 1;

        // Remove all items in 1st bag.
        var bags = PlayerManager.bags;
        // Clears slots 0 through 9 of the equip bag, so the spawned player wears nothing but the
        // item being shot.
        for (int i = 0; i < 10; i++) {
            bags.RemoveItem(PlayerBags.EQUIP_BAG, i);
        }

        // Parented with worldPositionStays false, so the player's local transform is kept under
        // this object. The one-second wait lets it finish appearing.
        var player = GameManager.pm.SpawnPlayer(Vector3.zero, Quaternion.identity);
        player.transform.SetParent(transform, false);
        yield return new WaitForSeconds(1.0f);

        var clearColor = new Color32(18, 52, 0, 255);

        foreach (var itemId in itemList) {
            var playerItem = new Item(itemId, 1, 0, 0, 0);

            // Display item on player.
            UMAMaker.armorPhoto = 1;
            var filename = playerItem.typeId.ToString() + UMAMaker.armorPhoto;
            player.umaMaker.EquipItem(playerItem.type.locns, playerItem);
            // The first capture of each item uses threshold 2.
            int blackThreshold = 2;
            yield return null;
            yield return new WaitForEndOfFrame();
            UIUtils.TakeScreenshot(filename, clearColor, blackThreshold);

            UMAMaker.armorPhoto = 2;
            filename = playerItem.typeId.ToString() + UMAMaker.armorPhoto;
            // The same item is equipped again after armorPhoto becomes 2. The second threshold is
            // 16 for gloves, 64 for Plate1, Plate2 and Special3, 16 for Special1 and 32 otherwise;
            // e.g. Leather2Head gets 32. The gloves check comes first.
            player.umaMaker.EquipItem(playerItem.type.locns, playerItem);
            // Filter out the black parts when item is rendered over a black background.
            if (playerItem.type.locns == EquipLocn.GLOVES) blackThreshold = 16;
            else if (playerItem.grp.id == ItemGrp.Id.Plate1 || playerItem.grp.id == ItemGrp.Id.Plate2 || playerItem.grp.id == ItemGrp.Id.Special3) blackThreshold = 64;
            else if (playerItem.grp.id == ItemGrp.Id.Special1) blackThreshold = 16;
            else blackThreshold = 32;
            yield return null;
            yield return new WaitForEndOfFrame();
            UIUtils.TakeScreenshot(filename, clearColor, blackThreshold);
        }
    }

    private IEnumerator EnemyPhotos() {
        var clearColor = new Color32(18, 52, 0, 255);

        // Walks every UnitType value. The range check and the group check cut this down to the
        // wanted enemies.
        foreach (UnitType unitId in System.Enum.GetValues(typeof(UnitType))) {
            // Make sure we're only doing the regular enemies.
            if (unitId < UnitType.Regular ||
                unitId > UnitType.RegularLast) continue;
            if (EnemyInfo.GetGrp(unitId) != EnemyGrp) continue;

            var filename = unitId.ToString();
            // A spawn that returns null is skipped.
            var enemy = EnemyManager.SpawnEnemy(unitId, Vector3.zero, Quaternion.identity, UnitStats.Build.None, 1);
            if (enemy == null) continue;

            // Set the animation to standing still.
            enemy.GetAnimator().speed = 0.0f;

            // The target view drives the framing. Without one, the enemy is destroyed so it cannot
            // show up in later shots.
            var targetView = enemy.targetView;
            if (targetView == null) {
                Debug.LogWarning("Missing target view for " + unitId.ToString());
                Destroy(enemy.gameObject);
                continue;
            }

            // Must position object before it's reparented.
            yield return new WaitForSeconds(0.2f);
            // The booth is reset to identity before parenting, so the position set next is not
            // rotated. The enemy spawned at the origin, so setting its position to minus the
            // view's position moves the view point to the origin. The booth is then turned by the
            // inverse of the view rotation plus 180° about Y to face the camera.
            var viewOffset = targetView.transform.position;
            var viewRotation = targetView.rotation;
            booth.localRotation = Quaternion.identity;
            enemy.transform.SetParent(booth, false);
            enemy.transform.position = -viewOffset;
            booth.localRotation = Quaternion.AngleAxis(180.0f, Vector3.up) * Quaternion.Inverse(viewRotation);
            // Zoom scales with the view's x scale; e.g. a scale of 2 gives 0.6.
            Camera.main.orthographicSize = 0.3f * targetView.transform.localScale.x;

            yield return null;
            yield return new WaitForEndOfFrame();
            UIUtils.TakeScreenshot(filename, clearColor, 0);
            Destroy(enemy.gameObject);

            // Destroy takes effect at the end of the frame. This pause keeps the old enemy out of
            // the next shot.
            yield return new WaitForSeconds(0.2f);
        }
    }

    /// <summary>
    /// Uses the same framing as EnemyPhotos but with a 200° turn, a small booth offset and a
    /// tighter 0.22 factor. The dragon is not destroyed afterwards.
    /// </summary>
    private IEnumerator DragonPhoto() {
        var filename = "dragon";
        var unitId = UnitType.ChromaticDragonBoss;
        var enemy = EnemyManager.SpawnEnemy(unitId, Vector3.zero, Quaternion.identity, UnitStats.Build.None, 1);
        if (enemy == null) {
            yield break;
        }

        // Set the animation to standing still.
        enemy.GetAnimator().speed = 0.0f;

        var targetView = enemy.targetView;
        if (targetView == null) {
            Debug.LogWarning("Missing target view for " + unitId.ToString());
            yield break;
        }

        // Must position object before it's reparented.
        yield return new WaitForSeconds(0.2f);
        var viewOffset = targetView.transform.position;
        var viewRotation = targetView.rotation;
        booth.localRotation = Quaternion.identity;
        enemy.transform.SetParent(booth, false);
        enemy.transform.position = -viewOffset;
        booth.localPosition = new Vector3(0.02f, -0.02f, 0.0f);
        booth.localRotation = Quaternion.AngleAxis(200.0f, Vector3.up) * Quaternion.Inverse(viewRotation);
        Camera.main.orthographicSize = 0.22f * targetView.transform.localScale.x;

        // Limits how deep the camera renders, so anything beyond 11 units is left out of the
        // image.
        Camera.main.farClipPlane = 11.0f;

        yield return null;
        yield return new WaitForEndOfFrame();
        var clearColor = new Color32(18, 52, 0, 255);
        UIUtils.TakeScreenshot(filename, clearColor, 0);
    }

    /// <summary>
    /// Creates a shield attached to the booth, stretched to 2.7 × 1.9 × 1.9 and raised by 0.06.
    /// </summary>
    private IEnumerator IconPhoto() {
        var filename = "icon";
        var shield = GameManager.im.CreateAttach(new Item(ItemType.Id.Shield, 25, 0, 0, 0), booth, Vector3.zero, Quaternion.identity, 1.0f);
        shield.localScale = new Vector3(2.7f, 1.9f, 1.9f);
        shield.localPosition = new Vector3(0.0f, 0.06f, 0.0f);
        yield return null;
        yield return new WaitForEndOfFrame();
        var clearColor = new Color32(18, 52, 0, 255);
        UIUtils.TakeScreenshot(filename, clearColor, 0);
    }

    /// <summary>
    /// Dresses one player in three outfits. Shots are taken in the order feature_char1 (plate),
    /// feature_char3 (leather) and feature_char2 (cloth), so the file numbers do not follow capture
    /// order.
    /// </summary>
    private IEnumerator FeatureCharacters() {
        var clearColor = new Color32(18, 52, 0, 255);

        // Render 3 characters using plate 2, cloth 2, leather 2 sets.
        Camera.main.orthographicSize = 0.9f;
        var fighterItems = new Item[] {
            new Item(ItemType.Id.Plate2Head, 3, 3, 0, 0),
            new Item(ItemType.Id.Plate2Torso, 3, 3, 0, 0),
            new Item(ItemType.Id.Plate2Gloves, 3, 3, 0, 0),
            new Item(ItemType.Id.Plate2Legs, 3, 3, 0, 0),
            new Item(ItemType.Id.Plate2Feet, 3, 3, 0, 0),
            new Item(ItemType.Id.Sword2H, 16, 3, 0, 0),
        };
        var mageItems = new Item[] {
            new Item(ItemType.Id.Cloth2Head, 4, 3, 0, 0),
            new Item(ItemType.Id.Cloth2Torso, 4, 3, 0, 0),
            new Item(ItemType.Id.Cloth2Gloves, 4, 3, 0, 0),
            new Item(ItemType.Id.Cloth2Legs, 4, 3, 0, 0),
            new Item(ItemType.Id.Cloth2Feet, 4, 3, 0, 0),
            new Item(ItemType.Id.Staff, 15, 3, 0, 0),
        };
        var rogueItems = new Item[] {
            new Item(ItemType.Id.Leather2Head, 2, 3, 0, 0),
            new Item(ItemType.Id.Leather2Torso, 2, 3, 0, 0),
            new Item(ItemType.Id.Leather2Gloves, 2, 3, 0, 0),
            new Item(ItemType.Id.Leather2Legs, 2, 3, 0, 0),
            new Item(ItemType.Id.Leather2Feet, 2, 3, 0, 0),
            new Item(ItemType.Id.Mace, 2, 3, 0, 0),
        };

        // Remove all items in 1st bag.
        var bags = PlayerManager.bags;
        for (int i = 0; i < 10; i++) {
            bags.RemoveItem(PlayerBags.EQUIP_BAG, i);
        }

        var player = GameManager.pm.SpawnPlayer(Vector3.zero, Quaternion.identity);
        // The guild is set right after spawning, and 2.5 seconds pass before the player is placed
        // and dressed.
        PlayerGuild.SetCurrent(GuildInfo.Id.Rogue);
        yield return new WaitForSeconds(2.5f);

        player.transform.SetParent(transform, false);
        player.transform.localPosition = new Vector3(0.0f, -1.2f, 0.0f);
        player.transform.localRotation = Quaternion.Euler(0.0f, -20.0f, 0.0f);
        foreach (var item in fighterItems) {
            player.umaMaker.EquipItem(PlayerManager.PickEquipLocn(item), item);
        }
        yield return null;
        yield return new WaitForEndOfFrame();
        UIUtils.TakeScreenshot("feature_char1", clearColor, 0);

        // Six seconds pass before the player is re-dressed in the leather set.
        yield return new WaitForSeconds(6.0f);

        foreach (var item in rogueItems) {
            player.umaMaker.EquipItem(PlayerManager.PickEquipLocn(item), item);
        }
        player.transform.localPosition = new Vector3(0.0f, -1.2f, 0.0f);
        player.transform.localRotation = Quaternion.Euler(0.0f, -60.0f, 0.0f);
        yield return null;
        yield return new WaitForEndOfFrame();
        UIUtils.TakeScreenshot("feature_char3", clearColor, 0);

        // Starts the ItemHit motion at a tenth of normal speed. The cloth shot 1.5 seconds later
        // catches the player mid-motion, unlike the earlier static poses.
        player.StartMotion(PlayerController.MotionType.ItemHit);
        player.GetAnimator().speed = 0.1f;

        yield return new WaitForSeconds(1.5f);

        foreach (var item in mageItems) {
            player.umaMaker.EquipItem(PlayerManager.PickEquipLocn(item), item);
        }
        player.transform.localPosition = new Vector3(-0.2f, -1.2f, 0.0f);
        player.transform.localRotation = Quaternion.Euler(0.0f, -40.0f, 0.0f);
        yield return null;
        yield return new WaitForEndOfFrame();
        UIUtils.TakeScreenshot("feature_char2", clearColor, 0);
    }

    /// <summary>
    /// Uses the view's position for centring but not its rotation or scale. The turn is a fixed
    /// −140° and the zoom a fixed 0.4.
    /// </summary>
    private IEnumerator FeatureDragons() {
        var unitId = UnitType.ChromaticDragonBoss;
        var enemy = EnemyManager.SpawnEnemy(unitId, Vector3.zero, Quaternion.identity, UnitStats.Build.None, 1);
        if (enemy == null) {
            yield break;
        }

        // Set the animation to standing still.
        enemy.GetAnimator().speed = 0.0f;

        var targetView = enemy.targetView;
        if (targetView == null) {
            Debug.LogWarning("Missing target view for " + unitId.ToString());
            yield break;
        }

        // Must position object before it's reparented.
        yield return new WaitForSeconds(0.2f);
        var viewOffset = targetView.transform.position;
        booth.localRotation = Quaternion.identity;
        enemy.transform.SetParent(booth, false);
        enemy.transform.position = -viewOffset;
        booth.localPosition = new Vector3(0.0f, 0.1f, 0.0f);
        booth.localRotation = Quaternion.AngleAxis(-140.0f, Vector3.up);
        Camera.main.orthographicSize = 0.4f;

        Camera.main.farClipPlane = 11.0f;

        yield return null;
        yield return new WaitForEndOfFrame();
        var clearColor = new Color32(18, 52, 0, 255);
        UIUtils.TakeScreenshot("feature_dragon1", clearColor, 0);
    }

    /// <summary>
    /// Picks which coroutine Start runs; each value maps to one of them.
    /// </summary>
    public enum Mode {
        Manual,
        Player,
        Enemies,
        Dragon,
        Icon,
        FeatureLeft,
        FeatureRight,
    }
}
