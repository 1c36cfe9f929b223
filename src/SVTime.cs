/*
 * Gives the current UTC time as whole seconds since the Unix epoch.
 */
using System;

public static class SVTime
{
	public static long CurrentUnix()
	{
		return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}
}
