using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Counts arena (PvP) fights and wins and the use of each ability.
/// </summary>
public class StatisticsController : SingletonGameObject<StatisticsController>
{
    public StatisticsData StatisticsData = new StatisticsData();

    public void LogAbilityUsageEvent(Ability ability)
    {
        int count;
        StatisticsData.AbilitiesUsage.TryGetValue(ability.id, out count);
        StatisticsData.AbilitiesUsage[ability.id] = count + 1;
        Debug.Log("Ability used: " + ability.id);
    }

    public void LogArenaFight(bool win)
    {
        StatisticsData.ArenaFightsCount++;
        if (win)
            StatisticsData.ArenaWinsCount++;
    }
}

public class StatisticsData
{
    public int ArenaFightsCount;
    public int ArenaWinsCount;
    public Dictionary<string, int> AbilitiesUsage = new Dictionary<string, int>();
}
