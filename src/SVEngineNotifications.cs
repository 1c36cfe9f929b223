/*
 * Static events for a connection update, a Facebook login result and a loaded GameObject; each
 * Raise method invokes its event's handlers, and does nothing while none is subscribed.
 */
using System;

public static class SVEngineNotifications
{
	public static event Action ConnectionUpdated;
	public static event Action<bool> FacebookLoginAttempted;
	public static event Action<UnityEngine.GameObject> EntityDidLoad;

	public static void RaiseConnectionUpdated()
	{
		if (ConnectionUpdated != null)
			ConnectionUpdated();
	}

	public static void RaiseEntityDidLoad(UnityEngine.GameObject entity)
	{
		if (EntityDidLoad != null)
			EntityDidLoad(entity);
	}

	public static void RaiseFacebookLoginAttempted(bool success)
	{
		if (FacebookLoginAttempted != null)
			FacebookLoginAttempted(success);
	}
}
