/*
 * Runs the panel shown when a fight ends. When the fight ends it plays the victory or defeat
 * animation, clears the reward counters and decides which extra buttons appear. When the victory
 * animation finishes it works out standard and premium rewards, animates the counters, and adds
 * currency to the profile and saves it. The m_last* reward fields are set in that victory step and
 * read later by the rewarded-video and premium-purchase handlers; before that step they hold
 * zeros, so those handlers add nothing. Retry and continue unfreeze the fighters and move the
 * animator back through its StartPosition trigger, and continuing in PvP may show an interstitial
 * ad first.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

public class EndGameView : MonoBehaviour
{
    #region Constants

    /// <summary>
    /// A percentage. After a BotDuel win the profit button shows when Random.Range(0, 100), which
    /// yields 0 to 99, is below this value, so 50 covers 50 of 100 equally likely values.
    /// </summary>
    private const int ExtraButtonShowingProbability = 50;

    #endregion


    [SerializeField] private Animator animator;

    /// <summary>
    /// Hidden by OnInit in PvP fights, together with the defeat retry button below.
    /// </summary>
    [SerializeField] private GameObject m_winRetryButton;

    [SerializeField] private GameObject m_looseRetryButton;

    /// <summary>
    /// On defeat exactly one of this and the survival-mode dummy is active, chosen by the
    /// survival-mode flag in OnEndFightEvent.
    /// </summary>
    [SerializeField] private GameObject m_loosePanelStandardDummy;

    [SerializeField] private GameObject m_loosePanelSurvivalModeDummy;

    /// <summary>
    /// Filled with the last survival score and the high score, only on a survival-mode defeat.
    /// </summary>
    [SerializeField] private SurvivalModeEndGameView m_survivalModeLoosePanel;


    #region Counters

    /// <summary>
    /// Header labels are coloured together with their column by SetCountersColors: white when that
    /// column applies to the player, gray otherwise.
    /// </summary>
    [SerializeField]
    private UnityEngine.UI.Text m_nonPremiumRewardLabel;

    [SerializeField]
    private UnityEngine.UI.Text m_premiumRewardLabel;

    [SerializeField]
    private UnityEngine.UI.Text m_extraRewardLabel;

    /// <summary>
    /// Standard-column counters; these animate from 0 to the award amount.
    /// </summary>
    [SerializeField]
    private UnityEngine.UI.Text m_silverCount;

    [SerializeField]
    private UnityEngine.UI.Text m_goldCount;

    [SerializeField]
    private UnityEngine.UI.Text m_medalsCount;

    /// <summary>
    /// Premium-column counters; these show the award multiplied by 1.3 and rounded.
    /// </summary>
    [SerializeField]
    private UnityEngine.UI.Text m_silverWithPremiumCount;

    [SerializeField]
    private UnityEngine.UI.Text m_goldWithPremiumCount;

    [SerializeField]
    private UnityEngine.UI.Text m_medalsWithPremiumCount;

    /// <summary>
    /// Extra-column counters, always written with a leading "+" through the "+{0}" format.
    /// </summary>
    [SerializeField]
    private UnityEngine.UI.Text m_silverExtraCount;

    [SerializeField]
    private UnityEngine.UI.Text m_goldExtraCount;

    [SerializeField]
    private UnityEngine.UI.Text m_medalsExtraCount;

    /// <summary>
    /// Seconds each counter animation runs; 0 or less makes counters jump straight to their target.
    /// </summary>
    [SerializeField]
    private float m_countersAnimationLength = 3;

    /// <summary>
    /// Medals row; OnEndFightEvent activates it only when the current fight's awards include
    /// medals.
    /// </summary>
    [SerializeField]
    private GameObject m_medalsDummy;

    [SerializeField]
    private Button m_purchasePremiumButton;

    [SerializeField]
    private Button m_increaseProfitButton;

    /// <summary>
    /// Image colour of an enabled purchase or profit button; a disabled button gets gray.
    /// </summary>
    [SerializeField]
    private Color m_premiumButtonActivatedColor = Color.white;


    /// <summary>
    /// Standard reward amounts of the current fight. OnEndFightEvent and
    /// OnVictoryPanelShowAnimationFinish reset them to 0, and the latter then sets them from the
    /// awards. The extra-reward and premium-purchase handlers derive their additions from them.
    /// </summary>
    private int m_lastSilverRewardCount;

    private int m_lastGoldRewardCount;

    private int m_lastMedalsRewardCount;

    /// <summary>
    /// Premium counterparts of the standard amounts, each the standard amount times 1.3, rounded
    /// (100 becomes 130).
    /// </summary>
    private int m_lastPremiumSilverRewardCount;

    private int m_lastPremiumGoldRewardCount;

    private int m_lastPremiumMedalsRewardCount;

    /// <summary>
    /// Whether the profit button was active when OnEndFightEvent finished. The ad checks block ads
    /// after a PvP win when this is true.
    /// </summary>
    private bool m_increaseProfitButtonWasShown;

    /// <summary>
    /// Set when the rewarded video pays out. It turns the extra column white and stops a later
    /// premium purchase from re-animating the extra counters.
    /// </summary>
    private bool m_extraRewardTaken;

    #endregion

    #region Methods

    // Shows money addition with animation and sound
    private void ShowPrizeWithAnimation(Text label, string textValue, int startCount, int targetCount)
    {
        // Each call starts its own coroutine, so several labels count up at the same time, and
        // each call plays the sound once.
        StartCoroutine(ChangeCounterContinously(label, textValue, startCount, targetCount, m_countersAnimationLength));

        AudioControllerWrapper.runtime.PlaySound("UIOnEndFightMoneyAddition", false, false);
    }

    // Continously changing counter's value from 'startCount' to 'targetCount' during 'length'
    private IEnumerator ChangeCounterContinously(Text counter, string textValue, int startCount, int targetCount, float length)
    {
        // The counter's progress is tied to the time elapsed since the start, not to frame count,
        // so frame rate changes the number of updates but not the duration.
        float finishTime = Time.time + length;
        while (Time.time < finishTime)
        {
            // Example: start 0, target 100, length 3, with 1.5 s elapsed: 100 × (3 − 1.5) / 3 =
            // 50, so the label shows 50.
            int currentCount = (int) Mathf.Round((targetCount - startCount) * (length - (finishTime - Time.time)) / length);
            counter.text = string.Format(textValue, (startCount + currentCount));
            yield return null;
        }

        // Sets the exact target after the loop, because the last frame inside the loop can stop
        // short of it. When length is 0 the loop never runs and this line sets the target at once.
        counter.text = string.Format(textValue, targetCount);
    }

    public void OnInit()
    {
        // Puts the panel back in its start pose before a new fight.
        animator.SetTrigger("StartPosition");

        m_winRetryButton.SetActive(!GameplayController.runtime.isPvP);

        m_looseRetryButton.SetActive(!GameplayController.runtime.isPvP);
    }

    public void OnEndFightEvent(bool isVictory)
    {
        // Registers Continue as the back-button action. In non-PvP, OnRetryEvent later pops it
        // without running it.
        UIControllerBase.runtime.AddBackButtonCallback(Continue);

        // The trigger is chosen from GameplayController's isWin flag.
        string triggerName = GameplayController.runtime.isWin ? "Victory" : "Defeat";
        animator.SetTrigger(triggerName);

        AudioControllerWrapper.runtime.PlaySound("UIOnEndFightPanelShown", false, false);

        // Only on defeat: shows either the standard loss panel or the survival loss panel.
        if (GameplayController.runtime.isWin == false)
        {
            bool isSurvivalModeActive = GameplayController.runtime.IsSurvivalMode;
            m_loosePanelStandardDummy.SetActive(!isSurvivalModeActive);
            m_loosePanelSurvivalModeDummy.SetActive(isSurvivalModeActive);

            if (isSurvivalModeActive)
            {
                m_survivalModeLoosePanel.SetInfo
                    (
                        score: SingletonGameObject<ScoreController>.Instance.SurvivalModeLastScore,
                        record: SingletonGameObject<ScoreController>.Instance.SurvivalModeHighScore
                    );
            }
        }


        #region Reward screen stuff

        // Clears all reward state so no amount from an earlier fight carries over. The real
        // amounts arrive only when the victory animation finishes.
        m_extraRewardTaken = false;

        m_lastSilverRewardCount = 0;

        m_lastGoldRewardCount = 0;

        m_lastMedalsRewardCount = 0;

        m_lastPremiumSilverRewardCount = 0;

        m_lastPremiumGoldRewardCount = 0;

        m_lastPremiumMedalsRewardCount = 0;

        m_silverCount.text = "0";

        m_goldCount.text = "0";

        m_medalsCount.text = "0";

        m_silverWithPremiumCount.text = "0";

        m_goldWithPremiumCount.text = "0";

        m_medalsWithPremiumCount.text = "0";

        // Extra labels keep the "+" prefix, matching the "+{0}" format used when they animate.
        m_silverExtraCount.text = "+0";

        m_goldExtraCount.text = "+0";

        m_medalsExtraCount.text = "+0";

        bool isPremiumAccount = SingletonGameObject<PremiumAccountController>.Instance.IsPremiumAccount;

        // Blur stays on until OnRetryEvent turns it off, or until Continue does so outside PvP.
        CameraEffects.Instance.BlurEnabled = true;

        // Colours the counter columns for the current premium state before any counting starts.
        SetCountersColors();

        // A premium account gets a disabled, gray purchase button; others get an enabled one.
        SetButtonInteractable(m_purchasePremiumButton, !isPremiumAccount, Color.white, Color.gray);

        // SetButtonInteractable also tints the button's own Image, so this line sets the Image
        // colour explicitly afterwards.
        m_purchasePremiumButton.GetComponent<Image>().color = !isPremiumAccount ? m_premiumButtonActivatedColor : Color.gray;


        m_increaseProfitButtonWasShown = false;


        // Medals info shoud be displayed if archievements exist 
        m_medalsDummy.SetActive(false);
        // In PvP other than LANDuel, the medals row depends on whether the active tournament
        // awards medals. A missing tournament leaves the row hidden.
        if (GameplayController.runtime.isPvP && GameplayController.runtime.CurrentGameMode != GameplayController.GameMode.LANDuel)
        {
            TournamentInfo activeTournament = IWService<TournamentsService, ITournamentsManager>.Instance.Manager.ActiveTournament;

            if (activeTournament != null && activeTournament.Awards.ContainsKey(TournamentInfo.AwardType.Medals))
            {
                m_medalsDummy.SetActive(true);
            }
        }
        else if (!GameplayController.runtime.isPvP)
        {
            // A first victory is one on a level not yet passed. It uses winPrizes, while later
            // wins use secondWinPrizes, and each list is gated by its own flag.
            bool isFirstVictory = !GameplayController.runtime.isCurrentLevelPassed;
            Level currentLevel = GameplayController.runtime.currentLevel;
            if (isFirstVictory && currentLevel.giveWinPrizes ||
                !isFirstVictory && currentLevel.giveSecWinPrizes)
            {
                System.Collections.Generic.List<Prize> prizes = isFirstVictory ? currentLevel.winPrizes : currentLevel.secondWinPrizes;
                foreach (Prize prize in prizes)
                {
                    // Any prize whose itemId contains "medals" counts as a medals prize;
                    // OnVictoryPanelShowAnimationFinish uses the same test.
                    if (prize.itemId.Contains("medals"))
                    {
                        m_medalsDummy.SetActive(true);
                    }
                }
            }
        }


        // The profit button starts hidden, enabled and in the activated colour on every fight end,
        // because an earlier extra reward may have left it disabled and gray.
        m_increaseProfitButton.gameObject.SetActive(false);
        SetButtonInteractable(m_increaseProfitButton, true, Color.white, Color.gray);
        m_increaseProfitButton.GetComponent<Image>().color = m_premiumButtonActivatedColor;
        if (GameplayController.runtime.isWin)
        {
            switch (GameplayController.runtime.CurrentGameMode)
            {
                case GameplayController.GameMode.BotDuel:
                    // BotDuel win: shown at random, with roughly a one-in-two chance at the
                    // current constant.
                    m_increaseProfitButton.gameObject.SetActive(UnityEngine.Random.Range(0, 100) < ExtraButtonShowingProbability);
                    break;

                case GameplayController.GameMode.Challenge:
                    // Challenge win: shown only on the first clear of the level.
                    if (!GameplayController.runtime.isCurrentLevelPassed)
                    {
                        m_increaseProfitButton.gameObject.SetActive(true);
                    }
                    break;
            }
        }

        // Recorded for InterstitialAllowedToBeShown and SkippableVideoAllowedToBeShown, which read
        // it when deciding on ads.
        m_increaseProfitButtonWasShown = m_increaseProfitButton.gameObject.activeSelf;

        #endregion
    }

    public void OnRetryEvent()
    {
        // Both fighters are unfrozen before either branch runs.
        GameplayController.runtime.fighters.profileFighter.StopFreeze();
        GameplayController.runtime.fighters.enemyFighter.StopFreeze();
        if (GameplayController.runtime.isPvP)
        {
            // In PvP a retry takes the continue path, including its possible interstitial.
            OnContinueEvent();
        }
        else
        {
            // Removes the Continue callback added in OnEndFightEvent without running it, since the
            // panel is being left by a restart.
            UIControllerBase.runtime.PopCallbackWithoutInvoke();

            if (GameplayController.runtime.IsSurvivalMode)
            {
                // Survival mode restarts its own session and skips the energy check below.
                GameplayController.runtime.RestartSurvivalModeSession();
            }
            else if (SingletonGameObject<EnergyController>.Instance.CurrentEnergy <= 0)
            {
                // With energy at 0 or below, an energy message appears instead of a new fight.
                EnergyMessage.Show();
            }
            else
            {
                // The animator is reset before StartGP so the panel is in its start pose when the
                // fight begins.
                animator.SetTrigger("StartPosition");
                FightTestEditor.runtime.StartGP();
            }
        }

        // Blur is turned off on every retry path.
        CameraEffects.Instance.BlurEnabled = false;
    }

    public void OnIncreaseProfitButtonClick()
    {
        // Nothing changes unless the ad's reward callback fires; a skipped or failed video leaves
        // the state alone.
        SingletonGameObject<AdsManager>.Instance.ShowRewardedVideo(rewardCallback: () =>
        {
            // Set before SetCountersColors so the extra column turns white in the same call.
            m_extraRewardTaken = true;

            // Example: 100 standard silver gives round(29.999995), which is 30 extra.
            int extraSilver = (int) Mathf.Round(m_lastSilverRewardCount * 0.29999995f);
            int extraPremiumSilver = (int) Mathf.Round(m_lastPremiumSilverRewardCount * 0.29999995f);

            int extraGold = (int) Mathf.Round(m_lastGoldRewardCount * 0.29999995f);
            int extraPremiumGold = (int) Mathf.Round(m_lastPremiumGoldRewardCount * 0.29999995f);

            int extraMedals = (int) Mathf.Round(m_lastMedalsRewardCount * 0.29999995f);
            int extraPremiumMedals = (int) Mathf.Round(m_lastPremiumMedalsRewardCount * 0.29999995f);

            // The premium flag read at payout time decides whether the standard-based or
            // premium-based extras are added.
            bool isPremiumAccount = SingletonGameObject<PremiumAccountController>.Instance.IsPremiumAccount;

            SetCountersColors();

            // Disables and grays the button so the video reward cannot be claimed again.
            // OnEndFightEvent re-enables it for the next fight.
            SetButtonInteractable(m_increaseProfitButton, false, Color.white, Color.gray);
            m_increaseProfitButton.GetComponent<Image>().color = Color.gray;

            // Adds the extras directly to the selected profile, then saves them locally and, for
            // registered profiles, to the cloud.
            GlobalDataKeeper.runtime.selectedProfile.silverCount += isPremiumAccount ? extraPremiumSilver : extraSilver;
            GlobalDataKeeper.runtime.selectedProfile.goldCount += isPremiumAccount ? extraPremiumGold : extraGold;
            GlobalDataKeeper.runtime.selectedProfile.medalsCount += isPremiumAccount ? extraPremiumMedals : extraMedals;

            // Save collected currency to local database
            GlobalDataKeeper.runtime.SaveSelectedInventory();

            // Save collected currency to cloud
            if (GlobalDataKeeper.runtime.selectedProfile.IsRegistered)
            {
                // A cloud save failure is only logged; the local save has already happened.
                IWService<UserSessionService, IUserSessionManager>.Instance.Manager.SaveUserProgress(null, onFailure: (error) =>
                {
                    Debug.LogError("Failed to save user progress in cloud. Reason: " + error);
                });
            }
        });
    }

    public void Continue()
    {
        GameplayController.runtime.StopPositioningModule();

        // PvP: unfreezes both fighters, stops the multiplayer battle, then opens the LAN lobby
        // after a LANDuel or the duels list otherwise.
        if (GameplayController.runtime.isPvP)
        {
            GameplayController.runtime.fighters.fighter1.StopFreeze();

            GameplayController.runtime.fighters.fighter2.StopFreeze();

            UIController.runtime.StopMultiplayerBattle();

            if (GameplayController.runtime.CurrentGameMode == GameplayController.GameMode.LANDuel)
            {
                UIController.runtime.ShowLANLobbyPanel();
            }
            else
            {
                UIController.runtime.ShowDuelsListPanel();
            }
        }
        else
        {
            // Non-PvP only needs the fighters unfrozen.
            GameplayController.runtime.fighters.profileFighter.StopFreeze();

            GameplayController.runtime.fighters.enemyFighter.StopFreeze();
        }

        animator.SetTrigger("StartPosition");

        // Refreshes character selection and profile info so newly credited currency appears.
        SelectCharacters.runtime.Rechoose();

        SelectCharacters.runtime.UpdateProfileInfo();

        // Blur is turned off only outside PvP.
        if (!GameplayController.runtime.isPvP)
        {
            CameraEffects.Instance.BlurEnabled = false;
        }
    }

    public void OnContinueEvent()
    {
        // Every path ends on the same back action, run once: when the ad shows, from whichever ad
        // callback fires.
        if (InterstitialAllowedToBeShown())
        {
            SingletonGameObject<AdsManager>.Instance.ShowInterstitial(
                viewedCallback: () =>
                {
                    UIControllerBase.runtime.OnProfileStatsPanelBackButtonClick();
                },
                notReadyCallback: () =>
                {
                    UIControllerBase.runtime.OnProfileStatsPanelBackButtonClick();
                }, needCaching: true);
            // The time is stored when the interstitial is requested, whatever the outcome, and
            // starts the 4-minute wait checked by InterstitialAllowedToBeShown.
            SingletonGameObject<PersistentDataManager>.Instance.SetValue("localPlayer_LastArenaInterstitialShowDate", DateTime.UtcNow);
        }
        else
        {
            UIControllerBase.runtime.OnProfileStatsPanelBackButtonClick();
        }
    }

    /// <summary>
    /// Uses the same checks as InterstitialAllowedToBeShown, but with a 5-minute gap, its own
    /// stored-time key and the skippable-video readiness check.
    /// </summary>
    private bool SkippableVideoAllowedToBeShown()
    {
        #region Video show restrictions

        bool delayedFromPreviousShowingIsOver;
        DateTime previousShowingDate;
        if (SingletonGameObject<PersistentDataManager>.Instance.TryGetValue("localPlayer_LastSkippableArenaVideoShowDate", out previousShowingDate))
        {
            // Video can be shown once in 5 minutes
            delayedFromPreviousShowingIsOver = previousShowingDate.AddMinutes(5) < DateTime.UtcNow;
        }
        else
        {
            // With no stored time the time check passes.
            delayedFromPreviousShowingIsOver = true;
        }

        int numberOfWins = StatisticsController.Instance.StatisticsData.ArenaWinsCount;
        // More than 3 arena wins means at least 4 are needed.
        bool numberOfWinsIsValid = numberOfWins > 3;

        bool isNetworkReachable = Application.internetReachability != NetworkReachability.NotReachable;

        bool isPremiumAccount = SingletonGameObject<PremiumAccountController>.Instance.IsPremiumAccount;

        bool isSkippableVideoReady = SingletonGameObject<AdsManager>.Instance.AreAdsReadyToBeShown(AdsManager.AdType.SkippableVideo);

        // Reduces to: PvP, and either a loss or a win where the profit button stayed hidden.
        bool gameModeIsValid = GameplayController.runtime.isPvP && (!GameplayController.runtime.isWin || (GameplayController.runtime.isWin && !m_increaseProfitButtonWasShown));

        #endregion

        return gameModeIsValid && delayedFromPreviousShowingIsOver && numberOfWinsIsValid && !isPremiumAccount && isNetworkReachable && isSkippableVideoReady;
    }

    /// <summary>
    /// An interstitial is allowed only when all six conditions hold together: game mode, elapsed
    /// time, win count, non-premium account, network reachable and ad ready.
    /// </summary>
    private bool InterstitialAllowedToBeShown()
    {
        #region Video show restrictions

        bool delayedFromPreviousShowingIsOver;
        DateTime previousShowingDate;
        // The key is written by OnContinueEvent. A stored time T allows a show only once T plus 4
        // minutes is earlier than the current UTC time.
        if (SingletonGameObject<PersistentDataManager>.Instance.TryGetValue("localPlayer_LastArenaInterstitialShowDate", out previousShowingDate))
        {
            // Video can be shown once in 4 minutes
            delayedFromPreviousShowingIsOver = previousShowingDate.AddMinutes(4) < DateTime.UtcNow;
        }
        else
        {
            // With no stored time, for example before the first interstitial, the time check
            // passes.
            delayedFromPreviousShowingIsOver = true;
        }

        int numberOfWins = StatisticsController.Instance.StatisticsData.ArenaWinsCount;
        bool numberOfWinsIsValid = numberOfWins > 3;

        bool isNetworkReachable = Application.internetReachability != NetworkReachability.NotReachable;

        bool isPremiumAccount = SingletonGameObject<PremiumAccountController>.Instance.IsPremiumAccount;

        bool isInterstitialReady = SingletonGameObject<AdsManager>.Instance.AreAdsReadyToBeShown(AdsManager.AdType.Interstitial);

        // The same game-mode rule as the skippable check: PvP, and a loss or a win with no profit
        // button.
        bool gameModeIsValid = GameplayController.runtime.isPvP && (!GameplayController.runtime.isWin || (GameplayController.runtime.isWin && !m_increaseProfitButtonWasShown));

        #endregion

        return gameModeIsValid && delayedFromPreviousShowingIsOver && numberOfWinsIsValid && !isPremiumAccount && isNetworkReachable && isInterstitialReady;
    }

    public void OnBuyPremiumButtonClick()
    {
        // The returned message is cast to the confirmation type and all three outcome events are
        // subscribed.
        UIConfirmBuyPremiumAccountMessage confirmationMessage = (UIConfirmBuyPremiumAccountMessage) UIModalMessage.Show("ConfirmBuyPremiumAccountMessage");
        confirmationMessage.EventPremiumAccountPurchasedSuccessfully += OnPremiumAccountPurchasedSuccessfully;
        confirmationMessage.EventPremiumAccountPurchaseFailed += OnPremiumAccountPurchaseFailed;
        confirmationMessage.EventPremiumAccountPurchaseCancelled += OnPremiumAccountPurchaseCancelled;
    }

    private void OnPremiumAccountPurchasedSuccessfully(UIConfirmBuyPremiumAccountMessage confirmationMessage)
    {
        #region Unsubscribe

        // Each outcome handler removes all three subscriptions, so after any outcome the message
        // keeps no handlers from this view.
        confirmationMessage.EventPremiumAccountPurchasedSuccessfully -= OnPremiumAccountPurchasedSuccessfully;
        confirmationMessage.EventPremiumAccountPurchaseFailed -= OnPremiumAccountPurchaseFailed;
        confirmationMessage.EventPremiumAccountPurchaseCancelled -= OnPremiumAccountPurchaseCancelled;

        #endregion


        #region UI stuff

        // The purchase button becomes disabled and gray once premium is bought.
        SetButtonInteractable(m_purchasePremiumButton, false, m_premiumButtonActivatedColor, Color.gray);
        m_purchasePremiumButton.GetComponent<Image>().color = Color.gray;

        // Recolours the columns under the new premium state so the premium column lights up.
        SetCountersColors();

        #endregion

        #region Add to rewards Premium extra rewards

        // Unless the video extra was already taken, the extra counters animate from the
        // standard-based value to the premium-based one. For example, 100 standard and 130 premium
        // silver animate from +30 to +39.
        if (!m_extraRewardTaken)
        {
            ShowPrizeWithAnimation(m_silverExtraCount, "+{0}", (int) Mathf.Round(m_lastSilverRewardCount * 0.29999995f),
                (int) Mathf.Round(m_lastPremiumSilverRewardCount * 0.29999995f));
            ShowPrizeWithAnimation(m_goldExtraCount, "+{0}", (int) Mathf.Round(m_lastGoldRewardCount * 0.29999995f),
                (int) Mathf.Round(m_lastPremiumGoldRewardCount * 0.29999995f));
            ShowPrizeWithAnimation(m_medalsExtraCount, "+{0}", (int) Mathf.Round(m_lastMedalsRewardCount * 0.29999995f),
                (int) Mathf.Round(m_lastPremiumMedalsRewardCount * 0.29999995f));
        }

        #endregion

        // Adds the difference between premium and standard rewards, for example 130 − 100 = 30
        // silver. With no recorded rewards the difference is 0.
        GlobalDataKeeper.runtime.selectedProfile.silverCount += m_lastPremiumSilverRewardCount - m_lastSilverRewardCount;
        GlobalDataKeeper.runtime.selectedProfile.goldCount += m_lastPremiumGoldRewardCount - m_lastGoldRewardCount;
        GlobalDataKeeper.runtime.selectedProfile.medalsCount += m_lastPremiumMedalsRewardCount - m_lastMedalsRewardCount;

        // Save collected currency to local database
        GlobalDataKeeper.runtime.SaveSelectedInventory();

        // Save collected currency to cloud
        if (GlobalDataKeeper.runtime.selectedProfile.IsRegistered)
        {
            IWService<UserSessionService, IUserSessionManager>.Instance.Manager.SaveUserProgress(null, onFailure: (error) =>
            {
                Debug.LogError("Failed to save user progress in cloud. Reason: " + error);
            });
        }
    }

    private void OnPremiumAccountPurchaseFailed(UIConfirmBuyPremiumAccountMessage confirmationMessage)
    {
        // Failure only removes the three subscriptions.
        confirmationMessage.EventPremiumAccountPurchasedSuccessfully -= OnPremiumAccountPurchasedSuccessfully;
        confirmationMessage.EventPremiumAccountPurchaseFailed -= OnPremiumAccountPurchaseFailed;
        confirmationMessage.EventPremiumAccountPurchaseCancelled -= OnPremiumAccountPurchaseCancelled;
    }

    /// <summary>
    /// Cancellation only removes the three subscriptions.
    /// </summary>
    private void OnPremiumAccountPurchaseCancelled(UIConfirmBuyPremiumAccountMessage confirmationMessage)
    {
        confirmationMessage.EventPremiumAccountPurchasedSuccessfully -= OnPremiumAccountPurchasedSuccessfully;
        confirmationMessage.EventPremiumAccountPurchaseFailed -= OnPremiumAccountPurchaseFailed;
        confirmationMessage.EventPremiumAccountPurchaseCancelled -= OnPremiumAccountPurchaseCancelled;
    }

    public void OnVictoryPanelShowAnimationFinish()
    {
        // Clears the amounts before refilling them, so an award type not present in this fight
        // stays at 0.
        m_lastSilverRewardCount = 0;

        m_lastGoldRewardCount = 0;

        m_lastMedalsRewardCount = 0;

        m_lastPremiumSilverRewardCount = 0;

        m_lastPremiumGoldRewardCount = 0;

        m_lastPremiumMedalsRewardCount = 0;

        bool isPremiumAccount = SingletonGameObject<PremiumAccountController>.Instance.IsPremiumAccount;

        // PvP other than LANDuel takes rewards from the active tournament. A LANDuel skips both
        // branches and only saves.
        if (GameplayController.runtime.isPvP && GameplayController.runtime.CurrentGameMode != GameplayController.GameMode.LANDuel)
        {
            TournamentInfo activeTournament = IWService<TournamentsService, ITournamentsManager>.Instance.Manager.ActiveTournament;

            if (activeTournament == null)
            {
                // Without a tournament the method logs and returns early, skipping the saves
                // below.
                Debug.LogError("Victory panel is shown for PvP battle, but current tournament is null");
                return;
            }


            SetCountersColors();

            foreach (KeyValuePair<TournamentInfo.AwardType, int> awardPair in activeTournament.Awards)
            {
                // Example: 100 becomes 130, and 7 becomes 9.1, which rounds to 9.
                int premiumAwardCount = (int) Mathf.Round(awardPair.Value * 1.3f);
                // The amount credited to the player follows the account's premium state at this
                // moment.
                int awardForPlayer = isPremiumAccount ? premiumAwardCount : awardPair.Value;

                switch (awardPair.Key)
                {
                    case TournamentInfo.AwardType.Silver:
                        m_lastSilverRewardCount = awardPair.Value;
                        m_lastPremiumSilverRewardCount = premiumAwardCount;
                        ShowPrizeWithAnimation(
                            label: m_silverCount,
                            textValue: "{0}",
                            startCount: 0,
                            targetCount: awardPair.Value);
                        ShowPrizeWithAnimation(
                            label: m_silverWithPremiumCount,
                            textValue: "{0}",
                            startCount: 0,
                            targetCount: premiumAwardCount);
                        // The extra counter shows the amount for the current account type
                        // multiplied by 0.29999995 and rounded.
                        ShowPrizeWithAnimation(
                            label: m_silverExtraCount,
                            textValue: "+{0}",
                            startCount: 0,
                            targetCount: (int) Mathf.Round((isPremiumAccount ? m_lastPremiumSilverRewardCount : m_lastSilverRewardCount) * 0.29999995f));
                        // Credited to the profile right away; the saves at the end of the method
                        // store it.
                        GlobalDataKeeper.runtime.selectedProfile.silverCount += awardForPlayer;
                        break;
                    case TournamentInfo.AwardType.Gold:
                        m_lastGoldRewardCount = awardPair.Value;
                        m_lastPremiumGoldRewardCount = premiumAwardCount;
                        ShowPrizeWithAnimation(
                            label: m_goldCount,
                            textValue: "{0}",
                            startCount: 0,
                            targetCount: awardPair.Value);
                        ShowPrizeWithAnimation(
                            label: m_goldWithPremiumCount,
                            textValue: "{0}",
                            startCount: 0,
                            targetCount: premiumAwardCount);
                        ShowPrizeWithAnimation(
                            label: m_goldExtraCount,
                            textValue: "+{0}",
                            startCount: 0,
                            targetCount: (int) Mathf.Round((isPremiumAccount ? m_lastPremiumGoldRewardCount : m_lastGoldRewardCount) * 0.29999995f));
                        GlobalDataKeeper.runtime.selectedProfile.goldCount += awardForPlayer;
                        break;
                    case TournamentInfo.AwardType.Medals:
                        m_lastMedalsRewardCount = awardPair.Value;
                        m_lastPremiumMedalsRewardCount = premiumAwardCount;
                        ShowPrizeWithAnimation(
                            label: m_medalsCount,
                            textValue: "{0}",
                            startCount: 0,
                            targetCount: awardPair.Value);
                        ShowPrizeWithAnimation(
                            label: m_medalsWithPremiumCount,
                            textValue: "{0}",
                            startCount: 0,
                            targetCount: premiumAwardCount);
                        ShowPrizeWithAnimation(
                            label: m_medalsExtraCount,
                            textValue: "+{0}",
                            startCount: 0,
                            targetCount: (int) Mathf.Round((isPremiumAccount ? m_lastPremiumMedalsRewardCount : m_lastMedalsRewardCount) * 0.29999995f));
                        GlobalDataKeeper.runtime.selectedProfile.medalsCount += awardForPlayer;
                        break;
                }
            }

            // Profile stats are refreshed only when that controller exists.
            if (UIProfileStatsController.runtime != null)
            {
                UIProfileStatsController.runtime.UpdateStats();
            }
        }
        else if (!GameplayController.runtime.isPvP)
        {
            // Non-PvP: rewards come from the level's prize list, chosen by first or repeat victory
            // as in OnEndFightEvent.
            bool isFirstVictory = !GameplayController.runtime.isCurrentLevelPassed;
            Level currentLevel = GameplayController.runtime.currentLevel;


            SetCountersColors();

            if (isFirstVictory && currentLevel.giveWinPrizes ||
                !isFirstVictory && currentLevel.giveSecWinPrizes)
            {
                System.Collections.Generic.List<Prize> prizes = isFirstVictory ? currentLevel.winPrizes : currentLevel.secondWinPrizes;
                foreach (Prize prize in prizes)
                {
                    // This branch records and animates amounts but adds nothing to
                    // selectedProfile. Each matching prize overwrites the stored medals amounts
                    // instead of adding to them.
                    if (prize.itemId.Contains("medals"))
                    {
                        int premiumMedals = (int) Mathf.Round(prize.count * 1.3f);
                        m_lastMedalsRewardCount = prize.count;
                        m_lastPremiumMedalsRewardCount = premiumMedals;
                        ShowPrizeWithAnimation(
                            label: m_medalsWithPremiumCount,
                            textValue: "{0}",
                            startCount: 0,
                            targetCount: premiumMedals);
                        ShowPrizeWithAnimation(
                            label: m_medalsCount,
                            textValue: "{0}",
                            startCount: 0,
                            targetCount: prize.count);
                        ShowPrizeWithAnimation(
                            label: m_medalsExtraCount,
                            textValue: "+{0}",
                            startCount: 0,
                            targetCount: (int) Mathf.Round((isPremiumAccount ? m_lastPremiumMedalsRewardCount : m_lastMedalsRewardCount) * 0.29999995f));
                    }
                    else
                    {
                        // Looks up the prize's item by id. The amount is prize.count × currAmount,
                        // so 2 × 50 = 100, with a premium amount of 130.
                        BaseItem item = GlobalDataKeeper.runtime.items.FirstOrDefault(i => i.id == prize.itemId);
                        if (item != null)
                        {
                            int premiumPrizeCount = (int) Mathf.Round((prize.count * item.currAmount) * 1.3f);
                            // Items that are neither silver nor gold produce no counters.
                            if (item.isSilver)
                            {
                                m_lastSilverRewardCount = prize.count * item.currAmount;
                                m_lastPremiumSilverRewardCount = premiumPrizeCount;
                                ShowPrizeWithAnimation(
                                    label: m_silverCount,
                                    textValue: "{0}",
                                    startCount: 0,
                                    targetCount: prize.count * item.currAmount);
                                ShowPrizeWithAnimation(
                                    label: m_silverWithPremiumCount,
                                    textValue: "{0}",
                                    startCount: 0,
                                    targetCount: premiumPrizeCount);
                                ShowPrizeWithAnimation(
                                    label: m_silverExtraCount,
                                    textValue: "+{0}",
                                    startCount: 0,
                                    targetCount: (int) Mathf.Round((isPremiumAccount ? m_lastPremiumSilverRewardCount : m_lastSilverRewardCount) * 0.29999995f));
                            }
                            else if (item.isGold)
                            {
                                m_lastGoldRewardCount = prize.count * item.currAmount;
                                m_lastPremiumGoldRewardCount = premiumPrizeCount;
                                ShowPrizeWithAnimation(
                                    label: m_goldCount,
                                    textValue: "{0}",
                                    startCount: 0,
                                    targetCount: prize.count * item.currAmount);
                                ShowPrizeWithAnimation(
                                    label: m_goldWithPremiumCount,
                                    textValue: "{0}",
                                    startCount: 0,
                                    targetCount: premiumPrizeCount);
                                ShowPrizeWithAnimation(
                                    label: m_goldExtraCount,
                                    textValue: "+{0}",
                                    startCount: 0,
                                    targetCount: (int) Mathf.Round((isPremiumAccount ? m_lastPremiumGoldRewardCount : m_lastGoldRewardCount) * 0.29999995f));
                            }
                        }
                        else
                        {
                            // A prize whose item id is not found is logged and skipped, and the
                            // remaining prizes still run.
                            Debug.LogError("item has not been found, id = " + prize.itemId + ", prize id = " + prize.prizeId);
                        }
                    }
                }
            }
        }
        #region Database save

        // Both local saves run on every path except the early return for a missing tournament.
        GlobalDataKeeper.runtime.SaveDB2Light();

        GlobalDataKeeper.runtime.SaveSelectedInventory();

        // Save collected currency to cloud
        if (GlobalDataKeeper.runtime.selectedProfile.IsRegistered)
        {
            IWService<UserSessionService, IUserSessionManager>.Instance.Manager.SaveUserProgress(null, onFailure: (error) =>
            {
                Debug.LogError("Failed to save user progress in cloud. Reason: " + error);
            });
        }

        #endregion
    }

    /// <summary>
    /// Recolours all three columns from current state: the standard column is white for non-premium
    /// accounts, the premium column for premium ones, and the extra column once the video reward is
    /// taken.
    /// </summary>
    private void SetCountersColors()
    {
        bool isPremiumAccount = SingletonGameObject<PremiumAccountController>.Instance.IsPremiumAccount;

        SetGraphicsColor(!isPremiumAccount ? Color.white : Color.gray,
            m_nonPremiumRewardLabel,
            m_silverCount,
            m_goldCount,
            m_medalsCount);

        SetGraphicsColor(isPremiumAccount ? Color.white : Color.gray,
            m_premiumRewardLabel,
            m_silverWithPremiumCount,
            m_goldWithPremiumCount,
            m_medalsWithPremiumCount);

        SetGraphicsColor(m_extraRewardTaken ? Color.white : Color.gray,
            m_extraRewardLabel,
            m_silverExtraCount,
            m_goldExtraCount,
            m_medalsExtraCount);
    }

    /// <summary>
    /// GetComponentsInChildren also returns Graphics on the button's own object, so its Image is
    /// tinted too. That is why callers set the Image colour afterwards.
    /// </summary>
    private void SetButtonInteractable(Button button, bool isActive, Color activeColor, Color inactiveColor)
    {
        button.interactable = isActive;

        Graphic[] graphics = button.GetComponentsInChildren<Graphic>();
        foreach (Graphic graphic in graphics)
        {
            graphic.color = button.interactable ? activeColor : inactiveColor;
        }
    }

    /// <summary>
    /// Applies one colour to every given Graphic; with no Graphics passed it does nothing.
    /// </summary>
    private void SetGraphicsColor(Color color, params Graphic[] graphics)
    {
        foreach (Graphic graphic in graphics)
        {
            graphic.color = color;
        }
    }

    #endregion
}
