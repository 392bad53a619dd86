// Working replacement for Griffin.WebServer (the outside HTTP server library), written for this
// project: the byte ranges of a Range request header ("bytes=0-99,200-,-50").
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Griffin.Net.Protocols.Http
{
	public class RangeCollection
	{
		internal readonly List<ByteRange> Ranges = new List<ByteRange>();

		// The number of bytes that all ranges hold together.
		public int TotalLength
		{
			get
			{
				long total = 0;
				foreach (ByteRange range in Ranges)
				{
					total += range.To - range.From + 1;
				}
				return (int)total;
			}
		}

		// Ends past the stream are cut to its last byte. Throws FormatException for a header that
		// is not a byte range list and ArgumentOutOfRangeException for a range that starts past
		// the stream.
		public void Parse(string value, int streamLength)
		{
			if (value == null || !value.StartsWith("bytes=", StringComparison.OrdinalIgnoreCase))
			{
				throw new FormatException("Range header is not a byte range: " + value);
			}

			foreach (string part in value.Substring(6).Split(','))
			{
				string text = part.Trim();
				if (text.Length == 0)
				{
					continue;
				}
				int dash = text.IndexOf('-');
				if (dash < 0)
				{
					throw new FormatException("Range without '-': " + text);
				}
				string first = text.Substring(0, dash).Trim();
				string last = text.Substring(dash + 1).Trim();

				long from;
				long to;
				if (first.Length == 0)
				{
					// "-n" is the last n bytes.
					long suffix = ParseNumber(last);
					if (suffix == 0)
					{
						throw new ArgumentOutOfRangeException("value", "Empty suffix range: " + text);
					}
					from = Math.Max(0, streamLength - suffix);
					to = streamLength - 1;
				}
				else
				{
					from = ParseNumber(first);
					to = last.Length == 0 ? streamLength - 1 : ParseNumber(last);
					if (to < from)
					{
						throw new FormatException("Range ends before it starts: " + text);
					}
					to = Math.Min(to, streamLength - 1);
				}
				if (from >= streamLength)
				{
					throw new ArgumentOutOfRangeException("value", "Range starts past the end of the stream: " + text);
				}
				Ranges.Add(new ByteRange(from, to));
			}

			if (Ranges.Count == 0)
			{
				throw new FormatException("Range header holds no range: " + value);
			}
		}

		// The Content-Range value, as "bytes 0-99/1000"; several ranges are listed with commas.
		public string ToHtmlHeaderValue(int streamLength)
		{
			var parts = new List<string>();
			foreach (ByteRange range in Ranges)
			{
				parts.Add(range.From + "-" + range.To);
			}
			return "bytes " + string.Join(",", parts) + "/" + streamLength;
		}

		static long ParseNumber(string text)
		{
			long number;
			if (!long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out number))
			{
				throw new FormatException("Not a byte position: " + text);
			}
			return number;
		}
	}

	internal readonly struct ByteRange
	{
		public readonly long From;
		public readonly long To;

		public ByteRange(long from, long to)
		{
			From = from;
			To = to;
		}
	}
}
