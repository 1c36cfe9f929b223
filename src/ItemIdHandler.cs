/// <summary>
/// Handler taking one item id string as its only argument.
/// </summary>
public delegate void ItemIdHandler(string itemId);
