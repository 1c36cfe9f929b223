/// <summary>
/// The platform plug-in's calls.
/// </summary>
public static class SVPlugin
{
	public static string GetBundleVersion()
	{
		return typeof(SVPlugin).Assembly.GetName().Version.ToString();
	}
}
