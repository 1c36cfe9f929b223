using UnityEngine;

/// <summary>
/// The player's level: the "level" count of their currency inventory.
/// </summary>
public class SVLevelManager : MonoBehaviour
{
	public static SVLevelManager Instance { get; private set; }

	public int Level
	{
		get { return SVPlayer.Instance == null ? 0 : SVPlayer.Instance.GetInventory("currency").GetCount("level"); }
	}

	private void Awake()
	{
		Instance = this;
	}
}
