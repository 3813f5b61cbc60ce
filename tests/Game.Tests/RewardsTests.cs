/*
 * Drives whole fights and checks what the end screens pay and show: the victory screen with its
 * premium and extra-reward purchases, survival mode's score, single ad continue and timed retry
 * gate, repeat wins, and PvP prizes and interstitials. xUnit builds a new instance per test, so
 * each test starts from the services added in the constructor. Tests run fights through Fight or
 * EndFight, then read the profile and named UI children. Purchases fail unless
 * StoreStandIn.ApprovePurchases(true) is on, so paid paths switch it on around one click and off
 * again.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>The fight scene's reward screen and survival mode, over the menu's services.</summary>
public class RewardsTests : EngineTest
{
    private readonly GameplayController gameplay;

    public RewardsTests()
    {
        Add<GlobalDataKeeper>();
        Add<AudioControllerWrapper>();
        Add<UIController>();
        gameplay = Add<GameplayController>();
    }

    public override void Dispose()
    {
        // Purchase approval and the Parse server are static, so both are reset before the base
        // teardown; otherwise the next test would start with them.
        StoreStandIn.ApprovePurchases(false);
        Parse.ParseServer.Reset();
        base.Dispose();
    }

    private static PlayerProfile Profile
    {
        // Read through the static runtime on every access instead of being cached, so it follows
        // whichever profile is selected at that moment.
        get { return GlobalDataKeeper.runtime.selectedProfile; }
    }

    private static EndGameView Screen
    {
        get { return UnityEngine.Object.FindObjectOfType<EndGameView>(); }
    }

    private static T Child<T>(string name) where T : Component
    {
        // Inactive children are searched too, which lets hidden dummies and buttons be asserted as
        // inactive. First throws when no child has that name.
        return UnityEngine.Object.FindObjectOfType<GameplayController>().GetComponentsInChildren<T>(true).First(c => c.name == name);
    }

    private static string Label(string name)
    {
        return Child<Text>(name).text;
    }

    private static bool MessageShown(string name)
    {
        // Instantiated messages sit at scene root with Unity's "(Clone)" suffix, so a message
        // counts as shown when a root of that name exists.
        return Engine.SceneRoots.Any(root => root.name == name + "(Clone)");
    }

    /// <summary>StartGP, the countdown's end event, the second FightView waits, then the fight's end.</summary>
    private static void Fight(bool win, int levelIndex = 1)
    {
        FightTestEditor.runtime.levelIndex = levelIndex;
        FightTestEditor.runtime.StartGP();
        UnityEngine.Object.FindObjectOfType<FightView>().AfterCountDownEvent();
        Engine.Run(1.1f);
        EndFight(win);
    }

    private static void EndFight(bool win)
    {
        if (win)
        {
            // Health is written directly, then the editor's change handler for that same fighter
            // is called. A win zeroes the enemy and a loss zeroes the profile fighter.
            GameplayController.runtime.fighters.enemyFighter.health = 0;
            FightTestEditor.runtime.OnChangeEnemyHealth();
        }
        else
        {
            GameplayController.runtime.fighters.profileFighter.health = 0;
            FightTestEditor.runtime.OnChangeProfileHealth();
        }
    }

    [Fact]
    public void VictoryCreditsAndCountsThePrizesAndSellsExtraRewardAndPremium()
    {
        Fight(true);
        Assert.Equal(new[] { 2500, 20, 5 }, new[] { Profile.silverCount, Profile.goldCount, Profile.medalsCount });
        Assert.True(Child<Transform>("m_medalsDummy").gameObject.activeSelf);
        Assert.True(Child<Button>("m_increaseProfitButton").gameObject.activeSelf);

        Screen.OnVictoryPanelShowAnimationFinish();
        Engine.Run(3.1f);
        // Base against premium columns: silver 2000 against 2600, gold 10 against 13, medals 5
        // against 6. The extra reward of +600 is 30% of the 2000 base.
        Assert.Equal(new[] { "2000", "2600", "+600", "10", "13", "5", "6" },
            new[] { "m_silverCount", "m_silverWithPremiumCount", "m_silverExtraCount", "m_goldCount", "m_goldWithPremiumCount", "m_medalsCount", "m_medalsWithPremiumCount" }.Select(Label));
        Assert.Equal(Color.white, Child<Text>("m_silverCount").color);
        Assert.Equal(Color.gray, Child<Text>("m_silverWithPremiumCount").color);

        IWService<DataStorageService, IDataStorageManager>.Instance.Manager.SignInOrSignUp("tester", "secret", (id, error) => { });
        Engine.RunFrames(5);
        Screen.OnBuyPremiumButtonClick();
        var confirmation = UnityEngine.Object.FindObjectOfType<UIConfirmBuyPremiumAccountMessage>();
        confirmation.OnConfirmButtonClick();
        Engine.RunFrames(5);
        Assert.True(MessageShown("InAppPurchaseFailed"));
        Assert.Equal(2500, Profile.silverCount);

        StoreStandIn.ApprovePurchases(true);
        confirmation.OnConfirmButtonClick();
        StoreStandIn.ApprovePurchases(false);
        Engine.Run(3.1f);
        // Premium adds the column differences: silver 2500 + 600 = 3100 and medals 5 + 1 = 6. Gold
        // is 20 + 3 plus 50 more, the gold a paid premium purchase adds in ShopTests. The extra
        // reward grows to 30% of 2600, which is +780.
        Assert.Equal(new[] { 3100, 73, 6 }, new[] { Profile.silverCount, Profile.goldCount, Profile.medalsCount });
        Assert.Equal("+780", Label("m_silverExtraCount"));
        Assert.Equal(Color.white, Child<Text>("m_silverWithPremiumCount").color);
        Assert.False(Child<Button>("m_purchasePremiumButton").interactable);

        Screen.OnIncreaseProfitButtonClick();
        // Taking the extra reward adds it to the balance: 3100 + 780 = 3880. After that the button
        // is disabled.
        Assert.Equal(3880, Profile.silverCount);
        Assert.False(Child<Button>("m_increaseProfitButton").interactable);
        Assert.Equal(Color.white, Child<Text>("m_silverExtraCount").color);
    }

    [Fact]
    public void SurvivalCountsScoreOffersOneContinueAndGatesRetryFor180Seconds()
    {
        // Survival sessions start through the controller rather than Fight, so the countdown end
        // and the 1.1-second wait are done by hand here.
        gameplay.RestartSurvivalModeSession();
        UnityEngine.Object.FindObjectOfType<FightView>().AfterCountDownEvent();
        Engine.Run(1.1f);
        Assert.Equal("0", Label("m_currentScoreLabel"));
        EndFight(true);
        // A survival win fires no Victory trigger. The score updates only after a short delay, and
        // the first point is flagged as a new record.
        Assert.DoesNotContain("Victory", Screen.GetComponentInChildren<Animator>(true).triggers);
        Engine.Run(0.6f);
        Assert.Equal("1", Label("m_currentScoreLabel"));
        Assert.True(Child<Transform>("m_newRecordDummy").gameObject.activeSelf);
        Engine.Run(1.5f);
        Assert.Equal(1, gameplay.SurvivalModeEnemyIndex);
        UnityEngine.Object.FindObjectOfType<FightView>().AfterCountDownEvent();
        Engine.Run(1.1f);
        // The next fight starts with both fighters free: the A key plays its set again.
        Input.PressKey(KeyCode.A);
        Engine.Step();
        Input.SetMouse("up", 0, 0);
        Engine.Step();
        Assert.NotNull(gameplay.fighters.profileFighter.GetCurrentSet());
        EndFight(false);

        SurvivalModeEndGameView panel = Child<SurvivalModeEndGameView>("SurvivalModeLoosePanel");
        Assert.True(panel.gameObject.activeInHierarchy);
        Assert.False(Child<Transform>("m_loosePanelStandardDummy").gameObject.activeSelf);
        Assert.Equal(new[] { "1", "1" }, new[] { Label("m_scoreLabel"), Label("m_recordLabel") });
        Assert.True(Child<Image>("ContinueForAdButtonBackground").gameObject.activeSelf);

        // Retry is refused straight after the loss. Continuing for an ad is the other route, and
        // it does not wait.
        panel.OnRetryButtonClick();
        Assert.True(MessageShown("NextSurvivalFightIsNotAvailableMessage"));
        panel.OnContinueForAdButtonClick();
        Assert.True(gameplay.SurvivalModeHasBeenContinued && Printed("Ad: rewarded video played"));
        UnityEngine.Object.FindObjectOfType<FightView>().AfterCountDownEvent();
        Engine.Run(1.1f);
        EndFight(false);
        // A second loss in the same session hides the ad continue and greys it, so one continue
        // per session is all that is offered.
        Assert.False(Child<Image>("ContinueForAdButtonBackground").gameObject.activeSelf);
        Assert.Equal(Color.gray, Child<Button>("m_continueForAdButton").GetComponent<Image>().color);

        // Backdating the last fight to 181 seconds ago, one past the 180-second gate, lets retry
        // start a fresh session. The enemy index and the last score are back at 0.
        SingletonGameObject<PersistentDataManager>.Instance.SetValue("survivalMode_LastSurvivalFightDate", DateTime.UtcNow.AddSeconds(-181));
        panel.OnRetryButtonClick();
        Assert.Equal(0, gameplay.SurvivalModeEnemyIndex);
        Assert.Equal(0, ScoreController.Instance.SurvivalModeLastScore);

        // The high score of 1 outlives an engine reset.
        Engine.Reset();
        Assert.Equal(1, ScoreController.Instance.SurvivalModeHighScore);
    }

    [Fact]
    public void RepeatWinGivesSecondPrizesWithoutExtraButtonAndRetryNeedsEnergy()
    {
        Fight(true);
        int silver = Profile.silverCount;
        Fight(true);
        // A second win on the same level marks the level passed and pays the repeat prize: 1000
        // silver, no medals and no extra-reward button.
        Assert.True(gameplay.isCurrentLevelPassed);
        Assert.Equal(silver + 1000, Profile.silverCount);
        Assert.False(Child<Button>("m_increaseProfitButton").gameObject.activeSelf);
        Assert.False(Child<Transform>("m_medalsDummy").gameObject.activeSelf);

        // Spending 7 energy leaves too little for a retry, which answers with the
        // not-enough-energy message instead of starting a fight.
        SingletonGameObject<EnergyController>.Instance.SpendEnergy(7);
        Screen.OnRetryEvent();
        Assert.True(MessageShown("NotEnoughEnergyMessage"));
    }

    [Fact]
    public void PvPCreditsTournamentAwardsAndShowsInterstitialAfterFourWinsOncePerFourMinutes()
    {
        // The flag flips only if some continue closes the screen beneath the result screen, since
        // the back callback is registered before the first fight.
        bool previousScreenClosed = false;
        UIControllerBase.runtime.AddBackButtonCallback(() => previousScreenClosed = true);
        gameplay.isPvP = true;
        gameplay.CurrentGameMode = GameplayController.GameMode.BotDuel;
        Fight(true);
        Assert.True(Child<Transform>("m_medalsDummy").gameObject.activeSelf);
        Assert.False(Child<Transform>("m_winRetryButton").gameObject.activeSelf);
        Screen.OnVictoryPanelShowAnimationFinish();
        // Bot-duel rewards are on the profile once the panel animation finishes: 650 silver, 12
        // gold, 5 medals.
        Assert.Equal(new[] { 650, 12, 5 }, new[] { Profile.silverCount, Profile.goldCount, Profile.medalsCount });
        for (int i = 0; i < 3; i++)
        {
            Screen.OnContinueEvent();
            Fight(true);
        }
        Assert.False(Printed("Ad: interstitial played"));

        // A fourth-win screen may offer the extra reward (half of the time), which holds the ad back.
        Fight(false);
        Screen.OnRetryEvent();
        Assert.Single(Engine.Output, line => line.Contains("Ad: interstitial played"));
        // The second chance for an ad comes only seconds of engine time after the first, well
        // inside four minutes, so the count of interstitials stays at one.
        Fight(false);
        Screen.OnContinueEvent();
        Assert.Single(Engine.Output, line => line.Contains("Ad: interstitial played"));
        // Each continue, with the ad or without, goes back from the result screen only.
        Assert.False(previousScreenClosed);
    }
}
