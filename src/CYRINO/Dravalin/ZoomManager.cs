namespace CYRINO.Dravalin
{
	/// <summary>
	/// The toolkit's zoom service; the game's scripts only start it.
	/// </summary>
	public class ZoomManager
	{
		private static ZoomManager instance;

		public static ZoomManager Initialize(DapiClientV2 dapi)
		{
			if (instance == null)
				instance = new ZoomManager();
			return instance;
		}
	}
}
