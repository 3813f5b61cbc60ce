using System;
using System.Collections.Generic;

[Serializable]
public class TournamentInfo
{
    public enum AwardType
    {
        Medals,
        Silver,
        Gold
    }

    // What a won battle of this tournament gives, e.g. {Silver: 100, Medals: 5}.
    public Dictionary<AwardType, int> Awards = new Dictionary<AwardType, int>();
}
