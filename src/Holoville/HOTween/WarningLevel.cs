namespace Holoville.HOTween
{
  /// <summary>
  /// Contains information about the debug logs level.
  /// </summary>
  public enum WarningLevel {
    /// <summary>No debug logs</summary>
    None,
    /// <summary>Only important errors will be logged</summary>
    Important,
    /// <summary>Every possible error will be logged</summary>
    Verbose
	}
}
