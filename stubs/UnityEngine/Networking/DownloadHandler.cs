// Stand-in for Unity's download and upload handlers (the Unity engine is not on this machine): the
// body of a UnityWebRequest is kept in memory, written to a file, or decoded into a Texture2D
// (PNG/JPG through SkiaSharp); an upload sends a byte array.
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		byte[] m_Data;

		public byte[] data { get { return GetData(); } }

		public string text
		{
			get
			{
				byte[] bytes = GetData();
				return bytes == null ? null : Encoding.UTF8.GetString(bytes);
			}
		}

		protected virtual byte[] GetData () { return m_Data; }

		// Takes the body from the request's background task.
		internal virtual async Task Receive (Stream body, CancellationToken cancel)
		{
			using (var memory = new MemoryStream())
			{
				await body.CopyToAsync(memory, cancel);
				m_Data = memory.ToArray();
			}
		}
	}

	public sealed class DownloadHandlerBuffer : DownloadHandler
	{
		public DownloadHandlerBuffer () { }
	}

	public sealed class DownloadHandlerFile : DownloadHandler
	{
		readonly string m_Path;

		public DownloadHandlerFile (string path)
		{
			m_Path = path;
			string folder = Path.GetDirectoryName(Path.GetFullPath(path));
			if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
		}

		protected override byte[] GetData () { throw new NotSupportedException("Raw data access is not supported"); }

		internal override async Task Receive (Stream body, CancellationToken cancel)
		{
			using (var file = new FileStream(m_Path, FileMode.Create, FileAccess.Write))
				await body.CopyToAsync(file, cancel);
		}
	}

	public sealed class DownloadHandlerTexture : DownloadHandler
	{
		readonly bool m_Readable;
		Texture2D m_Texture;

		public DownloadHandlerTexture () : this(true) { }

		public DownloadHandlerTexture (bool readable) { m_Readable = readable; }

		// The body decoded into a texture (made once, on first use); null when it is not an image.
		public Texture2D texture
		{
			get
			{
				if (m_Texture == null && base.GetData() != null && ImageCodec.Decode(base.GetData(), out Color32[] pixels, out int width, out int height))
				{
					m_Texture = new Texture2D(width, height, TextureFormat.RGBA32, true);
					m_Texture.m_Pixels[0] = pixels;
					m_Texture.Apply(true, !m_Readable);
				}
				return m_Texture;
			}
		}

		public static Texture2D GetContent (UnityWebRequest www)
		{
			var handler = www.downloadHandler as DownloadHandlerTexture;
			if (handler == null) throw new InvalidOperationException("The UnityWebRequest does not have a DownloadHandlerTexture.");
			return handler.texture;
		}
	}

	public class UploadHandler
	{
		internal byte[] m_Data;

		public byte[] data { get { return m_Data; } }
	}

	public sealed class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw (byte[] data) { m_Data = data; }
	}
}
