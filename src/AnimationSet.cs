/// <summary>
/// A set of animations a fighter plays; defined in the game data ("animSet").
/// </summary>
public class AnimationSet
{
    public int id;
    public string name;
    public int animType;
}

public enum AnimType
{
    Attack1 = 1
}
