using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Sorts a combined object's material to a render queue.
/// </summary>
public class MaterialSortPush : MonoBehaviour
{
	public int sortValue = 3000;
	public bool affectAll;
}

/// <summary>
/// The debug commands the game registers, run by name.
/// </summary>
public class SVDebugServer : MonoBehaviour
{
	private class Command
	{
		public string Description;
		public DebugCall Call;
	}

	public static SVDebugServer Instance { get; private set; }

	private readonly Dictionary<string, Command> commands = new Dictionary<string, Command>();

	private void Awake()
	{
		Instance = this;
	}

	public void registerCall(string name, string description, DebugCall call)
	{
		commands[name] = new Command { Description = description, Call = call };
	}

	/// <summary>
	/// Runs the command and gives back what it wrote; null for an unknown command.
	/// </summary>
	public string Run(string name, params string[] args)
	{
		Command command;
		if (!commands.TryGetValue(name, out command))
			return null;
		var output = new StringBuilder();
		command.Call(text => { output.AppendLine(text); return 0; }, args);
		return output.ToString();
	}
}

/// <summary>
/// The watched values the debug console shows.
/// </summary>
public static class SVDebugConsole
{
	private static readonly Dictionary<string, WatchVar> watches = new Dictionary<string, WatchVar>();

	public static void RegisterWatchVar(string name, WatchVar watch)
	{
		watches[name] = watch;
	}

	/// <summary>
	/// The current value of each watch, by the name it was registered under.
	/// </summary>
	public static Dictionary<string, object> ReadWatches()
	{
		var values = new Dictionary<string, object>();
		foreach (var watch in watches)
			values[watch.Key] = watch.Value.GetValue();
		return values;
	}
}
