/*
 * Drives the in-stage HUD canvas: it lays out the menu buttons, builds the ability action bar, and
 * keeps the resource bubbles, target readout, progress bar and help book up to date. Awake stores
 * the single instance in inst, so the static Update methods can be called from elsewhere and reach
 * this canvas's widgets. PauseScene and ResumeScene bracket every popup menu: time stops, the
 * player's health fraction is saved, and after the popup closes stats are rebuilt and that
 * fraction is reapplied. Start picks which widgets show from the stage type, campaign wave and
 * guild resource type, then starts an endless flashing coroutine for the equipment button.
 */
using System.Text;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

public class HudController : MonoBehaviour {
  //---
  static public HudController inst = null;
  /// <summary>
  /// Texts for the help book, one per entry of helpTexts; ShowHelpBook does nothing while it is
  /// null.
  /// </summary>
  static public string[] helpBookText;

  // *** Editor properties
  // Items immediately above player
  public GameObject   targetView;
  public Image        targetIcon;
  public Image        targetBar;
  public Text         targetText;

  // Top left
  public GameObject   miniMap;

  // Center
  public Text         chestKeys;
  public Image        progressBoss;
  public Sprite       progressBossTodo;
  public Sprite       progressBossDone;
  public Image[]      progressStars;
  public Sprite       progressStarsTodo;
  public Sprite       progressStarsDone;
  public Text         progressText;
  public Image        progressBar;
  public Image        autoHuntImage;

  // Bottom left
  public RectTransform exitBtn;
  public RectTransform settingsBtn;
  public RectTransform equipBtn;
  public RectTransform abilityBtn;
  public Image         equipImage;

  // Bottom right
  public Image         healthBubble;
  public RectTransform healthLevel;
  public Text          healthText;
  public GameObject    resDivider;
  public RectTransform energyMask;
  public Image         energyBubble;
  public RectTransform energyLevel;
  public Text          energyText;
  public RectTransform manaMask;
  public Image         manaBubble;
  public RectTransform manaLevel;
  public Text          manaText;

  // Top
  public Transform        actionBar;
  public ActionImage      actionPrefab;
  public Transform        activeStates;

  public GameObject       helpBook;
  public Text[]           helpTexts;

  public RectTransform    settingsPrefab;
  public RectTransform    equipPrefab;
  public RectTransform    abilityPrefab;

  /// <summary>
  /// True only when the current campaign wave already has 3 stars; otherwise ToggleAutoHunt shows a
  /// notice instead.
  /// </summary>
  private bool            allowAutoHunt;
  /// <summary>
  /// Fraction of max health saved by PauseScene and multiplied back in ResumeScene.
  /// </summary>
  private float           healthPercent = 100.0f;

  // *** MonoBehaviour methods
  private void Awake() {
    inst = this;
  }

  private void Start() {
    miniMap.SetActive(GameManager.showMiniMap);
    SetupMenuBtns();

    if(GameManager.IsCombatStage()) {
      SetupActionBar();
    } else {
      healthBubble.transform.parent.gameObject.SetActive(false);
      resDivider.transform.parent.gameObject.SetActive(false);
      actionBar.transform.gameObject.SetActive(false);
    }

    // Auto hunt is offered only on non-final campaign waves other than the tutorial wave, and
    // stays dimmed unless the wave has 3 stars.
    if(GameManager.IsCampaignStage() &&
       GameManager.wave < CampSelController.MaxWave(GameManager.stage) &&
       GameManager.wave != GameManager.TUTORIAL_WAVE) {
      autoHuntImage.gameObject.SetActive(true);
      int stars = AchManager.GetCampStars(GameManager.stage,
                                             GameManager.wave,
                                             GameManager.difficulty);
      allowAutoHunt = (stars >= 3);
      if(allowAutoHunt) {
        autoHuntImage.GetComponentInChildren<Text>().color = Color.white;
        ShowAutoHuntOn(false);
      }
    }

    if(GameManager.stageType == GameManager.StageType.Labyrinth) {
      chestKeys.text = PlayerManager.keys.ToString();
      chestKeys.transform.parent.gameObject.SetActive(true);
    }

    StartCoroutine(FlashMenuBtns());
  }

  public void SetupMenuBtns() {
    RectTransform canvasRect = transform as RectTransform;
    // Space left on each side of a 640-unit-wide centre. For example, width 1000 gives margin 180,
    // so spacing is clamp(60/3, 10, 20) = 20: exit at x 20 and settings at x 100, side by side.
    float margin = (canvasRect.rect.width-640.0f) / 2;
    if(margin >= 150.0f) {
      // Extra space on the sides
      float spacing = Mathf.Clamp((margin-120.0f) / 3.0f, 10.0f, 20.0f);
      exitBtn.anchoredPosition     = new Vector2( spacing, 10.0f);
      settingsBtn.anchoredPosition = new Vector2(60.0f + 2.0f*spacing, 10.0f);
      // Negative x mirrors the exit and settings positions for the equip and ability pair.
      equipBtn.anchoredPosition    = new Vector2(-spacing, 10.0f);
      abilityBtn.anchoredPosition  = new Vector2(-60.0f - 2.0f*spacing, 10.0f);
    } else {
      // Extra space on the top
      float spacing = Mathf.Clamp((margin-60.0f) / 2.0f, 0.0f, 10.0f);
      exitBtn.anchoredPosition     = new Vector2( spacing, 10.0f);
      settingsBtn.anchoredPosition = new Vector2( spacing, 90.0f);
      equipBtn.anchoredPosition    = new Vector2(-spacing, 10.0f);
      abilityBtn.anchoredPosition  = new Vector2(-spacing, 90.0f);
    }
  }

  /// <summary>
  /// One cycle lasts 0.8 s: white for 0.4 s, then red for 0.4 s if any normal bag or the rune bag
  /// is full. WaitForSeconds follows scaled time, so flashing halts while timeScale is 0.
  /// </summary>
  private IEnumerator FlashMenuBtns() {
    var flashWait = new WaitForSeconds(0.4f);
    while(true) {
      equipImage.color = Color.white;
      yield return flashWait;

      if(PlayerManager.bags.BagsFull(1, PlayerManager.numBags) ||
         PlayerManager.bags.BagsFull(PlayerBags.RUNE_BAG, PlayerBags.RUNE_BAG)) {
        equipImage.color = new Color(1,0.4f,0.4f);
        if(!TutorialSystem.IsDone(TutorialSystem.ID.InvFull)) {
          TutorialSystem ttb = GameManager.ts.Show(
            TutorialTextBox.Position.Low,
            "The equipment icon will flash\n"+
            "when equipment bags are full.", true);
          ttb.AddArrow(equipBtn.transform, true, -135.0f);
          // Marked done right after showing, so this tip appears once.
          TutorialSystem.SetDone(TutorialSystem.ID.InvFull);
        }
      }
      yield return flashWait;
    }
  }

  public void SetupActionBar() {
    // Create an empty and selected ActionImage for each slot
    ActionImage[] empty = new ActionImage[AbilityManager.MAX_MANAGED];
    ActionImage[] sel = new ActionImage[AbilityManager.MAX_MANAGED];
    // Each slot gets two images: one in the bar above the player and one, hidden at first, in the
    // ready column. The ability manager then owns both arrays.
    for(int i=0; i<empty.Length; ++i) {
      // Normal action above player
      empty[i] = Instantiate(actionPrefab);
      var rt = (RectTransform)empty[i].transform;
      rt.SetParent(actionBar, false);
      // Slots sit 80 units apart, with slot 2 at x 0.
      rt.anchoredPosition = new Vector2(80.0f*(i-2), 0);

      // Ready action on bottom left
      sel[i] = Instantiate(actionPrefab);
      var rt2 = (RectTransform)sel[i].transform;
      rt2.gameObject.SetActive(false);
      rt2.SetParent(activeStates, false);
      rt2.anchoredPosition = new Vector2(0, 80.0f*i);
    }
    GameManager.am.SetManagedImages(empty, sel);

    switch(PlayerGuild.current.info.resType) {
    case GuildInfo.ResType.Energy:
      manaMask.gameObject.SetActive(false);
      break;
    case GuildInfo.ResType.Mana:
      energyMask.gameObject.SetActive(false);
      break;
    // With both resources, each mask is resized to half the bubble and the texts are moved ±30 so
    // the two readouts sit side by side with the divider between them.
    case GuildInfo.ResType.Both:
      energyMask.offsetMax = new Vector2(64, 64);
      manaMask.offsetMin = new Vector2(-64, -64);
      (energyText.transform as RectTransform).anchoredPosition =
                                                new Vector2(-30, 0);
      (manaText.transform as RectTransform).anchoredPosition =
                                                new Vector2(30, 0);
      resDivider.SetActive(true);
      break;
    }
  }

  public void ZoomMapIn() {
    // A change of ±5 is saved at once, so the zoom persists.
    CameraRig.MiniCamSize -= 5;
    GameManager.SaveOptions();
  }

  public void ZoomMapOut() {
    CameraRig.MiniCamSize += 5;
    GameManager.SaveOptions();
  }

  public void ShowEquip() {
    PauseScene();
    Instantiate(equipPrefab);
  }

  public void ShowAbility() {
    PauseScene();
    Instantiate(abilityPrefab);
  }

  public void ShowSettings() {
    PauseScene();
    Instantiate(settingsPrefab);
  }

  // *** Campaign Specific
  public void ToggleAutoHunt() {
    // The message box calls back into this object by method name, so "ResumeScene" must match the
    // method below.
    if(!allowAutoHunt) {
      PauseScene();
      MessageBoxController mbc = GameManager.ShowMessage("Auto Hunt",
          "Auto hunt is only available\n" +
                      "on campaign waves you have\n" +
                      "already completed with 3 stars.");
      mbc.SetMsgObj(gameObject);
      mbc.SetClose("OK", "ResumeScene");
      return;
    }

    PlayerController player = PlayerManager.current;
    if(player != null) {
      player.ToggleAutoHunt();
    }
  }

  public void ShowAutoHuntOn(bool isOn) {
    autoHuntImage.color = (isOn ?
        new Color(0,0.8f,0) : new Color(0.2f,0.6f,0.8f));
  }
  // ***

  public void CheckExit() {
    PauseScene();
    // Any stage type not listed keeps the campaign label. The lower-cased form fills the question,
    // for example "Exit the tower floor?".
    string type = "Campaign Wave";
    if(GameManager.stageType == GameManager.StageType.Tower) {
      type = "Tower Floor";
    }
    if(GameManager.stageType == GameManager.StageType.IdleMine) {
      type = "Gold Mine";
    }
    if(GameManager.stageType == GameManager.StageType.Labyrinth) {
      type = "Labyrinth";
    }
    if(GameManager.stageType == GameManager.StageType.RoyalDragons) {
      type = "Royal Dragons";
    }

    MessageBoxController mbc = GameManager.ShowMessage(
        "Exit " + type,
        "Exit the " + type.ToLower() + "?");
    mbc.SetMsgObj(gameObject);
    mbc.AddButton("Yes", "ExitScene", false);
    mbc.SetClose("No", "ResumeScene");
  }

  /// <summary>
  /// Called by name from the exit dialog's Yes button. Without a player, town is loaded directly;
  /// otherwise the player's own finish path handles leaving.
  /// </summary>
  public void ExitScene() {
    PlayerController player = PlayerManager.current;
    if(player == null) {
      GameManager.LoadScene("MainTown", true);
    } else {
      player.CloseFinish();
    }
  }

  /// <summary>
  /// With no current player, as ExitScene allows, only the time is paused.
  /// </summary>
  private void PauseScene() {
    // Stops physics, animation and scaled-time coroutines while a popup is open.
    Time.timeScale = 0.0f;

    PlayerController player = PlayerManager.current;
    if(player == null) return;
    // Saved as a fraction because the popup may change equipment and therefore max health.
    healthPercent = (float)player.health / (float)player.stats.maxHealth;
  }

  public void ResumeScene() {
    Time.timeScale = 1.0f;

    PlayerController player = PlayerManager.current;
    if(player == null) return;
    // Stats are rebuilt first so the restored health uses the new max. For example, 50/200 saved
    // as 0.25 becomes 100 after max rises to 400.
    PlayerManager.InitStats();
    player.health = (long)Mathf.Round(healthPercent * player.stats.maxHealth);
    player.SetAttackRange();
    GameManager.am.UpdateManagedImages();
    player.UpdateAnimations();
    UpdateHealth(player);
    UpdateEnergy(player);
    UpdateMana(player);

    // ResumeScene also closes the help book, which has no separate close method here.
    if(helpBook.activeSelf) {
      helpBook.SetActive(false);
    }
  }

  /// <summary>
  /// Hides the view for a missing or dead unit, or one with no enemy sprite. The activeSelf checks
  /// avoid redundant SetActive calls on every update.
  /// </summary>
  public static void UpdateTargetView(UnitController unit) {
    if(unit == null || unit.health <= 0) {
      if(inst.targetView.activeSelf) {
        inst.targetView.SetActive(false);
      }
      return;
    }

    Sprite sprite = EnemyInfo.GetSprite(unit.stats.type);
    if(sprite == null) {
      if(inst.targetView.activeSelf) {
        inst.targetView.SetActive(false);
      }
      return;
    }

    long maxHealth = unit.stats.maxHealth;
    long health = unit.health;
    inst.targetIcon.sprite = sprite;
    inst.targetBar.fillAmount = (float)health / (float)maxHealth;
    inst.targetText.text = FormatNum.Format(health, false);

    if(!inst.targetView.activeSelf) {
      inst.targetView.SetActive(true);
    }
  }

  public static void UpdateHealth(PlayerController player) {
    if(inst != null) {
      inst.SetBubble(inst.healthBubble, inst.healthLevel, inst.healthText,
         "Health", player.health, player.stats.maxHealth);
    }
  }

  public static void UpdateEnergy(PlayerController player) {
    if(inst != null) {
      inst.SetBubble(inst.energyBubble, inst.energyLevel, inst.energyText,
         "Energy", player.energy, player.stats.maxEnergy);
    }
  }

  public static void UpdateMana(PlayerController player) {
    if(inst != null) {
      inst.SetBubble(inst.manaBubble, inst.manaLevel, inst.manaText,
         "Mana", player.mana, player.stats.maxMana);
    }
  }

  // *** Labyrinth Specific
  public static void UpdateKeys() {
    if(inst != null) {
      inst.chestKeys.text = PlayerManager.keys.ToString();
    }
  }

  /// <summary>
  /// For example, ("Kills", 3, 10) shows "Kills 3/10" with the bar 30% full.
  /// </summary>
  public void ShowProgress(string label, int num, int goal) {
    GameObject obj = progressText.transform.parent.gameObject;
    if(!obj.activeSelf) {
      obj.SetActive(true);
    }

    StringBuilder sb = new StringBuilder();
    progressText.text = sb.Append(label).Append(' ')
                          .Append(num).Append('/').Append(goal).ToString();
    if(!progressText.gameObject.activeSelf) {
      progressText.gameObject.SetActive(true);
    }
    progressBar.fillAmount = (float)num / (float)goal;
  }

  // Used for normal or boss waves that have 3 stars each
  // progress must be in the range 0-3
  public void ShowStarProgress(float progress) {
    GameObject obj = progressText.transform.parent.gameObject;
    if(!obj.activeSelf) {
      obj.SetActive(true);
    }

    // The final wave of a campaign stage uses one boss icon instead of stars.
    bool bossStage = false;
    if(GameManager.IsCampaignStage() &&
       GameManager.wave == CampSelController.MaxWave(GameManager.stage)) {
      bossStage = true;
    }

    // Number of stars reached so far, at least 1. For example, progress 1.4 gives ceil 2: star 0
    // done (1.4 >= 1), star 1 still to do.
    int currentStars = Mathf.Clamp(
      Mathf.CeilToInt(progress), 1, 3);

    if(bossStage) {
      progressBoss.sprite = (progress >= 1.0f ?
        progressBossDone : progressBossTodo);
      progressBoss.gameObject.SetActive(true);
    } else {
      for(int i=0; i<currentStars; ++i) {
        progressStars[i].sprite = progress >= i+1 ?
          progressStarsDone : progressStarsTodo;
        progressStars[i].gameObject.SetActive(true);
      }
    }

    // Fraction within the current star. For example, 1.4 - 1 = 0.4 shows "40%"; progress 3 gives
    // currentStars 3 and 100%.
    float numProgress = progress - (currentStars-1);
    progressText.text = ((int)(numProgress*100)) + "%";
    if(!progressText.gameObject.activeSelf) {
      progressText.gameObject.SetActive(true);
    }
    progressBar.fillAmount = numProgress;
  }

  public void ShowTimeProgress(float remain, float initial) {
    GameObject obj = progressText.transform.parent.gameObject;
    if(!obj.activeSelf) {
      obj.SetActive(true);
    }

    progressText.text = FormatNum.FormatSecs((long)remain, (long)initial);
    if(!progressText.gameObject.activeSelf) {
      // The text height is set to 30 only when the text is first shown.
      RectTransform rt = (RectTransform)progressText.transform;
      Vector2 size = rt.sizeDelta;
      size.y = 30;
      rt.sizeDelta = size;
      progressText.gameObject.SetActive(true);
    }
    // The bar drains as time runs out, from full at remain == initial to empty at 0.
    progressBar.fillAmount = remain / initial;
  }

  public void HideProgress() {
    // Only the container is hidden; star and boss images keep their last state for the next show.
    GameObject obj = progressText.transform.parent.gameObject;
    if(obj.activeSelf) {
      obj.SetActive(false);
    }
  }

  // *** Internal methods
  private void SetBubble(Image bubble, RectTransform level, Text text,
                         string label, long val, long max) {
    // A max of 0 or less counts as empty rather than dividing by zero; the result is then clamped
    // to 0..1.
    float span = (max > 0 ? (float)val / (float)max : 0);
    float fillAmt = Mathf.Clamp01(span);
    bubble.fillAmount = fillAmt;
    // The level line is drawn only when the bubble is partly full; empty and full bubbles hide it.
    if(fillAmt > 0.0f && fillAmt < 1.0f) {
      // The line moves from -58 to +58 units as the bubble fills.
      level.anchoredPosition = new Vector2(0, (fillAmt-0.5f)*116.0f);
      // Scales the line to the circle's chord width at that height. For example, fill 0.25 gives
      // acos(-0.5) = 120°, sin = 0.866 at y -29; fill 0.5 gives full width at y 0.
      float scale = Mathf.Sin(Mathf.Acos(2*fillAmt-1));
      level.localScale = new Vector3(scale, scale, 1.0f);
      if(!level.gameObject.activeSelf) {
        level.gameObject.SetActive(true);
      }
    } else if(level.gameObject.activeSelf) {
      level.gameObject.SetActive(false);
    }

    if(max > 0) {
      // Negative values display as 0; with max 0 or less the label keeps its old text.
      text.text = label + "\n" + FormatNum.Format(Mathf.Max((float)val, 0.0f), false);
    }
  }

  public void ShowHelpBook() {
    if(helpBookText == null) {
      return;
    }
    // Time runs while the book is open; ResumeScene hides it again.
    Time.timeScale = 1.0f;
    for(int i=0; i<helpTexts.Length; ++i) {
      // Text boxes beyond the supplied entries are blanked.
      helpTexts[i].text = i < helpBookText.Length ? helpBookText[i] : "";
    }
    helpBook.SetActive(true);
  }
}
