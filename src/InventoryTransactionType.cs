/// <summary>
/// Inventory change direction, with ADD valued 0 and DEDUCT valued 1.
/// </summary>
public enum InventoryTransactionType
{
    ADD,
    DEDUCT
}
