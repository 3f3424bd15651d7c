/*
 * World-space health bar that turns to face the camera each late frame. It offers setters for
 * color, width, fill and visibility, and spawns floating damage numbers under its canvas.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthBar : MonoBehaviour {

	public Transform canvas;
    public Image healthBar;

	void LateUpdate() {
		transform.rotation = Camera.main.transform.rotation;
	}

	public void SetColor(Color color) {
		healthBar.color = color;
	}

	public void SetBarScale(float scale) {
		// Width is capped at 1.6 times base; smaller values pass unchanged, including zero or
		// negative.
		if (scale > 1.6f) {
			scale = 1.6f;
		}
		healthBar.transform.localScale = new Vector3(scale, 1, 1);
	}

	public void IdleMineOffset() {
		canvas.localPosition = new Vector3(0, -50, -4);
		canvas.localScale = new Vector3(0.8f, 0.8f, 0.8f);
	}

	public void ShowBar(bool show) {
		healthBar.gameObject.SetActive(show);
	}

	public void SetFill(float fill) {
		healthBar.fillAmount = Mathf.Clamp01(fill);
	}
	
	public void ShowHit(long damage, DamageText.Type dmgType) {
		// Hit numbers show only when the DmgNums confirmation setting is on.
		if (!GameManager.confirmations[(int)GameManager.ConfirmOption.DmgNums]) {
			return;
		}
		// The bar object is reactivated so the spawned text can show. Its local transform is reset
		// after parenting so it sits 30 units above the canvas origin.
		if (!gameObject.activeSelf) {
			gameObject.SetActive(true);
		}
		DamageText txt = GameManager.em.damageText.Spawn(Vector3.zero);
		txt.transform.SetParent(canvas);
		txt.transform.localPosition = new Vector3(0, 30, 0);
		txt.transform.localScale = Vector3.one;
		txt.transform.localRotation = Quaternion.identity;
		txt.ShowHit(damage, dmgType);
	}
}
