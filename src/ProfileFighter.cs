using System.Collections.Generic;

/// <summary>
/// The player's fighter; it fights with the abilities of its ability items.
/// </summary>
public class ProfileFighter : Fighter
{
    public List<BaseItem> abilityItems = new List<BaseItem>();
}
