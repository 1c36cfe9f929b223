namespace CYRINO.Dravalin
{
	/// <summary>
	/// The toolkit's zoom service; the game's scripts only start it.
	/// </summary>
	public class ZoomManager
	{
		public static ZoomManager Singleton { get; private set; }

		public static ZoomManager Initialize(DapiClientV2 dapi)
		{
			if (Singleton == null)
				Singleton = new ZoomManager();
			return Singleton;
		}
	}
}
