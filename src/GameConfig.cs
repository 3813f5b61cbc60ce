using System;

/// <summary>
/// The player's options, kept in the local database.
/// </summary>
[Serializable]
public class GameConfig
{
    public bool isMusicVolume = true;
    public bool isSoundVolume = true;
}
