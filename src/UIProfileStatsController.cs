/*
 * Drives the stats bar showing the profile name, medals, silver, gold, real currency, potions,
 * energy and rating. UpdateStats reads every value from the selected profile, while Init and the
 * Set methods write given values straight into the labels. Each of these writes raises
 * EventStatsUpdated. On Awake the instance publishes itself in a static field and raises
 * EventRegistered so other code can reach it. Clicks on the currency, medal, energy and profile
 * labels open shops and popups, unless SetAllPanelButtonsLocked has locked them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIProfileStatsController : MonoBehaviour
{
	/// <summary>
	/// Holds the last awakened instance and is cleared in OnDestroy, so it is null once the panel
	/// is destroyed.
	/// </summary>
	public static UIProfileStatsController runtime;


	public Text profileNameText;
	public Text medalsText;
	public Text silverText;
	public Text goldText;
	public Text realText;
	public Text lifeText;
	public Text energyText;

	public Slider ratingSlider;

	public Action EventStatsUpdated;
	/// <summary>
	/// Static, so listeners can subscribe before any instance exists; Awake raises it after runtime
	/// has been set.
	/// </summary>
	public static Action EventRegistered;	

    [SerializeField]
    private Button m_showUserProfilePanelButton = null;

    /// <summary>
    /// Checked by the label click handlers. The silver and gold handlers still play their click
    /// sound while locked; the others do not.
    /// </summary>
    private bool m_panelButtonsLocked = false;
	
	
	public void Awake()
	{
		runtime = this;
        EventRegistered.SafeInvoke();
    }
	
	void OnDestroy()
	{
		runtime = null;
	}
	
	// Use this for initialization
	void Start ()
	{
        // DateTime.MaxValue marks a profile that has never stored a pickup date, and on the first
        // Start it is replaced with the current UTC time.
        if (GlobalDataKeeper.runtime.selectedProfile.LastFreeCoinsPickupDate.Equals(DateTime.MaxValue))
        {
            GlobalDataKeeper.runtime.selectedProfile.LastFreeCoinsPickupDate = DateTime.UtcNow;
        }

        UpdateStats();		
	}

	public void Init(
		string name="default",
		int medals=0,
		int silver=0,
		int gold=0,
		int real=0,
		int life=0,
		int energy=0,
		int rating=0
		)
	{
		// Each setter raises EventStatsUpdated, so one Init call raises it eight times.
		SetProfileName(name);
		SetMedals(medals);
		SetSilver(silver);
		SetGold(gold);
		SetReal(real);
		SetLife(life);
		SetEnergy(energy);
		SetRating(rating);
	}
	
	public void CleanStats()
	{
		// Zeroes every number but keeps the player's name.
		Init(GlobalDataKeeper.runtime.selectedProfile.playerName);
	}
	
	public  void UpdateStats()
	{    
		SetProfileName(GlobalDataKeeper.runtime.selectedProfile.playerName);
		silverText.text = GlobalDataKeeper.runtime.selectedProfile.silverCount.ToString();
		medalsText.text = GlobalDataKeeper.runtime.selectedProfile.medalsCount.ToString();
		goldText.text = GlobalDataKeeper.runtime.selectedProfile.goldCount.ToString();
        lifeText.text = GlobalDataKeeper.runtime.selectedProfile.healthPotions.ToString();
        // Premium accounts show an unlimited label instead of current/max energy.
        if(PremiumAccountController.Instance.IsPremiumAccount)
        {
            energyText.text = "LabelUnlimited_StatsPanel".Localize();
        }
        else
        {
            energyText.text = EnergyController.Instance.CurrentEnergy.ToString() + "/" + EnergyController.MaxEnergy;
        }
        realText.text = GlobalDataKeeper.runtime.selectedProfile.realCount.ToString();

		if(ratingSlider != null)
			ratingSlider.value = GlobalDataKeeper.runtime.selectedProfile.GetRating() / 100f;

        // The event is raised here and once more inside SetProfileName, so listeners receive two
        // events per update.
        EventStatsUpdated.SafeInvoke();
    }
	
	public void SetProfileName(string name)
	{
		profileNameText.text = name;
        EventStatsUpdated.SafeInvoke();
    }
	
	public void SetMedals(int medals)
	{
		medalsText.text = medals.ToString();		
        EventStatsUpdated.SafeInvoke();
    }
	
	public void SetSilver(int silver)
	{
		silverText.text = silver.ToString();		
        EventStatsUpdated.SafeInvoke();
    }
	
	public void SetGold(int gold)
	{
		goldText.text = gold.ToString();
        EventStatsUpdated.SafeInvoke();
    }

    public void SetReal(int real)
	{
		realText.text = real.ToString();		
        EventStatsUpdated.SafeInvoke();
    }
	
	public void SetLife(int life)
	{
		lifeText.text = life.ToString();		
        EventStatsUpdated.SafeInvoke();
    }
	
	public void SetEnergy(int energy)
	{
		// Always shows current/max, even for premium accounts, unlike UpdateStats.
		energyText.text = energy.ToString()+ "/" + EnergyController.MaxEnergy;		
        EventStatsUpdated.SafeInvoke();
    }

	public void SetRating(int rating)
	{
        // Does not touch the slider; it only raises the event.
        EventStatsUpdated.SafeInvoke();
    }

    public void SetAllPanelButtonsLocked(bool isLocked)
    {
        m_panelButtonsLocked = isLocked;
    }

    public void OnSilverLabelClick()
    {
        if (!m_panelButtonsLocked)
        {
            // The shop needs a network connection and an initialized IAP manager. If the manager
            // is not yet initialized, initialization runs behind a loading window and the shop
            // opens only on success.
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                if (IAPManager.Instance.IsInitialized)
                {
                    // The panel receives the price type as an int.
                    UIController.runtime.ShowMoneyShopPanel((int)PriceType.Silver);
                }
                else
                {
                    IWUIManager.Instance.ShowWindow("LoadingWindow");

                    IAPManager.Instance.Initialize(() =>
                    {
                        IWUIManager.Instance.CloseWindow("LoadingWindow");
                        UIController.runtime.ShowMoneyShopPanel((int)PriceType.Silver);
                    },
                    () =>
                    {
                        IWUIManager.Instance.CloseWindow("LoadingWindow");
                        UIModalMessage.Show("FailedToInitializeInApps");
                    });
                }
            }
            else
            {
                UIModalMessage.Show("InternetConnectionRequired");
            }
        }

        AudioControllerWrapper.runtime.PlaySound("UINextPrevShopItemButtonClick");
    }

    public void OnGoldLabelClick()
    {
        if (!m_panelButtonsLocked)
        {
            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                if (IAPManager.Instance.IsInitialized)
                {
                    UIController.runtime.ShowMoneyShopPanel((int)PriceType.Gold);
                }
                else
                {
                    IWUIManager.Instance.ShowWindow("LoadingWindow");

                    IAPManager.Instance.Initialize(() =>
                    {
                        IWUIManager.Instance.CloseWindow("LoadingWindow");
                        UIController.runtime.ShowMoneyShopPanel((int)PriceType.Gold);
                    },
                    () =>
                    {
                        IWUIManager.Instance.CloseWindow("LoadingWindow");
                        UIModalMessage.Show("FailedToInitializeInApps");
                    });
                }
            }
            else
            {
                UIModalMessage.Show("InternetConnectionRequired");
            }
        }

        AudioControllerWrapper.runtime.PlaySound("UINextPrevShopItemButtonClick");
    }

    public void OnMedalsLabelClick()
    {
        if (!m_panelButtonsLocked)
        {
            UIController.runtime.ShowEarnMedalsPopup();
            AudioControllerWrapper.runtime.PlaySound("UINextPrevShopItemButtonClick");
        }
    }

    public void OnEnergyLabelClick()
    {
        if (!m_panelButtonsLocked)
        {
            EnergyMessage.Show();
            AudioControllerWrapper.runtime.PlaySound("UINextPrevShopItemButtonClick");
        }
    }

    public void OnShowUserProfilePanelButtonClick()
    {
        if (!m_panelButtonsLocked)
        {
            // The button is disabled while the profile panel is open and re-enabled by the
            // back-button callback.
            SetButtonInteractableState(m_showUserProfilePanelButton, false);

            UIController.runtime.ShowUserProfilePanel();
            UIController.runtime.ShowProfileStatsPanelBackButtonWithCallback(() => 
            {
				SetButtonInteractableState(m_showUserProfilePanelButton, true);
                UIController.runtime.HideUserProfilePanel();
            });
        }
    }

    private void SetButtonInteractableState(Button button, bool interactable)
    {
        button.interactable = interactable;

        // Inactive children are included. Every graphic is tinted gray when the button is disabled
        // and set to white when it is enabled, so any other original tint is not restored.
        Graphic[] graphics = button.GetComponentsInChildren<Graphic>(true);
        foreach (var graphic in graphics)
        {
            graphic.color = button.interactable ? Color.white : Color.gray;
        }
    }

}
