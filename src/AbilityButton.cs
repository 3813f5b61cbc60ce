/// <summary>
/// Ability buttons; the values are the indices wired in the inspector (OnButtonPointerEnter).
/// </summary>
public enum AbilityButton
{
    A1 = 0,
    X = 1,
    Y = 2,
    Z = 3,
    Block = 4
}
