using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Starts, runs and ends a fight of the profile fighter against the enemy of the level chosen by
/// levelIndex; health and energy go to the fight canvas's bars.
/// </summary>
public class FightTestEditor : MonoBehaviour
{
    public static FightTestEditor runtime;

    public int levelIndex;

    [SerializeField]
    private AbilityButtonsController m_abilityButtonsController;

    [SerializeField]
    private FightCanvasView m_fightCanvasView;

    [SerializeField]
    private Slider m_profileEnergyBar;

    [SerializeField]
    private Slider m_enemyEnergyBar;

    private void Awake()
    {
        runtime = this;

        // The day's tasks count this scene's finished fights.
        GameplayController.runtime.EventGameFinished += SingletonGameObject<DailyTasksController>.Instance.OnGameFinished;
    }

    /// <summary>
    /// Prepares both fighters and the ability buttons and starts the fight canvas's countdown.
    /// </summary>
    public void StartGP()
    {
        GameplayController gameplay = GameplayController.runtime;
        gameplay.currentLevel = GameData.LoadList<Level>("levels")[levelIndex];
        bool passed;
        gameplay.isCurrentLevelPassed = SingletonGameObject<PersistentDataManager>.Instance.TryGetValue("levelPassed_" + gameplay.currentLevel.id, out passed) && passed;
        gameplay.isFighting = false;
        gameplay.isWin = false;

        ProfileFighter profileFighter = gameplay.fighters.profileFighter;
        Fighter enemyFighter = gameplay.fighters.enemyFighter;
        profileFighter.fighterName = GlobalDataKeeper.runtime.selectedProfile.playerName;
        profileFighter.ResetFighter();
        enemyFighter.fighterName = gameplay.currentLevel.enemyName;
        enemyFighter.maxHealth = gameplay.currentLevel.enemyHealth;
        enemyFighter.ResetFighter();

        // The ability buttons resolve sequences against the profile fighter's ability items.
        profileFighter.abilityItems = GlobalDataKeeper.runtime.items.Where(i => i.ability != null).ToList();
        m_abilityButtonsController.InitializeController();
        m_abilityButtonsController.Init(new AbilityButtonsConfiguration(profileFighter.abilityItems.Select(i => i.id).ToList()));
        m_abilityButtonsController.SetButtons();

        m_fightCanvasView.HealthBars.InitView(profileFighter.maxHealth, enemyFighter.maxHealth);
        OnChangeProfileEnergy();
        OnChangeEnemyEnergy();

        Debug.Log("Fight against " + enemyFighter.fighterName);
        m_fightCanvasView.OnStartCountDown();
    }

    public void StartGPFight()
    {
        GameplayController.runtime.isFighting = true;
        Debug.Log("Fight!");
    }

    public void Block(bool isOn)
    {
        GameplayController.runtime.fighters.profileFighter.isBlocking = isOn;
        Debug.Log(isOn ? "Block on" : "Block off");
    }

    public void Loose()
    {
        EndFight(false);
    }

    /// <summary>
    /// A fighter whose health reaches 0 while fighting loses the fight.
    /// </summary>
    public void OnChangeProfileHealth()
    {
        OnChangeHealth(GameplayController.runtime.fighters.profileFighter, m_fightCanvasView.HealthBars.Player, false);
    }

    public void OnChangeEnemyHealth()
    {
        OnChangeHealth(GameplayController.runtime.fighters.enemyFighter, m_fightCanvasView.HealthBars.Enemy, true);
    }

    private void OnChangeHealth(Fighter fighter, LifeBarView bar, bool winWhenEmpty)
    {
        bar.SetHealth(fighter.health);
        if (GameplayController.runtime.isFighting && fighter.health <= 0)
        {
            EndFight(winWhenEmpty);
        }
    }

    public void OnChangeProfileEnergy()
    {
        Fighter fighter = GameplayController.runtime.fighters.profileFighter;
        m_profileEnergyBar.value = fighter.energy / fighter.maxEnergy;
    }

    public void OnChangeEnemyEnergy()
    {
        Fighter fighter = GameplayController.runtime.fighters.enemyFighter;
        m_enemyEnergyBar.value = fighter.energy / fighter.maxEnergy;
    }

    /// <summary>
    /// Both fighters freeze in place until StopFreeze.
    /// </summary>
    private void EndFight(bool win)
    {
        GameplayController.runtime.fighters.profileFighter.Freeze();
        GameplayController.runtime.fighters.enemyFighter.Freeze();
        GameplayController.runtime.FinishGame(win);
        m_fightCanvasView.SetEndFight(win);
    }
}
