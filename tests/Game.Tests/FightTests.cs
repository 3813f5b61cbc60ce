/*
 * Drives the fight scene through GameplayController and checks its HUD, pause menu, ability combos
 * and tutorial. The constructor adds the menu services and the GameplayController to the empty
 * scene that EngineTest prepares, and xUnit builds a new instance for each test, so each test
 * starts its own scene. StartFight starts a level through FightTestEditor, fires the countdown's
 * end event and runs just past the delay before fighting begins; Release then ends a touched
 * button sequence. Assertions read object state, animator trigger lists and the engine's printed
 * output.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The fight scene (GameplayController's view) over the menu's services.</summary>
public class FightTests : EngineTest
{
    private readonly GameplayController gameplay;

    /// <summary>
    /// The base constructor has already reset the engine and made a new data folder, so these
    /// components start from an empty scene.
    /// </summary>
    public FightTests()
    {
        Add<GlobalDataKeeper>();
        Add<AudioControllerWrapper>();
        Add<UIController>();
        gameplay = Add<GameplayController>();
    }

    private static T Live<T>() where T : Object
    {
        return Object.FindObjectOfType<T>();
    }

    private static GameObject Named(string name)
    {
        // Inactive objects are searched too, and the first Transform with the name wins; First
        // throws if none matches.
        return Live<GameplayController>().GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;
    }

    /// <summary>StartGP, the countdown's end event, and the second that FightView waits.</summary>
    private static void StartFight(int levelIndex)
    {
        FightTestEditor.runtime.levelIndex = levelIndex;
        FightTestEditor.runtime.StartGP();
        Live<FightView>().AfterCountDownEvent();
        // 1.1 seconds leaves a margin past the wait: the first test finds no fighting after 0.9
        // seconds and fighting after 1.2.
        Engine.Run(1.1f);
    }

    private static void Release()
    {
        // A pointer release and one frame, so the release is handled; the tests use it to end a
        // sequence, after which the ability resolves.
        Input.SetMouse("up", 0, 0);
        Engine.Step();
    }

    private static List<string> Triggers(string name)
    {
        // The list is the animator's live record of every trigger set, in order, so later triggers
        // show up in it too.
        return Named(name).GetComponentInChildren<Animator>(true).triggers;
    }

    [Fact]
    public void FightHudCountsDownShowsBarsPausesAndEndsLost()
    {
        FightTestEditor.runtime.levelIndex = 1;
        FightTestEditor.runtime.StartGP();
        // PreFight is triggered by StartGP itself, before the countdown's end event.
        Assert.Contains("PreFight", Triggers("LifebarsView"));
        Live<FightView>().AfterCountDownEvent();
        Engine.Run(0.9f);
        Assert.False(gameplay.isFighting);
        Engine.Run(0.3f);
        Assert.True(gameplay.isFighting);
        Assert.True(Named("AbilityButtonsPannel").activeSelf);
        Assert.Same(Live<PauseView>(), UIControllerBase.runtime.PauseView);
        Assert.Null(Named("Tutorial").transform.Find("Finger(Clone)"));

        gameplay.fighters.enemyFighter.health = 60;
        Live<LifebarsView>().OnUpdateEnemyLifeBar();
        Slider enemyBar = Named("EnemyLifeBar").GetComponentInChildren<Slider>(true);
        // A health of 60 leaves the bar at 0.4, and the fill's colour is the red-to-green blend at
        // that same fraction.
        Assert.Equal(0.4f, enemyBar.value, 3);
        Assert.Equal(Color.Lerp(Color.red, Color.green, 0.4f), enemyBar.fillRect.GetComponent<Image>().color);
        LifeBarView playerBar = Live<LifebarsView>().Player;
        // A fraction above 1 still gives pure green.
        playerBar.SetHealthByPercentage(1.5f);
        Assert.Equal(Color.green, playerBar.GetComponentInChildren<Image>(true).color);
        playerBar.SetLifeBarToFullZero();
        Assert.Equal(0f, playerBar.CurrentHealth);
        Assert.False(playerBar.GetComponentInChildren<Image>(true).gameObject.activeSelf);

        bool endFightSet = false;
        // The hook is static, so it is set back to null at the end of the pause check and a later
        // test does not run this lambda.
        FightCanvasView.EventEndFightSet = () => endFightSet = true;
        Live<PauseView>().Show();
        Engine.Run(0.5f);
        // While the pause view is shown, time stops and the pause menu sits at y 0; after leaving,
        // time runs at 1 again and the menu is back at y 600.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(0f, Named("PauseMenu").GetComponent<RectTransform>().anchoredPosition.y);
        Live<PauseMainView>().ExitGame();
        Engine.Run(0.5f);
        FightCanvasView.EventEndFightSet = null;

        Assert.True(endFightSet && Printed("Fight lost"));
        Assert.False(gameplay.isWin || gameplay.isFighting || Live<PauseView>().IsShown);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(600f, Named("PauseMenu").GetComponent<RectTransform>().anchoredPosition.y);
        Assert.False(Named("AbilityButtonsPannel").activeSelf);
        Assert.Contains("Defeat", Triggers("endGameView"));
    }

    [Fact]
    public void AbilityCombosResolveInOrderStartCooldownsAndDropCoolingSequences()
    {
        StartFight(1);
        var activated = new List<string>();
        AbilityButtonsController.runtime.EventAbilityActivated += a => activated.Add(a.id);
        AbilityButtonsController controller = AbilityButtonsController.runtime;

        // A1 and then buttons 2, 2, 4 and 3 yield exactly one ability, Ability05, and leave RageY
        // and RageZ cooling while RageX stays ready.
        controller.AbilityA1();
        controller.OnButtonPointerEnter(2);
        controller.OnButtonPointerEnter(2);
        controller.OnButtonPointerEnter(4);
        controller.OnButtonPointerEnter(3);
        Release();
        Assert.Equal(new[] { "Ability05" }, activated);
        Assert.Equal("ComboA1YZ", gameplay.fighters.profileFighter.GetCurrentSet().name);
        Assert.False(controller.RageY.IsReady || controller.RageZ.IsReady);
        Assert.True(controller.RageX.IsReady);
        Assert.Equal(1, StatisticsController.Instance.StatisticsData.AbilitiesUsage["Ability05"]);

        // Of the two sequences started here, only one ability, Ability02, is added.
        controller.AbilityX();
        controller.OnButtonPointerEnter(2);
        controller.OnButtonPointerEnter(3);
        Release();
        controller.AbilityZ();
        controller.AbilityX();
        Release();
        Assert.Equal(new[] { "Ability05", "Ability02" }, activated);

        // After 15 seconds the cooldowns allow a new sequence, started this time with the S key,
        // which resolves to Ability07.
        Engine.Run(15f);
        Input.PressKey(KeyCode.S);
        Engine.Step();
        controller.OnButtonPointerEnter(2);
        controller.OnButtonPointerEnter(3);
        Release();
        Assert.Equal("Ability07", activated[2]);
    }

    [Fact]
    public void AllowedListRestrictsAbilitiesAndTheFightsEndDropsASequence()
    {
        StartFight(1);
        var activated = new List<string>();
        AbilityButtonsController controller = AbilityButtonsController.runtime;
        controller.EventAbilityActivated += a => activated.Add(a.id);

        // With only Y allowed, the A1 sequence yields nothing and Y alone gives Ability03.
        controller.SetOnlyAllowedAbilityButtons(new List<AbilityButton> { AbilityButton.Y });
        controller.AbilityA1();
        Release();
        controller.AbilityY();
        Release();
        Assert.Equal(new[] { "Ability03" }, activated);

        controller.BlockBegan();
        Assert.True(gameplay.fighters.profileFighter.isBlocking);
        controller.BlockEnded();
        Assert.False(gameplay.fighters.profileFighter.isBlocking);

        // Null lifts the restriction; the fight is lost before the release, so the open A1
        // sequence yields no second ability.
        controller.SetOnlyAllowedAbilityButtons(null);
        controller.AbilityA1();
        FightTestEditor.runtime.Loose();
        Release();
        Assert.Single(activated);
    }

    [Fact]
    public void PauseOutsideChallengeKeepsTimeAndToggles()
    {
        // In a bot duel, showing the pause view keeps time at 1 and a second toggle hides it.
        gameplay.CurrentGameMode = GameplayController.GameMode.BotDuel;
        StartFight(1);
        PauseView pause = Live<PauseView>();
        pause.ToggleView();
        Assert.True(pause.IsShown);
        Assert.Equal(1f, Time.timeScale);
        pause.ToggleView();
        Assert.False(pause.IsShown);
    }

    [Fact]
    public void TutorialLocksButtonsTeachesAttackAndBlockThenEndsWithTheFight()
    {
        // Level 0 is the tutorial: a finger hint is shown, Block is off, RageX cools for 1 second,
        // the AI is off and the level factor is 0.5.
        StartFight(0);
        Transform tutorial = Named("Tutorial").transform;
        AbilityButtonsController controller = AbilityButtonsController.runtime;
        Assert.NotNull(tutorial.Find("Finger(Clone)"));
        Assert.False(Named("Block").GetComponent<Button>().interactable);
        Assert.Equal(1f, controller.RageX.CooldownTime);
        Assert.False(gameplay.isComputeAI);
        Assert.Equal(0.5f, gameplay.koef_curLevel);

        Input.PressKey(KeyCode.A);
        Engine.Step();
        Release();
        Engine.Run(1.5f);
        Assert.Equal("Nice!", Named("ComplimentText").GetComponent<Text>().text);

        // A block held for 0.2 seconds makes the enemy play nothing; once a second has passed, a
        // block held for 0.7 seconds is met by the enemy's Attack1 and later praised with "Good!".
        controller.Block();
        controller.BlockBegan();
        Engine.Run(0.2f);
        controller.BlockEnded();
        Assert.False(Printed("EnemyFighter plays"));
        Engine.Run(1f);
        controller.Block();
        controller.BlockBegan();
        Engine.Run(0.7f);
        Assert.True(Printed("EnemyFighter plays Attack1"));
        Engine.Run(1f);
        Assert.Equal("Good!", Named("ComplimentText").GetComponent<Text>().text);

        FightTestEditor.runtime.Loose();
        Engine.Step();
        Assert.Null(tutorial.Find("Finger(Clone)"));
        // Ending the fight removes the hint, sets RageX's cooldown to 13 and marks the tutorial
        // passed; 7.1 seconds later the AI is on, the factor is 1 and Block works.
        Assert.Equal(13f, controller.RageX.CooldownTime);
        Assert.True(GlobalDataKeeper.runtime.selectedProfile.tutorialPassed);
        Engine.Run(7.1f);
        Assert.True(gameplay.isComputeAI);
        Assert.Equal(1f, gameplay.koef_curLevel);
        Assert.True(Named("Block").GetComponent<Button>().interactable);
    }
}
