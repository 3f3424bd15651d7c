using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BattleDifficulty : MonoBehaviour, IPointerClickHandler
{
	public Image	btnBg;
	public Sprite	activeSprite;
	public Sprite	lockedSprite;
	public GameObject		bossIcon;
	/// <summary>
	/// A boss battle shows only the boss icon, and only once it has at least one star. Any other
	/// battle shows the one icon for its stars.
	/// </summary>
	public GameObject[]	starIcons; // in order off, bronze, silver, gold
	private GameManager.Difficulty difficulty;
	private bool	allow;

	public void Init(GameManager.Difficulty difficulty, bool boss, bool allow, int stars)
	{
		this.difficulty = difficulty;
		this.allow = allow;
		btnBg.sprite = allow ? activeSprite : lockedSprite;
		bool showBoss = boss && stars > 0;
		if (bossIcon.activeSelf != showBoss)
			bossIcon.SetActive(showBoss);
		for (int i = 0; i < starIcons.Length; i++)
		{
			bool showStar = !boss && i == stars;
			if (starIcons[i].activeSelf != showStar)
				starIcons[i].SetActive(showStar);
		}
	}

    public void OnPointerClick(PointerEventData data)
    {
		if (allow)
		{
			// Locked buttons ignore clicks.
			SendMessageUpwards("DifficultyClick", difficulty);
		}
    }
}
