/*
 * Shows one tool, storage or research entry. Level 0 reads Undiscovered, and level 10 or above
 * hides the action button.
 */
using UnityEngine;
using UnityEngine.UI;

public class MineUpgradeButton : MonoBehaviour {
  public const int RESEARCH_OFFSET = 100;
  public Image icon;
  public Text labelText;
  public Text levelText;
  public Text buttonText;

  private int idNum;

  public void SetUpgrade(int id, Sprite sprite, string label, int level) {
    idNum = id;
    icon.sprite = sprite;
    labelText.text = label;
    if (level > 0) {
      levelText.text = "Level " + level;
      if (level < 10) {
        buttonText.text = id >= RESEARCH_OFFSET ? "Research" : "Upgrade";
        buttonText.transform.parent.gameObject.SetActive(true);
      } else {
        buttonText.transform.parent.gameObject.SetActive(false);
      }
    } else {
      levelText.text = "Undiscovered";
      buttonText.transform.parent.gameObject.SetActive(false);
    }
  }

  public void Clicked() {
    // Sends this entry's id up the hierarchy to an UpgradeDetails method, such as
    // MineMenuController's.
    SendMessageUpwards("UpgradeDetails", idNum);
  }
}
