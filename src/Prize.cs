/// <summary>
/// A prize of a level: count of the item itemId.
/// </summary>
public class Prize
{
    public int prizeId;
    public string itemId;
    public int count;
}
