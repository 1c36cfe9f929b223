// Stand-in for the HOTween tweening plug-in (not HOTween itself): tweens and sequences stepped
// every frame, setting the named properties by reflection.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Holoville.HOTween
{
	public enum EaseType
	{
		Linear,
		EaseInQuad,
		EaseOutQuad,
		EaseInOutQuad,
		EaseInExpo,
		EaseOutExpo,
		EaseInOutElastic
	}

	public class TweenEvent
	{
		public Tweener tween { get; internal set; }
	}

	public class TweenParms
	{
		internal readonly List<(string Name, object Value)> props = new List<(string, object)>();
		internal EaseType ease = EaseType.EaseOutQuad;
		internal Action onComplete;
		internal Action<TweenEvent> onCompleteWithEvent;

		public TweenParms Prop(string propertyName, object endValue) { props.Add((propertyName, endValue)); return this; }
		public TweenParms Ease(EaseType easeType) { ease = easeType; return this; }
		public TweenParms OnComplete(Action callback) { onComplete = callback; return this; }
		public TweenParms OnComplete(Action<TweenEvent> callback) { onCompleteWithEvent = callback; return this; }
	}

	/// <summary>
	/// Only a completion callback is kept here. HOTween's SequenceParms also sets loops and other
	/// options.
	/// </summary>
	public class SequenceParms
	{
		internal Action onComplete;

		public SequenceParms OnComplete(Action callback) { onComplete = callback; return this; }
	}

	public abstract class ABSTween
	{
		internal float elapsed;
		internal bool killed;

		public float duration { get; protected set; }
		public bool isComplete { get; protected set; }

		/// <summary>Moves to that time; true once at or past the end.</summary>
		internal abstract bool GoTo(float time);

		public void Kill()
		{
			killed = true;
			Runner.Remove(this);
		}
	}

	public class Tweener : ABSTween
	{
		private readonly object target;
		private readonly TweenParms parms;
		private readonly List<(MemberInfo Member, object From, object To)> values = new List<(MemberInfo, object, object)>();
		private bool begun;

		internal Tweener(object target, float duration, TweenParms parms)
		{
			this.target = target;
			this.duration = duration;
			this.parms = parms;
		}

		private void Begin()
		{
			begun = true;
			foreach (var (name, to) in parms.props)
			{
				MemberInfo member = (MemberInfo)target.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					?? target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (member == null)
					throw new ArgumentException("No property " + name + " on " + target.GetType().Name);
				values.Add((member, Get(member), to));
			}
		}

		private object Get(MemberInfo m) { return m is PropertyInfo p ? p.GetValue(target) : ((FieldInfo)m).GetValue(target); }

		private void Set(MemberInfo m, object v)
		{
			var type = m is PropertyInfo p ? p.PropertyType : ((FieldInfo)m).FieldType;
			if (type == typeof(int)) v = (int)Math.Round(Convert.ToDouble(v));
			else if (type == typeof(float)) v = Convert.ToSingle(v);
			if (m is PropertyInfo pi) pi.SetValue(target, v); else ((FieldInfo)m).SetValue(target, v);
		}

		internal override bool GoTo(float time)
		{
			if (killed || isComplete)
				return true;
			if (!begun)
				Begin();
			elapsed = time;
			float t = duration <= 0 ? 1 : Mathf.Clamp01(time / duration);
			float k = Eased(parms.ease, t);
			foreach (var (member, from, to) in values)
				Set(member, Interpolate(from, to, k));
			if (t < 1)
				return false;
			isComplete = true;
			if (parms.onComplete != null)
				parms.onComplete();
			if (parms.onCompleteWithEvent != null)
				parms.onCompleteWithEvent(new TweenEvent { tween = this });
			return true;
		}

		private static object Interpolate(object from, object to, float k)
		{
			if (to is Plugins.PlugVector3Path path)
				return path.At(k, from is Vector3 start ? start : Vector3.zero);
			if (to is Vector3 v)
				return (Vector3)from + (v - (Vector3)from) * k;
			if (to is Color c)
				return Color.Lerp((Color)from, c, k);
			double a = Convert.ToDouble(from), b = Convert.ToDouble(to);
			return a + (b - a) * k;
		}

		private static float Eased(EaseType ease, float t)
		{
			switch (ease)
			{
				case EaseType.Linear: return t;
				case EaseType.EaseInQuad: return t * t;
				case EaseType.EaseOutQuad: return t * (2 - t);
				case EaseType.EaseInOutQuad: return t < 0.5f ? 2 * t * t : -1 + (4 - 2 * t) * t;
				case EaseType.EaseInExpo: return t == 0 ? 0 : (float)Math.Pow(2, 10 * (t - 1));
				case EaseType.EaseOutExpo: return t == 1 ? 1 : 1 - (float)Math.Pow(2, -10 * t);
				default:
					if (t == 0 || t == 1) return t;
					double c = 2 * Math.PI / 4.5;
					return t < 0.5f
						? (float)(-Math.Pow(2, 20 * t - 10) * Math.Sin((20 * t - 11.125) * c) / 2)
						: (float)(Math.Pow(2, -20 * t + 10) * Math.Sin((20 * t - 11.125) * c) / 2 + 1);
			}
		}
	}

	/// <summary>Tweens in a timeline: appended ones one after another, inserted ones at their time.</summary>
	public class Sequence : ABSTween
	{
		private readonly SequenceParms parms;
		private readonly List<(float At, ABSTween Tween)> items = new List<(float, ABSTween)>();

		public Sequence(SequenceParms parms)
		{
			this.parms = parms;
		}

		public void Append(ABSTween tween)
		{
			Insert(duration, tween);
		}

		public void AppendInterval(float interval)
		{
			duration += interval;
		}

		public void Insert(float time, ABSTween tween)
		{
			Runner.Remove(tween);
			items.Add((time, tween));
			duration = Math.Max(duration, time + tween.duration);
		}

		public void Play()
		{
			Runner.Add(this);
		}

		internal override bool GoTo(float time)
		{
			if (killed || isComplete)
				return true;
			elapsed = time;
			foreach (var (at, tween) in items.ToArray())
				if (time >= at)
					tween.GoTo(time - at);
			if (time < duration)
				return false;
			isComplete = true;
			if (parms.onComplete != null)
				parms.onComplete();
			return true;
		}
	}

	public static class HOTween
	{
		/// <summary>A tween that starts playing at once, unless a sequence takes it.</summary>
		public static Tweener To(object target, float duration, TweenParms parms)
		{
			var tweener = new Tweener(target, duration, parms);
			Runner.Add(tweener);
			return tweener;
		}
	}

	/// <summary>Steps the playing tweens each frame.</summary>
	internal class Runner : MonoBehaviour
	{
		private static Runner instance;
		private readonly List<ABSTween> playing = new List<ABSTween>();

		private static Runner Instance
		{
			get
			{
				if (instance == null)
				{
					var go = new GameObject("HOTween");
					instance = go.AddComponent<Runner>();
					DontDestroyOnLoad(go);
				}
				return instance;
			}
		}

		internal static void Add(ABSTween tween) { Instance.playing.Add(tween); }
		internal static void Remove(ABSTween tween) { if (instance != null) instance.playing.Remove(tween); }

		/// <summary>
		/// Tweens here are stepped only in Update, by Time.deltaTime. HOTween can also step them in
		/// LateUpdate or FixedUpdate, or independently of the time scale.
		/// </summary>
		private void Update()
		{
			foreach (var tween in playing.ToArray())
			{
				bool done;
				try
				{
					done = tween.GoTo(tween.elapsed + Time.deltaTime);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					done = true;
				}
				if (done)
					playing.Remove(tween);
			}
		}
	}
}

namespace Holoville.HOTween.Plugins
{
	/// <summary>A path through points: Linear goes straight between them, Curved through them smoothly.</summary>
	public class PlugVector3Path
	{
		private readonly Vector3[] path;
		private readonly PathType pathType;

		public PlugVector3Path(Vector3[] path, PathType pathType)
		{
			this.path = path;
			this.pathType = pathType;
		}

		internal Vector3 At(float k, Vector3 start)
		{
			var points = new List<Vector3> { start };
			points.AddRange(path);
			if (k >= 1)
				return points[points.Count - 1];
			float scaled = k * (points.Count - 1);
			int i = (int)scaled;
			float u = scaled - i;
			Vector3 p1 = points[i], p2 = points[i + 1];
			if (pathType != PathType.Curved)
				return p1 + (p2 - p1) * u;
			Vector3 p0 = points[Math.Max(0, i - 1)], p3 = points[Math.Min(points.Count - 1, i + 2)];
			return 0.5f * (2 * p1 + (p2 - p0) * u + (2 * p0 - 5 * p1 + 4 * p2 - p3) * (u * u) + (3 * p1 - p0 - 3 * p2 + p3) * (u * u * u));
		}
	}
}
