// Stand-in for the Unity engine (UnityEngine.UI): Selectable, Button, Dropdown, Slider and Scrollbar, with their events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	public class Selectable : UIBehaviour {
		public bool interactable { get; set; } = true;

		public virtual bool IsInteractable() {
			return interactable;
		}
	}

	public class Button : Selectable, IPointerClickHandler {
		[Serializable]
		public class ButtonClickedEvent : UnityEvent {
		}

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		/// <summary>
		/// Any pointer button clicks here, unlike Unity, where only the left button does.
		/// </summary>
		public virtual void OnPointerClick(PointerEventData eventData) {
			if (IsActive() && IsInteractable()) {
				onClick.Invoke();
			}
		}
	}

	public class Dropdown : Selectable {
		[Serializable]
		public class OptionData {
			public string text;

			public OptionData(string text) {
				this.text = text;
			}
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int> {
		}

		public List<OptionData> options { get; set; } = new List<OptionData>();
		public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

		int m_Value;
		public int value {
			get { return m_Value; }
			set {
				if (value == m_Value || options.Count == 0) {
					return;
				}
				m_Value = Mathf.Clamp(value, 0, options.Count - 1);
				onValueChanged.Invoke(m_Value);
			}
		}

		public void AddOptions(List<string> options) {
			foreach (string s in options) {
				this.options.Add(new OptionData(s));
			}
		}

		public void ClearOptions() {
			options.Clear();
			m_Value = 0;
		}
	}

	public class Slider : Selectable {
		[Serializable]
		public class SliderEvent : UnityEvent<float> {
		}

		public SliderEvent onValueChanged { get; set; } = new SliderEvent();

		float m_Value;
		public virtual float value {
			get { return m_Value; }
			// The value is not clamped here, unlike Unity, which keeps it between the slider's
			// minimum and maximum.
			set {
				if (value != m_Value) {
					m_Value = value;
					onValueChanged.Invoke(value);
				}
			}
		}
	}

	public class Scrollbar : Selectable {
		[Serializable]
		public class ScrollEvent : UnityEvent<float> {
		}

		public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();

		float m_Value;
		public float value {
			get { return m_Value; }
			set {
				value = Mathf.Clamp01(value);
				if (value != m_Value) {
					m_Value = value;
					onValueChanged.Invoke(value);
				}
			}
		}
	}
}
