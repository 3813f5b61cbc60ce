/*
 * Menu scene controller built on UIControllerBase's back-button stack. It takes over runtime,
 * destroys a modal message when its close button is clicked, and shows the profile-stats back
 * button only while callbacks are stacked. The credits and earn-medals methods push their panel's
 * Hide onto the stack, so pressing back closes them; the other Show methods push nothing.
 */
using System;
using UnityEngine;

/// <summary>
/// The menu scene's UI: shows and hides its panels and closes modal messages when their close button is clicked.
/// </summary>
public class UIController : UIControllerBase
{
    /// <summary>
    /// This hides the base class's runtime field; after Awake, both fields point to this instance.
    /// </summary>
    public static new UIController runtime;

    [SerializeField]
    private UIMoneyShopPanel m_moneyShopPanel;
    [SerializeField]
    private UIUserProfilePanel m_userProfilePanel;
    [SerializeField]
    private WinInMultiplayerToEarnMedalsMessage m_earnMedalsPopup;
    [SerializeField]
    private UIPanelBase m_creditsPanel;
    [SerializeField]
    private UIPanelBase m_lanLobbyPanel;
    [SerializeField]
    private UIPanelBase m_duelsListPanel;
    [SerializeField]
    private GameObject m_profileStatsPanelBackButton;

    protected override void Awake()
    {
        base.Awake();
        runtime = this;
        // The event is static, so the handler is removed in OnDestroy to stop a destroyed
        // controller from being called.
        UIModalMessage.EventModalMessageCloseButtonClicked += OnModalMessageCloseButtonClicked;
    }

    private void OnDestroy()
    {
        UIModalMessage.EventModalMessageCloseButtonClicked -= OnModalMessageCloseButtonClicked;
    }

    private void OnModalMessageCloseButtonClicked(UIModalMessage message)
    {
        Destroy(message.gameObject);
    }

    protected override void OnBackButtonCallbacksChanged(int count)
    {
        // count is the stack size after each push or pop; 0 hides the button.
        m_profileStatsPanelBackButton.SetActive(count > 0);
    }

    public void ShowProfileStatsPanelBackButtonWithCallback(Action callback)
    {
        AddBackButtonCallback(callback);
    }

    public void StopMultiplayerBattle()
    {
        if (FightController.instance != null)
        {
            // The session is stopped only when a fight controller exists.
            FightController.instance.StopSession();
        }
    }

    public void ShowLANLobbyPanel()
    {
        m_lanLobbyPanel.Show();
    }

    public void ShowDuelsListPanel()
    {
        m_duelsListPanel.Show();
    }

    public void ShowMoneyShopPanel(int priceType)
    {
        // The int follows the enum's order: 0 Real, 1 Silver, 2 Gold.
        m_moneyShopPanel.PriceType = (PriceType)priceType;
        m_moneyShopPanel.Show();
    }

    /// <summary>
    /// The money shop sells gold for money.
    /// </summary>
    public void ShowMoneyShopPanel(ShopPanel.ItemType itemType)
    {
        // itemType is not read; this always opens the shop on gold.
        ShowMoneyShopPanel((int)PriceType.Gold);
    }

    public void HideMoneyShopPanel()
    {
        m_moneyShopPanel.Hide();
    }

    public void ShowCreditsPanel()
    {
        m_creditsPanel.Show();
        // Pressing back pops this Hide and closes the panel.
        ShowProfileStatsPanelBackButtonWithCallback(m_creditsPanel.Hide);
    }

    public void ShowEarnMedalsPopup()
    {
        m_earnMedalsPopup.Show();
        ShowProfileStatsPanelBackButtonWithCallback(m_earnMedalsPopup.Hide);
    }

    public void ShowUserProfilePanel()
    {
        m_userProfilePanel.Show();
    }

    public void HideUserProfilePanel()
    {
        m_userProfilePanel.Hide();
    }
}
