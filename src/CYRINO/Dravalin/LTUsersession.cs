namespace CYRINO.Dravalin
{
	/// <summary>
	/// A signed-in user on one network: the zid and token that DAPI calls carry.
	/// </summary>
	public class LTUsersession
	{
		public LTUsersession(ZDKSNID snId, string appId)
		{
			SnId = snId;
			AppId = appId;
		}

		public ZDKSNID SnId { get; private set; }
		public string AppId { get; private set; }
		public long Zid { get; set; }
		public string UserId { get; set; }
		public string SessionToken { get; set; }
		public string Expires { get; set; }
		public string PlayerId { get; set; }
		public bool New { get; set; }
		public bool Gated { get; set; }
		public bool Suspended { get; set; }
	}
}
