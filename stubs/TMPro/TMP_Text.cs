// Stand-in for TextMesh Pro's text components (TMPro; the package is not on this machine):
// TMP_Text, TextMeshProUGUI and TextMeshPro keep their text, colour and font sizes. No font asset
// is loaded and no mesh is built, so ForceMeshUpdate works out isTextOverflowing from an estimate
// of the wrapped text's height against the rect (see UnityEngine.UI.TextEstimate). The overflow
// mode is TMP's default (Overflow), which never truncates, so isTextTruncated stays false.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		[SerializeField] protected string m_text = "";
		[SerializeField] protected float m_fontSize = 36f;
		[SerializeField] protected float m_fontSizeMin = 18f;
		[SerializeField] protected float m_fontSizeMax = 72f;
		[SerializeField] protected bool m_enableAutoSizing;
		[NonSerialized] bool m_IsTextOverflowing;

		public virtual string text
		{
			get { return m_text; }
			set { m_text = value; }
		}

		public void SetText (string text) { this.text = text; }

		public float fontSize
		{
			get { return m_fontSize; }
			set { m_fontSize = value; }
		}

		public float fontSizeMin
		{
			get { return m_fontSizeMin; }
			set { m_fontSizeMin = value; }
		}

		public float fontSizeMax
		{
			get { return m_fontSizeMax; }
			set { m_fontSizeMax = value; }
		}

		public bool enableAutoSizing
		{
			get { return m_enableAutoSizing; }
			set { m_enableAutoSizing = value; }
		}

		public bool isTextOverflowing { get { return m_IsTextOverflowing; } }

		public bool isTextTruncated { get { return false; } }

		// As in TMP, an inactive text is not updated unless ignoreActiveState is set.
		public void ForceMeshUpdate (bool ignoreActiveState = false, bool forceTextReparsing = false)
		{
			if (!ignoreActiveState && !isActiveAndEnabled) return;
			RectTransform rt = rectTransform;
			m_IsTextOverflowing = rt != null && TextEstimate.Overflows(m_text, m_fontSize, rt.rect.size);
		}
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}

	public class TextMeshPro : TMP_Text
	{
	}
}
