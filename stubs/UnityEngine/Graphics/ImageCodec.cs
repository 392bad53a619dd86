// Part of the texture stand-in (the Unity engine is not on this machine): PNG/JPG encoding and
// decoding of texture pixels through SkiaSharp. Texture rows run bottom to top, image rows top to
// bottom, so rows are flipped both ways.
using System;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace UnityEngine
{
	internal static class ImageCodec
	{
		public static byte[] Encode (Color32[] pixels, int width, int height, bool jpg, int quality)
		{
			var info = new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
			using (var bitmap = new SKBitmap(info))
			{
				var row = new byte[width * 4];
				IntPtr target = bitmap.GetPixels();
				for (int y = 0; y < height; y++)
				{
					for (int x = 0; x < width; x++)
					{
						Color32 c = pixels[(height - 1 - y) * width + x];
						row[x * 4] = c.r;
						row[x * 4 + 1] = c.g;
						row[x * 4 + 2] = c.b;
						row[x * 4 + 3] = c.a;
					}
					Marshal.Copy(row, 0, target + y * bitmap.RowBytes, row.Length);
				}
				using (SKImage image = SKImage.FromBitmap(bitmap))
				using (SKData data = image.Encode(jpg ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png, quality))
					return data.ToArray();
			}
		}

		// Decodes a PNG or JPG into texture pixels; false when the bytes are not an image.
		public static bool Decode (byte[] data, out Color32[] pixels, out int width, out int height)
		{
			pixels = null;
			width = height = 0;
			if (data == null || data.Length == 0) return false;
			SKImageInfo bounds = SKBitmap.DecodeBounds(data);
			if (bounds.Width <= 0 || bounds.Height <= 0) return false;
			var info = new SKImageInfo(bounds.Width, bounds.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
			using (SKBitmap bitmap = SKBitmap.Decode(data, info))
			{
				if (bitmap == null) return false;
				width = bitmap.Width;
				height = bitmap.Height;
				byte[] bytes = bitmap.Bytes;
				int stride = bitmap.RowBytes;
				pixels = new Color32[width * height];
				for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					int i = y * stride + x * 4;
					pixels[(height - 1 - y) * width + x] = new Color32(bytes[i], bytes[i + 1], bytes[i + 2], bytes[i + 3]);
				}
			}
			return true;
		}
	}
}
