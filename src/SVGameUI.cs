using System;
using System.Collections.Generic;
using UnityEngine;

public static class SVGameManager
{
	/// <summary>
	/// True while the player visits another player's farm.
	/// </summary>
	public static bool VisitMode;
}

/// <summary>
/// The map camera, moved towards a point over a time.
/// </summary>
public class SVRtsCameraController : MonoBehaviour
{
	public static SVRtsCameraController Instance { get; private set; }

	public float maxPerspectiveDistance = 100;

	private void Awake()
	{
		Instance = this;
	}

	public static void FocusCameraAt(Vector3 target, float distance, Action onArrived, float time)
	{
		if (Instance == null)
			return;
		Instance.transform.position = target - new Vector3(0, 0, distance);
		if (onArrived != null)
			onArrived();
	}
}

public static class SVDoober
{
	public static event Action<string> DooberCollected;
	public static event Action<string> DooberToHUDTweenComplete;

	public static void RaiseDooberCollected(string resourceType)
	{
		if (DooberCollected != null)
			DooberCollected(resourceType);
	}

	public static void RaiseDooberToHUDTweenComplete(string resourceType)
	{
		if (DooberToHUDTweenComplete != null)
			DooberToHUDTweenComplete(resourceType);
	}
}

/// <summary>
/// A scene object doobers of its items fly to when no HUD readout shows them.
/// </summary>
public class SVDooberTarget : MonoBehaviour
{
	private static readonly List<SVDooberTarget> targets = new List<SVDooberTarget>();

	public string ItemId;

	private void Awake()
	{
		targets.Add(this);
	}

	private void OnDestroy()
	{
		targets.Remove(this);
	}

	public static GameObject GetDooberTargetForItem(string itemId)
	{
		var target = targets.Find(t => t.ItemId == itemId);
		return target == null ? null : target.gameObject;
	}
}

/// <summary>
/// The particle effects, as prefabs by name; missing art is a blank object.
/// </summary>
public class SVParticleEffectManager : MonoBehaviour
{
	public static SVParticleEffectManager Instance { get; private set; }

	private void Awake()
	{
		Instance = this;
	}

	public GameObject GetPrefab(string effectName)
	{
		return SVAssetManager.Load<GameObject>("Particles/" + effectName);
	}
}

/// <summary>
/// Keeps a UI object over a scene object while enabled.
/// </summary>
public class SVUIFollowTarget : MonoBehaviour
{
	public Transform target;

	private void LateUpdate()
	{
		if (target != null)
			transform.position = target.position;
	}
}

/// <summary>
/// Text that floats up from a point and fades: here, the shown texts in order.
/// </summary>
public class SVFlyOffTextManager : MonoBehaviour
{
	public static SVFlyOffTextManager Instance { get; private set; }

	public readonly List<string> Spawned = new List<string>();

	private void Awake()
	{
		Instance = this;
	}

	public void SpawnText(string text, Vector3 position, float duration, Color color, bool bold, bool large, Action onDone, bool stack)
	{
		Spawned.Add(text);
		if (onDone != null)
			onDone();
	}
}

/// <summary>
/// A button that tells Clicked when NGUI sends it OnClick.
/// </summary>
public class SVButtonCallDelegate : MonoBehaviour
{
	public event Action<SVButtonCallDelegate> Clicked;

	private void OnClick()
	{
		if (Clicked != null)
			Clicked(this);
	}
}

/// <summary>
/// A label showing the "App" string of LocKey.
/// </summary>
public class SVLocLabel : MonoBehaviour
{
	public string LocKey;

	public void Localize()
	{
		GetComponent<UILabel>().text = CYRINO.Dravalin.ZLocalization.ZLoc.instance.T("App", LocKey);
	}
}

/// <summary>
/// A live event of the game, from its config data.
/// </summary>
public class SVEvent
{
	public ProtoEvent Data;
}

public class SVStreamingScrollPanelDataManager
{
	public delegate void FetchDataCallback(List<object> data, bool moreAvailable);
}
