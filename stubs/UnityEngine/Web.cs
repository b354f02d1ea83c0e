// Stand-in for Unity's engine: WWW and WWWForm as real HTTP (HttpClient); GAME_HOST_MAP points the named hosts at this machine.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		readonly StringBuilder m_Data = new StringBuilder();
		public void AddField(string fieldName, string value)
		{
			if (m_Data.Length > 0) m_Data.Append('&');
			m_Data.Append(WebUtility.UrlEncode(fieldName)).Append('=').Append(WebUtility.UrlEncode(value ?? ""));
		}
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
		public byte[] data => Encoding.UTF8.GetBytes(m_Data.ToString());
	}

	// The request runs at construction (10 s timeout) while the game's thread waits, so a backend in the same process
	// never runs beside the game's code (they share the hash builders).
	public class WWW
	{
		static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		readonly Task m_Task;
		byte[] m_Bytes = new byte[0];
		string m_Error;
		Texture2D m_Texture;

		public WWW(string url) : this(url, (WWWForm)null) { }
		public WWW(string url, WWWForm form)
		{
			this.url = url;
			byte[] body = form?.data;
			m_Task = Task.Run(() => Fetch(url, body));
			m_Task.Wait();
		}

		public string url { get; }
		public bool isDone => m_Task.IsCompleted;
		public string error { get { WaitDone(); return m_Error; } }
		public byte[] bytes { get { WaitDone(); return m_Bytes; } }
		public string text { get { WaitDone(); return Encoding.UTF8.GetString(m_Bytes).TrimStart('\uFEFF'); } }

		// A PNG gives its width and height (from the IHDR chunk); anything else gives Unity's 8x8 "?" texture.
		public Texture2D texture
		{
			get
			{
				WaitDone();
				if (m_Texture is null)
				{
					byte[] b = m_Bytes;
					bool png = b.Length >= 24 && b[0] == 0x89 && b[1] == (byte)'P' && b[2] == (byte)'N' && b[3] == (byte)'G'
						&& Encoding.ASCII.GetString(b, 12, 4) == "IHDR";
					m_Texture = png ? new Texture2D(BigEndian(b, 16), BigEndian(b, 20)) : new Texture2D(8, 8);
				}
				return m_Texture;
			}
		}
		static int BigEndian(byte[] b, int i) => b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];

		internal void WaitDone() => m_Task.Wait();

		async Task Fetch(string url, byte[] body)
		{
			try
			{
				Uri uri = MapHost(new Uri(url));
				HttpResponseMessage r;
				if (body == null) r = await s_Client.GetAsync(uri).ConfigureAwait(false);
				else
				{
					var content = new ByteArrayContent(body);
					content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
					r = await s_Client.PostAsync(uri, content).ConfigureAwait(false);
				}
				using (r)
				{
					m_Bytes = await r.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!r.IsSuccessStatusCode) m_Error = (int)r.StatusCode + " " + r.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				m_Error = e is TaskCanceledException ? "Request timeout" : e.Message;
			}
		}

		// GAME_HOST_MAP ("host=127.0.0.1:port,...") sends the named hosts to this machine; other hosts (except loopback)
		// are refused, so nothing leaves the machine.
		static Uri MapHost(Uri uri)
		{
			string map = Environment.GetEnvironmentVariable("GAME_HOST_MAP") ?? "";
			foreach (string entry in map.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
			{
				string[] kv = entry.Split('=', 2);
				if (kv.Length != 2 || !string.Equals(kv[0].Trim(), uri.Host, StringComparison.OrdinalIgnoreCase)) continue;
				string[] hp = kv[1].Trim().Split(':');
				return new UriBuilder(uri) { Scheme = "http", Host = hp[0], Port = hp.Length > 1 ? int.Parse(hp[1]) : 80 }.Uri;
			}
			if (uri.IsLoopback) return uri;
			throw new HttpRequestException("Could not resolve host: " + uri.Host);
		}
	}
}
