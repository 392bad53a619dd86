// Stand-in for UnityEngine.UI.Dropdown (the Unity engine is not on this machine): the options, the
// chosen value and the caption kept as Unity keeps them. Setting value to a new index clamps it to
// the options, shows the option's text in captionText and invokes onValueChanged; with no options
// a value is ignored, as in Unity. Show and Hide open and close the list, which is not drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
	{
		[Serializable]
		public class OptionData
		{
			[SerializeField] string m_Text;

			public OptionData () { }

			public OptionData (string text) { m_Text = text; }

			public string text { get { return m_Text; } set { m_Text = value; } }
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int> { }

		[SerializeField] Text m_CaptionText;
		[SerializeField] int m_Value;
		[SerializeField] List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();
		[NonSerialized] bool m_Expanded;

		public Text captionText
		{
			get { return m_CaptionText; }
			set { m_CaptionText = value; RefreshShownValue(); }
		}

		public List<OptionData> options
		{
			get { return m_Options ??= new List<OptionData>(); }
			set { m_Options = value; RefreshShownValue(); }
		}

		public DropdownEvent onValueChanged
		{
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		public int value
		{
			get { return m_Value; }
			set { Set(value, true); }
		}

		public void SetValueWithoutNotify (int input) { Set(input, false); }

		void Set (int input, bool sendCallback)
		{
			if (input == m_Value || options.Count == 0) return;
			m_Value = Mathf.Clamp(input, 0, options.Count - 1);
			RefreshShownValue();
			if (sendCallback) m_OnValueChanged.Invoke(m_Value);
		}

		public void RefreshShownValue ()
		{
			OptionData data = options.Count > 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)] : null;
			if (m_CaptionText != null) m_CaptionText.text = data?.text ?? "";
		}

		public void AddOptions (List<OptionData> options)
		{
			this.options.AddRange(options);
			RefreshShownValue();
		}

		public void AddOptions (List<string> options)
		{
			foreach (string text in options) this.options.Add(new OptionData(text));
			RefreshShownValue();
		}

		public void ClearOptions ()
		{
			options.Clear();
			m_Value = 0;
			RefreshShownValue();
		}

		public void Show ()
		{
			if (!IsActive() || !IsInteractable() || m_Expanded) return;
			m_Expanded = true;
		}

		public void Hide () { m_Expanded = false; }

		public virtual void OnPointerClick (PointerEventData eventData) { Show(); }

		public virtual void OnSubmit (BaseEventData eventData) { Show(); }

		public virtual void OnCancel (BaseEventData eventData) { Hide(); }

		protected override void OnDisable ()
		{
			Hide();
			base.OnDisable();
		}
	}
}
