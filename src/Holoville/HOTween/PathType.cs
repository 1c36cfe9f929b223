using UnityEngine;

namespace Holoville.HOTween {
	/// <summary>
	/// Type of Vector3 path contained in <see cref="Holoville.HOTween.Tween"/>.
	/// </summary>
	public enum PathType {
		/// <summary>
		/// Linear is value 0, so an unset PathType field defaults to it.
		/// </summary>
		Linear,
		Curved
	}
}
