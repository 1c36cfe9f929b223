// Stand-in for the Unity engine (not the engine itself): assets loaded by path from the folder
// "Resources" beside the program.
using System;
using System.IO;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public string text { get; internal set; }
		public byte[] bytes { get; internal set; }
	}

	public static class Resources
	{
		private static readonly string[] textExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv" };

		/// <summary>The asset at path (no extension), or null when there is none.</summary>
		public static T Load<T>(string path) where T : Object
		{
			string root = Path.Combine(AppContext.BaseDirectory, "Resources");
			if (typeof(T) == typeof(TextAsset) || typeof(T) == typeof(Object))
			{
				foreach (var extension in textExtensions)
				{
					string file = Path.Combine(root, path + extension);
					if (File.Exists(file))
					{
						byte[] bytes = File.ReadAllBytes(file);
						return new TextAsset { name = Path.GetFileName(path), bytes = bytes, text = System.Text.Encoding.UTF8.GetString(bytes) } as T;
					}
				}
			}
			return null;
		}
	}
}
