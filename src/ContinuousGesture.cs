
/// <summary>
/// Gesture that maps its recognition state to a continuous phase: Started to Started, InProgress to
/// Updated, Failed or Ended to Ended, and anything else to None.
/// </summary>
public abstract class ContinuousGesture : Gesture {
	protected ContinuousGesture() {}

	public ContinuousGesturePhase Phase {
		get {
			switch (State) {
				case GestureRecognitionState.Started:
					return ContinuousGesturePhase.Started;
				case GestureRecognitionState.InProgress:
					return ContinuousGesturePhase.Updated;
				case GestureRecognitionState.Failed:
				case GestureRecognitionState.Ended:
					return ContinuousGesturePhase.Ended;
				default:
					return ContinuousGesturePhase.None;
			}
		}
	}
}
