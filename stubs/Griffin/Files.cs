// Working replacement for Griffin.WebServer (the outside HTTP server library), written for this
// project: the file service that maps a URL prefix to a folder on disk, the file context the
// FileModule reads, the MIME type table and the stream that sends only the asked byte ranges.
using System;
using System.Collections.Generic;
using System.IO;
using Griffin.Net.Protocols.Http;

namespace Griffin.WebServer.Files
{
	public interface IFileService
	{
		// Fills in the context when the request names a file of the service.
		void GetFile(FileContext context);
	}

	public class FileContext
	{
		readonly DateTime browserCacheDate;

		// browserCacheDate is the request's If-Modified-Since time (UTC), or DateTime.MinValue.
		public FileContext(IHttpRequest request, DateTime browserCacheDate)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}
			Request = request;
			this.browserCacheDate = browserCacheDate.Kind == DateTimeKind.Local ? browserCacheDate.ToUniversalTime() : browserCacheDate;
		}

		public IHttpRequest Request { get; }
		public bool IsFound { get; private set; }
		// Open for reading whenever IsFound, also when the file is not modified.
		public Stream FileStream { get; private set; }
		public string Filename { get; private set; }
		public DateTime LastModifiedAtUtc { get; private set; }

		// HTTP dates hold whole seconds, so the file's time is cut to the second before comparing.
		public bool IsModified
		{
			get
			{
				DateTime lastModified = LastModifiedAtUtc.AddTicks(-(LastModifiedAtUtc.Ticks % TimeSpan.TicksPerSecond));
				return lastModified > browserCacheDate;
			}
		}

		internal void SetFile(string filename, Stream stream, DateTime lastModifiedAtUtc)
		{
			IsFound = true;
			Filename = filename;
			FileStream = stream;
			LastModifiedAtUtc = lastModifiedAtUtc;
			// The server closes it after the answer even if the module did not send it.
			(Request as HttpRequest)?.ownedStreams.Add(stream);
		}
	}

	public class DiskFileService : IFileService
	{
		readonly string rootUri;
		readonly string rootPath;

		// rootUri is the URL path prefix, escaped as in a URL ("/Saved%20Data/..."); rootPath the
		// folder it maps to. The third argument is the library's option that the callers pass as
		// false; nothing here depends on it.
		public DiskFileService(string rootUri, string rootPath, bool option)
		{
			if (rootUri == null)
			{
				throw new ArgumentNullException("rootUri");
			}
			if (rootPath == null)
			{
				throw new ArgumentNullException("rootPath");
			}
			this.rootUri = Uri.UnescapeDataString(rootUri);
			this.rootPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(rootPath)) + Path.DirectorySeparatorChar;
		}

		public void GetFile(FileContext context)
		{
			string path = Uri.UnescapeDataString(context.Request.Uri.AbsolutePath);
			if (!path.StartsWith(rootUri, StringComparison.OrdinalIgnoreCase))
			{
				return;
			}

			// Only files inside the folder: a path that climbs out of it with ".." is not found.
			string fullPath = Path.GetFullPath(Path.Combine(rootPath, path.Substring(rootUri.Length).TrimStart('/')));
			if (!fullPath.StartsWith(rootPath, StringComparison.Ordinal))
			{
				return;
			}

			FileStream stream;
			try
			{
				stream = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
			}
			catch (IOException)
			{
				return;
			}
			catch (UnauthorizedAccessException)
			{
				// Also what opening a folder gives.
				return;
			}
			context.SetFile(fullPath, stream, File.GetLastWriteTimeUtc(stream.SafeFileHandle));
		}
	}

	public class MimeTypeProvider
	{
		public static readonly MimeTypeProvider Instance = new MimeTypeProvider();

		readonly Dictionary<string, string> types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ ".txt", "text/plain" },
			{ ".htm", "text/html" },
			{ ".html", "text/html" },
			{ ".css", "text/css" },
			{ ".js", "application/javascript" },
			{ ".json", "application/json" },
			{ ".xml", "application/xml" },
			{ ".jpg", "image/jpeg" },
			{ ".jpeg", "image/jpeg" },
			{ ".png", "image/png" },
			{ ".gif", "image/gif" },
			{ ".bmp", "image/bmp" },
			{ ".ico", "image/x-icon" },
			{ ".svg", "image/svg+xml" },
			{ ".webp", "image/webp" },
			{ ".zip", "application/zip" },
			{ ".7z", "application/x-7z-compressed" },
			{ ".gz", "application/gzip" },
			{ ".pdf", "application/pdf" },
			{ ".mp3", "audio/mpeg" },
			{ ".ogg", "audio/ogg" },
			{ ".wav", "audio/wav" },
			{ ".mp4", "video/mp4" },
			{ ".webm", "video/webm" }
		};

		// The MIME type of a file name's extension, or null when the extension is not known.
		public string Get(string filename)
		{
			string type;
			return types.TryGetValue(Path.GetExtension(filename ?? ""), out type) ? type : null;
		}
	}

	// Reads only the given ranges of a seekable stream, one after another; closing it closes that
	// stream.
	public class ByteRangeStream : Stream
	{
		readonly RangeCollection ranges;
		readonly Stream inner;
		int rangeIndex;
		long offsetInRange;
		long position;

		public ByteRangeStream(RangeCollection ranges, Stream stream)
		{
			if (ranges == null)
			{
				throw new ArgumentNullException("ranges");
			}
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			this.ranges = ranges;
			inner = stream;
		}

		public override bool CanRead => true;
		public override bool CanSeek => false;
		public override bool CanWrite => false;
		public override long Length => ranges.TotalLength;

		public override long Position
		{
			get
			{
				return position;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			while (rangeIndex < ranges.Ranges.Count)
			{
				ByteRange range = ranges.Ranges[rangeIndex];
				long left = range.To - range.From + 1 - offsetInRange;
				if (left <= 0)
				{
					rangeIndex++;
					offsetInRange = 0;
					continue;
				}
				inner.Position = range.From + offsetInRange;
				int read = inner.Read(buffer, offset, (int)Math.Min(count, left));
				if (read == 0)
				{
					return 0;
				}
				offsetInRange += read;
				position += read;
				return read;
			}
			return 0;
		}

		public override void Flush()
		{
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				inner.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
