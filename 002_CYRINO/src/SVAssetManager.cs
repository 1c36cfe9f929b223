using UnityEngine;

/// <summary>
/// Loads the game's assets by path; a game object that is not there is a blank one of that name, a
/// shader the shader of that name.
/// </summary>
public static class SVAssetManager
{
	public static T Load<T>(string path) where T : Object
	{
		T asset = Resources.Load<T>(path);
		if (asset == null && typeof(T) == typeof(GameObject))
			asset = new GameObject(path) as T;
		if (asset == null && typeof(T) == typeof(Shader))
			asset = Shader.Find(path) as T;
		return asset;
	}
}
