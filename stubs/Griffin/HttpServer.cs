// Working replacement for Griffin.WebServer (the outside HTTP server library), written for this
// project: a TcpListener with a small HTTP/1.1 reader that hands each request to the ModuleManager
// and writes the module's answer back, one request per connection (Connection: close).
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Griffin.WebServer.Modules;

namespace Griffin.WebServer
{
	public class HttpServer
	{
		const int MaxHeadBytes = 64 * 1024;
		static readonly TimeSpan ReadTimeout = TimeSpan.FromSeconds(30);

		readonly ModuleManager moduleManager;
		TcpListener listener;

		public HttpServer(ModuleManager moduleManager)
		{
			if (moduleManager == null)
			{
				throw new ArgumentNullException("moduleManager");
			}
			this.moduleManager = moduleManager;
		}

		// Binds at once, so a port in use throws here; connections are then accepted in the
		// background until Stop.
		public void Start(IPAddress address, int port)
		{
			if (listener != null)
			{
				throw new InvalidOperationException("The server is already started.");
			}
			var newListener = new TcpListener(address, port);
			newListener.Start();
			listener = newListener;
			_ = AcceptLoop(newListener);
		}

		public void Stop()
		{
			TcpListener oldListener = listener;
			listener = null;
			oldListener?.Stop();
		}

		async Task AcceptLoop(TcpListener from)
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = await from.AcceptTcpClientAsync().ConfigureAwait(false);
				}
				catch (ObjectDisposedException)
				{
					return;
				}
				catch (SocketException)
				{
					if (listener != from)
					{
						return;
					}
					continue;
				}
				_ = Task.Run(() => Serve(client));
			}
		}

		async Task Serve(TcpClient client)
		{
			using (client)
			{
				try
				{
					NetworkStream stream = client.GetStream();
					HttpRequest request;
					using (var timeout = new CancellationTokenSource(ReadTimeout))
					{
						request = await ReadRequest(stream, client, timeout.Token).ConfigureAwait(false);
					}
					var response = new HttpResponse();
					if (request == null)
					{
						response.StatusCode = 400;
					}
					else
					{
						try
						{
							await moduleManager.Process(new HttpContext(request, response)).ConfigureAwait(false);
						}
						catch (Exception)
						{
							response.Body?.Dispose();
							response = new HttpResponse { StatusCode = 500 };
						}
					}

					try
					{
						await WriteResponse(stream, response, request != null && request.HttpMethod == "HEAD").ConfigureAwait(false);
					}
					finally
					{
						response.Body?.Dispose();
						if (request != null)
						{
							foreach (IDisposable owned in request.ownedStreams)
							{
								owned.Dispose();
							}
						}
					}

					// Closing with unread bytes from the client would reset the connection and could
					// lose the answer, so the rest is read and dropped first, for a short while.
					client.Client.Shutdown(SocketShutdown.Send);
					using (var linger = new CancellationTokenSource(TimeSpan.FromSeconds(2)))
					{
						var drop = new byte[4096];
						while (await stream.ReadAsync(drop, linger.Token).ConfigureAwait(false) > 0)
						{
						}
					}
				}
				catch (Exception)
				{
					// The client went away or was too slow; only this connection ends.
				}
			}
		}

		// Null means the request could not be read as HTTP; a client that closes first throws.
		static async Task<HttpRequest> ReadRequest(NetworkStream stream, TcpClient client, CancellationToken token)
		{
			var buffer = new byte[MaxHeadBytes];
			int length = 0;
			int end = -1;
			while (end < 0)
			{
				if (length == buffer.Length)
				{
					return null;
				}
				int read = await stream.ReadAsync(buffer.AsMemory(length), token).ConfigureAwait(false);
				if (read == 0)
				{
					throw new EndOfStreamException();
				}
				int searchFrom = Math.Max(0, length - 3);
				length += read;
				end = buffer.AsSpan(searchFrom, length - searchFrom).IndexOf("\r\n\r\n"u8);
				if (end >= 0)
				{
					end += searchFrom;
				}
			}

			string[] lines = Encoding.Latin1.GetString(buffer, 0, end).Split("\r\n");
			string[] requestLine = lines[0].Split(' ');
			if (requestLine.Length != 3 || !requestLine[2].StartsWith("HTTP/1.", StringComparison.Ordinal))
			{
				return null;
			}

			var headers = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
			for (int i = 1; i < lines.Length; i++)
			{
				int colon = lines[i].IndexOf(':');
				if (colon <= 0)
				{
					return null;
				}
				headers.Add(lines[i].Substring(0, colon).Trim(), lines[i].Substring(colon + 1).Trim());
			}

			// The target is usually a path; the Host header (or the address the client reached)
			// makes it a full Uri whose LocalPath is decoded.
			string target = requestLine[1];
			string host = headers["Host"];
			if (string.IsNullOrEmpty(host))
			{
				host = client.Client.LocalEndPoint.ToString();
			}
			Uri uri;
			if (target.StartsWith("/", StringComparison.Ordinal))
			{
				if (!Uri.TryCreate("http://" + host + target, UriKind.Absolute, out uri) &&
					!Uri.TryCreate("http://" + client.Client.LocalEndPoint + target, UriKind.Absolute, out uri))
				{
					return null;
				}
			}
			else if (!Uri.TryCreate(target, UriKind.Absolute, out uri))
			{
				return null;
			}
			return new HttpRequest(requestLine[0], uri, headers);
		}

		static async Task WriteResponse(NetworkStream stream, HttpResponse response, bool isHead)
		{
			int status = response.StatusCode;
			bool mayHaveBody = status >= 200 && status != 204 && status != 304;
			Stream body = mayHaveBody ? response.Body : null;

			long length = -1;
			if (response.contentLengthSet)
			{
				length = response.ContentLength;
			}
			else if (body == null)
			{
				length = 0;
			}
			else if (body.CanSeek)
			{
				length = Math.Max(0, body.Length - body.Position);
			}

			var head = new StringBuilder();
			head.Append("HTTP/1.1 ").Append(status).Append(' ').Append(OneLine(response.ReasonPhrase ?? DefaultReason(status))).Append("\r\n");
			head.Append("Date: ").Append(DateTime.UtcNow.ToString("R")).Append("\r\n");
			if (response.ContentType != null)
			{
				head.Append("Content-Type: ").Append(OneLine(response.ContentType)).Append("\r\n");
			}
			// Without a known length the end of the connection marks the end of the body.
			if (length >= 0 && (mayHaveBody || response.contentLengthSet))
			{
				head.Append("Content-Length: ").Append(length).Append("\r\n");
			}
			foreach (var header in response.headers)
			{
				head.Append(OneLine(header.Key)).Append(": ").Append(OneLine(header.Value)).Append("\r\n");
			}
			head.Append("Connection: close\r\n\r\n");
			await stream.WriteAsync(Encoding.UTF8.GetBytes(head.ToString())).ConfigureAwait(false);

			if (body == null || isHead)
			{
				return;
			}
			// No more than the announced length is sent.
			long left = length >= 0 ? length : long.MaxValue;
			var buffer = new byte[81920];
			while (left > 0)
			{
				int read = await body.ReadAsync(buffer, 0, (int)Math.Min(buffer.Length, left)).ConfigureAwait(false);
				if (read == 0)
				{
					break;
				}
				await stream.WriteAsync(buffer.AsMemory(0, read)).ConfigureAwait(false);
				left -= read;
			}
		}

		static string OneLine(string text)
		{
			return (text ?? "").Replace('\r', ' ').Replace('\n', ' ');
		}

		static string DefaultReason(int status)
		{
			switch (status)
			{
				case 200: return "OK";
				case 206: return "Partial Content";
				case 304: return "Not Modified";
				case 400: return "Bad Request";
				case 404: return "Not Found";
				case 415: return "Unsupported Media Type";
				case 500: return "Internal Server Error";
				default: return "";
			}
		}
	}
}
