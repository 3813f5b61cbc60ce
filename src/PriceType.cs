/// <summary>
/// The currency a price is paid in. Silver and Gold name the money packs ("Silver01"…"Gold06").
/// </summary>
public enum PriceType
{
    Real,
    Silver,
    Gold
}
