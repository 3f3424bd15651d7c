/*
 * Lays out one tutorial hint box, and its OK button hides the current tutorial display.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialTextBox : MonoBehaviour
{
	public enum Position
	{
		High,
		Middle,
		Low
	};

	public Text text;
	public GameObject okButton;

	public void SetUp(Position pos, string str, bool withOK)
	{
		// Middle keeps the prefab's anchors, while High and Low anchor at 75% and 25% of the
		// parent's height.
		if (pos != Position.Middle)
		{
			float yPos = pos == Position.High ? 0.75f : 0.25f;
			Vector2 anchor = new Vector2(0.5f, yPos);
			RectTransform rt = (RectTransform) transform;
			rt.anchorMin = anchor;
			rt.anchorMax = anchor;
		}

		text.text = GameManager.PlatformClickStr(str);

		// Passing false leaves the button in its prefab state instead of hiding it.
		if (withOK)
		{
			okButton.SetActive(true);
		}
	}

	public void ClickedOK()
	{
		GameManager.ts.Hide();
	}
}
