/// <summary>
/// The shop; only its item kinds are used here (ItemType.Money opens the money shop on gold).
/// </summary>
public class ShopPanel
{
    public enum ItemType
    {
        Money
    }
}
