/*
 * Runs the leaderboard menu: a book of boards, one opened board with its top list and the list
 * around the player, a name editor and a report dialog. It registers its object with CloudManager
 * and asks for the scores to be reported. Its requests to CloudManager are answered through the
 * methods starting with Cloud, and lbNum tracks which view is open.
 */
using System.Collections.Generic;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

public class LeaderMenuController : MonoBehaviour {

  /// <summary>
  /// Indexed by the board number passed to ShowLeaderboard.
  /// </summary>
  public static string[] leaderboardNames = {
    "Nomad Level", "Rogue Level", "Mage Level", "Warrior Level",
    "Paladin Level", "Summoner Level", "Archer Level", "Warlock Level",
    "Hunter Level", "Knight Level", "Battlemage Level", "Darkknight Level",
    "Dragoon Level", "Hero Level", "Campaign Stars", "Royal Dragons"
  };

  public Text titleText;
  public GameObject bookPanel;
  public GameObject leaderPanel;
  public Text playerNameText;
  public LeaderEntry entryPrefab;
  public RectTransform topList;
  public RectTransform nearList;
  public GameObject editNameBox;
  public TMP_InputField editNameText;
  public GameObject editNameBtn;
  public RectTransform editNameWait;
  public GameObject reportPlayerBox;
  public TMP_Text reportPlayerText;
  public Image[] reportRadios;
  public Sprite radioOn;
  public Sprite radioOff;
  public Button reportPlayerBtn;

  /// <summary>
  /// Indexed by the same number as reportRadios, through reportNum.
  /// </summary>
  private static string[] reportReasons = {
    "hacking or cheating", "inappropriate player name"
  };

  private const int maxShowNear = 9;

  /// <summary>
  /// -1 while the book of boards is shown, otherwise the open board's index.
  /// </summary>
  private int lbNum = -1;
  /// <summary>
  /// Nonzero while a name change is pending; Update turns the wait icon only then.
  /// </summary>
  private float editNameStart;

  private string reporteeId;
  private int reportNum;

  void Start () {
    CloudManager.SetNotifyObj(gameObject);
    CloudManager.ReportScores();
  }

  void Update () {
    if (editNameStart > 0) {
      // spin it
      float angle = (Time.time - editNameStart) * 180 % 360;
      editNameWait.localRotation = Quaternion.AngleAxis(angle, Vector3.back);
    }
  }

  /// <summary>
  /// Clears both lists before requesting new data, so old rows never show under a new title. The
  /// player's name is fetched only until it has been shown once.
  /// </summary>
  public void ShowLeaderboard(int num) {
    lbNum = num;
    titleText.text = leaderboardNames[lbNum];
    bookPanel.SetActive(false);

    // Clear old player list
    foreach (Transform child in topList) {
      Destroy(child.gameObject);
    }
    foreach (Transform child in nearList) {
      Destroy(child.gameObject);
    }

    leaderPanel.SetActive(true);
    CloudManager.inst.LoadLeaderboardTop(num);
    CloudManager.inst.LoadLeaderboardNear(num);
    if (!playerNameText.gameObject.activeSelf) {
      CloudManager.inst.GetPlayerName();
    }
  }

  /// <summary>
  /// Rows are cleared again because results may arrive more than once. The player's own row gets
  /// the highlighted background.
  /// </summary>
  public void CloudTopEntries(List<PlayerLeaderboardEntry> cloudList) {
    foreach (Transform child in topList) {
      Destroy(child.gameObject);
    }

    string playerId = CloudManager.GetPlayFabId();
    int count = cloudList.Count;
    for (int i = 0; i < count; i++) {
      PlayerLeaderboardEntry entry = cloudList[i];
      if (entry.StatValue <= 0) {
        // Only print the top players that have actually played
        continue;
      }
      bool isPlayer = entry.PlayFabId.Equals(playerId);
      LeaderEntry item = Instantiate<LeaderEntry>(entryPrefab);
      item.transform.SetParent(topList, false);
      item.SetEntry(entry, isPlayer);
    }
  }

  public void CloudNearEntries(List<PlayerLeaderboardEntry> cloudList) {
    foreach (Transform child in nearList) {
      Destroy(child.gameObject);
    }
    string playerId = CloudManager.GetPlayFabId();

    // Stays -1 when the player has no scored entry, which starts the window at index 0.
    int playerAt = -1;
    int count = cloudList.Count;
    for (int i = 0; i < count; i++) {
      PlayerLeaderboardEntry entry = cloudList[i];
      if (entry.StatValue <= 0) {
        // Ignore people without stats
        continue;
      }
      if (entry.PlayFabId.Equals(playerId)) {
        playerAt = i;
      }
    }

    // The window shows up to 9 entries starting 4 before the player, so the player sits in the
    // middle. For example, if playerAt is 10, the window shows indexes 6 through 14. Entries with
    // zero score inside the window are skipped, so fewer may appear.
    int startAt = 0;
    // A player at index 4 or less starts the window at 0; for example, index 2 shows indexes 0 to
    // 8.
    if (playerAt > 4) {
      startAt = playerAt - 4;
    }
    for (int i = startAt; i < count && i < startAt + maxShowNear; i++) {
      PlayerLeaderboardEntry entry = cloudList[i];
      if (entry.StatValue <= 0) {
        // Ignore people without stats
        continue;
      }
      bool isPlayer = entry.PlayFabId.Equals(playerId);
      LeaderEntry item = Instantiate<LeaderEntry>(entryPrefab);
      item.transform.SetParent(nearList, false);
      item.SetEntry(entry, isPlayer);
    }
  }

  public void CloudPlayerName(string playerName) {
    playerNameText.text = playerName;
    playerNameText.gameObject.SetActive(true);
  }

  public void EditPlayerName() {
    editNameBox.SetActive(true);
    editNameText.text = playerNameText.text;
  }

  /// <summary>
  /// Trims the name. An unchanged name closes the editor without a request, and a name with any
  /// listed punctuation shows an error and keeps the editor open.
  /// </summary>
  public void ApplyPlayerName() {
    string newName = editNameText.text.Trim();
    if (newName.Equals(playerNameText.text)) {
      editNameBox.SetActive(false);
      return;
    }

    string badchars = "!\"#$%&'()*+,-./:;<=>?@[\\]^_`{|}~";
    char[] chars = badchars.ToCharArray();
    if (newName.IndexOfAny(chars) >= 0) {
      GameManager.ShowMessage("Bad Player Name", "Player names cannot contain " +
          "any\nof the following special characters\n" + badchars);
      return;
    }

    editNameWait.gameObject.SetActive(true);
    editNameStart = Time.time;

    CloudManager.inst.ChangePlayerName(newName);
  }

  /// <summary>
  /// On failure the editor stays open with the typed name so it can be tried again. On success the
  /// open board reloads to show the new name.
  /// </summary>
  public void CloudNameChanged(bool success) {
    editNameWait.gameObject.SetActive(false);
    editNameStart = 0;
    if (success) {
      editNameBox.SetActive(false);
      playerNameText.text = editNameText.text.Trim();
      
      if (lbNum >= 0) {
        ShowLeaderboard(lbNum);  // Reload it with the new name
      }
    }
  }

  /// <summary>
  /// Clears every radio and disables the send button, so a reason must be picked before sending.
  /// </summary>
  public void AskReportPlayer(PlayerLeaderboardEntry entry) {
    reporteeId = entry.PlayFabId;
    reportNum = 0;
    reportPlayerText.text = "Report player " + entry.DisplayName;

    for (int i = 0; i < reportRadios.Length; i++) {
      reportRadios[i].sprite = radioOff;
    } 
    reportPlayerBtn.interactable = false;

    reportPlayerBox.SetActive(true);
  }

  public void SelectReportReason(int num) {
    reportNum = num;
    for (int i = 0; i < reportRadios.Length; i++) {
      reportRadios[i].sprite = (i == reportNum ? radioOn : radioOff);
    }
    reportPlayerBtn.interactable = true;
  }

  public void SendPlayerReport() {
    CloudManager.inst.ReportPlayer(reporteeId, reportReasons[reportNum]);
    reportPlayerBox.SetActive(false);
  }

  /// <summary>
  /// Each call closes one level: the name editor, then the report dialog, then the open board back
  /// to the book, and only then destroys the whole menu.
  /// </summary>
  public void CloseMenu() {
    if (editNameBox.activeSelf) {
      editNameBox.SetActive(false);
      return;
    }
    if (reportPlayerBox.activeSelf) {
      reportPlayerBox.SetActive(false);
      return;
    }

    if (lbNum >= 0) {
      lbNum = -1;
      titleText.text = "Leaderboards";
      bookPanel.SetActive(true);
      leaderPanel.SetActive(false);
      return;
    }

    Destroy(gameObject);
  }
}
