/*
 * Shows a floating number tinted by its Type, with a currency suffix for XP and currency types,
 * plays a show animation, and recycles itself two seconds after each enable.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DamageText : MonoBehaviour
{
	public TextMeshProUGUI text;
	public Animator anim;

	/// <summary>
	/// Indexed by (int)Type, so entries must stay in enum order; for example, Coins is 4 and gets
	/// yellow.
	/// </summary>
	private static readonly Color[] colors = new Color[]
	{
		new Color(1f, .2f, .2f), // Normal hit
		new Color(1f, .6f, 0f), // Crit hit
		new Color(0f, 1f, 0f), // Heal

		// XP, currencies

		new Color(0f, .6f, 1f),
		new Color(1f, 1f, 0f),
		new Color(.8f, .6f, .2f),
		new Color(.2f, .8f, .2f),
	};

	public enum Type { Normal, Crit, Heal, XP, Coins, Wood, Food };

	private void OnEnable()
	{
		// Runs on every enable, so each reuse gets a fresh two-second timer.
		Invoke("Expire", 2f);
	}

	// Show with a type of hit

	public void ShowHit(long damage, Type type)
	{
		// Format number

		string f = FormatNum.Format(damage, (int)type >= (int)Type.Heal);

		// Currency

		switch (type)
		{
			case Type.Coins: f += Currency.Format(Currency.Id.coin); break;
			case Type.XP: f += Currency.Format(Currency.Id.xp); break;
			case Type.Wood: f += Currency.Format(Currency.Id.wood); break;
			case Type.Food: f += Currency.Format(Currency.Id.food); break;
		}

		// Set text

		text.color = colors[(int)type];
		text.text = f;

		// Trigger animation

		anim.SetTrigger(type == Type.Crit ? "ShowCrit" : "ShowHit");
	}

	private void Expire()
	{
		this.Recycle();
	}
}
