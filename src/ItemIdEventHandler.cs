/// <summary>
/// Handler taking an item id string and an event id string.
/// </summary>
public delegate void ItemIdEventHandler(string id, string eventId);
