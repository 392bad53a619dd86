// Stand-in for the controls of Unity's UI (UnityEngine.UI; the Unity engine is not on this
// machine): Selectable, Button, Toggle and Slider keep their values and fire their events as Unity
// does: setting Toggle.isOn or Slider.value (clamped to minValue..maxValue) to a new value invokes
// onValueChanged; onClick.Invoke() runs the listeners, and so does the mouse pointer's click on an
// interactable button (on a toggle it flips isOn). The pointer's press and drag on an interactable
// slider set its value from where the pointer is along the slider's rect (left to right; the
// slider's own rect stands for its handle's slide area). Colours are kept; no transition is drawn.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct ColorBlock
	{
		[SerializeField] Color m_NormalColor;
		[SerializeField] Color m_HighlightedColor;
		[SerializeField] Color m_PressedColor;
		[SerializeField] Color m_SelectedColor;
		[SerializeField] Color m_DisabledColor;
		[SerializeField] float m_ColorMultiplier;
		[SerializeField] float m_FadeDuration;

		public Color normalColor { get { return m_NormalColor; } set { m_NormalColor = value; } }
		public Color highlightedColor { get { return m_HighlightedColor; } set { m_HighlightedColor = value; } }
		public Color pressedColor { get { return m_PressedColor; } set { m_PressedColor = value; } }
		public Color selectedColor { get { return m_SelectedColor; } set { m_SelectedColor = value; } }
		public Color disabledColor { get { return m_DisabledColor; } set { m_DisabledColor = value; } }
		public float colorMultiplier { get { return m_ColorMultiplier; } set { m_ColorMultiplier = value; } }
		public float fadeDuration { get { return m_FadeDuration; } set { m_FadeDuration = value; } }

		public static ColorBlock defaultColorBlock
		{
			get
			{
				return new ColorBlock
				{
					m_NormalColor = new Color32(255, 255, 255, 255),
					m_HighlightedColor = new Color32(245, 245, 245, 255),
					m_PressedColor = new Color32(200, 200, 200, 255),
					m_SelectedColor = new Color32(245, 245, 245, 255),
					m_DisabledColor = new Color32(200, 200, 200, 128),
					m_ColorMultiplier = 1f,
					m_FadeDuration = 0.1f
				};
			}
		}
	}

	public class Selectable : UIBehaviour, IPointerDownHandler, ISelectHandler, IDeselectHandler
	{
		[SerializeField] bool m_Interactable = true;
		[SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;

		public bool interactable
		{
			get { return m_Interactable; }
			set
			{
				if (m_Interactable == value) return;
				m_Interactable = value;
				EventSystem system = EventSystem.current;
				if (!value && system != null && system.currentSelectedGameObject == gameObject) system.SetSelectedGameObject(null);
			}
		}

		public ColorBlock colors
		{
			get { return m_Colors; }
			set { m_Colors = value; }
		}

		// Interactable, and not made otherwise by an enabled CanvasGroup above it.
		public virtual bool IsInteractable ()
		{
			if (!m_Interactable) return false;
			for (Transform t = transform; t != null; t = t.parent)
				foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
					if (group.enabled && !group.interactable) return false;
			return true;
		}

		public virtual void OnPointerDown (PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
		}

		public virtual void OnSelect (BaseEventData eventData) { }

		public virtual void OnDeselect (BaseEventData eventData) { }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return m_OnClick; }
			set { m_OnClick = value; }
		}

		public void OnPointerClick (PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled && IsInteractable()) m_OnClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] bool m_IsOn;

		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value) return;
				m_IsOn = value;
				onValueChanged.Invoke(m_IsOn);
			}
		}

		public void OnPointerClick (PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && isActiveAndEnabled && IsInteractable()) isOn = !isOn;
		}
	}

	public class Slider : Selectable, IDragHandler
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		[SerializeField] float m_MinValue;
		[SerializeField] float m_MaxValue = 1f;
		[SerializeField] protected float m_Value;
		[SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

		public SliderEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		// Changing a bound clamps the value again (and reports a change), as in Unity.
		public float minValue
		{
			get { return m_MinValue; }
			set { if (m_MinValue != value) { m_MinValue = value; Set(m_Value); } }
		}

		public float maxValue
		{
			get { return m_MaxValue; }
			set { if (m_MaxValue != value) { m_MaxValue = value; Set(m_Value); } }
		}

		public virtual float value
		{
			get { return m_Value; }
			set { Set(value); }
		}

		void Set (float input)
		{
			float num = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if (m_Value == num) return;
			m_Value = num;
			m_OnValueChanged.Invoke(num);
		}

		// Only the left button moves an active, interactable slider.
		bool MayDrag (PointerEventData eventData)
		{
			return IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left;
		}

		// A press selects the slider and moves its value to the pointer.
		public override void OnPointerDown (PointerEventData eventData)
		{
			if (!MayDrag(eventData)) return;
			base.OnPointerDown(eventData);
			UpdateDrag(eventData);
		}

		// A drag keeps the value at the pointer.
		public virtual void OnDrag (PointerEventData eventData)
		{
			if (MayDrag(eventData)) UpdateDrag(eventData);
		}

		// The value at the pointer's place along the rect.
		void UpdateDrag (PointerEventData eventData)
		{
			var rect = transform as RectTransform;
			if (rect == null || rect.rect.width <= 0f) return;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, eventData.position, eventData.pressEventCamera, out Vector2 local)) return;
			float t = Mathf.Clamp01((local.x - rect.rect.xMin) / rect.rect.width);
			value = m_MinValue + (m_MaxValue - m_MinValue) * t;
		}
	}
}
