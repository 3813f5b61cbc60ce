using System;

/// <summary>
/// An item of the game data file: money packs, equipment and abilities. Equipment carries a rating.
/// </summary>
[Serializable]
public class BaseItem
{
    public string id;
    public ItemType ItemType;
    public string itemName;
    public bool isHidden;
    public bool isSilver;
    public bool isGold;
    public int currAmount;
    public float rating;
    public Ability ability;
}
