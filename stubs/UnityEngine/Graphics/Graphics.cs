// Stand-in for Unity's Graphics and GL (the Unity engine is not on this machine): nothing is drawn.
// Blit copies the source's pixels into the destination RenderTexture (nearest sample, scaled to fit;
// a material's shader is not run), and CopyTexture copies between same-size 2D textures; copies
// into texture arrays keep nothing.
using System;

namespace UnityEngine
{
	public static class Graphics
	{
		public static void Blit (Texture source, RenderTexture dest) { Blit(source, dest, null); }

		public static void Blit (Texture source, RenderTexture dest, Material mat)
		{
			if (dest == null) return;
			Color32[] from = Pixels(source, 0);
			if (from == null)
			{
				dest.m_Pixels = null;
				return;
			}
			int sw = source.width, sh = source.height, dw = dest.width, dh = dest.height;
			Color32[] to = dest.Pixels();
			for (int y = 0; y < dh; y++)
			{
				int sy = Math.Min(sh - 1, y * sh / dh);
				for (int x = 0; x < dw; x++) to[y * dw + x] = from[sy * sw + Math.Min(sw - 1, x * sw / dw)];
			}
		}

		public static void CopyTexture (Texture src, int srcElement, Texture dst, int dstElement)
		{
			if (src == null || dst == null) throw new ArgumentNullException(src == null ? "src" : "dst");
			if (src.width != dst.width || src.height != dst.height) return;
			Color32[] from = Pixels(src, 0);
			switch (dst)
			{
				case RenderTexture rt:
					rt.m_Pixels = from == null ? null : (Color32[])from.Clone();
					break;
				case Texture2D t:
					if (from != null) Array.Copy(from, t.Level(0), from.Length);
					else Array.Clear(t.Level(0));
					break;
			}
		}

		// The pixels of a texture's level, or null when it holds none.
		static Color32[] Pixels (Texture texture, int level)
		{
			switch (texture)
			{
				case RenderTexture rt: return rt.m_Pixels;
				case Texture2D t: return t.Level(level);
				default: return null;
			}
		}
	}

	public static class GL
	{
		public const int QUADS = 7;

		public static void PushMatrix () { }

		public static void PopMatrix () { }

		public static void LoadOrtho () { }

		public static void Begin (int mode) { }

		public static void Vertex3 (float x, float y, float z) { }

		public static void End () { }
	}
}
