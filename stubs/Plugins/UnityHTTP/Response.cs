// Stand-in for the UnityHTTP library (HTTP.Response): the status, headers and body of an answer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace HTTP
{
	public class Response
	{
		public int status;
		public string message;
		public byte[] bytes;
		Dictionary<string, string> m_Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		internal Response(HttpResponseMessage r)
		{
			status = (int)r.StatusCode;
			message = r.ReasonPhrase;
			bytes = r.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
			foreach (var h in r.Headers.Concat(r.Content.Headers))
				m_Headers[h.Key] = string.Join(",", h.Value);
		}

		public string Text { get { return bytes == null ? null : Encoding.UTF8.GetString(bytes); } }

		/// <summary>The header's value (names match case-insensitively), or empty when it is absent.</summary>
		public string GetHeader(string name)
		{
			string value;
			return m_Headers.TryGetValue(name, out value) ? value : "";
		}
	}
}
