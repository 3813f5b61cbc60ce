using System;
using System.Collections.Generic;

/// <summary>
/// The player's profile, kept in the local database: name, money, progress and items.
/// </summary>
[Serializable]
public class PlayerProfile
{
    public string playerName;
    public int silverCount;
    public int goldCount;
    public int medalsCount;
    public int healthPotions;
    public int realCount;
    public bool tutorialPassed;
    public DateTime LastChickenDeathDate = DateTime.MinValue;
    public DateTime LastFreeCoinsPickupDate = DateTime.MaxValue;
    public List<BaseItem> itemsBought = new List<BaseItem>();
    public List<BaseItem> itemsWeared = new List<BaseItem>();

    /// <summary>
    /// Registered means signed in to an account on the server, where progress can be saved.
    /// </summary>
    public bool IsRegistered
    {
        get { return IWService<DataStorageService, IDataStorageManager>.Instance.Manager.SessionId != null; }
    }

    /// <summary>
    /// The sum of the ratings of the worn items, 0 to 100.
    /// </summary>
    public float GetRating()
    {
        float rating = 0f;
        foreach (var item in itemsWeared)
            rating += item.rating;
        return Math.Min(rating, 100f);
    }

    /// <summary>
    /// A copy to edit (the inventory screen's), with lists of its own.
    /// </summary>
    public PlayerProfile Copy()
    {
        var copy = (PlayerProfile)MemberwiseClone();
        copy.itemsBought = new List<BaseItem>(itemsBought);
        copy.itemsWeared = new List<BaseItem>(itemsWeared);
        return copy;
    }
}
