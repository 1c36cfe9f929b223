/*
 * Creates an IWebRequest from a type registered at runtime, then fills in its url, parameters and
 * callback without sending it. SetRequestFactory must be called first.
 */
using System;
using System.Collections.Generic;

namespace CYRINO.Dravalin
{
	public class WebService
	{
		private static Type requestFactory;

		public static IWebRequest CreateRequest(string url, Dictionary<string, string> parameters, Action<IWebRequest, IWebResponse> responseAction)
		{
			// The type needs a public parameterless constructor and must implement IWebRequest, or
			// this call throws.
			IWebRequest request = (IWebRequest)Activator.CreateInstance(requestFactory);

			request.Url = url;
			request.Parameters = parameters;
			request.OnResponse = responseAction;

			return request;
		}

		public static void SetRequestFactory(Type factory)
		{
			requestFactory = factory;
		}
	}
}
