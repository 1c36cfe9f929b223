using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the game's start-up steps. Each initializer runs as a coroutine on the component that
/// registered it, once the initializers of every component type it depends on have finished.
/// </summary>
public static class SVStartupManager
{
	private class Entry
	{
		public SVInitializerCoroutine Initializer;
		public MonoBehaviour Owner;
		public object[] Dependencies;
		public bool Started;
		public bool Finished;
	}

	private static readonly List<Entry> entries = new List<Entry>();

	/// <summary>
	/// dependencies holds the types of the components whose initializers must finish first.
	/// </summary>
	public static void AddInitializer(SVInitializerCoroutine initializer, object[] dependencies)
	{
		var owner = initializer.Target as MonoBehaviour;
		if (owner == null)
			throw new ArgumentException("An initializer must be a method of a MonoBehaviour.");
		entries.Add(new Entry { Initializer = initializer, Owner = owner, Dependencies = dependencies ?? new object[0] });
		StartReady();
	}

	/// <summary>
	/// A type has finished when it registered initializers and all of them have finished.
	/// </summary>
	public static bool IsFinished(Type component)
	{
		bool any = false;
		foreach (var e in entries)
		{
			if (component.IsInstanceOfType(e.Owner))
			{
				if (!e.Finished)
					return false;
				any = true;
			}
		}
		return any;
	}

	private static void StartReady()
	{
		foreach (var e in entries.ToArray())
		{
			if (!e.Started && Array.TrueForAll(e.Dependencies, d => IsFinished((Type)d)))
			{
				e.Started = true;
				e.Owner.StartCoroutine(Run(e));
			}
		}
	}

	private static IEnumerator Run(Entry e)
	{
		yield return e.Owner.StartCoroutine(e.Initializer());
		e.Finished = true;
		StartReady();
	}
}
