// Stand-in for the Unity engine (not the engine itself): clocks, logging and the application's folder.
using System;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
	public static class Time
	{
		private static readonly Stopwatch clock = Stopwatch.StartNew();
		private static float lastFrame;

		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }

		internal static void NextFrame()
		{
			float now = realtimeSinceStartup;
			// Not capped, unlike Unity, which limits deltaTime to Time.maximumDeltaTime.
			deltaTime = now - lastFrame;
			lastFrame = now;
			time += deltaTime;
		}
	}

	public static class Debug
	{
		/// <summary>
		/// Fixed to true here; Unity gives false in release builds outside the editor.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }

		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine("Error: " + message);
		}

		public static void LogException(Exception exception)
		{
			Console.Error.WriteLine(exception);
		}
	}

	public static class SystemInfo
	{
		public static string operatingSystem { get { return Environment.OSVersion.VersionString; } }
	}

	public static class Application
	{
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }

		/// <summary>The folder the setting UNITY_PERSISTENT_DATA_PATH names, else one under the user's local data folder.</summary>
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path))
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Assembly-CSharp");
				Directory.CreateDirectory(path);
				return path;
			}
		}
	}
}
