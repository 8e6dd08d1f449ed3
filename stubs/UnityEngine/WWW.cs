// Stand-in for the Unity engine (UnityEngine), not the engine: WWW, an HTTP GET started when it is made, through
// HttpClient with .NET's default proxy (so the http_proxy setting routes it).
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		private readonly CancellationTokenSource cancel = new CancellationTokenSource();
		private readonly Task request;
		private byte[] data;
		private string failure;

		public WWW(string url)
		{
			this.url = url;
			request = Get();
		}

		public string url { get; private set; }

		public bool isDone
		{
			get { return request.IsCompleted; }
		}

		/// <summary>
		/// Null until done, and after a request that worked with a 2xx answer.
		/// </summary>
		public string error
		{
			get { return isDone ? failure : null; }
		}

		public byte[] bytes
		{
			get { return isDone && data != null ? data : new byte[0]; }
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(bytes); }
		}

		/// <summary>
		/// A new texture from a PNG or JPEG download; a blank 8x8 one when the data is no such image.
		/// </summary>
		public Texture2D texture
		{
			get
			{
				try
				{
					return Texture2D.Decode(bytes);
				}
				catch (Exception)
				{
					return new Texture2D(8, 8);
				}
			}
		}

		public void Dispose()
		{
			cancel.Cancel();
		}

		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s);
		}

		private async Task Get()
		{
			try
			{
				using (HttpClient client = new HttpClient())
				using (HttpResponseMessage response = await client.GetAsync(url, cancel.Token))
				{
					data = await response.Content.ReadAsByteArrayAsync(cancel.Token);
					if (!response.IsSuccessStatusCode)
						failure = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				failure = e.Message;
			}
		}
	}
}
