/*
 * Runs a treasure chest that opens when the player touches it, spending a key if the chest needs
 * one. Without keys the game pauses and a message box may offer a reward advert. ChestAdvert and
 * NoChestAdvert resume time, and RewardAdResult opens the chest unless the advert was skipped.
 * Opening plays the animation, rolls loot through TreasureManager, updates quests and spawns a
 * TreasureItem to show the loot.
 */
using UnityEngine;

public class TreasureController : MonoBehaviour {
  public Animation anim;
  public bool isRoyal;
  [HideInInspector]
  public int level;
  [HideInInspector]
  public bool needsKey;
  private Transform miniMapImage;
  private bool opened;
  private float openTime;

  private void Start () {
    // The minimap marker floats 10 units above the chest and is hidden once the chest opens.
    miniMapImage = Instantiate<Transform>(GameManager.tm.treasureMiniMap);
    miniMapImage.SetParent(transform, false);
    miniMapImage.transform.localPosition = Vector3.up*10f;
  }

  private void OnTriggerEnter (Collider col) {
    // A declined key prompt leaves the chest closed, so entering again shows the prompt again.
    if (col.tag != "Player" || opened) return;
    if (needsKey) {
      // check if player has keys
      if (PlayerManager.keys <= 0) {
        bool showAdvert = AdManager.AllowRewardAd();
        // The button strings name the two methods below, and both restore timeScale to 1.
        Time.timeScale = 0f;
        string msg = "Need more keys to open big chests.";
        if (showAdvert) msg += "\nWatch a complete advert to open it?";
        MessageBoxController msgBox = GameManager.ShowMessage("Need Keys", msg);
        msgBox.SetMsgObj(gameObject);
        if (showAdvert) msgBox.AddButton("Yes", "ChestAdvert", false);
        msgBox.SetClose("No", "NoChestAdvert");
        return;
      }
      else {
        PlayerManager.keys--;
        HudController.UpdateKeys();
      }
    }
    OpenChest();
  }

  private void OpenChest() {
    // Set first so later triggers are ignored.
    opened = true;
    openTime = Time.time;
    if (miniMapImage != null) miniMapImage.gameObject.SetActive(false);
    TreasureManager.collectedChests++;
    // Every animation clip plays at five times speed.
    foreach (AnimationState anim_state in anim) {
      anim_state.speed = 5f;
    }
    anim.Play();
    CreateItem();
    GameManager.sm.PlaySound(SoundManager.Sound.OpenChest);
    if (GameManager.IsCampaignStage())
      QuestManager.UpdateQuests(QuestManager.Type.CampChests);
    if (GameManager.stageType == GameManager.StageType.Labyrinth)
      QuestManager.UpdateQuests(QuestManager.Type.LabyChests);
  }

  public bool IsOpen() {
    // True only once 1.5 seconds have passed since opening.
    return opened && Time.time > openTime + 1.5f;
  }

  public void ChestAdvert() {
    Time.timeScale = 1f;
    AdManager.ShowRewardAd("chest_open", gameObject);
  }

  public void NoChestAdvert() {
    Time.timeScale = 1f;
  }

  public void RewardAdResult(AdManager.Result result) {
    // Any result other than Skipped opens the chest.
    if (result == AdManager.Result.Skipped) {
      GameManager.ShowMessage("Advert Skipped", "Skipped watching complete advert.");
      return;
    }
    OpenChest();
  }

  void CreateItem() {
    // Key chests roll hard loot and free ones normal, but campaign stages always use the current
    // game difficulty.
    GameManager.Difficulty chestDifficulty = needsKey ? GameManager.Difficulty.Hard : GameManager.Difficulty.Normal;
    if (GameManager.IsCampaignStage()) chestDifficulty = GameManager.difficulty;
    Item item = TreasureManager.CreateTreasure(isRoyal, level, chestDifficulty);
    // Currency-like items go straight to the collected list; other items need bag space, and
    // otherwise become a bag of coins of the same tier at the chest level.
    switch (item.typeId) {
    case ItemType.Id.BagOfCoins:
    case ItemType.Id.BagOfPoints:
    case ItemType.Id.BagOfGems:
    case ItemType.Id.RuneDust:
    case ItemType.Id.ChestKey:
      TreasureManager.collectedItems.Add(item);
      break;
    default:
      PlayerBags bags = PlayerManager.bags;
      if (bags.AddItem(1, PlayerManager.numBags, item))
        TreasureManager.collectedItems.Add(item);
      else {
        item = new Item(ItemType.Id.BagOfCoins, item.tier, 0, level, 0);
        item.stars = 0;   // so that no star image is shown
        TreasureManager.collectedItems.Add(item);
      }
      break;
    }
    TreasureItem treasureItem = Instantiate<TreasureItem>(GameManager.tm.treasureItem, transform.position, transform.rotation);
    treasureItem.transform.SetParent(transform);
    treasureItem.ShowItem(item);
  }
}
