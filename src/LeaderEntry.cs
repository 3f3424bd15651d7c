/*
 * Fills one leaderboard row from a PlayFab entry and keeps that entry, so a report request can
 * pass it up to the menu.
 */
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

public class LeaderEntry : MonoBehaviour {

  public Image background;
  public Text posText;
  public Text nameText;
  public Text scoreText;

  private PlayerLeaderboardEntry lbEntry;

  public void SetEntry(PlayerLeaderboardEntry entry, bool isPlayer) {
    lbEntry = entry;
    if (isPlayer) {
      background.color = new Color(0.6f, 0.6f, 1f);
    }
    // PlayFab positions start at zero, so the first place shows as 1.
    posText.text = (entry.Position + 1).ToString();
    string name = entry.DisplayName;
    if (string.IsNullOrEmpty(name)) {
      name = "Blank";
    }
    nameText.text = name;
    scoreText.text = entry.StatValue.ToString();
  }

  public void ReportPlayer() {
    SendMessageUpwards("AskReportPlayer", lbEntry,
        SendMessageOptions.DontRequireReceiver);
  }
}
