/*
 * Options screen that binds the music and sound toggles to the current config, opens the languages
 * panel and restores purchases. Toggle changes take effect at once, but they reach storage only
 * when OnBackBtn saves the config.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class UIOptionsController : UIPanelBase
{
	
	public Toggle musicToggle;
	public Toggle sfxToggle;

    [SerializeField]
    private UIPanelBase m_languagesPanel;
    [SerializeField]
    private GameObject m_restorePurchasesButton = null;
	
	public void Awake()
	{
		musicToggle.isOn = GlobalDataKeeper.runtime.curConfig.isMusicVolume;
		sfxToggle.isOn = GlobalDataKeeper.runtime.curConfig.isSoundVolume;
        // The restore button is hidden on Android and shown on every other platform.
        m_restorePurchasesButton.SetActive(Application.platform != RuntimePlatform.Android);
	}

    /// <summary>
    /// Show and Hide are empty and do not call the base implementation.
    /// </summary>
    public override void Show()
	{
		
	}
	
	public override void Hide()
	{
		
	}
	
	public void OnMusicToggle()
	{
		// Writes the config and applies the setting immediately; it is persisted only later, by
		// SaveOptions.
		GlobalDataKeeper.runtime.curConfig.isMusicVolume = musicToggle.isOn;
		GlobalDataKeeper.SetMusicEnabled(musicToggle.isOn);
		AudioControllerWrapper.runtime.PlaySound("UINextPrevShopItemButtonClick");
	}
	
	public void OnSfxToggle()
	{
		GlobalDataKeeper.runtime.curConfig.isSoundVolume = sfxToggle.isOn;
		GlobalDataKeeper.SetSoundEnabled(sfxToggle.isOn);
		AudioControllerWrapper.runtime.PlaySound("UINextPrevShopItemButtonClick");
	}
	
	public void OnBackBtn()
	{
		 SaveOptions();
	}	
	
	public void OnResetBtn()
	{
	}
	
	public void OnShowCreditsButtonClick()
	{
		UIController.runtime.ShowCreditsPanel();
	}

    public void OnShowLanguagesListButtonClick()
    {
        m_languagesPanel.Show();
        GetComponent<Animator>().SetTrigger("ChangeHiddenState");

        // The back button reverses both steps: it hides the languages panel and fires the same
        // animator trigger again.
        UIController.runtime.ShowProfileStatsPanelBackButtonWithCallback(() => 
        {
            m_languagesPanel.Hide();
            GetComponent<Animator>().SetTrigger("ChangeHiddenState");
        });
    }

    public void OnRestorePurchasesButtonClick()
    {
        IWUIManager.Instance.ShowWindow("LoadingWindow");

        // Both the success and the failure callback close the loading window before showing their
        // message.
        IAPManager.Instance.RestorePurchases(() =>
        {
            IWUIManager.Instance.CloseWindow("LoadingWindow");
            UIModalMessage.Show("RestorationCompletedMessage");
        },
          () =>
        {
            IWUIManager.Instance.CloseWindow("LoadingWindow");
            UIModalMessage.Show("RestoringPurchasesFailedMessage");
        });
    }
    
	private void SaveOptions()
	{
		GlobalDataKeeper.runtime.SaveCurConfig();
	}
	
}
