namespace CYRINO.Dravalin
{
	/// <summary>
	/// The toolkit's sync service; the game's scripts only start it.
	/// </summary>
	public class LTDBSyncManager
	{
		private static LTDBSyncManager instance;

		public static LTDBSyncManager Initialize(DapiClientV2 dapi, LTUserKeyStore keyStore)
		{
			if (instance == null)
				instance = new LTDBSyncManager();
			return instance;
		}
	}
}
