namespace CYRINO.Dravalin
{
	/// <summary>
	/// The toolkit's sync service; the game's scripts only start it.
	/// </summary>
	public class LTDBSyncManager
	{
		public static LTDBSyncManager Singleton { get; private set; }

		public static LTDBSyncManager Initialize(DapiClientV2 dapi, LTUserKeyStore keyStore)
		{
			if (Singleton == null)
				Singleton = new LTDBSyncManager();
			return Singleton;
		}
	}
}
