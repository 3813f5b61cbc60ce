/*
 * Fills the survival-mode end screen with the score and record, and handles the retry and
 * continue-for-ad choices. The continue button is greyed out once the session has already been
 * continued. Retry is allowed only after 180 seconds have passed since the last survival fight, or
 * at any time for premium accounts; otherwise a not-available message is shown.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SurvivalModeEndGameView : MonoBehaviour
{
    [SerializeField]
    private Text m_scoreLabel;

    [SerializeField]
    private Text m_recordLabel;

    [SerializeField]
    private Button m_continueForAdButton;

    [SerializeField]
    private Image m_continueForAdButtonBackground;

    public void SetInfo(int score, int record)
    {
        m_scoreLabel.text = string.Format("{0}", score);
        m_recordLabel.text = string.Format("{0}", record);
        
        SetContinueForAdButtonEnabled(!GameplayController.runtime.SurvivalModeHasBeenContinued);
    }
    
    private void SetContinueForAdButtonEnabled (bool isEnabled)
    {
        // Passing true includes inactive children, so the background is still found after being
        // deactivated.
        var graphics = m_continueForAdButton.GetComponentsInChildren<Graphic>(true);
        foreach (var graphic in graphics)
        {
            if( graphic == m_continueForAdButtonBackground )    //Special case for background for now
                graphic.gameObject.SetActive( isEnabled );
            else 
                graphic.color = isEnabled? Color.white : Color.gray;
        }
    }

    public void OnRetryButtonClick()
    {
        DateTime lastSurvivalFightDate;
        DateTime lastSurvivalFightDateUTC;
        if ( SingletonGameObject<PersistentDataManager>.Instance.TryGetValue<DateTime>( "survivalMode_LastSurvivalFightDate", out lastSurvivalFightDate ) )
            lastSurvivalFightDateUTC = lastSurvivalFightDate;
        else lastSurvivalFightDateUTC = DateTime.MinValue;
        
        // A missing date becomes DateTime.MinValue, which always passes the wait. A last fight 100
        // seconds ago is blocked, while one 200 seconds ago is allowed.
        bool isNextSurvivalFightAvailable = lastSurvivalFightDateUTC.AddSeconds( 180 ) < DateTime.UtcNow || SingletonGameObject<PremiumAccountController>.Instance.IsPremiumAccount;

        if( isNextSurvivalFightAvailable )
            GameplayController.runtime.RestartSurvivalModeSession();
        else NextSurvivalFightIsNotAvailableMessage.ShowMessage();
    }

    public void OnContinueForAdButtonClick()
    {
        // The session continues only from inside the rewarded-video callback.
        SingletonGameObject<AdsManager>.Instance.ShowRewardedVideo(() => {
            GameplayController.runtime.ContinueSurvivalModeSession();}
        );
    }
}
