using System.Collections.Generic;

/// <summary>
/// A level of the game: its enemy and its prizes; defined in the game data ("levels").
/// </summary>
public class Level
{
    public string id;
    public string enemyName;
    public float enemyHealth = 100f;
    public bool isTrainingLevel;
    public bool giveWinPrizes;
    public bool giveSecWinPrizes;
    public List<Prize> winPrizes = new List<Prize>();
    public List<Prize> secondWinPrizes = new List<Prize>();
}
