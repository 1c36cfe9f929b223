// Stand-ins for the crash-report service's plug-ins (Crittercism), not the real ones: they keep
// what the game tells them.
public static class CrittercismAndroid
{
	public static string AppId { get; private set; }
	public static string VersionName { get; private set; }

	public static void Init(string appId, bool delaySendingAppLoad, bool shouldCollectLogcat, string customVersionName)
	{
		AppId = appId;
		VersionName = customVersionName;
	}

	public static void Update()
	{
	}
}

public static class SVCrittercism
{
	public static string Username { get; private set; }

	public static void CrittercismSetUsername(string username)
	{
		Username = username;
	}
}
