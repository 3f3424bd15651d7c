/*
 * Shows an xp gain popup: SetMessage fills its title and message, and ShowGain starts a coroutine
 * that, after half a second, fills the level bar from the given level and xp over the length of a
 * flip sound. The popup is removed only by its button.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class XpGainBoxController : MonoBehaviour {
	public Text titleText;
	public TextMeshProUGUI msgText;
	public Text levelText;
	public Image xpMask;
	public Text xpVal;
	public AudioSource audioSrc;

	public void SetMessage(string title, string msg) {
		titleText.text = title;
		msgText.text = msg;
	}

	public void ShowGain(int origLevel, long origXp, long gainXp) {
		StartCoroutine(DisplayXpBar(origLevel, origXp, gainXp));
	}

	System.Collections.IEnumerator DisplayXpBar(int origLevel, long origXp,
		long exp) {
		yield return new WaitForSecondsRealtime(0.5f);
		PlayerGuild pg = PlayerGuild.current;
		GuildInfo guildInfo = pg.info;
		// The rank name is read once, so it stays the same while the level climbs.
		string rankName = guildInfo.RankName((int)pg.rank);
		int level = origLevel;
		float xp = origXp;
		float duration = GameManager.sm.PlaySound3D(
			audioSrc, SoundManager.Sound.FlipItems
		);
		int steps = Mathf.Max((int)(duration * 10.0f), 1);
		float period = duration / steps;
		float xpRate = (float)exp / steps;
		StringBuilder builder = new StringBuilder();
		for (int s = 1; s <= steps; ++s) {
			yield return new WaitForSecondsRealtime(period);
			xp += xpRate;
			long nlXp = guildInfo.NextLevelXp(level);
			// One step can cross several levels; leftover xp carries into each following level.
			while (Mathf.Round(xp) >= nlXp) {
				xp -= nlXp;
				++level;
				nlXp = guildInfo.NextLevelXp(level);
			}
			builder.Length = 0;
			builder.Append("Level ").Append(level).Append(' ').Append(
				rankName
			);
			levelText.text = builder.ToString();
			// The level text stays hidden until the first step updates it.
			if (!levelText.gameObject.activeSelf) {
				levelText.gameObject.SetActive(true);
			}
			xpMask.fillAmount = xp / nlXp;
			xpVal.text =
				FormatNum.Format(Mathf.Round(xp)) + " / " +
				FormatNum.Format(nlXp);
		}
	}

	public void ButtonPressed() {
		Destroy(gameObject);
	}

}
