/*
 * Tests cover the meta-game screens: the name-change panel with its ad and server steps, the user
 * profile panel, daily tasks and how they persist across runs and days, reward messages, the bonus
 * chicken, the loading-screen pictures and the animated money counter. The constructor resets
 * ParseServer and adds GlobalDataKeeper and UIController, so every test starts with a selected
 * profile and a back-button controller. Private component fields are read by name through Field.
 * Engine.Reset starts a new run while persisted values stay, and the persistence tests depend on
 * that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Parse;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class MetaTests : EngineTest
{
    public MetaTests()
    {
        ParseServer.Reset();
        Add<GlobalDataKeeper>();
        Add<UIController>();
    }

    /// <summary>
    /// Searches every scene root, inactive objects included, and returns the first exact name match
    /// or null. Prefab instances carry the (Clone) suffix, so callers include it in the name.
    /// </summary>
    private static GameObject Find(string name)
    {
        return Engine.SceneRoots.SelectMany(r => r.GetComponentsInChildren<Transform>(true)).Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
    }

    private static PlayerProfile Profile { get { return GlobalDataKeeper.runtime.selectedProfile; } }

    [Fact]
    public void ChangeNameRenamesTheProfileAfterTheAdAndTheServer()
    {
        var profilePanel = Add<UIUserProfilePanel>();
        profilePanel.OnChangeNameButtonClick();
        var panel = Object.FindObjectOfType<ChangeNamePanel>();
        var input = Field<InputField>(panel, "m_userNameInputField");
        Assert.Equal(GlobalDataKeeper.GetUsernameWithoutSuffix(Profile.playerName), input.text);
        Assert.False(Field<Button>(panel, "m_confirmButton").interactable);

        ChangeNamePanel changed = null;
        panel.EventNameSuccefullyChanged += p => changed = p;
        // A new name enables confirm after one frame. Confirming plays a rewarded ad; the profile
        // is then renamed to the new name plus '#' and a suffix, the profile label updates, the
        // event fires with the panel, the panel is destroyed and a success message appears.
        input.text = "Sir Galahad";
        Engine.Step();
        Assert.True(Field<Button>(panel, "m_confirmButton").interactable);
        panel.OnConfirmButtonClick();
        Engine.Step();

        Assert.StartsWith("Sir Galahad#", Profile.playerName);
        Assert.Equal(Profile.playerName, Field<Text>(profilePanel, "m_playerNameLabel").text);
        Assert.Same(panel, changed);
        Assert.True(panel == null);
        Assert.NotNull(Find("NameSuccessfullyChanged(Clone)"));
        Assert.True(Printed("Ad: rewarded video played"));

        // A second change is refused: the not-available message is shown and no new panel opens.
        profilePanel.OnChangeNameButtonClick();
        Assert.NotNull(Find("ChangeNameIsNotAvailable(Clone)"));
        Assert.Null(Object.FindObjectOfType<ChangeNamePanel>());
    }

    [Fact]
    public void ChangeNameRefusesBadNamesCutsLongOnesAndShowsServerErrors()
    {
        var panel = ChangeNamePanel.ShowPanel();
        var input = Field<InputField>(panel, "m_userNameInputField");
        var confirm = Field<Button>(panel, "m_confirmButton");
        // Each of these keeps confirm disabled: a two-character name, a leading space, a trailing
        // space, and the unchanged current name.
        foreach (string name in new[] { "Bo", " Bob", "Bob ", input.text })
        {
            input.text = name;
            Engine.Step();
            Assert.False(confirm.interactable);
        }
        // The 24-character name is cut to its first 19 characters within two frames, and the
        // result is accepted.
        input.text = "Sir Lancelot of the Lake";
        Engine.RunFrames(2);
        Assert.Equal("Sir Lancelot of the", input.text);
        Assert.True(confirm.interactable);

        string oldName = Profile.playerName;
        // With this ParseInitializeBehaviour present, the server call fails: the failure message
        // appears, the name stays as it was and the panel remains open.
        new GameObject("unreachable server").AddComponent<ParseInitializeBehaviour>();
        panel.OnConfirmButtonClick();
        Engine.Step();
        Assert.NotNull(Find("FailedToChangeName(Clone)"));
        Assert.Equal(oldName, Profile.playerName);
        Assert.True(panel != null);
    }

    [Fact]
    public void UserProfilePanelShowsNameStatisticsPremiumAndFacebookState()
    {
        // Three arena fights with two wins are logged before the reset and survive it. The panel
        // therefore shows 3 fights and 2/3 = 66.7%, rounded to 67%.
        foreach (bool win in new[] { true, false, true })
            StatisticsController.Instance.LogArenaFight(win);
        Engine.Reset();
        Add<GlobalDataKeeper>();
        // The Facebook login flag and ID 1001 are set after the reset. The panel shows the logout
        // state and builds the avatar URL from that ID at 320 by 320; premium is shown as not
        // bought.
        PersistentDataManager.Instance.SetValue("localPlayer_LoginedToFacebook", true);
        PersistentDataManager.Instance.SetValue("localPlayer_FacebookID", "1001");
        var panel = Add<UIUserProfilePanel>();
        panel.Show();

        Assert.Equal(Profile.playerName, Field<Text>(panel, "m_playerNameLabel").text);
        Assert.Equal("Arena fights: 3\nWins: 67%", Field<Text>(panel, "m_statisticsLabel").text);
        Assert.True(Field<GameObject>(panel, "m_premiumAccountNotBoughtDummy").activeSelf);
        Assert.False(Field<GameObject>(panel, "m_premiumAccountBoughtDummy").activeSelf);
        Assert.False(Field<GameObject>(panel, "m_loginToFacebookDummy").activeSelf);
        Assert.True(Field<GameObject>(panel, "m_logoutFromFacebookDummy").activeSelf);
        Assert.Equal(FacebookManager.GetAvatarURLByFacebookId("1001", 320, 320), Field<FacebookAvatarImage>(panel, "m_playerAvatar").AvatarURL);
    }

    [Fact]
    public void DailyTasksAreListedClaimedAndExtendedForAnAd()
    {
        // Three tasks are listed in ascending TaskId order, each described by the localized text
        // of "Description" plus its id.
        var panel = Add<UIDailyTasksPanel>();
        panel.Show();
        var content = Field<ScrollRect>(panel, "m_scrollList").content;
        Func<UIDailyTasksListElement[]> elements = () => content.GetComponentsInChildren<UIDailyTasksListElement>();
        var ids = elements().Select(e => Field<DailyTask>(e, "m_task").TaskId).ToList();
        Assert.Equal(3, ids.Count);
        Assert.Equal(ids.OrderBy(id => id), ids);
        Assert.Equal(("Description" + ids[0]).Localize(), Field<Text>(elements()[0], "m_description").text);

        // Progress is made on today's task itself here; play makes it in the next test.
        var done = Field<DailyTask>(elements()[2], "m_task");
        // After the third task is completed and the panel is hidden and shown again, that task is
        // listed first and its reward button is active.
        done.Progress = done.Target;
        panel.Hide();
        Engine.Step();
        panel.Show();
        Assert.Same(done, Field<DailyTask>(elements()[0], "m_task"));
        Assert.True(Field<Button>(elements()[0], "m_getRewardButton").gameObject.activeSelf);

        // Claiming pays each reward type the task lists, counting a missing type as zero, and
        // removes the task, which leaves two. With two tasks left, the add-a-task-for-ad element
        // is not shown.
        int silver = Profile.silverCount, gold = Profile.goldCount, medals = Profile.medalsCount;
        elements()[0].OnGetRewardButtonClick();
        Engine.Step();
        int paid(RewardType type) => done.Rewards.TryGetValue(type, out int v) ? v : 0;
        Assert.Equal(new[] { silver + paid(RewardType.Silver), gold + paid(RewardType.Gold), medals + paid(RewardType.Medals) },
            new[] { Profile.silverCount, Profile.goldCount, Profile.medalsCount });
        Assert.Equal(2, elements().Length);
        Assert.Null(content.GetComponentInChildren<UIAddDailyTaskForAdElement>(false));

        // Claiming a second task leaves one and brings up the ad element. Clicking it adds a task,
        // so there are two again, and the element is hidden.
        done = Field<DailyTask>(elements()[0], "m_task");
        done.Progress = done.Target;
        elements()[0].OnGetRewardButtonClick();
        Engine.Step();
        content.GetComponentInChildren<UIAddDailyTaskForAdElement>(false).OnClick();
        Engine.Step();
        Assert.Equal(2, elements().Length);
        Assert.Null(content.GetComponentInChildren<UIAddDailyTaskForAdElement>(false));
    }

    [Fact]
    public void ArenaFightsAndAbilitiesMoveTheTasksThatCountThemAndACompletedOneIsClaimed()
    {
        // Every task from the game data is made one of today's, so each counted event can be seen
        // on its own task.
        AllTasksToday();
        var gameplay = Add<GameplayController>();
        gameplay.isPvP = true;
        gameplay.FinishGame(true);
        gameplay.FinishGame(true);
        StatisticsController.Instance.LogAbilityUsageEvent(new Ability { id = "Ability05" });

        var panel = Add<UIDailyTasksPanel>();
        panel.Show();
        var elements = Field<ScrollRect>(panel, "m_scrollList").content.GetComponentsInChildren<UIDailyTasksListElement>();
        // Each entry reads TaskId:progress/target. Two PvP wins and one Ability05 use move only
        // the tasks that count those events. The completed task 3 is listed first with its reward
        // button active; an unfinished task has no active button.
        Assert.Equal("3:1/1 1:2/3 2:2/5 4:2/3 5:0/1 9:1/10 10:0/3",
            string.Join(" ", elements.Select(e => Field<DailyTask>(e, "m_task").TaskId + ":" + Field<Text>(e, "m_progressText").text)));
        Assert.True(Field<Button>(elements[0], "m_getRewardButton").gameObject.activeSelf);
        Assert.False(Field<Button>(elements[1], "m_getRewardButton").gameObject.activeSelf);
        int medals = Profile.medalsCount;
        elements[0].OnGetRewardButtonClick();
        // Claiming task 3 pays five medals.
        Assert.Equal(medals + 5, Profile.medalsCount);
    }

    /// <summary>Every task of the game data is one of today's.</summary>
    private static void AllTasksToday()
    {
        // Writes the full list with today's date under dailyTasks_state. The controller reads its
        // saved state from this key, so on load the date matches and these tasks are kept as
        // today's.
        var tasks = GameData.Load<JsonObject>("dailyTasks")["Tasks"].Deserialize<List<DailyTask>>(GameData.Options);
        PersistentDataManager.Instance.SetValue("dailyTasks_state", JsonSerializer.Serialize(new { Date = DateTime.Now.Date, Tasks = tasks }));
    }

    [Fact]
    public void DailyTasksAreKeptBetweenRunsRenewedOnANewDayAndRunOut()
    {
        // Finishing the same task a second time pays nothing more.
        DailyTasks().ForEach(t => t.Progress = t.Target);
        var claimed = DailyTasks()[0];
        DailyTasksController.Instance.FinishTask(claimed);
        int silver = Profile.silverCount;
        DailyTasksController.Instance.FinishTask(claimed);
        Assert.Equal(silver, Profile.silverCount);

        // After a reset, the two unclaimed tasks are reloaded and are still completed; the claimed
        // one is gone.
        Engine.Reset();
        Add<GlobalDataKeeper>();
        var kept = DailyTasks();
        Assert.Equal(2, kept.Count);
        Assert.DoesNotContain(kept, t => t.TaskId == claimed.TaskId);
        Assert.All(kept, t => Assert.True(t.IsCompleted()));

        // Two additional tasks are granted. The third request reports an error through its
        // callback, and further generation is refused.
        DailyTasksController.Instance.GenerateAdditionalDailyTasks(1, null, null);
        DailyTasksController.Instance.GenerateAdditionalDailyTasks(1, null, null);
        string error = null;
        DailyTasksController.Instance.GenerateAdditionalDailyTasks(1, null, e => error = e);
        Assert.NotNull(error);
        Assert.False(DailyTasksController.Instance.IsGeneratingAdditionalTaskAllowed());
        // With every task claimed, the panel shows the empty-list state and its no-more-tasks
        // message.
        DailyTasks().ForEach(t => { t.Progress = t.Target; DailyTasksController.Instance.FinishTask(t); });
        var panel = Add<UIDailyTasksPanel>();
        panel.Show();
        Assert.True(Field<GameObject>(panel, "m_tasksListIsEmptyDummy").activeSelf);
        Assert.False(Field<GameObject>(panel, "m_tasksListIsNotEmptyDummy").activeSelf);
        Assert.StartsWith("No more tasks available.", Field<Text>(panel, "m_tasksListIsEmptyMessageLabel").text);

        // Backdating the saved date by one day makes the next run draw three new unfinished tasks
        // and allow additional tasks again.
        Engine.Reset();
        string saved;
        PersistentDataManager.Instance.TryGetValue("dailyTasks_state", out saved);
        var state = JsonNode.Parse(saved);
        state["Date"] = DateTime.Now.Date.AddDays(-1);
        PersistentDataManager.Instance.SetValue("dailyTasks_state", state.ToJsonString());
        Engine.Reset();
        Add<GlobalDataKeeper>();
        Assert.Equal(3, DailyTasks().Count(t => !t.IsCompleted()));
        Assert.True(DailyTasksController.Instance.IsGeneratingAdditionalTaskAllowed());
    }

    /// <summary>
    /// Returns the list only if the callback runs before GetCurrentDailyTasksList returns;
    /// otherwise tasks stays null.
    /// </summary>
    private static List<DailyTask> DailyTasks()
    {
        List<DailyTask> tasks = null;
        DailyTasksController.Instance.GetCurrentDailyTasksList(list => tasks = list, null);
        return tasks;
    }

    [Fact]
    public void RewardMessagesFillTheirPrizesAndRunTheCallback()
    {
        // The stats controller is stepped once so that it is live before silver changes. The
        // reward message shows only prizes above zero and formats silver with
        // GetConvertedPriceString. Claiming runs the callback once, after which the stats label
        // shows the new silver count.
        var stats = Add<UIProfileStatsController>();
        Engine.Step();
        int calls = 0;
        var reward = (UIRewardMessage)UIModalMessage.Show("RewardMessage");
        reward.Init("Well fought", 1500, 0, 5, () => { calls++; Profile.silverCount += 1500; });
        Assert.Equal("Well fought", Field<Text>(reward, "m_messageLabel").text);
        Assert.True(Field<GameObject>(reward, "m_silverPrizeDummy").activeSelf);
        Assert.False(Field<GameObject>(reward, "m_goldPrizeDummy").activeSelf);
        Assert.Equal(1500.GetConvertedPriceString(), Field<Text>(reward, "m_silverPrizeLabel").text);
        reward.OnGetRewardButtonClick();
        Assert.Equal(1, calls);
        Assert.Equal(Profile.silverCount.ToString(), stats.silverText.text);

        // The daily prize shows silver as a plus sign followed by the amount, hides gold at zero
        // and shows the medals. Closing runs the callback and destroys the message.
        var prize = (UIDailyPrizeMessage)UIModalMessage.Show("DailyPrizeMessage");
        prize.Init(50, 0, 2, () => calls++);
        Assert.Equal("+50", Field<Text>(prize, "m_silverPrizeLabel").text);
        Assert.False(Field<GameObject>(prize, "m_goldPrizeDummy").activeSelf);
        Assert.True(Field<GameObject>(prize, "m_medalsPrizeDummy").activeSelf);
        prize.OnCloseButtonClick();
        Engine.Step();
        Assert.Equal(2, calls);
        Assert.True(prize == null);
    }

    [Fact]
    public void BonusChickenPaysOnAClickAndComesBackAfterTwoHours()
    {
        Add<Camera>();
        Add<UIProfileStatsController>();
        Add<AudioControllerWrapper>();
        // The last death is set three hours back, past the two-hour wait, so the controller spawns
        // a chicken on its first step.
        Profile.LastChickenDeathDate = DateTime.UtcNow.AddHours(-3);
        AllTasksToday();
        int killed = 0;
        ChickenController.EventChickenKilled += () => killed++;
        Add<ChickenController>();
        Engine.Step();
        Assert.NotNull(Find("Chicken(Clone)"));

        int money = Profile.silverCount + Profile.goldCount;
        // A click at (100,100) misses and the chicken stays. A click at (650,350) hits it. The
        // kill pays between 1 and 300 in silver and gold, shows that amount in the world-space
        // message, stamps the death time, raises the event once, plays the sound and logs
        // analytics.
        Input.SetMouse("down", 100, 100);
        Engine.Step();
        Assert.NotNull(Find("Chicken(Clone)"));
        Input.SetMouse("down", 650, 350);
        Engine.Step();

        Assert.Null(Find("Chicken(Clone)"));
        int gain = Profile.silverCount + Profile.goldCount - money;
        Assert.InRange(gain, 1, 300);
        Assert.Equal(gain.ToString(), Field<Text>(Find("ChickenRewardMessage(Clone)").GetComponent<WorlSpaceTextMessage>(), "TextObject").text);
        Assert.InRange((DateTime.UtcNow - Profile.LastChickenDeathDate).TotalSeconds, 0, 5);
        Assert.True(killed == 1 && Printed("PlaySound ChickenKilled") && Printed("Analytics event: ChickenKilled"));

        // Three seconds later, far inside the two hours, a click finds no chicken and the kill
        // count stays at 1. The kill also moved the ChickenKilled daily task to 1.
        Engine.Run(3);
        Input.SetMouse("down", 640, 360);
        Engine.Step();
        Assert.True(Find("Chicken(Clone)") == null && killed == 1);
        Assert.Equal(1, DailyTasks().Single(t => t.CountedEvent == DailyTaskEvent.ChickenKilled).Progress);
        // The static event is cleared so that this handler does not outlive the test.
        ChickenController.EventChickenKilled = null;
    }

    [Fact]
    public void LoadingScreenShowsTheStartPictureThenChangesAtMostEveryTenSeconds()
    {
        // A new changer first shows StartGameScreen with exactly one tip active.
        var first = Add<GUI_LoadingScreenImagesChanger>();
        Engine.Step();
        Assert.Equal("StartGameScreen", Field<Image>(first, "m_splashImage").sprite.name);
        Assert.Equal(1, Field<List<GameObject>>(first, "m_tips").Count(t => t.activeSelf));

        // After eight seconds a new changer shows a LoadingScreen picture. Five seconds later,
        // fewer than ten after that change, a third changer keeps the same picture.
        Engine.Run(8);
        var second = Add<GUI_LoadingScreenImagesChanger>();
        Engine.Step();
        Sprite picture = Field<Image>(second, "m_splashImage").sprite;
        Assert.StartsWith("LoadingScreen", picture.name);
        Engine.Run(5);
        var third = Add<GUI_LoadingScreenImagesChanger>();
        Engine.Step();
        Assert.Equal(picture.name, Field<Image>(third, "m_splashImage").sprite.name);

        // Destroying a changer sets BackButtonBlocked back to false.
        UIController.runtime.BackButtonBlocked = true;
        Object.Destroy(third.gameObject);
        Engine.Step();
        Assert.False(UIController.runtime.BackButtonBlocked);
    }

    [Fact]
    public void AnimatedCounterCountsToTheNewValueKeepingTheMaximum()
    {
        // Changing 100/500 to 200/500 spawns one money effect. The first number counts up to
        // between 120 and 180 by 0.5 seconds and reaches 200 by 1.2 seconds, keeping /500
        // throughout.
        var counter = Add<GUI_AnimatorController>();
        counter.moneyText.text = "100/500";
        Engine.Step();
        counter.moneyText.text = "200/500";
        Engine.Step();
        Assert.Equal(1, counter.transform.Cast<Transform>().Count(t => t.name == "GUI_Money_Effect(Clone)"));
        Engine.Run(0.5f);
        int halfway = int.Parse(counter.moneyText.text.Split('/')[0]);
        Assert.InRange(halfway, 120, 180);
        Assert.EndsWith("/500", counter.moneyText.text);
        Engine.Run(0.7f);
        Assert.Equal("200/500", counter.moneyText.text);

        // The text is changed again, to 150/500 and then 300/500. The display still ends on
        // 300/500, and no effect clone is left under the counter.
        counter.moneyText.text = "150/500";
        Engine.Run(0.5f);
        counter.moneyText.text = "300/500";
        Engine.Run(1.2f);
        Assert.Equal("300/500", counter.moneyText.text);
        Assert.Equal(0, counter.transform.Cast<Transform>().Count(t => t.name == "GUI_Money_Effect(Clone)"));
    }
}
