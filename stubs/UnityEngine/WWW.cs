// Stand-in for the Unity engine (not the engine itself): WWW over a real HTTP client.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}
	}

	/// <summary>POSTs the form's fields, or GETs when there is no form; done when the reply or a failure has come.</summary>
	public sealed class WWW : CustomYieldInstruction, IDisposable
	{
		private static readonly HttpClient client = new HttpClient();
		private volatile bool done;

		public WWW(string url) : this(url, null)
		{
		}

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			HttpContent content = form == null ? null : new FormUrlEncodedContent(form.fields);
			Task.Run(() => Fetch(content));
		}

		private async Task Fetch(HttpContent content)
		{
			try
			{
				using (var reply = content == null ? await client.GetAsync(url) : await client.PostAsync(url, content))
				{
					text = await reply.Content.ReadAsStringAsync();
					if (!reply.IsSuccessStatusCode)
						error = (int)reply.StatusCode + " " + reply.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			done = true;
		}

		public string url { get; private set; }
		public string text { get; private set; } = "";
		public string error { get; private set; }
		public bool isDone { get { return done; } }
		public override bool keepWaiting { get { return !done; } }

		public void Dispose()
		{
		}

		/// <summary>Decodes %xx escapes, and '+' as a space.</summary>
		public static string UnEscapeURL(string s)
		{
			return Uri.UnescapeDataString(s.Replace('+', ' '));
		}
	}
}
