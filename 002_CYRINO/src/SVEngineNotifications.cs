using System;

public static class SVEngineNotifications
{
	public static event Action ConnectionUpdated;

	public static void RaiseConnectionUpdated()
	{
		if (ConnectionUpdated != null)
			ConnectionUpdated();
	}
}
