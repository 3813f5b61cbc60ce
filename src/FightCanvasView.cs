/*
 * Passes fight lifecycle calls on to the fight's child views. The countdown resets the lifebars
 * and the end-game panel, the fight start enables lifebars, ability buttons, tutorial and survival
 * score, and the fight end disables them, opens the end panel when needed and raises
 * EventEndFightSet.
 */
using UnityEngine;

public class FightCanvasView : MonoBehaviour
{
    #region Properties

    /// <summary>
    /// Static event raised at the very end of SetEndFight through SafeInvoke, after the views have
    /// been updated.
    /// </summary>
    public static System.Action EventEndFightSet;

    #endregion

    [SerializeField]
    private FightView fightView;

    [SerializeField]
    private LifebarsView lifebarsView;

    [SerializeField]
    private EndGameView endGameView;

    [SerializeField]
    private PauseView pauseView;

    [SerializeField]
    private AbilityButtonsView abilityButtonsView;

    [SerializeField]
    private SurvivalModeScoreView m_survivalModeScoreView;


    public LifebarsView HealthBars
    {
        get { return lifebarsView; }
    }


    #region Methods

    public void OnStartFightEvent()
    {
        lifebarsView.EnableLifebars();
        AudioControllerWrapper.runtime.PlaySound("UIOnHealthBarsAppeared", false, false);
        abilityButtonsView.OnStartFightEvent();

        // The tutorial controller is searched for among inactive children too; if none is found
        // the tutorial step is skipped.
        GUI_TutorialController tutorialController = GetComponentInChildren<GUI_TutorialController>(true);
        if (tutorialController != null)
        {
            tutorialController.StartTutorialIfNeeded();
        }

        // The survival score view is shown and reset only for the first survival enemy, so the
        // score carries over to later enemies.
        if (GameplayController.runtime.IsSurvivalMode && GameplayController.runtime.SurvivalModeEnemyIndex == 0)
        {
            m_survivalModeScoreView.gameObject.SetActive(true);
            m_survivalModeScoreView.SetToInitialState();
        }

        // Unblocks the back button after a delay of 1 through CoroutineRunner and registers this
        // canvas's pause view with the UI controller.
        CoroutineRunner.Instance.ExecuteAfterDelay(() => UIControllerBase.runtime.BackButtonBlocked = false, 1);
        UIControllerBase.runtime.PauseView = pauseView;
    }

    public void SetEndFight(bool isVictory)
    {
        lifebarsView.DisableLifebars();
        abilityButtonsView.OnEndFightEvent();

        bool isPlayerWin = GameplayController.runtime.isWin;
        
        // A survival-mode win does not open the end panel; every loss and every non-survival
        // result does.
        if (!GameplayController.runtime.IsSurvivalMode || !isPlayerWin)
        {
            endGameView.OnEndFightEvent(isPlayerWin);
        }

        if (pauseView.IsShown)
        {
            pauseView.Hide();
        }

        // Cleared so the back button no longer refers to this fight's pause view.
        UIControllerBase.runtime.PauseView = null;

        if (GameplayController.runtime.IsSurvivalMode && !isPlayerWin)
        {
            m_survivalModeScoreView.gameObject.SetActive(false);
        }

        EventEndFightSet.SafeInvoke();
    }

    public void OnStartCountDown()
    {
        // Resets lifebars and the end-game panel before the fight view starts.
        OnInitFight();

        fightView.OnStartFightEvent();
    }

    private void OnInitFight()
    {
        lifebarsView.OnPreFightState();

        endGameView.OnInit();
    }

  

    public void OnPauseButtonClick()
    {
        pauseView.ToggleView();
    }

    public void SetPlayerFighterInfo(string name, string facebookAvatarURL, bool isPremiumAccount)
    {
        lifebarsView.SetPlayerFighterInfo(name, facebookAvatarURL, isPremiumAccount);
    }

    public void SetEnemyFighterInfo(string name, string facebookAvatarURL, bool isPremiumAccount)
    {
        lifebarsView.SetEnemyFighterInfo(name, facebookAvatarURL, isPremiumAccount);
    }

    #endregion
}
