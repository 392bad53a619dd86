// Stand-in for Unity's textures (the Unity engine is not on this machine): Texture, Texture2D,
// Texture2DArray, RenderTexture and their enums. Nothing is drawn; a Texture2D keeps its pixels
// (RGBA, 8 bits a channel, one array per mip level, row 0 at the bottom as in Unity) and encodes
// PNG through SkiaSharp; a RenderTexture keeps the pixels a Blit copies into it, so ReadPixels
// reads them back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

	public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		RGB565 = 7,
		R16 = 9,
		DXT1 = 10,
		DXT5 = 12,
		RGBA4444 = 13,
		BGRA32 = 14,
		RHalf = 15,
		RGHalf = 16,
		RGBAHalf = 17,
		RFloat = 18,
		RGFloat = 19,
		RGBAFloat = 20
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Depth = 1,
		ARGBHalf = 2,
		Shadowmap = 3,
		RGB565 = 4,
		ARGB4444 = 5,
		ARGB1555 = 6,
		Default = 7,
		ARGB2101010 = 8,
		DefaultHDR = 9,
		ARGB64 = 10,
		ARGBFloat = 11,
		RGFloat = 12,
		RGHalf = 13,
		RFloat = 14,
		RHalf = 15,
		R8 = 16,
		ARGBInt = 17,
		RGInt = 18,
		RInt = 19,
		BGRA32 = 20,
		RGB111110Float = 22,
		RG32 = 23,
		RGBAUShort = 24,
		RG16 = 25,
		BGRA10101010_XR = 26,
		BGR101010_XR = 27,
		R16 = 28
	}

	public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

	public struct RenderTextureDescriptor
	{
		public RenderTextureDescriptor (int width, int height, RenderTextureFormat colorFormat, int depthBufferBits)
		{
			this.width = width;
			this.height = height;
			this.colorFormat = colorFormat;
		}

		public int width { get; set; }

		public int height { get; set; }

		public RenderTextureFormat colorFormat { get; set; }
	}

	public class Texture : Object
	{
		internal int m_Width;
		internal int m_Height;
		internal int m_MipCount = 1;

		internal Texture () { }

		public int width { get { return m_Width; } }

		public int height { get { return m_Height; } }

		public int mipmapCount { get { return m_MipCount; } }

		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

		public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

		public int anisoLevel { get; set; } = 1;

		public float mipMapBias { get; set; }

		internal static int MipCount (int width, int height, bool mipChain)
		{
			if (!mipChain) return 1;
			int count = 1;
			for (int size = Math.Max(width, height); size > 1; size >>= 1) count++;
			return count;
		}

		internal static int MipSize (int size, int level) { return Math.Max(1, size >> level); }
	}

	public class Texture2D : Texture
	{
		// One array per mip level, or null while the level is all zero (not yet written).
		internal Color32[][] m_Pixels;
		internal bool m_Readable = true;
		[NonSerialized] internal IntPtr m_NativeTexture;

		static Texture2D s_White, s_Black;

		// A blank texture where a scene would have referenced one.
		internal Texture2D () : this(1, 1) { }

		public Texture2D (int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		public Texture2D (int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

		public Texture2D (int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			if (width <= 0 || height <= 0) throw new ArgumentException("Texture dimensions must be positive.");
			m_Width = width;
			m_Height = height;
			m_MipCount = MipCount(width, height, mipChain);
			m_Pixels = new Color32[m_MipCount][];
		}

		// Names a texture made by a native plugin; its pixels are not reachable here.
		public static Texture2D CreateExternalTexture (int width, int height, TextureFormat format, bool mipChain, bool linear, IntPtr nativeTex)
		{
			var texture = new Texture2D(width, height, format, mipChain, linear);
			texture.m_NativeTexture = nativeTex;
			return texture;
		}

		public IntPtr GetNativeTexturePtr () { return m_NativeTexture; }

		public static Texture2D whiteTexture { get { if (s_White == null) s_White = Filled(Color.white); return s_White; } }

		public static Texture2D blackTexture { get { if (s_Black == null) s_Black = Filled(new Color(0f, 0f, 0f, 0f)); return s_Black; } }

		static Texture2D Filled (Color color)
		{
			var texture = new Texture2D(4, 4, TextureFormat.RGBA32, false);
			var pixels = new Color32[16];
			for (int i = 0; i < pixels.Length; i++) pixels[i] = color;
			texture.m_Pixels[0] = pixels;
			return texture;
		}

		public bool isReadable { get { return m_Readable; } }

		void CheckReadable ()
		{
			if (!m_Readable) throw new InvalidOperationException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts.");
		}

		void CheckLevel (int miplevel)
		{
			if (miplevel < 0 || miplevel >= m_MipCount) throw new ArgumentException("Invalid mip level " + miplevel + ".");
		}

		internal Color32[] Level (int miplevel)
		{
			return m_Pixels[miplevel] ??= new Color32[MipSize(m_Width, miplevel) * MipSize(m_Height, miplevel)];
		}

		public Color[] GetPixels (int miplevel)
		{
			CheckReadable();
			CheckLevel(miplevel);
			Color32[] level = Level(miplevel);
			var colors = new Color[level.Length];
			for (int i = 0; i < level.Length; i++) colors[i] = level[i];
			return colors;
		}

		public Color32[] GetPixels32 () { return GetPixels32(0); }

		public Color32[] GetPixels32 (int miplevel)
		{
			CheckReadable();
			CheckLevel(miplevel);
			return (Color32[])Level(miplevel).Clone();
		}

		public void SetPixels (Color[] colors, int miplevel)
		{
			CheckReadable();
			CheckLevel(miplevel);
			Color32[] level = Level(miplevel);
			if (colors == null || colors.Length < level.Length) throw new ArgumentException("SetPixels called with invalid number of pixels in the array");
			for (int i = 0; i < level.Length; i++) level[i] = colors[i];
		}

		public void Apply () { Apply(true, false); }

		// Builds the smaller mip levels from level 0 (2x2 averages) when asked, and can make the
		// texture non-readable as Unity does.
		public void Apply (bool updateMipmaps, bool makeNoLongerReadable)
		{
			CheckReadable();
			if (updateMipmaps)
				for (int level = 1; level < m_MipCount; level++) Downsample(level);
			if (makeNoLongerReadable) m_Readable = false;
		}

		void Downsample (int level)
		{
			Color32[] source = Level(level - 1);
			Color32[] target = Level(level);
			int sw = MipSize(m_Width, level - 1), sh = MipSize(m_Height, level - 1);
			int tw = MipSize(m_Width, level), th = MipSize(m_Height, level);
			for (int y = 0; y < th; y++)
			for (int x = 0; x < tw; x++)
			{
				int r = 0, g = 0, b = 0, a = 0, n = 0;
				for (int dy = 0; dy < 2; dy++)
				for (int dx = 0; dx < 2; dx++)
				{
					int sx = Math.Min(x * 2 + dx, sw - 1), sy = Math.Min(y * 2 + dy, sh - 1);
					Color32 c = source[sy * sw + sx];
					r += c.r; g += c.g; b += c.b; a += c.a; n++;
				}
				target[y * tw + x] = new Color32((byte)(r / n), (byte)(g / n), (byte)(b / n), (byte)(a / n));
			}
		}

		// Copies a rectangle of the active RenderTexture (zero where nothing was blitted) into this
		// texture at (destX, destY).
		public void ReadPixels (Rect source, int destX, int destY)
		{
			CheckReadable();
			RenderTexture active = RenderTexture.active;
			Color32[] from = active != null ? active.m_Pixels : null;
			int sw = active != null ? active.width : Screen.width;
			int sh = active != null ? active.height : Screen.height;
			Color32[] level = Level(0);
			int x0 = (int)source.x, y0 = (int)source.y;
			for (int y = 0; y < (int)source.height; y++)
			for (int x = 0; x < (int)source.width; x++)
			{
				int sx = x0 + x, sy = y0 + y, dx = destX + x, dy = destY + y;
				if (sx < 0 || sy < 0 || sx >= sw || sy >= sh || dx < 0 || dy < 0 || dx >= m_Width || dy >= m_Height) continue;
				level[dy * m_Width + dx] = from != null ? from[sy * sw + sx] : default(Color32);
			}
		}

		public byte[] EncodeToPNG ()
		{
			CheckReadable();
			return ImageCodec.Encode(Level(0), m_Width, m_Height, false, 100);
		}

		public byte[] EncodeToJPG () { return EncodeToJPG(75); }

		public byte[] EncodeToJPG (int quality)
		{
			CheckReadable();
			return ImageCodec.Encode(Level(0), m_Width, m_Height, true, quality);
		}

		// Replaces the texture with a decoded PNG or JPG, taking its size (one mip level, as
		// ImageConversion.LoadImage gives); false and unchanged when the bytes are not an image.
		public bool LoadImage (byte[] data)
		{
			if (!ImageCodec.Decode(data, out Color32[] pixels, out int width, out int height)) return false;
			m_Width = width;
			m_Height = height;
			m_MipCount = 1;
			m_Pixels = new[] { pixels };
			return true;
		}
	}

	public sealed class Texture2DArray : Texture
	{
		readonly int m_Depth;

		public Texture2DArray (int width, int height, int depth, TextureFormat textureFormat, bool mipChain)
		{
			m_Width = width;
			m_Height = height;
			m_Depth = depth;
			m_MipCount = MipCount(width, height, mipChain);
		}

		public int depth { get { return m_Depth; } }
	}

	public class RenderTexture : Texture
	{
		static readonly List<RenderTexture> s_Pool = new List<RenderTexture>();

		// What Blit wrote (level 0), or null while the texture is all zero.
		[NonSerialized] internal Color32[] m_Pixels;
		[NonSerialized] bool m_InPool;
		int m_Depth;
		RenderTextureFormat m_Format;

		public static RenderTexture active { get; set; }

		// A blank render texture where a scene would have referenced one.
		internal RenderTexture () : this(256, 256, 24) { }

		public RenderTexture (int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

		public RenderTexture (int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }

		public RenderTexture (int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			m_Width = width;
			m_Height = height;
			m_Depth = depth;
			m_Format = format;
		}

		public bool useMipMap { get; set; }

		public bool autoGenerateMips { get; set; } = true;

		public void GenerateMips () { }

		// Frees the texture's pixels; it reads as cleared afterwards.
		public void Release () { m_Pixels = null; }

		// A temporary texture of that size and format from the pool, or a new one.
		public static RenderTexture GetTemporary (int width, int height) { return GetTemporary(width, height, 0, RenderTextureFormat.Default); }

		public static RenderTexture GetTemporary (int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			RenderTexture found = s_Pool.Find(rt => rt.m_InPool && rt && rt.m_Width == width && rt.m_Height == height && rt.m_Depth == depthBuffer && rt.m_Format == format);
			if (found == null)
			{
				found = new RenderTexture(width, height, depthBuffer, format);
				s_Pool.Add(found);
			}
			found.m_InPool = false;
			return found;
		}

		public static void ReleaseTemporary (RenderTexture temp)
		{
			if (temp == null || !s_Pool.Contains(temp)) return;
			temp.m_InPool = true;
			s_Pool.RemoveAll(rt => !rt);
		}

		internal Color32[] Pixels () { return m_Pixels ??= new Color32[m_Width * m_Height]; }
	}
}
