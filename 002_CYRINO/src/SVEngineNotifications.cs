using System;

public static class SVEngineNotifications
{
	public static event Action ConnectionUpdated;
	public static event Action<bool> FacebookLoginAttempted;

	public static void RaiseConnectionUpdated()
	{
		if (ConnectionUpdated != null)
			ConnectionUpdated();
	}

	public static void RaiseFacebookLoginAttempted(bool success)
	{
		if (FacebookLoginAttempted != null)
			FacebookLoginAttempted(success);
	}
}
