// Stand-in for the Unity engine (not the engine itself): objects, game objects and components.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;

		public string name { get; set; }

		public static void Destroy(Object obj)
		{
			if (!ReferenceEquals(obj, null))
				Host.QueueDestroy(obj);
		}

		/// <summary>A copy of a game object with its transform's values and its components' fields; Awake runs on
		/// the copied behaviours.</summary>
		public static Object Instantiate(Object original)
		{
			var source = original as GameObject ?? (original as Component)?.gameObject;
			var copy = new GameObject(source.name + "(Clone)");
			copy.transform.parent = source.transform.parent;
			copy.transform.position = source.transform.position;
			copy.transform.localScale = source.transform.localScale;
			foreach (var c in source.components)
			{
				if (c is Transform || c.destroyed)
					continue;
				var clone = (Component)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(c.GetType());
				for (var t = c.GetType(); t != null; t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						f.SetValue(clone, f.GetValue(c));
				if (clone is MonoBehaviour behaviour)
				{
					behaviour.started = false;
					behaviour.coroutines = new List<Coroutine>();
				}
				copy.Attach(clone);
			}
			return original is GameObject ? copy : (Object)copy.components.Find(c => c.GetType() == original.GetType());
		}

		public static void DontDestroyOnLoad(Object target)
		{
			// There is one scene and it is never unloaded, so everything survives.
		}

		internal virtual void DestroyNow()
		{
			destroyed = true;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.destroyed;
			bool bNull = ReferenceEquals(b, null) || b.destroyed;
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object obj)
		{
			return obj != null;
		}

		public override bool Equals(object other)
		{
			return other is Object o ? this == o : other == null && destroyed;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			all.Add(this);
			Attach(new Transform());
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return (Transform)components[0]; } }

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			return Attach((Component)Activator.CreateInstance(type, true));
		}

		internal Component Attach(Component component)
		{
			component.gameObject = this;
			component.name = name;
			components.Add(component);
			var behaviour = component as MonoBehaviour;
			if (behaviour != null)
			{
				Host.Register(behaviour);
				behaviour.Message("Awake");
				if (!behaviour.destroyed)
					behaviour.Message("OnEnable");
			}
			return component;
		}

		public T GetComponent<T>() where T : class
		{
			foreach (var c in components)
				if (!c.destroyed && c is T t)
					return t;
			return null;
		}

		public static GameObject Find(string name)
		{
			foreach (var go in all)
				if (!go.destroyed && go.name == name)
					return go;
			return null;
		}

		/// <summary>Calls the method on every component that has it, with value as its argument when it takes one.</summary>
		public void SendMessage(string methodName, object value)
		{
			foreach (var c in components.ToArray())
				if (!c.destroyed)
					c.Message(methodName, value);
		}

		internal override void DestroyNow()
		{
			foreach (var c in components.ToArray())
				if (!c.destroyed)
					c.DestroyNow();
			base.DestroyNow();
			all.Remove(this);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }

		public T GetComponent<T>() where T : class
		{
			return gameObject.GetComponent<T>();
		}

		internal override void DestroyNow()
		{
			if (this is MonoBehaviour behaviour)
			{
				behaviour.Message("OnDestroy");
				Host.Unregister(behaviour);
			}
			base.DestroyNow();
			gameObject.components.Remove(this);
		}

		private static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();

		/// <summary>Runs a message method by name, whatever its access, on the most derived type that declares it.
		/// An exception is logged, as the engine does, and does not stop the caller.</summary>
		internal bool Message(string methodName, params object[] args)
		{
			var key = (GetType(), methodName, args.Length);
			MethodInfo method;
			if (!messages.TryGetValue(key, out method))
			{
				for (var t = GetType(); method == null && t != null && t != typeof(Component); t = t.BaseType)
					foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == methodName && (m.GetParameters().Length == 0 || (m.GetParameters().Length == 1 && args.Length == 1)))
						{
							method = m;
							break;
						}
				messages[key] = method;
			}
			if (method == null)
				return false;
			try
			{
				method.Invoke(this, method.GetParameters().Length == 0 ? null : args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			return true;
		}
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
	}
}
