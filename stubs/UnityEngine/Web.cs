// Part of the engine stand-in (UnityEngine): WWW and WWWForm over real HTTP. One shared HttpClient
// with a SocketsHttpHandler, so the usual http_proxy setting applies; when the setting SERVER_CERT
// names a certificate file (PEM), https trusts that certificate as its one root, every other check
// kept. A request starts at once and runs in the background; a coroutine that yields the WWW
// resumes when it is done.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		/// <summary>Extra request headers.</summary>
		public Hashtable headers = new Hashtable();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}
	}

	public sealed class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient(Handler());

		static SocketsHttpHandler Handler()
		{
			SocketsHttpHandler handler = new SocketsHttpHandler();
			string file = Environment.GetEnvironmentVariable("SERVER_CERT");
			if (!string.IsNullOrEmpty(file))
			{
				X509ChainPolicy policy = new X509ChainPolicy();
				policy.TrustMode = X509ChainTrustMode.CustomRootTrust;
				policy.CustomTrustStore.Add(X509CertificateLoader.LoadCertificateFromFile(file));
				handler.SslOptions.CertificateChainPolicy = policy;
			}
			return handler;
		}

		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		readonly Task task;
		byte[] body;
		string failure;

		public WWW(string url)
		{
			task = Run(url, null);
		}

		public WWW(string url, WWWForm form)
		{
			task = Run(url, form);
		}

		/// <summary>Requests not finished yet (the host keeps running frames while some are).</summary>
		public static int Pending { get { return pending; } }
		static int pending;

		// GET, or POST of the form's fields with its headers; any failure ends in error.
		async Task Run(string url, WWWForm form)
		{
			Interlocked.Increment(ref pending);
			try
			{
				using (HttpRequestMessage request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url))
				{
					if (form != null)
					{
						request.Content = new FormUrlEncodedContent(form.fields);
						foreach (DictionaryEntry h in form.headers)
						{
							string key = h.Key.ToString();
							string value = h.Value == null ? string.Empty : h.Value.ToString();
							if (!request.Headers.TryAddWithoutValidation(key, value))
							{
								request.Content.Headers.Remove(key);
								request.Content.Headers.TryAddWithoutValidation(key, value);
							}
						}
					}
					using (HttpResponseMessage response = await client.SendAsync(request, cancel.Token).ConfigureAwait(false))
					{
						body = await response.Content.ReadAsByteArrayAsync(cancel.Token).ConfigureAwait(false);
						if (!response.IsSuccessStatusCode)
							failure = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				failure = e.Message;
			}
			finally
			{
				Interlocked.Decrement(ref pending);
			}
		}

		public bool isDone { get { return task.IsCompleted; } }

		/// <summary>null on success, else what went wrong.</summary>
		public string error { get { return isDone ? failure : null; } }

		public byte[] bytes { get { return isDone && body != null ? body : new byte[0]; } }

		public string text
		{
			get
			{
				if (!isDone || body == null)
					return string.Empty;
				string s = Encoding.UTF8.GetString(body);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}

		public Texture2D texture
		{
			get
			{
				Texture2D tex = new Texture2D(2, 2);
				tex.LoadImage(bytes);
				return tex;
			}
		}

		public void Dispose()
		{
			if (!task.IsCompleted)
				cancel.Cancel();
		}

		// Percent-encodes like the engine: letters, digits and "-_." stay, a space becomes '+',
		// every other UTF-8 byte becomes %XX.
		public static string EscapeURL(string s)
		{
			if (s == null)
				return null;
			StringBuilder sb = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(s))
			{
				char c = (char)b;
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.')
					sb.Append(c);
				else if (c == ' ')
					sb.Append('+');
				else
					sb.Append('%').Append(((int)b).ToString("x2"));
			}
			return sb.ToString();
		}
	}
}
