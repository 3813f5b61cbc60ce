using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Holds the state of the fight scene that the scripts read and raises EventGameFinished when a
/// fight ends.
/// </summary>
public class GameplayController : MonoBehaviour
{
    public enum GameMode
    {
        Challenge,
        BotDuel,
        LANDuel
    }

    public static GameplayController runtime;

    public event Action EventGameFinished;

    public Fighters fighters;

    public GameplayInterface gpInterface;

    public GameMode CurrentGameMode = GameMode.Challenge;

    public Level currentLevel;

    public bool isPvP;
    public bool isFighting;
    public bool isWin;
    public bool isCurrentLevelPassed;
    private bool m_isComputeAI = true;
    private float m_koef_curLevel = 1f;

    public bool IsSurvivalMode;
    public int SurvivalModeEnemyIndex;
    public bool SurvivalModeHasBeenContinued;

    /// <summary>
    /// The enemy fighter is driven by the AI while this is on.
    /// </summary>
    public bool isComputeAI
    {
        get { return m_isComputeAI; }
        set
        {
            m_isComputeAI = value;
            Debug.Log("Enemy AI " + (value ? "on" : "off"));
        }
    }

    /// <summary>
    /// The level factor scales the enemy's strength.
    /// </summary>
    public float koef_curLevel
    {
        get { return m_koef_curLevel; }
        set
        {
            m_koef_curLevel = value;
            Debug.Log("Level factor " + value);
        }
    }

    /// <summary>
    /// A duel against another player, not against a bot.
    /// </summary>
    public bool IsPvPAndNotBotSession
    {
        get { return isPvP && CurrentGameMode != GameMode.BotDuel; }
    }

    private void Awake()
    {
        runtime = this;
    }

    /// <summary>
    /// Ends the fight: fighting stops, the result is kept, arena statistics are counted and
    /// EventGameFinished is raised.
    /// </summary>
    public void FinishGame(bool win)
    {
        isFighting = false;
        isWin = win;
        Debug.Log(win ? "Fight won" : "Fight lost");

        if (isPvP)
            StatisticsController.Instance.LogArenaFight(win);

        if (win && !isPvP && !IsSurvivalMode)
        {
            CreditLevelPrizes();
            SingletonGameObject<PersistentDataManager>.Instance.SetValue("levelPassed_" + currentLevel.id, true);
        }

        if (IsSurvivalMode)
            OnSurvivalModeFightFinished(win);

        EventGameFinished.SafeInvoke();
    }

    /// <summary>
    /// The level's prizes (first or repeat win) go to the profile at victory, in the account's tier
    /// (premium 30% more, rounded); the reward screen counts them up and saves.
    /// </summary>
    private void CreditLevelPrizes()
    {
        bool isFirstVictory = !isCurrentLevelPassed;
        if (isFirstVictory ? !currentLevel.giveWinPrizes : !currentLevel.giveSecWinPrizes)
            return;

        float premiumMultiplier = SingletonGameObject<PremiumAccountController>.Instance.IsPremiumAccount ? 1.3f : 1f;
        PlayerProfile profile = GlobalDataKeeper.runtime.selectedProfile;
        foreach (Prize prize in isFirstVictory ? currentLevel.winPrizes : currentLevel.secondWinPrizes)
        {
            BaseItem item = GlobalDataKeeper.runtime.items.FirstOrDefault(i => i.id == prize.itemId);
            if (prize.itemId.Contains("medals"))
                profile.medalsCount += (int)Mathf.Round(prize.count * premiumMultiplier);
            else if (item != null && item.isSilver)
                profile.silverCount += (int)Mathf.Round(prize.count * item.currAmount * premiumMultiplier);
            else if (item != null && item.isGold)
                profile.goldCount += (int)Mathf.Round(prize.count * item.currAmount * premiumMultiplier);
        }
    }

    /// <summary>
    /// Every survival fight's end is kept as a UTC date (the retry cooldown reads it); a won fight
    /// counts one enemy into the score and the next enemy comes after the end is shown.
    /// </summary>
    private void OnSurvivalModeFightFinished(bool win)
    {
        SingletonGameObject<PersistentDataManager>.Instance.SetValue("survivalMode_LastSurvivalFightDate", DateTime.UtcNow);
        if (!win)
            return;

        SurvivalModeEnemyIndex++;
        SingletonGameObject<ScoreController>.Instance.SetSurvivalModeScore(SurvivalModeEnemyIndex);
        CoroutineRunner.Instance.ExecuteAfterDelay(FightTestEditor.runtime.StartGP, 2f);
    }

    public void RestartSurvivalModeSession()
    {
        IsSurvivalMode = true;
        SurvivalModeEnemyIndex = 0;
        SurvivalModeHasBeenContinued = false;
        SingletonGameObject<ScoreController>.Instance.SetSurvivalModeScore(0);
        FightTestEditor.runtime.StartGP();
    }

    /// <summary>
    /// Continues the session against the same enemy, once.
    /// </summary>
    public void ContinueSurvivalModeSession()
    {
        SurvivalModeHasBeenContinued = true;
        FightTestEditor.runtime.StartGP();
    }

    public void StopPositioningModule()
    {
        Debug.Log("Positioning module stopped");
    }
}
