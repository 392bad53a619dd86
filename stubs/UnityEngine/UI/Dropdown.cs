// Stand-in for UnityEngine.UI.Dropdown (the Unity engine is not on this machine): the options, the
// chosen value and the caption kept as Unity keeps them. Setting value to a new index clamps it to
// the options, shows the option's text in captionText and invokes onValueChanged; with no options
// a value is ignored, as in Unity. The list is not drawn, and nothing here opens it.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Dropdown : Selectable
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
			set
			{
				if (value == m_Value || options.Count == 0) return;
				m_Value = Mathf.Clamp(value, 0, options.Count - 1);
				RefreshShownValue();
				m_OnValueChanged.Invoke(m_Value);
			}
		}

		public void RefreshShownValue ()
		{
			OptionData data = options.Count > 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)] : null;
			if (m_CaptionText != null) m_CaptionText.text = data?.text ?? "";
		}

		public void ClearOptions ()
		{
			options.Clear();
			m_Value = 0;
			RefreshShownValue();
		}

		// Closes the list, which is never open here.
		public void Hide () { }
	}
}
