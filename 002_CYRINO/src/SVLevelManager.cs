using UnityEngine;

/// <summary>
/// The player's level; Instance is the one in the scene.
/// </summary>
public class SVLevelManager : MonoBehaviour
{
	public static SVLevelManager Instance { get; private set; }

	public int Level;

	private void Awake()
	{
		Instance = this;
	}
}
