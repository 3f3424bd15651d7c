using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The privacy policy box, which also asks whether adverts may be personalised. Players in the
/// EU are asked before any advert is personalised; elsewhere personal adverts are allowed until
/// the player declines them.
/// </summary>
public class PrivacyController : MonoBehaviour {
	const string PERSONAL_ADS_KEY = "PersonalAds";	// 0 not asked, 1 allowed, -1 declined

	public static bool allowPersonalAds = false;

	public Text adsText;

	public static void CheckSettings() {
		int state = PlayerPrefs.GetInt(PERSONAL_ADS_KEY, 0);
		if (state == 0 && !TreatAsEU()) {
			state = 1;
		}
		allowPersonalAds = state > 0;
		if (state == 0) {
			ShowPolicy();
		}
	}

	// Judged by the time zone: the EU lies within UTC-1 to UTC+3, summer time included.
	public static bool TreatAsEU() {
		float offset = UnixTime.TimeZoneOffset();
		return offset >= -1f && offset <= 3f;
	}

	public static void ShowPolicy() {
		PrivacyController box = Instantiate(GameManager.inst.privacyPrefab);
		Canvas canvas = UIUtils.FindCanvas();
		if (canvas != null) {
			box.transform.SetParent(canvas.transform, false);
		}
	}

	void Start() {
		adsText.text = allowPersonalAds ? "Personalised adverts are allowed." :
				"Adverts are not personalised.";
	}

	// Button 1 allows personalised adverts and button 2 declines them.
	public void ButtonPressed(int num) {
		allowPersonalAds = num == 1;
		PlayerPrefs.SetInt(PERSONAL_ADS_KEY, allowPersonalAds ? 1 : -1);
		PlayerPrefs.Save();
		Destroy(gameObject);
	}
}
