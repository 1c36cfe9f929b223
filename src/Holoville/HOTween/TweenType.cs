namespace Holoville.HOTween
{
  /// <summary>
  /// Type of <see cref="Holoville.HOTween.Tween"/>.
  /// </summary>
  public enum TweenType {
    /// <summary>
    /// To is value 0, so an uninitialized TweenType means To.
    /// </summary>
    To,
    From
	}
}
