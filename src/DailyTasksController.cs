/*
 * Keeps a daily list of tasks drawn from the game data's definitions, saved as one JSON value in
 * persistent data. Each public entry point first calls UpdateTodayTasks, which loads the
 * definitions and saved state on first use and replaces the state when its date is not today's, so
 * callers need no setup order. Fight results and killed chickens raise progress. FinishTask
 * credits a completed task's rewards to the selected profile and marks it taken. Extra tasks can
 * be drawn up to a daily limit while unused definitions remain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// The day's tasks, drawn at random from the "dailyTasks" section of the game data and kept in
/// persistent data with their progress; a new day draws new ones. Each task counts one game event:
/// a finished fight (by its mode and result), a used ability or a killed bonus chicken.
/// </summary>
public class DailyTasksController : SingletonGameObject<DailyTasksController>
{
    /// <summary>
    /// The whole state lives under this one key, so a different key would miss the saved state and
    /// draw a fresh day.
    /// </summary>
    private const string StateKey = "dailyTasks_state";

    /// <summary>
    /// TasksPerDay is drawn on each new day, AdditionalTasksPerDay caps
    /// GenerateAdditionalDailyTasks calls, and Tasks is the pool of definitions to draw from.
    /// </summary>
    private class DailyTasksData
    {
        public int TasksPerDay { get; set; }
        public int AdditionalTasksPerDay { get; set; }
        public List<DailyTask> Tasks { get; set; }
    }

    private class DailyTasksState
    {
        /// <summary>
        /// The local calendar day (time zeroed) the tasks belong to.
        /// </summary>
        public DateTime Date { get; set; }
        public int AdditionalTasksCount { get; set; }
        public List<DailyTask> Tasks { get; set; }
    }

    private DailyTasksData m_data;
    private DailyTasksState m_state;

    protected override void Init()
    {
        base.Init();
        // The handler is removed in OnDestroy so the static event stops reaching this instance
        // once it is destroyed.
        ChickenController.EventChickenKilled += OnChickenKilled;
    }

    private void OnDestroy()
    {
        ChickenController.EventChickenKilled -= OnChickenKilled;
    }

    /// <summary>
    /// GameplayController.EventGameFinished: an arena (PvP) fight counts as played and, when won, as
    /// won; a survival fight counts as played.
    /// </summary>
    public void OnGameFinished()
    {
        if (GameplayController.runtime.isPvP)
        {
            CountEvent(DailyTaskEvent.ArenaFightPlayed);
            if (GameplayController.runtime.isWin)
                CountEvent(DailyTaskEvent.ArenaFightWon);
        }

        if (GameplayController.runtime.IsSurvivalMode)
            CountEvent(DailyTaskEvent.SurvivalFightPlayed);
    }

    private void OnChickenKilled()
    {
        CountEvent(DailyTaskEvent.ChickenKilled);
    }

    /// <summary>
    /// Each of today's tasks that counts the event moves one step; the progress is kept, and nothing
    /// is written when no task counts the event.
    /// </summary>
    public void CountEvent(DailyTaskEvent taskEvent)
    {
        UpdateTodayTasks();
        // Every matching task moves, so two tasks both counting ArenaFightPlayed each gain 1.
        // Progress is not capped at Target, and it keeps rising after the reward is taken.
        List<DailyTask> counting = m_state.Tasks.Where(t => t.CountedEvent == taskEvent).ToList();
        foreach (var task in counting)
            task.Progress++;
        if (counting.Count > 0)
            SaveState();
    }

    public void GetCurrentDailyTasksList(Action<List<DailyTask>> onSuccess, Action<string> onFail)
    {
        // A missing "dailyTasks" section, or a file or JSON error, reaches onFail with its message
        // instead of throwing.
        try
        {
            UpdateTodayTasks();
        }
        catch (Exception e)
        {
            onFail.SafeInvoke(e.Message);
            return;
        }

        // Claimed tasks are hidden but stay in the state, so they cannot be drawn again that day.
        onSuccess.SafeInvoke(m_state.Tasks.Where(t => !t.RewardTaken).ToList());
    }

    public bool IsGeneratingAdditionalTaskAllowed()
    {
        UpdateTodayTasks();
        // With AdditionalTasksPerDay 1, the first call returns true. After one generation the
        // count is 1, which is not below 1, so it returns false.
        return m_state.AdditionalTasksCount < m_data.AdditionalTasksPerDay && GetUnusedTasks().Count > 0;
    }

    public void GenerateAdditionalDailyTasks(int count, Action<List<DailyTask>> onSuccess, Action<string> onFail)
    {
        if (!IsGeneratingAdditionalTaskAllowed())
        {
            onFail.SafeInvoke("No more additional daily tasks today");
            return;
        }

        // This counts calls, not tasks: count 3 uses one allowance. AddRandomTasks may add fewer
        // than count when the pool runs out.
        m_state.AdditionalTasksCount++;
        AddRandomTasks(count);
        SaveState();

        GetCurrentDailyTasksList(onSuccess, onFail);
    }

    public void FinishTask(DailyTask task)
    {
        UpdateTodayTasks();
        // Matched by TaskId, so a task object taken from an earlier list still finds today's
        // instance.
        var todayTask = m_state.Tasks.FirstOrDefault(t => t.TaskId == task.TaskId);
        if (todayTask == null || todayTask.RewardTaken || !todayTask.IsCompleted())
        {
            Debug.LogError("Daily task " + task.TaskId + " cannot be finished");
            return;
        }

        // Reward keys other than these three add nothing.
        foreach (var reward in todayTask.Rewards)
        {
            switch (reward.Key)
            {
                case RewardType.Silver:
                    GlobalDataKeeper.runtime.selectedProfile.silverCount += reward.Value;
                    break;
                case RewardType.Gold:
                    GlobalDataKeeper.runtime.selectedProfile.goldCount += reward.Value;
                    break;
                case RewardType.Medals:
                    GlobalDataKeeper.runtime.selectedProfile.medalsCount += reward.Value;
                    break;
            }
        }

        // Marking the task and saving makes a repeated FinishTask for it fail the RewardTaken
        // check.
        todayTask.RewardTaken = true;
        SaveState();

        GlobalDataKeeper.runtime.SaveSelectedInventory();
        if (GlobalDataKeeper.runtime.selectedProfile.IsRegistered)
        {
            // A cloud failure is only logged; the reward stays credited and marked taken.
            IWService<UserSessionService, IUserSessionManager>.Instance.Manager.SaveUserProgress(null,
                error => Debug.LogError("Failed to save user progress in cloud. Reason: " + error));
        }

        if (UIProfileStatsController.runtime != null)
        {
            UIProfileStatsController.runtime.UpdateStats();
        }
    }

    /// <summary>
    /// Loads the definitions and the kept state once; on a new day draws the day's tasks afresh.
    /// </summary>
    private void UpdateTodayTasks()
    {
        // Definitions are cached for the controller's lifetime.
        if (m_data == null)
        {
            m_data = GameData.Load<DailyTasksData>("dailyTasks");
            if (m_data == null)
                throw new InvalidDataException("The game data has no daily tasks");
        }

        if (m_state == null)
        {
            string savedState;
            if (SingletonGameObject<PersistentDataManager>.Instance.TryGetValue(StateKey, out savedState))
                m_state = JsonSerializer.Deserialize<DailyTasksState>(savedState);
        }

        // A new state resets AdditionalTasksCount to 0 and drops yesterday's progress and
        // unclaimed rewards.
        if (m_state == null || m_state.Date != DateTime.Now.Date)
        {
            m_state = new DailyTasksState { Date = DateTime.Now.Date, Tasks = new List<DailyTask>() };
            AddRandomTasks(m_data.TasksPerDay);
            SaveState();
        }
    }

    private List<DailyTask> GetUnusedTasks()
    {
        // A definition counts as used when any task of today's state has its id, claimed or not.
        return m_data.Tasks.Where(d => m_state.Tasks.All(t => t.TaskId != d.TaskId)).ToList();
    }

    private void AddRandomTasks(int count)
    {
        var unusedTasks = GetUnusedTasks();
        for (int i = 0; i < count && unusedTasks.Count > 0; i++)
        {
            var definition = unusedTasks[UnityEngine.Random.Range(0, unusedTasks.Count)];
            // Removing the pick keeps one draw from repeating a definition; when TasksPerDay
            // exceeds the pool, fewer tasks are added.
            unusedTasks.Remove(definition);
            // Progress starts at 0 and RewardTaken false. Rewards is a new dictionary, so today's
            // task does not share it with its definition.
            m_state.Tasks.Add(new DailyTask
            {
                TaskId = definition.TaskId,
                Target = definition.Target,
                CountedEvent = definition.CountedEvent,
                Rewards = new Dictionary<RewardType, int>(definition.Rewards)
            });
        }
    }

    private void SaveState()
    {
        SingletonGameObject<PersistentDataManager>.Instance.SetValue(StateKey, JsonSerializer.Serialize(m_state));
    }
}
