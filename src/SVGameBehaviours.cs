using UnityEngine;

/// <summary>
/// Base of the components that carry out a config action.
/// </summary>
public class SVProtoActionController : MonoBehaviour
{
}

/// <summary>
/// Base of the scene objects the player can touch.
/// </summary>
public class SVTouchBehavior : MonoBehaviour
{
}

public static class LtLog
{
	public static void Info(string message)
	{
		Debug.Log(message);
	}
}
