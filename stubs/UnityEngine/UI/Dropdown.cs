// Stand-in for UnityEngine.UI.Dropdown (the Unity engine is not on this machine): the options, the
// chosen value and the caption kept as Unity keeps them. Setting value to a new index clamps it to
// the options, shows the option's text in captionText and invokes onValueChanged; with no options
// a value is ignored, as in Unity. A click opens the list as Unity's plainest template draws it,
// on canvases sorted over the others: a blocker that fills the root canvas (a click on it closes
// the list) and, a child of the dropdown below it, the list: an item of 20 high a row for each
// option, the chosen one on; a click on an item sets value and closes the list. Hide, or the
// dropdown's disabling, closes it.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Dropdown : Selectable, IPointerClickHandler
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
		[NonSerialized] GameObject m_Dropdown;
		[NonSerialized] GameObject m_Blocker;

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

		public virtual void OnPointerClick (PointerEventData eventData)
		{
			Show();
		}

		public void Show ()
		{
			Canvas root = null;
			for (Transform t = transform; t != null; t = t.parent)
				if (t.GetComponent<Canvas>() is Canvas canvas) root = canvas;
			if (!IsActive() || !IsInteractable() || m_Dropdown != null || root == null) return;

			m_Blocker = new GameObject("Blocker", typeof(RectTransform));
			var blocker = (RectTransform)m_Blocker.transform;
			blocker.SetParent(root.transform, false);
			blocker.anchorMin = Vector2.zero;
			blocker.anchorMax = Vector2.one;
			blocker.sizeDelta = Vector2.zero;
			SortOver(m_Blocker, 29999);
			m_Blocker.AddComponent<Image>();
			m_Blocker.AddComponent<Button>().onClick.AddListener(Hide);

			float width = ((RectTransform)transform).rect.width;
			m_Dropdown = new GameObject("Dropdown List", typeof(RectTransform));
			var list = (RectTransform)m_Dropdown.transform;
			list.SetParent(transform, false);
			list.anchorMin = list.anchorMax = new Vector2(0.5f, 0f);
			list.pivot = new Vector2(0.5f, 1f);
			list.sizeDelta = new Vector2(width, 20f * options.Count);
			list.anchoredPosition = Vector2.zero;
			SortOver(m_Dropdown, 30000);
			m_Dropdown.AddComponent<Image>();
			for (int i = 0; i < options.Count; i++)
			{
				var item = new GameObject("Item " + i + ": " + options[i].text, typeof(RectTransform));
				var rect = (RectTransform)item.transform;
				rect.SetParent(list, false);
				rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 1f);
				rect.sizeDelta = new Vector2(width, 20f);
				rect.anchoredPosition = new Vector2(0f, -20f * i);
				item.AddComponent<Image>();
				Toggle toggle = item.AddComponent<Toggle>();
				toggle.isOn = i == m_Value;
				int index = i;
				toggle.onValueChanged.AddListener(on => { value = index; Hide(); });
				var label = new GameObject("Item Label", typeof(RectTransform));
				var labelRect = (RectTransform)label.transform;
				labelRect.SetParent(rect, false);
				labelRect.anchorMin = Vector2.zero;
				labelRect.anchorMax = Vector2.one;
				labelRect.sizeDelta = labelRect.anchoredPosition = Vector2.zero;
				label.AddComponent<Text>().text = options[i].text;
			}
		}

		// A canvas of the object's own, sorted over the others by the order.
		static void SortOver (GameObject go, int order)
		{
			Canvas canvas = go.AddComponent<Canvas>();
			canvas.overrideSorting = true;
			canvas.sortingOrder = order;
		}

		public void Hide ()
		{
			if (m_Dropdown != null) Destroy(m_Dropdown);
			if (m_Blocker != null) Destroy(m_Blocker);
			m_Dropdown = m_Blocker = null;
		}

		protected override void OnDisable ()
		{
			Hide();
			base.OnDisable();
		}
	}
}
