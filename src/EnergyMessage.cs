/*
 * Modal dialog shown when energy is low. It offers a full refill for gold, one point for watching
 * a rewarded ad, or a premium purchase. Awake sets each button's interactability and grays
 * disabled ones, recording the original colors of the refill buttons' graphics so they can be
 * restored. Update then refreshes the energy count and timer every frame, and rebuilds button
 * states only when whether energy counts as full changes. Closing raises EventClosed, and also
 * EventClosedWithoutRefill unless a gold refill happened.
 */
using System;
using System.Collections.Generic;
using Extensions;
using UnityEngine;
using UnityEngine.UI;

public class EnergyMessage : UIModalMessage
{
    public static event Action EventClosedWithoutRefill;

    public event Action<EnergyMessage> EventClosed;

    private static string MessagePrefabPath = "Prefabs/UI/NotEnoughEnergyMessage";
    
    [SerializeField] private Text m_currentEnergyLabel;
    [SerializeField] private GameObject m_restoringInTimerDummy;
    [SerializeField] private Text m_timerLabel;
    [SerializeField] private Text m_restoreForGoldButtonLabel;
    [SerializeField] private Text m_restoreForFreeButtonLabel;
    [SerializeField] private Button m_restoreForGoldButton;
    [SerializeField] private Button m_restoreForFreeButton;
    [SerializeField] private Button m_purchasePremiumButton;
    [SerializeField] private Color m_premiumButtonActiveColor = Color.white;

    /// <summary>
    /// Original colors of the gold and free-energy buttons' graphics, recorded in Awake, so a
    /// button that becomes usable again gets its own colors back instead of white.
    /// </summary>
    readonly Dictionary<Graphic, Color> m_initialButtonsGraphicsColors = new Dictionary<Graphic, Color>();
    private bool m_isEnergyFull;
    private bool m_isRefilled;

    public static EnergyMessage Show()
    {
        return (EnergyMessage)Show("NotEnoughEnergyMessage");
    }

    protected override void Awake()
    {
        m_restoreForGoldButtonLabel.text = EnergyController.FullRestoreCost.ToString();

        m_isEnergyFull = SingletonGameObject<EnergyController>.Instance.CurrentEnergy >= EnergyController.MaxEnergy;
        m_restoringInTimerDummy.SetActive(!m_isEnergyFull);

        // The gold button is disabled when energy is full, or when gold is below the cost and
        // UIProfileStatsController.runtime is null.
        bool isGoldLackingAndNoShop = GlobalDataKeeper.runtime.selectedProfile.goldCount < EnergyController.FullRestoreCost && UIProfileStatsController.runtime == null;
        bool goldButtonIsNotInteractable = m_isEnergyFull || isGoldLackingAndNoShop;
        m_restoreForGoldButton.interactable = !goldButtonIsNotInteractable;
        Graphic[] graphics = m_restoreForGoldButton.GetComponentsInChildren<Graphic>(true);
        foreach (var graphic in graphics)
        {
            m_initialButtonsGraphicsColors.Add(graphic, graphic.color);
            graphic.color = goldButtonIsNotInteractable ? Color.gray : m_initialButtonsGraphicsColors[graphic];
        }

        m_restoreForFreeButton.interactable = !m_isEnergyFull;
        graphics = m_restoreForFreeButton.GetComponentsInChildren<Graphic>(true);
        foreach (var graphic in graphics)
        {
            m_initialButtonsGraphicsColors.Add(graphic, graphic.color);
            graphic.color = m_isEnergyFull ? Color.gray : m_initialButtonsGraphicsColors[graphic];
        }

        // The premium button is disabled once the account is already premium. Its graphics turn
        // gray, and its background uses m_premiumButtonActiveColor only while it is active.
        m_purchasePremiumButton.interactable = !SingletonGameObject<PremiumAccountController>.Instance.IsPremiumAccount;
        graphics = m_purchasePremiumButton.GetComponentsInChildren<Graphic>(true);
        foreach (var graphic in graphics)
        {
            graphic.color = m_purchasePremiumButton.interactable ? Color.white : Color.gray;
        }

        m_purchasePremiumButton.GetComponent<Image>().color = m_purchasePremiumButton.interactable ? m_premiumButtonActiveColor : Color.gray;

        UpdateDynamicLabelsAndButtons();

        // The base modal setup runs after the buttons are configured.
        base.Awake();
    }

    private void Update()
    {
        UpdateDynamicLabelsAndButtons();
    }

    private void UpdateDynamicLabelsAndButtons()
    {
        if (SingletonGameObject<PremiumAccountController>.Instance.IsPremiumAccount)
        {
            m_currentEnergyLabel.text = "LabelUnlimited".Localize();
        }
        else
        {
            // Shows the count as current/max, for example 3/7.
            m_currentEnergyLabel.text = string.Format("{0}/{1}", SingletonGameObject<EnergyController>.Instance.CurrentEnergy, EnergyController.MaxEnergy);
        }

        m_restoreForFreeButtonLabel.text = "ButtonFreeEnergy".Localize();

        // Here a premium account counts as full, so both refill buttons gray out once premium is
        // active, even if fewer than 7 points remain.
        var energyIsFull = SingletonGameObject<EnergyController>.Instance.CurrentEnergy >= EnergyController.MaxEnergy || SingletonGameObject<PremiumAccountController>.Instance.IsPremiumAccount;
        bool isGoldLackingAndNoShop = GlobalDataKeeper.runtime.selectedProfile.goldCount < EnergyController.FullRestoreCost && UIProfileStatsController.runtime == null;
        // Button states are rebuilt only when fullness flips. A change in gold alone does not
        // re-enable or disable the gold button until then.
        if (m_isEnergyFull != energyIsFull)
        {
            m_isEnergyFull = energyIsFull;
            bool goldButtonIsNotInteractable = m_isEnergyFull || isGoldLackingAndNoShop;

            m_restoringInTimerDummy.SetActive(!m_isEnergyFull);

            m_restoreForGoldButton.interactable = !goldButtonIsNotInteractable;
            Graphic[] graphics = m_restoreForGoldButton.GetComponentsInChildren<Graphic>(true);
            foreach (var graphic in graphics)
            {
                // Only graphics recorded in Awake are recolored.
                if(m_initialButtonsGraphicsColors.ContainsKey(graphic))
                    graphic.color = goldButtonIsNotInteractable ? Color.gray : m_initialButtonsGraphicsColors[graphic];
            }

            m_restoreForFreeButton.interactable = !m_isEnergyFull;
            graphics = m_restoreForFreeButton.GetComponentsInChildren<Graphic>(true);
            foreach (var graphic in graphics)
            {
                graphic.color = m_isEnergyFull ? Color.gray : m_initialButtonsGraphicsColors[graphic];
            }
        }

        // The countdown label updates only while energy is not full.
        if (!m_isEnergyFull)
        {
            m_timerLabel.text = StringUtils.GetTimeIntervalRepresentation(SingletonGameObject<EnergyController>.Instance.TimeLeftToEnergyRestore);
        }
    }

    public override void OnCloseButtonClick()
    {
        // Not raised on the close that follows a gold refill in OnFullRefreshButtonClick.
        if (!m_isRefilled)
            EventClosedWithoutRefill.SafeInvoke();

        EventClosed.SafeInvoke(this);

        base.OnCloseButtonClick();
    }

    public void OnFullRefreshButtonClick()
    {
        // With enough gold, energy is refilled and the dialog marks itself refilled; otherwise the
        // money shop opens. Either way the dialog then closes through OnCloseButtonClick.
        if (GlobalDataKeeper.runtime.selectedProfile.goldCount >= EnergyController.FullRestoreCost)
        {
            SingletonGameObject<EnergyController>.Instance.FullyRestoreEnergy();
            m_isRefilled = true;
        }
        else
        {
            UIController.runtime.ShowMoneyShopPanel(ShopPanel.ItemType.Money);
        }

        OnCloseButtonClick();
    }

    public void OnFreeEnergyButtonClick()
    {
        AudioControllerWrapper.runtime.PlaySound("UINextPrevShopItemButtonClick", false, false);

        // The reward callback adds one point. For a registered profile it then saves progress to
        // the cloud, only logging any failure, and finally refreshes the stats panel.
        SingletonGameObject<AdsManager>.Instance.ShowRewardedVideo(() =>
        {
            SingletonGameObject<EnergyController>.Instance.RestoreEnergyForAd();
            if (GlobalDataKeeper.runtime.selectedProfile.IsRegistered)
            {
                IWService<UserSessionService, IUserSessionManager>.Instance.Manager.SaveUserProgress(null, error =>
                {
                    Debug.LogError("Failed to save user progress in cloud. Reason: " + error);
                });
            }
            if (UIProfileStatsController.runtime != null)
                UIProfileStatsController.runtime.UpdateStats();
        }, null, false);
    }

    public void OnPremiumAccountButtonClick()
    {
        var confirmationMessage = (UIConfirmBuyPremiumAccountMessage)UIModalMessage.Show("ConfirmBuyPremiumAccountMessage");

        // Each of the three outcome handlers unsubscribes all three, so one confirmation dialog
        // triggers at most one of them here.
        confirmationMessage.EventPremiumAccountPurchasedSuccessfully += OnPremiumAccountPurchasedSuccessfully;
        confirmationMessage.EventPremiumAccountPurchaseFailed += OnPremiumAccountPurchaseFailed;
        confirmationMessage.EventPremiumAccountPurchaseCancelled += OnPremiumAccountPurchaseCancelled;
    }

    private void OnPremiumAccountPurchasedSuccessfully(UIConfirmBuyPremiumAccountMessage confirmationMessage)
    {
        confirmationMessage.EventPremiumAccountPurchasedSuccessfully -= OnPremiumAccountPurchasedSuccessfully;
        confirmationMessage.EventPremiumAccountPurchaseFailed -= OnPremiumAccountPurchaseFailed;
        confirmationMessage.EventPremiumAccountPurchaseCancelled -= OnPremiumAccountPurchaseCancelled;

        // After a successful purchase, the premium button grays out, and the refresh shows the
        // unlimited label and grays the refill buttons because premium now counts as full.
        m_purchasePremiumButton.interactable = false;
        Graphic[] graphics = m_purchasePremiumButton.GetComponentsInChildren<Graphic>(true);
        foreach (var graphic in graphics)
        {
            graphic.color = m_purchasePremiumButton.interactable ? Color.white : Color.gray;
        }

        UpdateDynamicLabelsAndButtons();
    }

    private void OnPremiumAccountPurchaseFailed(UIConfirmBuyPremiumAccountMessage confirmationMessage)
    {
        confirmationMessage.EventPremiumAccountPurchasedSuccessfully -= OnPremiumAccountPurchasedSuccessfully;
        confirmationMessage.EventPremiumAccountPurchaseFailed -= OnPremiumAccountPurchaseFailed;
        confirmationMessage.EventPremiumAccountPurchaseCancelled -= OnPremiumAccountPurchaseCancelled;
    }

    private void OnPremiumAccountPurchaseCancelled(UIConfirmBuyPremiumAccountMessage confirmationMessage)
    {
        confirmationMessage.EventPremiumAccountPurchasedSuccessfully -= OnPremiumAccountPurchasedSuccessfully;
        confirmationMessage.EventPremiumAccountPurchaseFailed -= OnPremiumAccountPurchaseFailed;
        confirmationMessage.EventPremiumAccountPurchaseCancelled -= OnPremiumAccountPurchaseCancelled;
    }
}
