// Stand-in for the Unity engine (not the engine itself): behaviours, coroutines and invokes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;
		internal List<Coroutine> coroutines = new List<Coroutine>();
		internal List<(float At, string Method)> invokes = new List<(float, string)>();

		/// <summary>Awake, then OnEnable; on an inactive object this waits until it is activated.</summary>
		internal void Wake()
		{
			awoken = true;
			Message("Awake");
			if (!destroyed && enabled)
				Message("OnEnable");
		}

		/// <summary>Runs the first step now, then one step a frame while the awaited value keeps it waiting.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var coroutine = new Coroutine(routine);
			coroutines.Add(coroutine);
			coroutine.Step();
			return coroutine;
		}

		public void StopAllCoroutines()
		{
			foreach (var c in coroutines)
				c.done = true;
			coroutines.Clear();
		}

		/// <summary>Calls the method by name after time seconds of game time.</summary>
		public void Invoke(string methodName, float time)
		{
			invokes.Add((Time.time + time, methodName));
		}

		public void CancelInvoke()
		{
			invokes.Clear();
		}

		public void CancelInvoke(string methodName)
		{
			invokes.RemoveAll(i => i.Method == methodName);
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	/// <summary>Waits while keepWaiting is true.</summary>
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public sealed class Coroutine : YieldInstruction
	{
		private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		private Func<bool> waiting;
		internal bool done;

		internal Coroutine(IEnumerator routine)
		{
			stack.Push(routine);
		}

		/// <summary>Advances to the next yield; nested routines run inside it.</summary>
		internal void Step()
		{
			if (done || (waiting != null && waiting()))
				return;
			waiting = null;
			while (stack.Count > 0)
			{
				var top = stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					stack.Clear();
					break;
				}
				if (!more)
				{
					stack.Pop();
					continue;
				}
				var yielded = top.Current;
				if (yielded is WaitForSeconds wait)
				{
					float until = Time.time + wait.seconds;
					waiting = () => Time.time < until;
				}
				else if (yielded is Coroutine other)
				{
					waiting = () => !other.done;
				}
				else if (yielded is IEnumerator nested)
				{
					stack.Push(nested);
					continue;
				}
				return;
			}
			done = true;
		}
	}
}
