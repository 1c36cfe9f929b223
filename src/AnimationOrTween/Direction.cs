namespace AnimationOrTween
{
	/// <summary>
	/// Direction can play the animation/tween forward, reverse, or based on whether it's currently playing.
	/// </summary>

	public enum Direction
	{
		/// <summary>
		/// Values are signs: multiplying by -1 swaps Forward and Reverse, and Toggle stays zero.
		/// </summary>
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}
}
