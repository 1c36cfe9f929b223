// Stand-in for the Unity engine (not the engine itself): objects, game objects and components.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver
	}

	public class Object
	{
		internal bool destroyed;

		public virtual string name { get; set; }

		/// <summary>Destroyed at the end of the frame.</summary>
		public static void Destroy(Object obj)
		{
			if (!ReferenceEquals(obj, null))
				Host.QueueDestroy(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (!ReferenceEquals(obj, null) && !obj.destroyed)
				obj.DestroyNow();
		}

		/// <summary>A copy of a game object and its children, with their components' fields; references to
		/// objects inside the copied tree, also in arrays and lists, point into the copy. Each copied child
		/// has its own transform, and Awake runs on the copied behaviours.</summary>
		public static Object Instantiate(Object original)
		{
			var source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
				return original is ICloneable c ? (Object)c.Clone() : original;
			var map = new Dictionary<object, object>();
			// The copy goes under the original's parent, unlike Unity, where Instantiate without a
			// parent argument puts the clone at the root of the scene.
			var copy = source.CopyTree(map, source.transform.parent);
			copy.name = source.name + "(Clone)";
			foreach (var pair in map.ToList())
				if (pair.Key is Component from && !(from is Transform))
					((Component)pair.Value).CopyFields(from, map);
			copy.WakeTree();
			return (Object)map[original];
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
		private bool active = true;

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
		public bool isStatic { get; set; }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		/// <summary>Awake, OnEnable and OnDisable follow the object's activity in the hierarchy.</summary>
		public void SetActive(bool value)
		{
			if (active == value)
				return;
			var before = Tree().Select(g => g.activeInHierarchy).ToList();
			active = value;
			var tree = Tree();
			for (int i = 0; i < tree.Count; i++)
				if (before[i] != tree[i].activeInHierarchy)
					tree[i].Activated(tree[i].activeInHierarchy);
		}

		private void Activated(bool nowActive)
		{
			foreach (var b in components.OfType<MonoBehaviour>().ToList())
			{
				if (b.destroyed || !b.enabled)
					continue;
				if (nowActive)
				{
					if (!b.awoken)
						b.Wake();
					else
						b.Message("OnEnable");
				}
				else if (b.awoken)
				{
					b.Message("OnDisable");
				}
			}
		}

		/// <summary>This object and its descendants, parents first.</summary>
		internal List<GameObject> Tree()
		{
			var list = new List<GameObject> { this };
			foreach (var child in transform.children)
				list.AddRange(child.gameObject.Tree());
			return list;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		/// <summary>As the engine's serializer does, the component's serialized strings start empty, not null.
		/// The components it requires that the object lacks are added first.</summary>
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponents<Component>().All(c => !required.type.IsInstanceOfType(c)))
					AddComponent(required.type);
			var component = Attach((Component)Activator.CreateInstance(type, true));
			for (var t = type; t != null && t.Assembly != typeof(Component).Assembly; t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (f.FieldType == typeof(string) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && f.GetValue(component) == null)
						f.SetValue(component, string.Empty);
			if (component is MonoBehaviour behaviour && activeInHierarchy)
				behaviour.Wake();
			return component;
		}

		internal Component Attach(Component component)
		{
			component.gameObject = this;
			components.Add(component);
			if (component is MonoBehaviour behaviour)
				Host.Register(behaviour);
			return component;
		}

		public T GetComponent<T>() where T : class
		{
			foreach (var c in components)
				if (!c.destroyed && c is T t)
					return t;
			return null;
		}

		public T[] GetComponents<T>() where T : class
		{
			return components.Where(c => !c.destroyed).OfType<T>().ToArray();
		}

		public T GetComponentInChildren<T>() where T : class
		{
			return GetComponentsInChildren<T>().FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
		{
			return Tree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();
		}

		/// <summary>
		/// Names are compared whole, and a "/" in the name is not read as a path through the
		/// hierarchy, unlike Unity, where it is.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (var go in all)
				if (!go.destroyed && go.name == name && go.activeInHierarchy)
					return go;
			return null;
		}

		/// <summary>Calls the method on every component that has it, with value as its argument when it takes one.</summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			foreach (var c in components.ToArray())
				if (!c.destroyed && (!(c is Behaviour b) || b.enabled))
					received |= c.Message(methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			bool received = false;
			foreach (var c in components.ToArray())
				if (!c.destroyed && (!(c is Behaviour b) || b.enabled))
					received |= c.Message(methodName);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		/// <summary>SendMessage to this object and every active descendant.</summary>
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			foreach (var g in Tree().Where(g => g.activeInHierarchy))
				g.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			foreach (var g in Tree().Where(g => g.activeInHierarchy))
				g.SendMessage(methodName, SendMessageOptions.DontRequireReceiver);
		}

		internal GameObject CopyTree(Dictionary<object, object> map, Transform parent)
		{
			var copy = new GameObject(name) { active = active, isStatic = isStatic };
			map[this] = copy;
			map[transform] = copy.transform;
			copy.transform.SetParent(parent);
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localRotation = transform.localRotation;
			copy.transform.localScale = transform.localScale;
			foreach (var c in components.Skip(1).Where(c => !c.destroyed))
				map[c] = copy.Attach((Component)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(c.GetType()));
			foreach (var child in transform.children.ToList())
				child.gameObject.CopyTree(map, copy.transform);
			return copy;
		}

		internal void WakeTree()
		{
			foreach (var g in Tree().Where(g => g.activeInHierarchy))
				foreach (var b in g.components.OfType<MonoBehaviour>().ToList())
					if (b.enabled && !b.awoken)
						b.Wake();
		}

		internal override void DestroyNow()
		{
			var own = transform;
			foreach (var child in own.children.ToList())
				child.gameObject.DestroyNow();
			foreach (var c in components.Skip(1).ToArray())
				if (!c.destroyed)
					c.DestroyNow();
			own.SetParent(null);
			own.destroyed = true;
			base.DestroyNow();
			all.Remove(this);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() where T : class { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() where T : class { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObject.SendMessage(methodName, value, options); }
		public void SendMessage(string methodName, SendMessageOptions options) { gameObject.SendMessage(methodName, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObject.BroadcastMessage(methodName, parameter, options); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { gameObject.BroadcastMessage(methodName, options); }

		internal override void DestroyNow()
		{
			if (this is MonoBehaviour behaviour)
			{
				if (behaviour.awoken)
					behaviour.Message("OnDestroy");
				Host.Unregister(behaviour);
			}
			base.DestroyNow();
			gameObject.components.Remove(this);
		}

		/// <summary>Copies every field of the original but its event subscribers, pointing references to copied
		/// objects at their copies; arrays and lists are copied too. The engine's own bookkeeping starts afresh.</summary>
		internal void CopyFields(Component from, Dictionary<object, object> map)
		{
			for (var t = GetType(); t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!typeof(Delegate).IsAssignableFrom(f.FieldType))
						f.SetValue(this, Copied(f.GetValue(from), map));
			if (this is Behaviour self)
				self.isEnabled = ((Behaviour)from).isEnabled;
			if (this is MonoBehaviour behaviour)
			{
				behaviour.coroutines = new List<Coroutine>();
				behaviour.invokes = new List<(float, string)>();
			}
		}

		private static object Copied(object value, Dictionary<object, object> map)
		{
			if (value != null && map.TryGetValue(value, out var mapped))
				return mapped;
			if (value is Array array)
			{
				var copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++)
					copy.SetValue(Copied(copy.GetValue(i), map), i);
				return copy;
			}
			if (value is System.Collections.IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				var copy = (System.Collections.IList)Activator.CreateInstance(value.GetType());
				foreach (var item in list)
					copy.Add(Copied(item, map));
				return copy;
			}
			return value;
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
		internal bool isEnabled = true;

		/// <summary>OnEnable and OnDisable run when it changes on an active object.</summary>
		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value)
					return;
				isEnabled = value;
				if (this is MonoBehaviour b && gameObject != null && gameObject.activeInHierarchy)
				{
					if (!b.awoken && value)
						b.Wake();
					else if (b.awoken)
						b.Message(value ? "OnEnable" : "OnDisable");
				}
			}
		}
	}

	public sealed class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	public sealed class Light : Behaviour
	{
		public Color color { get; set; } = Color.white;
	}

	/// <summary>Plays clips by name; nothing is drawn, so a clip plays instantly.</summary>
	public sealed class Animation : Behaviour
	{
		public string lastPlayed { get; private set; }

		/// <summary>
		/// This gives true for any name, even one of a clip the object does not have, unlike Unity,
		/// where Play returns false when the animation cannot be played.
		/// </summary>
		public bool Play(string animation)
		{
			lastPlayed = animation;
			return true;
		}
	}

	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { internal readonly Type type; public RequireComponent(Type requiredComponent) { type = requiredComponent; } }
}
