// Stand-in for the HTTP plug-in the game uses (namespace HTTP): the members its scripts call,
// with the exchange handed on to HttpClient and the results handed back on the game's thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace HTTP
{
	public class Headers
	{
		private readonly List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();

		/// <summary>Keeps every value added under a name.</summary>
		public void Add(string name, string value)
		{
			entries.Add(new KeyValuePair<string, string>(name, value));
		}

		/// <summary>The first value under the name, whatever its case; null when there is none.</summary>
		public string Get(string name)
		{
			return GetAll(name).FirstOrDefault();
		}

		public IEnumerable<string> GetAll(string name)
		{
			return entries.Where(e => string.Equals(e.Key, name, StringComparison.OrdinalIgnoreCase)).Select(e => e.Value).ToList();
		}

		public IEnumerable<string> Keys
		{
			get { return entries.Select(e => e.Key).Distinct(StringComparer.OrdinalIgnoreCase).ToList(); }
		}
	}

	public class Response
	{
		public int status;
		public Headers headers = new Headers();
		public byte[] Bytes = new byte[0];

		public string Text
		{
			get { return System.Text.Encoding.UTF8.GetString(Bytes); }
		}
	}

	public static class URL
	{
		public static string Encode(string value)
		{
			return Uri.EscapeDataString(value);
		}
	}

	public class Request
	{
		private static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

		public string method;
		public Uri uri;
		public byte[] bytes;
		public Headers headers = new Headers();
		public Response response;
		public Exception exception;
		public bool isDone;
		public RequestState state;
		public Action<Uri> OnRedirect;
		public int artificialLatencyMilliseconds;
		/// <summary>The request fails without being sent.</summary>
		public bool artificialFailure;

		public Request(string method, string uri) : this(method, uri, null)
		{
		}

		public Request(string method, string uri, byte[] bytes)
		{
			this.method = method;
			this.uri = new Uri(uri);
			this.bytes = bytes;
		}

		public void Send()
		{
			Send(null);
		}

		/// <summary>Any status gives a response; a failed exchange gives an exception. The results are set,
		/// and the callback runs, on the game's thread.</summary>
		public void Send(Action<Request> callback)
		{
			var dispatcher = ResponseCallbackDispatcher.Instance;
			state = RequestState.Reading;
			Task.Run(async () =>
			{
				Response got = null;
				Exception failed = null;
				try
				{
					got = await Exchange();
				}
				catch (Exception e)
				{
					failed = e;
				}
				dispatcher.Enqueue(() =>
				{
					response = got;
					exception = failed;
					state = RequestState.Done;
					isDone = true;
					if (got != null && got.status / 100 == 3 && OnRedirect != null && got.headers.Get("Location") != null)
						OnRedirect(new Uri(uri, got.headers.Get("Location")));
					if (callback != null)
						callback(this);
				});
			});
		}

		/// <summary>
		/// The setting STAND_IN_HOSTS, "origin=base;origin=base", sends a request for an origin (scheme,
		/// host and port) to the base that stands in for it.
		/// </summary>
		private static Uri StandInHost(Uri target)
		{
			string origin = target.GetLeftPart(UriPartial.Authority);
			foreach (var entry in (Environment.GetEnvironmentVariable("STAND_IN_HOSTS") ?? "").Split(';'))
			{
				int eq = entry.IndexOf('=');
				if (eq > 0 && string.Equals(entry.Substring(0, eq).TrimEnd('/'), origin, StringComparison.OrdinalIgnoreCase))
					return new Uri(entry.Substring(eq + 1).TrimEnd('/') + target.PathAndQuery);
			}
			return target;
		}

		private async Task<Response> Exchange()
		{
			if (artificialLatencyMilliseconds > 0)
				await Task.Delay(artificialLatencyMilliseconds);
			if (artificialFailure)
				throw new Exception("Artificial failure");
			var message = new HttpRequestMessage(new HttpMethod(method.ToUpperInvariant()), StandInHost(uri));
			if (bytes != null && bytes.Length > 0)
				message.Content = new ByteArrayContent(bytes);
			foreach (var name in headers.Keys)
			{
				var values = headers.GetAll(name);
				if (!message.Headers.TryAddWithoutValidation(name, values))
				{
					if (message.Content == null)
						message.Content = new ByteArrayContent(new byte[0]);
					message.Content.Headers.TryAddWithoutValidation(name, values);
				}
			}
			using (var reply = await client.SendAsync(message))
			{
				var result = new Response { status = (int)reply.StatusCode, Bytes = await reply.Content.ReadAsByteArrayAsync() };
				foreach (var h in reply.Headers.Concat(reply.Content.Headers))
					foreach (var v in h.Value)
						result.headers.Add(h.Key, v);
				return result;
			}
		}
	}

	/// <summary>Runs the finished requests' work in its Update, on the game's thread.</summary>
	public class ResponseCallbackDispatcher : MonoBehaviour
	{
		private static ResponseCallbackDispatcher instance;
		private readonly Queue<Action> pending = new Queue<Action>();

		public static ResponseCallbackDispatcher Instance
		{
			get
			{
				if (instance == null)
				{
					var go = new GameObject("HTTP Response Dispatcher");
					instance = go.AddComponent<ResponseCallbackDispatcher>();
					DontDestroyOnLoad(go);
				}
				return instance;
			}
		}

		internal void Enqueue(Action action)
		{
			lock (pending)
				pending.Enqueue(action);
		}

		private void Update()
		{
			Action[] ready;
			lock (pending)
			{
				ready = pending.ToArray();
				pending.Clear();
			}
			foreach (var action in ready)
			{
				try
				{
					action();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
	}
}
