/// <summary>
/// Kinds of items in the game data file (StreamingAssets/GameData.json, "items").
/// </summary>
public enum ItemType
{
    Money,
    Pack,
    Sword,
    Shield,
    Helmet,
    Ability
}
