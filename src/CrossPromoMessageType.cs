/// <summary>
/// Which cross promotion a UICrossPromoMessage shows.
/// </summary>
public enum CrossPromoMessageType
{
    Default
}
