using System;

/// <summary>
/// The fighters of a fight. fighter1 and fighter2 are the two sides; profileFighter is the player's
/// and enemyFighter the other one.
/// </summary>
[Serializable]
public class Fighters
{
    public Fighter fighter1;
    public Fighter fighter2;
    public ProfileFighter profileFighter;
    public Fighter enemyFighter;
}
