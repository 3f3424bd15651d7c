// Stand-in for the Unity engine (UnityEngine.UI): Graphic, Image and Text, which keep the values set on them.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	public abstract class Graphic : UIBehaviour {
		public virtual Color color { get; set; } = Color.white;
	}

	public class Image : Graphic {
		public Sprite sprite { get; set; }
		public bool fillClockwise { get; set; } = true;

		float m_FillAmount = 1f;
		public float fillAmount {
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01(value); }
		}
	}

	public class Text : Graphic {
		string m_Text = "";
		public virtual string text {
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}

		public int fontSize { get; set; } = 14;
	}
}
