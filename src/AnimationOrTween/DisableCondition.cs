namespace AnimationOrTween
{
	/// <summary>
	/// Disable condition lets you perform actions when the target has finished playing its animation, even when in reverse.
	/// </summary>

	public enum DisableCondition
	{
		/// <summary>
		/// Values line up with Direction: -1 acts after Reverse, 1 after Forward.
		/// </summary>
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1,
	}
}
