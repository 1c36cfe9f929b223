// Stand-in for the Unity engine (not the engine itself): the screen, keys, cameras and GL. Nothing
// is drawn; the host sets the resolution and presses keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	/// <summary>Keys pressed or released by the host count for the next frame; touches are as the host last set them.</summary>
	public static class Input
	{
		private static Touch[] touches = new Touch[0];

		public static int touchCount { get { return touches.Length; } }
		public static Touch GetTouch(int index) { return touches[index]; }
		public static void SetTouches(params Touch[] current) { touches = current; }

		private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> pendingDown = new HashSet<KeyCode>(), pendingUp = new HashSet<KeyCode>();

		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }

		public static void PressKey(KeyCode key) { pendingDown.Add(key); }
		public static void ReleaseKey(KeyCode key) { pendingUp.Add(key); }

		internal static void NextFrame()
		{
			down.Clear();
			up.Clear();
			down.UnionWith(pendingDown);
			up.UnionWith(pendingUp);
			pendingDown.Clear();
			pendingUp.Clear();
		}
	}

	/// <summary>An orthographic or perspective camera; only its mapping of points is kept.</summary>
	public class Camera : Behaviour
	{
		private static readonly List<Camera> cameras = new List<Camera>();

		public Camera()
		{
			cameras.Add(this);
		}

		/// <summary>The first enabled camera.</summary>
		public static Camera main { get { return cameras.Find(c => !c.destroyed && c.enabled); } }

		public bool orthographic { get; set; } = true;
		public float orthographicSize { get; set; } = 5;
		public float nearClipPlane { get; set; } = 0.3f;
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		/// <summary>(0,0) is the bottom left of the view, (1,1) the top right; z is the distance in front. The
		/// view follows the camera's position and rotation, not its scale.</summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3(local.x / (2 * orthographicSize * aspect) + 0.5f, local.y / (2 * orthographicSize) + 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			return transform.position + transform.rotation * new Vector3((position.x - 0.5f) * 2 * orthographicSize * aspect, (position.y - 0.5f) * 2 * orthographicSize, position.z);
		}

		internal override void DestroyNow()
		{
			cameras.Remove(this);
			base.DestroyNow();
		}
	}

	public static class GL
	{
		/// <summary>Nothing is drawn, so there is nothing to clear.</summary>
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f)
		{
		}
	}
}

