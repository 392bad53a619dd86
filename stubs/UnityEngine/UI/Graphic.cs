// Stand-in for the graphics of Unity's UI (UnityEngine.UI; the Unity engine is not on this
// machine): Graphic, MaskableGraphic, Text, Image and RawImage keep their values (colour, text,
// font size, texture); nothing is drawn. CrossFadeAlpha sets the CanvasRenderer's alpha at once,
// the end state of Unity's fade.
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	[RequireComponent(typeof(CanvasRenderer))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] bool m_RaycastTarget = true;

		public virtual Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		// Whether the pointer can find the graphic.
		public bool raycastTarget
		{
			get { return m_RaycastTarget; }
			set { m_RaycastTarget = value; }
		}

		public RectTransform rectTransform { get { return transform as RectTransform; } }

		public CanvasRenderer canvasRenderer
		{
			get { return GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>(); }
		}

		public virtual void CrossFadeAlpha (float alpha, float duration, bool ignoreTimeScale)
		{
			canvasRenderer.SetAlpha(alpha);
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = "";
		[SerializeField] int m_FontSize = 14;

		public virtual string text
		{
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}

		public int fontSize
		{
			get { return m_FontSize; }
			set { m_FontSize = value; }
		}
	}

	public class Image : MaskableGraphic
	{
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;

		public Texture texture
		{
			get { return m_Texture; }
			set { m_Texture = value; }
		}
	}

	// No font is loaded, so where a text's size matters it is estimated plainly: a glyph is half the
	// font size wide and a line 1.2 font sizes high; rich text tags take no room.
	internal static class TextEstimate
	{
		static readonly Regex s_Tags = new Regex("<[^>]*>");

		public static float Advance (float fontSize) { return 0.5f * fontSize; }

		public static string Plain (string text) { return s_Tags.Replace(text ?? "", ""); }

		// The lines the text takes when wrapped at spaces (a word longer than a line is broken).
		public static int Lines (string text, float fontSize, float width)
		{
			string plain = Plain(text);
			float advance = Advance(fontSize);
			if (plain.Length == 0) return 0;
			if (width < advance) return int.MaxValue;
			int lines = 0;
			foreach (string paragraph in plain.Split('\n'))
			{
				lines++;
				float x = 0f;
				foreach (string word in paragraph.Split(' '))
				{
					float w = word.Length * advance;
					float needed = x == 0f ? w : x + advance + w;
					if (needed <= width) { x = needed; continue; }
					if (x > 0f) lines++;
					for (; w > width; w -= width) lines++;
					x = w;
				}
			}
			return lines;
		}

		public static bool Overflows (string text, float fontSize, Vector2 size)
		{
			int lines = Lines(text, fontSize, size.x);
			return lines == int.MaxValue || lines * 1.2f * fontSize > size.y;
		}
	}
}
