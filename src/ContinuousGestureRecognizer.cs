/// <summary>
/// After the base handler runs, raises the gesture event on Started, InProgress and Ended. On
/// Failed it raises the event only if the previous state was not Possible, so a gesture that fails
/// before starting stays silent. Reset only defers to the base.
/// </summary>
public abstract class ContinuousGestureRecognizer<T> : GestureRecognizer<T> where T : ContinuousGesture, new()
{
	protected ContinuousGestureRecognizer() : base() {}

	protected override void OnStateChanged(Gesture sender) {
		base.OnStateChanged(sender);

		var target = (T) sender;

		// handle states
		switch (target.State)
		{
		case GestureRecognitionState.Started:
		case GestureRecognitionState.InProgress:
			RaiseEvent(target);
			break;
		case GestureRecognitionState.Failed:
			if (target.PreviousState != GestureRecognitionState.Possible) {
				RaiseEvent(target);
			}
			break;
		case GestureRecognitionState.Ended:
			RaiseEvent(target);
			break;
		}
	}

	protected override void Reset(T gesture) {
		base.Reset(gesture);
	}
}
