// Stand-in for the Unity engine (not the engine itself): the frame loop that the host program drives.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>The engine's player loop. The host calls Step once a frame.</summary>
	public static class Host
	{
		private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		private static readonly List<Object> toDestroy = new List<Object>();
		private static readonly Queue<(string, string, string)> messages = new Queue<(string, string, string)>();

		internal static void Register(MonoBehaviour behaviour)
		{
			behaviours.Add(behaviour);
		}

		internal static void Unregister(MonoBehaviour behaviour)
		{
			behaviour.StopAllCoroutines();
			behaviour.CancelInvoke();
			behaviours.Remove(behaviour);
		}

		internal static void QueueDestroy(Object obj)
		{
			if (!toDestroy.Contains(obj))
				toDestroy.Add(obj);
		}

		/// <summary>A native plug-in's message to the game (UnitySendMessage): on the next frame, the named
		/// method of the components of the game object of that name gets the message.</summary>
		public static void SendMessage(string objectName, string methodName, string message)
		{
			lock (messages)
				messages.Enqueue((objectName, methodName, message));
		}

		private static bool Live(MonoBehaviour b)
		{
			return !b.destroyed && b.awoken && b.enabled && b.gameObject.activeInHierarchy;
		}

		/// <summary>One frame: native messages, Start for new behaviours, Update, invokes, coroutines, then the
		/// objects destroyed during the frame.</summary>
		public static void Step()
		{
			Time.NextFrame();
			Input.NextFrame();
			(string, string, string)[] arrived;
			lock (messages)
			{
				arrived = messages.ToArray();
				messages.Clear();
			}
			foreach (var (objectName, methodName, message) in arrived)
			{
				var target = GameObject.Find(objectName);
				if (target != null)
					target.SendMessage(methodName, message, SendMessageOptions.DontRequireReceiver);
				else
					Debug.LogWarning("SendMessage: no game object named " + objectName);
			}
			foreach (var b in behaviours.ToArray())
				if (Live(b) && !b.started)
				{
					b.started = true;
					b.Message("Start");
				}
			foreach (var b in behaviours.ToArray())
				if (Live(b) && b.started)
					b.Message("Update");
			foreach (var b in behaviours.ToArray())
			{
				foreach (var due in b.invokes.Where(i => i.At <= Time.time).ToList())
				{
					b.invokes.Remove(due);
					if (!b.destroyed)
						b.Message(due.Method);
				}
			}
			foreach (var b in behaviours.ToArray())
			{
				foreach (var c in b.coroutines.ToArray())
					if (!b.destroyed)
						c.Step();
				b.coroutines.RemoveAll(c => c.done);
			}
			foreach (var b in behaviours.ToArray())
				if (Live(b) && b.started)
					b.Message("LateUpdate");
			var destroying = toDestroy.ToArray();
			toDestroy.Clear();
			foreach (var o in destroying)
				if (!o.destroyed)
					o.DestroyNow();
		}

		/// <summary>Tells every behaviour that the application was paused or resumed.</summary>
		public static void Pause(bool pause)
		{
			foreach (var b in behaviours.ToArray())
				if (!b.destroyed)
					b.Message("OnApplicationPause", pause);
		}
	}
}
