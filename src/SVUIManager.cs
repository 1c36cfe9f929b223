using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The UI root's manager: the HUD, the camera that draws it, the atlases and the doober size.
/// </summary>
public class SVUIManager : MonoBehaviour
{
	public static SVUIManager Instance { get; private set; }

	public JZHud CurrentHud;
	public Camera HudCamera;
	public float DooberSize = 64;
	public List<UIAtlas> Atlases = new List<UIAtlas>();

	private UIAtlas placeholder;

	private void Awake()
	{
		Instance = this;
		SVDoober.DooberToHUDTweenComplete += OnDooberReachedHud;
	}

	private void OnDestroy()
	{
		SVDoober.DooberToHUDTweenComplete -= OnDooberReachedHud;
	}

	/// <summary>
	/// A doober credited without notice has reached its readout, which now shows the currency count.
	/// </summary>
	private void OnDooberReachedHud(string itemId)
	{
		ShowAmount(itemId, SVPlayer.Instance.GetInventory("currency").GetCount(itemId), 0);
	}

	/// <summary>
	/// The current HUD's readout for the item, if it has one, counts to the item's new total.
	/// </summary>
	public static void ShowAmount(string itemId, int total, int delta)
	{
		if (Instance == null || Instance.CurrentHud == null)
			return;
		JZHudResourceDisplay display = Instance.CurrentHud.GetHudDisplayForResourceName(itemId);
		if (display != null)
			display.SetDisplayAmount(itemId, total, delta);
	}

	/// <summary>
	/// The atlas named preferredAtlasName if it holds the sprite, else the first that does; art
	/// that no atlas holds comes from a blank placeholder atlas.
	/// </summary>
	public UIAtlas GetAtlasForSpriteName(string spriteName, string preferredAtlasName)
	{
		UIAtlas found = Atlases.Find(a => a != null && a.name == preferredAtlasName && a.GetSprite(spriteName) != null)
			?? Atlases.Find(a => a != null && a.GetSprite(spriteName) != null);
		if (found != null || string.IsNullOrEmpty(spriteName))
			return found;
		if (placeholder == null)
			placeholder = new GameObject("Placeholder Atlas").AddComponent<UIAtlas>();
		if (placeholder.GetSprite(spriteName) == null)
			placeholder.spriteList.Add(new UIAtlas.Sprite { name = spriteName });
		return placeholder;
	}
}
