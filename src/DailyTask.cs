using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One of the day's tasks: its definition from the game data (id, target, rewards) and the player's
/// progress towards it.
/// </summary>
public class DailyTask
{
    public int TaskId { get; set; }

    public int Target { get; set; }

    public DailyTaskEvent CountedEvent { get; set; }

    public int Progress { get; set; }

    public bool RewardTaken { get; set; }

    public Dictionary<RewardType, int> Rewards { get; set; }

    public float GetProgress()
    {
        return Target > 0 ? Mathf.Clamp01((float)Progress / Target) : 1f;
    }

    public string GetProgressText()
    {
        return Math.Min(Progress, Target) + "/" + Target;
    }

    public bool IsCompleted()
    {
        return Progress >= Target;
    }
}

/// <summary>
/// The game event that a daily task counts towards its target.
/// </summary>
public enum DailyTaskEvent
{
    ArenaFightPlayed,
    ArenaFightWon,
    SurvivalFightPlayed,
    AbilityUsed,
    ChickenKilled
}
