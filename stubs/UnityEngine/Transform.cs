// Stand-in for the Unity engine (not the engine itself): positions, scales and parents of game
// objects, and the value types they use.
using System;

namespace UnityEngine
{
	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }

		public static bool operator ==(Vector3 a, Vector3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
		public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
		public override bool Equals(object other) { return other is Vector3 v && this == v; }
		public override int GetHashCode() { return HashCode.Combine(x, y, z); }
		public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1})", x, y, z); }
	}

	public class Transform : Component
	{
		public Transform parent { get; set; }
		public Vector3 position { get; set; }
		public Vector3 localScale { get; set; } = Vector3.one;
	}

	public static class Mathf
	{
		/// <summary>Halves round to the even neighbour.</summary>
		public static int RoundToInt(float f)
		{
			return (int)Math.Round(f);
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}
}
