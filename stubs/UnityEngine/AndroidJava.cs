// Stand-in for the Unity engine (not the engine itself): the bridge to the Java side. A Java class
// is the stand-in type of the same full name in the assembly "Android" (stubs/Android).
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		private const string JavaSide = "Android";
		private readonly Type type;
		private readonly object instance;

		public AndroidJavaObject(string className, params object[] args) : this(Find(className), null)
		{
			instance = Activator.CreateInstance(type, Unwrap(args));
		}

		internal AndroidJavaObject(Type type, object instance)
		{
			this.type = type;
			this.instance = instance;
		}

		internal static Type Find(string className)
		{
			var type = Type.GetType(className + ", " + JavaSide);
			if (type == null)
				throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
			return type;
		}

		private static object[] Unwrap(object[] args)
		{
			return (args ?? new object[0]).Select(a => a is AndroidJavaObject o ? o.instance : a).ToArray();
		}

		private static object Wrap<T>(object value)
		{
			if (typeof(T) == typeof(AndroidJavaObject) && value != null && !(value is AndroidJavaObject))
				return new AndroidJavaObject(value.GetType(), value);
			return value;
		}

		/// <summary>The overload whose parameters take the arguments as they are, else the first of that name and length.</summary>
		private object Invoke(string methodName, BindingFlags kind, object target, object[] args)
		{
			var plain = Unwrap(args);
			var candidates = type.GetMethods(BindingFlags.Public | kind)
				.Where(m => m.Name == methodName && m.GetParameters().Length == plain.Length).ToList();
			var method = candidates.FirstOrDefault(m => m.GetParameters().Select((p, i) => plain[i] == null || p.ParameterType.IsInstanceOfType(plain[i])).All(ok => ok))
				?? candidates.FirstOrDefault();
			if (method == null)
				throw new AndroidJavaException("java.lang.NoSuchMethodError: " + type.FullName + "." + methodName);
			var ps = method.GetParameters();
			for (int i = 0; i < plain.Length; i++)
				if (plain[i] != null && !ps[i].ParameterType.IsInstanceOfType(plain[i]))
					plain[i] = Convert.ChangeType(plain[i], ps[i].ParameterType);
			return method.Invoke(target, plain);
		}

		public void CallStatic(string methodName, params object[] args)
		{
			Invoke(methodName, BindingFlags.Static, null, args);
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return (T)Wrap<T>(Invoke(methodName, BindingFlags.Static, null, args));
		}

		public void Call(string methodName, params object[] args)
		{
			Invoke(methodName, BindingFlags.Instance, instance, args);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return (T)Wrap<T>(Invoke(methodName, BindingFlags.Instance, instance, args));
		}

		public T GetStatic<T>(string fieldName)
		{
			var field = type.GetField(fieldName, BindingFlags.Public | BindingFlags.Static);
			// A public static property of that name is read when there is no such field; Unity's
			// GetStatic reads only Java fields.
			object value = field != null ? field.GetValue(null) : type.GetProperty(fieldName, BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
			return (T)Wrap<T>(value);
		}

		/// <summary>
		/// Dispose does nothing in this stub, unlike Unity, where it releases the reference held to
		/// the Java object.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(Find(className), null)
		{
		}
	}

	public sealed class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message)
		{
		}
	}
}
