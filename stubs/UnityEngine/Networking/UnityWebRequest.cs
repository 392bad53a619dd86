// Stand-in for UnityEngine.Networking.UnityWebRequest (the Unity engine is not on this machine):
// real requests over .NET's HttpClient (file:// URLs read the file). The request runs in the
// background; its result (isDone, responseCode, error) is posted to the main thread and lands at
// the start of a frame, as Unity's requests complete during the player loop. Errors carry Unity's
// texts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using UnityEngine.StandIn;

namespace UnityEngine.Networking
{
	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		internal void Complete () { SetDone(); }
	}

	public class UnityWebRequest : IDisposable
	{
		public const string kHttpVerbGET = "GET";

		static readonly HttpClient s_Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

		readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
		readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		UnityWebRequestAsyncOperation m_Operation;
		bool m_Done;
		long m_ResponseCode;
		string m_Error;
		bool m_NetworkError;

		public UnityWebRequest (string url, string method)
		{
			this.url = url;
			this.method = method;
		}

		internal UnityWebRequest (string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
		{
			this.downloadHandler = downloadHandler;
			this.uploadHandler = uploadHandler;
		}

		public static UnityWebRequest Get (string uri)
		{
			return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
		}

		// Form-style escaping as Unity's: UTF-8, spaces as '+', lower-case hex.
		public static string EscapeURL (string s)
		{
			if (s == null) throw new ArgumentNullException("s");
			return HttpUtility.UrlEncode(s, System.Text.Encoding.UTF8);
		}

		/// <summary>
		/// url and method take a new value at any time here, while Unity throws
		/// InvalidOperationException once SendWebRequest has been called; a change made after
		/// sending may or may not reach the request, since Run reads them on a background thread.
		/// </summary>
		public string url { get; set; }

		public string method { get; set; }

		public DownloadHandler downloadHandler { get; set; }

		public UploadHandler uploadHandler { get; set; }

		// Seconds; 0 means no time limit.
		public int timeout { get; set; }

		public bool isDone { get { return m_Done; } }

		public long responseCode { get { return m_ResponseCode; } }

		public string error { get { return m_Error; } }

		public bool isNetworkError { get { return m_NetworkError; } }

		public bool isHttpError { get { return !m_NetworkError && m_ResponseCode >= 400; } }

		public void SetRequestHeader (string name, string value)
		{
			// Unity refuses a header once the request has been sent, throwing
			// InvalidOperationException; this stub stores it anyway, and Send, running in the
			// background, may or may not have copied the headers by then.
			if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a request header with a null or empty name");
			m_Headers[name] = value;
		}

		public UnityWebRequestAsyncOperation SendWebRequest ()
		{
			if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
			m_Operation = new UnityWebRequestAsyncOperation();
			if (timeout > 0) m_Cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
			Task.Run(Run);
			return m_Operation;
		}

		public void Abort ()
		{
			if (m_Operation == null || m_Done) return;
			m_Cancel.Cancel();
			Finish(0, "Request aborted", true);
		}

		public void Dispose ()
		{
			if (m_Operation != null && !m_Done) m_Cancel.Cancel();
		}

		async Task Run ()
		{
			long code = 0;
			string error = null;
			bool networkError = false;
			try
			{
				if (url != null && url.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) code = await ReadFile();
				else code = await Send();
				if (code >= 400) error = "HTTP/1.1 " + code + " " + ReasonPhrase(code);
			}
			catch (OperationCanceledException)
			{
				networkError = true;
				error = "Request timeout";
			}
			catch (HttpRequestException e)
			{
				networkError = true;
				error = NetworkErrorText(e);
			}
			catch (IOException)
			{
				networkError = true;
				error = "Failed to receive data";
			}
			catch (Exception)
			{
				networkError = true;
				error = "Unknown Error";
			}
			Engine.Post(() => Finish(code, error, networkError));
		}

		async Task<long> Send ()
		{
			using (var request = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), url))
			{
				if (uploadHandler != null)
				{
					request.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
					request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/octet-stream");
				}
				foreach (KeyValuePair<string, string> header in m_Headers)
				{
					if (request.Headers.TryAddWithoutValidation(header.Key, header.Value)) continue;
					if (request.Content == null) continue;
					request.Content.Headers.Remove(header.Key);
					request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
				using (HttpResponseMessage response = await s_Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, m_Cancel.Token))
				using (Stream body = await response.Content.ReadAsStreamAsync(m_Cancel.Token))
				{
					if (downloadHandler != null) await downloadHandler.Receive(body, m_Cancel.Token);
					return (long)response.StatusCode;
				}
			}
		}

		// A file:// URL: 200 with the file's bytes, or 404 when it can't be read, as Unity answers.
		async Task<long> ReadFile ()
		{
			string path = url.Substring(5);
			if (path.StartsWith("//")) path = path.Substring(2);
			path = HttpUtility.UrlDecode(path);
			if (path.Length > 2 && path[0] == '/' && (path[1] == '/' || path[2] == ':')) path = path.Substring(1);
			FileStream file;
			try { file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite); }
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { return 404; }
			using (file)
				if (downloadHandler != null) await downloadHandler.Receive(file, m_Cancel.Token);
			return 200;
		}

		void Finish (long code, string error, bool networkError)
		{
			if (m_Done) return;
			m_ResponseCode = code;
			m_Error = error;
			m_NetworkError = networkError;
			m_Done = true;
			m_Operation.Complete();
		}

		static string NetworkErrorText (HttpRequestException e)
		{
			switch (e.HttpRequestError)
			{
				case HttpRequestError.NameResolutionError: return "Cannot resolve destination host";
				case HttpRequestError.ConnectionError: return "Cannot connect to destination host";
				case HttpRequestError.SecureConnectionError: return "Unable to complete SSL connection";
				case HttpRequestError.ResponseEnded:
				case HttpRequestError.InvalidResponse: return "Failed to receive data";
				default: return "Unknown Error";
			}
		}

		static string ReasonPhrase (long code)
		{
			string name = Enum.GetName(typeof(HttpStatusCode), (int)code);
			if (name == null) return "";
			var text = new System.Text.StringBuilder();
			foreach (char c in name)
			{
				if (char.IsUpper(c) && text.Length > 0) text.Append(' ');
				text.Append(c);
			}
			return text.ToString();
		}
	}

	public static class UnityWebRequestTexture
	{
		public static UnityWebRequest GetTexture (string uri, bool nonReadable)
		{
			return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
		}
	}
}
