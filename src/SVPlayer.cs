using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player: their inventories by name, such as "currency".
/// </summary>
public class SVPlayer : MonoBehaviour
{
	public static SVPlayer Instance { get; private set; }

	private readonly Dictionary<string, SVInventory> inventories = new Dictionary<string, SVInventory>();

	private void Awake()
	{
		Instance = this;
	}

	public SVInventory GetInventory(string name)
	{
		SVInventory inventory;
		if (!inventories.TryGetValue(name, out inventory))
			inventories[name] = inventory = new SVInventory();
		return inventory;
	}
}

/// <summary>
/// Counts per item.
/// </summary>
public class SVInventory
{
	private readonly Dictionary<string, int> counts = new Dictionary<string, int>();

	public int GetCount(string itemId)
	{
		int count;
		return counts.TryGetValue(itemId, out count) ? count : 0;
	}

	/// <summary>
	/// Adds amount (negative to take away) to the item's count; with notify the HUD shows the new count.
	/// </summary>
	public void Add(string itemId, int amount, string source, bool notify)
	{
		counts[itemId] = GetCount(itemId) + amount;
		if (notify)
			SVUIManager.ShowAmount(itemId, GetCount(itemId), amount);
	}

	public void Remove(string itemId, int amount, string source)
	{
		Add(itemId, -amount, source, false);
	}

	/// <summary>
	/// The item's cap from the config data; int.MaxValue when it has none.
	/// </summary>
	public int GetMaxValue(string itemId)
	{
		var item = SVProtoDatabase.GetDataByTypeAndId<ProtoInventoryItem>(itemId);
		return item == null || item.maxInventoryCount <= 0 ? int.MaxValue : item.maxInventoryCount;
	}

	public bool IsAboveInventoryCap(string itemId)
	{
		return GetCount(itemId) > GetMaxValue(itemId);
	}
}
