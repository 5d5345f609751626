// Stand-in for the UnityHTTP library (HTTP.Request): a GET or POST sent on a worker thread through
// System.Net.Http, polled with isDone. Only the members the game calls.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace HTTP
{
	public class Request
	{
		static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate });

		string m_Method;
		string m_Uri;
		byte[] m_Bytes;
		List<KeyValuePair<string, string>> m_Headers = new List<KeyValuePair<string, string>>();

		public int maximumRetryCount = 0;
		public volatile bool isDone;
		public Exception exception;
		public Response response;

		public Request(string method, string uri) { m_Method = method.ToUpperInvariant(); m_Uri = uri; }

		public Request(string method, string uri, byte[] bytes) : this(method, uri) { m_Bytes = bytes; }

		public void AddHeader(string name, string value) { m_Headers.Add(new KeyValuePair<string, string>(name, value)); }

		/// <summary>
		/// Starts the request; isDone turns true once a response arrived or every try failed
		/// (exception then holds the last error).
		/// </summary>
		public void Send()
		{
			isDone = false;
			Task.Run(() => {
				for (int tries = 0; ; tries++)
				{
					try
					{
						var msg = new HttpRequestMessage(new HttpMethod(m_Method), m_Uri);
						if (m_Bytes != null)
							msg.Content = new ByteArrayContent(m_Bytes);
						foreach (var h in m_Headers)
						{
							if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null)
								msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
						using (HttpResponseMessage r = s_Client.SendAsync(msg).GetAwaiter().GetResult())
							response = new Response(r);
						exception = null;
						break;
					}
					catch (Exception e)
					{
						exception = e;
						if (tries >= maximumRetryCount)
							break;
					}
				}
				isDone = true;
			});
		}
	}
}
