// Working replacement for Griffin.WebServer (the outside HTTP server library), written for this
// project: the request, response and context that the modules registered by WebServer see.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;

namespace Griffin.WebServer
{
	public interface IHttpContext
	{
		IHttpRequest Request { get; }
		IHttpResponse Response { get; }
	}

	public interface IHttpRequest
	{
		Uri Uri { get; }
		string HttpMethod { get; }
		// Looked up without regard to case; a missing header gives null.
		NameValueCollection Headers { get; }
	}

	public interface IHttpResponse
	{
		int StatusCode { get; set; }
		string ReasonPhrase { get; set; }
		string ContentType { get; set; }
		// Sent from its current position.
		Stream Body { get; set; }
		// When never set, the body's remaining length is sent instead.
		int ContentLength { get; set; }
		void AddHeader(string name, string value);
	}

	internal class HttpContext : IHttpContext
	{
		public HttpContext(HttpRequest request, HttpResponse response)
		{
			Request = request;
			Response = response;
		}

		public IHttpRequest Request { get; }
		public IHttpResponse Response { get; }
	}

	internal class HttpRequest : IHttpRequest
	{
		// Streams opened for the request (FileContext's file) that the server closes once the
		// answer is sent, whether or not a module handed them on as the body.
		internal readonly List<IDisposable> ownedStreams = new List<IDisposable>();

		public HttpRequest(string method, Uri uri, NameValueCollection headers)
		{
			HttpMethod = method;
			Uri = uri;
			Headers = headers;
		}

		public Uri Uri { get; }
		public string HttpMethod { get; }
		public NameValueCollection Headers { get; }
	}

	internal class HttpResponse : IHttpResponse
	{
		int contentLength;
		internal bool contentLengthSet;
		internal readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

		public int StatusCode { get; set; } = 200;
		public string ReasonPhrase { get; set; }
		public string ContentType { get; set; }
		public Stream Body { get; set; }

		public int ContentLength
		{
			get
			{
				return contentLength;
			}
			set
			{
				contentLength = value;
				contentLengthSet = true;
			}
		}

		public void AddHeader(string name, string value)
		{
			headers.Add(new KeyValuePair<string, string>(name, value));
		}
	}
}
