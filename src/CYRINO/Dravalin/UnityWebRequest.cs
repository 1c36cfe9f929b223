/*
 * Sends an HTTP request through Unity's WWW class and reports the result through a callback. Url,
 * Parameters and OnResponse are set first. Send then starts a coroutine on the static
 * CoroutineRunner, which polls the request, calls the callback once with the text or an error, and
 * then disposes this object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CYRINO.Dravalin
{
	public class UnityWebRequest : IWebRequest
	{
		private Action<IWebRequest, IWebResponse> responseAction;

		public static MonoBehaviour CoroutineRunner;
		private WWW request;
		private bool disposed;
		private float sentTime;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					if(request != null)
					{
						request.Dispose();
						request = null;
					}
				}
				
				responseAction = null;
				disposed = true;
			}
		}

		public void Send()
		{
			// Without a CoroutineRunner nothing is sent and the callback never fires.
			if(CoroutineRunner != null)
			{
				WWWForm form = null;

				// With no Parameters the form stays null and WWW issues a GET, while a form makes
				// it a POST.
				if (Parameters != null)
				{
					form = new WWWForm();

					foreach (var pair in Parameters)
					{
						form.AddField(pair.Key, pair.Value);
					}
				}

				sentTime = Time.realtimeSinceStartup;
				request = new WWW(Url, form);
				CoroutineRunner.StartCoroutine(WaitForRequest(request, responseAction));
			}
		}

		private IEnumerator WaitForRequest(WWW request, Action<IWebRequest, IWebResponse> responseAction)
		{
			// The request gets five seconds of wall-clock time, and after that the callback
			// receives a null text and a timeout error.
			DateTime timeout = DateTime.Now.AddSeconds(5d);

			while (!request.isDone && DateTime.Now <= timeout)
			{
				yield return null;
			}

			if (request.isDone)
			{
				responseAction(this, new UnityWebResponse(request.url, request.text, request.error));
			}
			else
			{
				responseAction(this, new UnityWebResponse(request.url, null, "timeout exceeded"));
			}

			// A timed-out request is still waited on until it finishes, and only then does Dispose
			// run.
			if (!request.isDone)
			{
				yield return request;
			}

			Dispose();
		}

		/// <summary>
		/// Seconds since Send, in real time. Before Send, sentTime is zero, so this counts from
		/// startup.
		/// </summary>
		public float Age
		{
			get
			{
				return Time.realtimeSinceStartup - sentTime;
			}
		}

		public Action<IWebRequest, IWebResponse> OnResponse
		{
			set
			{
				responseAction = value;
			}
		}

		public Dictionary<string, string> Parameters
		{
			get;
			set;
		}

		public string Url
		{
			get;
			set;
		}

		private class UnityWebResponse : IWebResponse
		{
			private string error;
			private string text;
			private string url;

			public UnityWebResponse(string url, string text, string error)
			{
				this.url = url;
				this.text = text;
				this.error = error;
			}

			public string Error
			{
				get
				{
					return error;
				}
			}

			public string Text
			{
				get
				{
					return text;
				}
			}

			public string Url
			{
				get
				{
					return url;
				}
			}
		}
	}
}
