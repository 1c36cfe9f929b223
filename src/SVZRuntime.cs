using System.Collections.Generic;

/// <summary>
/// Runtime settings; a missing key means the caller's default.
/// </summary>
public static class SVZRuntime
{
	public static Dictionary<string, object> Current = new Dictionary<string, object>();
}
