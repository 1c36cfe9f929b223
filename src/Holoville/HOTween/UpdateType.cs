namespace Holoville.HOTween {
	/// <summary>
	/// Type of updates occurring on the update cycle.
	/// When set to LateUpdate or FixedUpdate the related HOTween objects will be automatically advanced during the corresponding 
	/// Unity cycle.
	/// When set to Update you'll have to call <u>HOTween.Update</u> manually, from any other cycle you want.
	/// </summary>
	public enum UpdateType {
		/// <summary>
		/// Explicit values keep Update as the zero default and keep each number fixed if members
		/// are reordered.
		/// </summary>
		Update = 0,
		LateUpdate = 1,
		FixedUpdate = 2,
		TimeScaleIndependentUpdate = 3
	}
}
