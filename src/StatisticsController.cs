/*
 * Keeps arena fight counts and per-ability use counts in one StatisticsData. Init loads it once
 * from persistent data as JSON, and each logged event writes the whole object back.
 */
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// Counts arena (PvP) fights and wins and the use of each ability, kept in persistent data between
/// runs.
/// </summary>
public class StatisticsController : SingletonGameObject<StatisticsController>
{
    private const string StateKey = "statistics_data";

    /// <summary>
    /// Init replaces this with the saved copy when one exists; otherwise it starts empty.
    /// </summary>
    public StatisticsData StatisticsData = new StatisticsData();

    protected override void Init()
    {
        base.Init();

        string savedData;
        if (SingletonGameObject<PersistentDataManager>.Instance.TryGetValue(StateKey, out savedData))
            StatisticsData = JsonSerializer.Deserialize<StatisticsData>(savedData, GameData.Options);
    }

    public void LogAbilityUsageEvent(Ability ability)
    {
        int count;
        // A missing id leaves count at 0, so the first use of an ability stores 1.
        StatisticsData.AbilitiesUsage.TryGetValue(ability.id, out count);
        StatisticsData.AbilitiesUsage[ability.id] = count + 1;
        SaveData();
        Debug.Log("Ability used: " + ability.id);
        // The same use also counts toward the daily tasks.
        SingletonGameObject<DailyTasksController>.Instance.CountEvent(DailyTaskEvent.AbilityUsed);
    }

    public void LogArenaFight(bool win)
    {
        StatisticsData.ArenaFightsCount++;
        // Every fight increments the fight count, but only a win increments the win count, e.g. 3
        // fights with 2 wins give 3 and 2.
        if (win)
            StatisticsData.ArenaWinsCount++;
        SaveData();
    }

    private void SaveData()
    {
        SingletonGameObject<PersistentDataManager>.Instance.SetValue(StateKey, JsonSerializer.Serialize(StatisticsData, GameData.Options));
    }
}

public class StatisticsData
{
    public int ArenaFightsCount;
    public int ArenaWinsCount;
    public Dictionary<string, int> AbilitiesUsage = new Dictionary<string, int>();
}
