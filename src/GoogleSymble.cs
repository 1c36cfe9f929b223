/// <summary>
/// The game's build flag: set in a build for Google's store, where local notifications are off.
/// </summary>
public static class GoogleSymble
{
	public static bool isGoogle;
}
