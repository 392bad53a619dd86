// Stand-in for UnityEngine.UI.InputField (the Unity engine is not on this machine): a single-line
// text field. Setting text to a new value (newlines and tabs removed) invokes onValueChanged and
// shows the text in textComponent. Selecting the field (EventSystem selection, a press, or
// ActivateInputField) focuses it at the next LateUpdate with all text selected; losing the
// selection or being disabled ends the edit and invokes onEndEdit, as in Unity. No font is needed
// here. ProcessEvent takes typing, Backspace, Delete, arrows, Home, End and Ctrl+A; no keyboard
// device types into it by itself.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		[SerializeField] protected Text m_TextComponent;
		[SerializeField] protected string m_Text = "";
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		[SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();

		// The first character shown: the text is never scrolled here, so it stays 0.
		[NonSerialized] protected int m_DrawStart;
		[NonSerialized] protected int m_CaretPosition;
		[NonSerialized] protected int m_CaretSelectPosition;
		[NonSerialized] bool m_AllowInput;
		[NonSerialized] bool m_ShouldActivateNextUpdate;
		[NonSerialized] bool m_WasCanceled;
		[NonSerialized] string m_OriginalText = "";

		public Text textComponent
		{
			get { return m_TextComponent; }
			set { m_TextComponent = value; UpdateLabel(); }
		}

		public OnChangeEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		public SubmitEvent onEndEdit
		{
			get { return m_OnEndEdit; }
			set { m_OnEndEdit = value; }
		}

		public string text
		{
			get { return m_Text; }
			set
			{
				if (m_Text == value) return;
				m_Text = (value ?? "").Replace("\0", "").Replace("\n", "").Replace("\t", "");
				if (m_CaretPosition > m_Text.Length) m_CaretPosition = m_CaretSelectPosition = m_Text.Length;
				else if (m_CaretSelectPosition > m_Text.Length) m_CaretSelectPosition = m_Text.Length;
				m_OnValueChanged.Invoke(m_Text);
				UpdateLabel();
			}
		}

		public bool isFocused { get { return m_AllowInput; } }

		public int selectionAnchorPosition
		{
			get { return m_CaretPosition; }
			set { m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length); }
		}

		public int selectionFocusPosition
		{
			get { return m_CaretSelectPosition; }
			set { m_CaretSelectPosition = Mathf.Clamp(value, 0, m_Text.Length); }
		}

		public void ForceLabelUpdate () { UpdateLabel(); }

		void UpdateLabel ()
		{
			if (m_TextComponent != null) m_TextComponent.text = m_Text;
		}

		public void ActivateInputField ()
		{
			if (!IsActive() || !IsInteractable()) return;
			m_ShouldActivateNextUpdate = true;
		}

		void ActivateInputFieldInternal ()
		{
			EventSystem system = EventSystem.current;
			if (system == null) return;
			if (system.currentSelectedGameObject != gameObject) system.SetSelectedGameObject(gameObject);
			m_AllowInput = true;
			m_OriginalText = m_Text;
			m_WasCanceled = false;
			m_CaretPosition = m_Text.Length;
			m_CaretSelectPosition = 0;
			UpdateLabel();
		}

		public void DeactivateInputField ()
		{
			if (!m_AllowInput) return;
			m_AllowInput = false;
			if (IsInteractable())
			{
				if (m_WasCanceled) text = m_OriginalText;
				m_CaretPosition = m_CaretSelectPosition = 0;
				m_OnEndEdit.Invoke(m_Text);
			}
		}

		protected virtual void LateUpdate ()
		{
			if (!m_ShouldActivateNextUpdate) return;
			m_ShouldActivateNextUpdate = false;
			if (!isFocused) ActivateInputFieldInternal();
		}

		protected override void OnDisable ()
		{
			DeactivateInputField();
			base.OnDisable();
		}

		public override void OnSelect (BaseEventData eventData)
		{
			base.OnSelect(eventData);
			ActivateInputField();
		}

		public override void OnDeselect (BaseEventData eventData)
		{
			DeactivateInputField();
			base.OnDeselect(eventData);
		}

		public override void OnPointerDown (PointerEventData eventData)
		{
			if (!IsActive() || !IsInteractable() || eventData.button != PointerEventData.InputButton.Left) return;
			bool hadFocusBefore = m_AllowInput;
			// Selects the field (selecting only asks for focus at the next LateUpdate).
			base.OnPointerDown(eventData);
			// A press on a focused field places the caret; the first press keeps the select-all.
			if (hadFocusBefore && m_TextComponent != null
				&& RectTransformUtility.ScreenPointToLocalPointInRectangle(m_TextComponent.rectTransform, eventData.position, eventData.pressEventCamera, out Vector2 local))
				m_CaretPosition = m_CaretSelectPosition = GetCharacterIndexFromPosition(local) + m_DrawStart;
			UpdateLabel();
		}

		// The character nearest a point of the text component's rect, with glyph widths estimated
		// (no font is loaded; see TextEstimate).
		protected int GetCharacterIndexFromPosition (Vector2 pos)
		{
			if (m_TextComponent == null || m_TextComponent.rectTransform == null) return 0;
			float x = pos.x - m_TextComponent.rectTransform.rect.xMin;
			int index = Mathf.RoundToInt(x / TextEstimate.Advance(m_TextComponent.fontSize));
			return Mathf.Clamp(index, 0, m_Text.Length - m_DrawStart);
		}

		// One key press, as Unity's InputField handles it (Return, Escape and Tab end nothing here:
		// ProcessEvent ignores the end of the edit, as in Unity).
		public void ProcessEvent (Event e)
		{
			bool shift = e.shift;
			switch (e.keyCode)
			{
				case KeyCode.Backspace: Backspace(); return;
				case KeyCode.Delete: ForwardSpace(); return;
				case KeyCode.Home: MoveTo(0, shift); return;
				case KeyCode.End: MoveTo(m_Text.Length, shift); return;
				case KeyCode.LeftArrow:
					if (hasSelection && !shift) MoveTo(Mathf.Min(m_CaretPosition, m_CaretSelectPosition), false);
					else MoveTo(m_CaretSelectPosition - 1, shift);
					return;
				case KeyCode.RightArrow:
					if (hasSelection && !shift) MoveTo(Mathf.Max(m_CaretPosition, m_CaretSelectPosition), false);
					else MoveTo(m_CaretSelectPosition + 1, shift);
					return;
				case KeyCode.A:
					if (e.control) { SelectAll(); return; }
					break;
				case KeyCode.Escape: m_WasCanceled = true; return;
				case KeyCode.Return:
				case KeyCode.KeypadEnter:
					return;
			}
			char c = e.character;
			if (c == '\t' || c == '\r' || c == '\n' || c == 0 || c == 127) return;
			Insert(c);
		}

		// ---- editing, as the keys of ProcessEvent do it ----

		bool hasSelection { get { return m_CaretPosition != m_CaretSelectPosition; } }

		void DeleteSelection ()
		{
			int start = Mathf.Min(m_CaretPosition, m_CaretSelectPosition);
			m_Text = m_Text.Remove(start, Mathf.Abs(m_CaretPosition - m_CaretSelectPosition));
			m_CaretPosition = m_CaretSelectPosition = start;
		}

		void Changed ()
		{
			m_OnValueChanged.Invoke(m_Text);
			UpdateLabel();
		}

		void Insert (char c)
		{
			if (hasSelection) DeleteSelection();
			m_Text = m_Text.Insert(m_CaretPosition, c.ToString());
			m_CaretPosition = m_CaretSelectPosition = m_CaretPosition + 1;
			Changed();
		}

		void Backspace ()
		{
			if (hasSelection) DeleteSelection();
			else if (m_CaretPosition > 0)
			{
				m_Text = m_Text.Remove(m_CaretPosition - 1, 1);
				m_CaretPosition = m_CaretSelectPosition = m_CaretPosition - 1;
			}
			else return;
			Changed();
		}

		void ForwardSpace ()
		{
			if (hasSelection) DeleteSelection();
			else if (m_CaretPosition < m_Text.Length) m_Text = m_Text.Remove(m_CaretPosition, 1);
			else return;
			Changed();
		}

		// Moves the caret to a position; with shift only the selection's moving end goes there.
		void MoveTo (int position, bool shift)
		{
			m_CaretSelectPosition = Mathf.Clamp(position, 0, m_Text.Length);
			if (!shift) m_CaretPosition = m_CaretSelectPosition;
		}

		void SelectAll ()
		{
			m_CaretPosition = m_Text.Length;
			m_CaretSelectPosition = 0;
		}
	}
}
