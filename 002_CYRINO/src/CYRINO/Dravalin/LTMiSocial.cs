namespace CYRINO.Dravalin
{
	/// <summary>
	/// The social channels' front: the app id they sign in for.
	/// </summary>
	public static class LTMiSocial
	{
		public static string ZLiveAppId { get; private set; }

		public static void InitializeWithZLiveAppId(string appId)
		{
			ZLiveAppId = appId;
		}

		public static void Pause(bool pause)
		{
		}
	}
}
