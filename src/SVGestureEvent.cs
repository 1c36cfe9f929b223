/// <summary>
/// Enums for gesture clamping, phases, recognition and reset modes, a DebugCall delegate taking an
/// OutputCall and string arguments, and SVGestureEvent pairing a Gesture with its phase.
/// </summary>
public enum ClampType
{
	None,
	IsoWorld,
	Manual
}

public enum ContinuousGesturePhase
{
	None,
	Started,
	Updated,
	Ended
}

public delegate void DebugCall(OutputCall output, string[] args);

public enum FingerHoverPhase
{
	None,
	Enter,
	Exit
}

public enum FingerMotionPhase
{
	None,
	Started,
	Updated,
	Ended
}

public enum GesturePhase
{
	None,
	Begin,
	InProgress,
	End,
	Instant
}

public enum GestureRecognitionState
{
	Ready,
	/// <summary>
	/// Possible shares 0 with Ready, so Started becomes 1 and both names compare equal.
	/// </summary>
	Possible = Ready,
	Started,
	InProgress,
	Failed,
	Recognized,
	/// <summary>
	/// Ended equals Recognized, both 4, so one switch cannot list both as cases.
	/// </summary>
	Ended = Recognized
}

public enum GestureResetMode
{
	Default = 0,
	NextFrame,
	EndOfTouchSequence
}

public enum HoverPhase
{
	None,
	Enter,
	Exit
}

/// <summary>
/// A gesture handed to the game's gesture listeners, with its phase.
/// </summary>
public class SVGestureEvent
{
	public Gesture Gesture;
	public GesturePhase Phase;
}
