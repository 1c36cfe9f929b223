/// <summary>
/// The platform plug-in's calls.
/// </summary>
public static class SVPlugin
{
	public static string GetBundleVersion()
	{
		return typeof(SVPlugin).Assembly.GetName().Version.ToString();
	}

	public static long GetMemoryResidentBytes()
	{
		return System.Environment.WorkingSet;
	}

	public static string GetManufacturer()
	{
		return DeviceInfo("sys_vendor");
	}

	public static string GetModel()
	{
		return DeviceInfo("product_name");
	}

	public static void AttemptToFreeMemory()
	{
		System.GC.Collect();
	}

	/// <summary>
	/// What the machine's firmware tells of itself, or "unknown".
	/// </summary>
	private static string DeviceInfo(string name)
	{
		string path = "/sys/class/dmi/id/" + name;
		try
		{
			return System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path).Trim() : "unknown";
		}
		catch (System.UnauthorizedAccessException)
		{
			return "unknown";
		}
	}
}
