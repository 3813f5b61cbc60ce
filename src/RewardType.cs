/// <summary>
/// What a daily task pays.
/// </summary>
public enum RewardType
{
    Silver,
    Gold,
    Medals
}
