// Stand-in for TextMeshPro (TMPro): TMP_Text, TextMeshProUGUI and TMP_InputField, which keep the values set on them.
using UnityEngine.UI;

namespace TMPro {
	public abstract class TMP_Text : Graphic {
		protected string m_text = "";
		public virtual string text {
			get { return m_text; }
			set { m_text = value; }
		}
	}

	public class TextMeshProUGUI : TMP_Text {
	}

	public class TMP_InputField : Selectable {
		string m_Text = "";
		public string text {
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}
	}
}
