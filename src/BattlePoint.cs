using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Clickable battle-map marker; Init must run before clicks, since idx is only set there.
/// </summary>
public class BattlePoint : MonoBehaviour, IPointerClickHandler {
	public	bool	allow;
	public	int		stage;		// The battle stage.
	public	int		wave;		// The Wave of the battle stage.
	public	bool	boss;		// True if this is a boss fight.

	private	int		idx;		// Battle index for this point.

	private	static Color activeColor	= new Color( 1.0f, 1.0f, 1.0f );
	private	static Color disabledColor	= new Color( 0.2f, 0.2f, 0.2f );

	public void Init( int idx, int stage, int wave, bool boss, Vector3 p, bool allow ) {
		this.idx	= idx;
		this.stage	= stage;
		this.wave	= wave;
		this.boss	= boss;
		this.allow	= allow;

		// Position the button graphics on the screen
		RectTransform RT = transform as RectTransform;
		RT.anchoredPosition = p;
		RT.localScale       = Vector3.one;

		// If the point is allowed, change the color of the button to a more visible color.
		// Otherwise, tint the button with a very dark color.
		Graphic G = GetComponent<Image>();
		G.color = allow ? activeColor : disabledColor;
	} //method

	/// <summary>
	/// Clicks on a point created with allow false are ignored, so the dark tint and the lack of
	/// response always go together.
	/// </summary>
	public void OnPointerClick( PointerEventData data ) {
		// Respond only if this battle point is enabled.
		if ( allow ) {
			// Notify the activity about this point whenever clicked.
			SendMessageUpwards( "BattleClick", idx );
		} //if
	} //mthod
} //class
