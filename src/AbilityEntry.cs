using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

// One ability of a guild's book in the guild hall, with the level or rank it needs.
// Clicking it asks the guild hall to show the ability's details.
public class AbilityEntry : MonoBehaviour, IPointerClickHandler {
	public Image icon;
	public Text title;
	public Text reqText;
	public GameObject highlight;

	private int level;

	public void Init (GuildInfo.Id guildId, int level, AbilityInfo info, bool selected) {
		this.level = level;
		icon.sprite = GameManager.am.GetSprite (guildId, level);
		title.text = info.label;

		// A negative requirement is a rank rather than a level.
		int req = AbilityManager.levelReq [level];
		reqText.text = req >= 0 ? "Level " + req : "Rank " + GuildInfo.GetInfo (guildId).RankName (-req);
		// Abilities the player has not reached are greyed out, with the requirement in red.
		bool have = AbilityManager.HaveLevel (guildId, level);
		icon.color = have ? Color.white : new Color (0.4f, 0.4f, 0.4f);
		reqText.color = have ? new Color (0.0f, 0.4f, 0.0f) : new Color (0.4f, 0.0f, 0.0f);
		highlight.SetActive (selected);
	}

	public void OnPointerClick (PointerEventData data) {
		SendMessageUpwards ("AbilityClicked", level, SendMessageOptions.DontRequireReceiver);
	}
}
