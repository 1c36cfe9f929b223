namespace AnimationOrTween
{
	/// <summary>
	/// Enable condition determines what happens when the target has already been enabled.
	/// </summary>

	public enum EnableCondition
	{
		/// <summary>
		/// DoNothing is zero, so it is the default when nothing is set.
		/// </summary>
		DoNothing,
		EnableThenPlay,
	}
}
