using System;

namespace Holoville.HOTween
{

	/// <summary>
	/// Bit values, so axes combine with OR; X | Z gives 10. Bit 1 is unused, and W holds the
	/// highest bit though listed first.
	/// </summary>
	[Flags]
	/// <summary>
	/// Defines the axis affected by a shake or punch animation.
	/// </summary>
	public enum Axis
	{
		/// <summary>Not axis are affected (invalid)</summary>
		None = 0,
		/// <summary>W axis</summary>
		W = 16,
		/// <summary>X axis</summary>
		X = 2,
		/// <summary>Y axis</summary>
		Y = 4,
		/// <summary>Z axis</summary>
		Z = 8
	}

	/// <summary>
	/// Possible callback types.
	/// </summary>
	public enum CallbackType
	{
		/// <summary>
		/// OnStart is zero and therefore the default callback type.
		/// </summary>
		OnStart,
		OnUpdate,
		OnStepComplete,
		OnComplete,
		OnPause,
		OnPlay,
		OnRewinded,
		OnPluginOverwritten
	}

	/// <summary>
	/// Possible loop types.
	/// </summary>
	public enum LoopType
	{
		/// <summary>Starts the tween from the beginning (for example, a location A will tween to B, then from A again to B and so on).</summary>
		Restart,
		/// <summary>Plays the tween first forward then backward, then again forward and so on. Loops need to be even to keep the animation coherent.</summary>
		Yoyo,
		/// <summary>Like Yoyo but the animation restarts from destination to source, and vice-versa.</summary>
		YoyoInverse,
		/// <summary>Each loop cycle, the values are incremented by the difference between endValue and startValue (for example, assuming to tween the position of an object from (0,0,0) to (0,10,0), at the second loop it will tween from (0,10,0) to (0,20,0), then from (0,20,0) to (0,30,0), and so on.</summary>
		Incremental
	}
}
