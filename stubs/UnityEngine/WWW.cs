// Stands in for UnityEngine.WWW and WWWForm: real HTTP through HttpClient (GET, or POST with form fields or bytes and
// headers), or a local file:// read; usable with `using` and as a coroutine yield instruction. Also Security and Caching (plain).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public partial class WWW : IDisposable
	{
		static readonly HttpClient s_http = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.None, UseCookies = false }) { Timeout = TimeSpan.FromSeconds(100) };
		readonly Task m_task;
		byte[] m_bytes = new byte[0];
		string m_error;
		Dictionary<string, string> m_headers = new Dictionary<string, string>();
		AssetBundle m_bundle;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				string path = Uri.UnescapeDataString(url.Substring(7));
				while (path.StartsWith("//")) path = path.Substring(1);
				m_task = Task.Run(() => { try { m_bytes = File.ReadAllBytes(path); } catch (Exception e) { m_error = "Couldn't open file " + path + ": " + e.Message; } });
				return;
			}
			HttpRequestMessage req;
			try { req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url); }
			catch (Exception e) { m_error = e.Message; m_task = Task.CompletedTask; return; }
			string contentType = "application/x-www-form-urlencoded";
			if (postData != null) req.Content = new ByteArrayContent(postData);
			if (headers != null)
				foreach (KeyValuePair<string, string> h in headers)
				{
					if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
					else if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value)) req.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
			req.Content?.Headers.TryAddWithoutValidation("Content-Type", contentType);
			m_task = Fetch(req);
		}

		async Task Fetch(HttpRequestMessage req)
		{
			try
			{
				using (HttpResponseMessage resp = await s_http.SendAsync(req).ConfigureAwait(false))
				{
					Dictionary<string, string> h = new Dictionary<string, string>();
					h["STATUS"] = "HTTP/" + resp.Version + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
					foreach (KeyValuePair<string, IEnumerable<string>> kv in resp.Headers) h[kv.Key.ToUpperInvariant()] = string.Join(", ", kv.Value);
					foreach (KeyValuePair<string, IEnumerable<string>> kv in resp.Content.Headers) h[kv.Key.ToUpperInvariant()] = string.Join(", ", kv.Value);
					m_bytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					m_headers = h;
					if (!resp.IsSuccessStatusCode) m_error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
				}
			}
			catch (Exception e) { m_error = e is TaskCanceledException ? "Request timeout" : e.InnerException?.Message ?? e.Message; }
		}
		void Wait() { if (!m_task.IsCompleted) m_task.Wait(); }

		public string url { get; private set; }
		public bool isDone { get { return m_task.IsCompleted; } }
		/// <summary>
		/// Progress jumps from 0 straight to 1 here, unlike Unity, which reports download progress
		/// in between.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public ThreadPriority threadPriority { get; set; } = ThreadPriority.Normal;
		public string error { get { return isDone ? m_error : null; } }
		public byte[] bytes { get { Wait(); return m_bytes; } }
		public Dictionary<string, string> responseHeaders { get { return isDone ? m_headers : new Dictionary<string, string>(); } }
		public AssetBundle assetBundle { get { Wait(); return m_bundle ?? (m_bundle = m_error == null ? new AssetBundle() : null); } }
		public void Dispose() { }

		/// <summary>
		/// The hash is ignored and nothing is cached; every call downloads again.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, Hash128 hash) { return new WWW(url); }
		public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
	}

	public sealed partial class WWWForm
	{
		readonly List<(string name, byte[] data, string file, string mime)> m_fields = new List<(string, byte[], string, string)>();
		bool m_multipart;
		readonly string m_boundary = "----UnityBoundary" + Guid.NewGuid().ToString("N").Substring(0, 16);

		public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }
		public void AddField(string fieldName, string value, Encoding e) { m_fields.Add((fieldName, e.GetBytes(value ?? ""), null, null)); }
		public Dictionary<string, string> headers
		{
			get { return new Dictionary<string, string> { { "Content-Type", m_multipart ? "multipart/form-data; boundary=\"" + m_boundary + "\"" : "application/x-www-form-urlencoded" } }; }
		}
		public byte[] data
		{
			get
			{
				MemoryStream ms = new MemoryStream();
				if (!m_multipart)
				{
					for (int i = 0; i < m_fields.Count; i++)
					{
						string part = (i > 0 ? "&" : "") + WWW.EscapeURL(m_fields[i].name) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(m_fields[i].data));
						byte[] b = Encoding.UTF8.GetBytes(part);
						ms.Write(b, 0, b.Length);
					}
					return ms.ToArray();
				}
				foreach (var f in m_fields)
				{
					string head = "--" + m_boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"" +
						(f.file != null ? "; filename=\"" + f.file + "\"\r\nContent-Type: " + f.mime : "\r\nContent-Type: text/plain; charset=\"utf-8\"") + "\r\n\r\n";
					byte[] hb = Encoding.UTF8.GetBytes(head);
					ms.Write(hb, 0, hb.Length); ms.Write(f.data, 0, f.data.Length); ms.Write(new byte[] { 13, 10 }, 0, 2);
				}
				byte[] end = Encoding.UTF8.GetBytes("--" + m_boundary + "--\r\n");
				ms.Write(end, 0, end.Length);
				return ms.ToArray();
			}
		}
	}

	public sealed partial class Security
	{
		public static bool PrefetchSocketPolicy(string ip, int atPort) { return true; }
	}
	public sealed partial class Caching
	{
		public static long maximumAvailableDiskSpace { get; set; } = long.MaxValue;
		public static bool MarkAsUsed(string url, Hash128 hash) { return true; }
	}
}
