namespace CYRINO.Dravalin.ZLocalization
{
	/// <summary>
	/// The game's localizer, set by ConfigureLocalization.
	/// </summary>
	public static class ZLoc
	{
		public static ILocalizer instance { get; set; }
	}
}
