using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads the game's assets by path; a game object that is not there is a blank one of that name, one
/// inactive prefab per path, outside the scene; a shader is the shader of that name.
/// </summary>
public static class SVAssetManager
{
	private static readonly Dictionary<string, GameObject> blanks = new Dictionary<string, GameObject>();

	public static T Load<T>(string path) where T : Object
	{
		T asset = Resources.Load<T>(path);
		if (asset == null && typeof(T) == typeof(GameObject))
		{
			GameObject blank;
			if (!blanks.TryGetValue(path, out blank) || blank == null)
			{
				blanks[path] = blank = new GameObject(path);
				blank.SetActive(false);
			}
			asset = blank as T;
		}
		if (asset == null && typeof(T) == typeof(Shader))
			asset = Shader.Find(path) as T;
		return asset;
	}
}
