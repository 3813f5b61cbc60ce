/// <summary>
/// The inventory's item categories.
/// </summary>
public enum InventoryCategory
{
    Packs,
    Swords,
    Shields
}
