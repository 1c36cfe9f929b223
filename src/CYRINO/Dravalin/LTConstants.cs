namespace CYRINO.Dravalin
{
	/// <summary>
	/// The toolkit's settings; DRAVALIN.SetUp fills them from the config.
	/// </summary>
	public static class LTConstants
	{
		public static string AppId;
		public static string DapiUrl;
		public static string DeviceName = System.Environment.MachineName;
		public static string UserkeyLabel = "default";
		public static DRAVALINClientID ClientId = DRAVALINClientID.AndroidPhone;
		public static string GameSkuVersion;
		public static string BundleId;
		public static string FacebookAppId;
		public static string GuildsUrlV2;
		public static string StorageUrl;
		public static string LocaleCode;
		public static string Platform = "android";
		public static string HasOffersAdvertisementId;
		public static string HasOffersConversionKey;
	}

	public static class LTDebug
	{
		public static bool showDebugMessages;

		/// <summary>
		/// A line for the game's log service, under its category.
		/// </summary>
		public static void SplunkLogSampled(string message, string category, string detail)
		{
			UnityEngine.Debug.Log(string.Format("[{0}] {1} ({2})", category, message, detail));
		}
	}
}
