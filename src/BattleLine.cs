/*
 * Stretches a UI image between two anchored points: centred at their midpoint, turned from the x
 * axis toward p2, width scaled by length/200, tinted by allow.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleLine : MonoBehaviour
{
	private static Color activeColor = new Color(0.2f, 0.4f, 1.0f);
	private static Color disabledColor = new Color(0.6f, 0.2f, 0.0f);

	public void Init(Vector3 p1, Vector3 p2, bool allow)
	{
		RectTransform rt = (RectTransform)transform;
		rt.anchoredPosition = (p1 + p2) / 2.0f;
		rt.localRotation = Quaternion.FromToRotation(Vector3.right, p2 - p1);
		rt.localScale = new Vector3((p2-p1).magnitude / 200.0f, 1, 1);
		GetComponent<Image>().color = allow ? activeColor : disabledColor;
	}
}
