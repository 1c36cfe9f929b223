// Stand-ins for the FingerGestures parts no game file holds (not FingerGestures itself): gestures
// whose state changes reach their recognizer, the recognizer base, and the pinch recognizer that
// turns two touches into a pinch.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class Gesture
{
	private GestureRecognitionState state = GestureRecognitionState.Ready;
	internal Action<Gesture> stateChanged;

	/// <summary>Setting it to another state tells the recognizer.</summary>
	public GestureRecognitionState State
	{
		get { return state; }
		set
		{
			if (state == value)
				return;
			PreviousState = state;
			state = value;
			if (stateChanged != null)
				stateChanged(this);
		}
	}

	public GestureRecognitionState PreviousState { get; private set; }
}

public abstract class DiscreteGesture : Gesture
{
}

public abstract class GestureRecognizer<T> : MonoBehaviour where T : Gesture, new()
{
	protected readonly T gesture = new T();

	/// <summary>Raised with the gesture for each event the recognizer reports.</summary>
	public event Action<T> OnGesture;

	protected GestureRecognizer()
	{
		gesture.stateChanged = OnStateChanged;
	}

	protected virtual void OnStateChanged(Gesture sender)
	{
	}

	protected virtual void Reset(T gesture)
	{
		gesture.State = GestureRecognitionState.Ready;
	}

	protected void RaiseEvent(T gesture)
	{
		if (OnGesture != null)
			OnGesture(gesture);
	}
}

/// <summary>Two touches make a pinch: Gap is their distance, Delta its change since the last frame.</summary>
public class PinchRecognizer : ContinuousGestureRecognizer<PinchGesture>
{
	private void Update()
	{
		if (Input.touchCount == 2)
		{
			var a = Input.GetTouch(0).position;
			var b = Input.GetTouch(1).position;
			float gap = Vector3.Distance(a, b);
			if (gesture.State == GestureRecognitionState.Ready || gesture.State == GestureRecognitionState.Ended)
			{
				gesture.Delta = 0;
				gesture.Gap = gap;
				gesture.State = GestureRecognitionState.Started;
			}
			else if (gap != gesture.Gap)
			{
				bool moving = gesture.State == GestureRecognitionState.InProgress;
				gesture.Delta = gap - gesture.Gap;
				gesture.Gap = gap;
				gesture.State = GestureRecognitionState.InProgress;
				if (moving)
					gesture.stateChanged(gesture);
			}
		}
		else if (gesture.State == GestureRecognitionState.Started || gesture.State == GestureRecognitionState.InProgress)
		{
			gesture.Delta = 0;
			gesture.State = GestureRecognitionState.Ended;
			Reset(gesture);
		}
	}
}

public class PointCloudRegognizer
{
	public class Point
	{
		public int StrokeId;
		public Vector2 Position;
	}
}

public class PointCloudGestureTemplate
{
	public string name;
	public List<Vector2> points = new List<Vector2>();
}
