/// <summary>
/// Receives an SVGestureEvent and returns a bool from handling it.
/// </summary>
public interface IGestureListener
{
	bool HandleGesture(SVGestureEvent gesture);
}
