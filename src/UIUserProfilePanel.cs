/*
 * Profile panel showing the player's name, avatar, arena statistics, premium status and Facebook
 * login state, all refreshed by Show from persistent storage and the singleton controllers.
 * Dialogs it opens for name changes and premium purchases report back through events, whose
 * handlers the panel removes once they fire. Facebook login chains log-in, name, ID and
 * cloud-restore calls behind a loading window, and when restore fails it keeps the local profile
 * under a suffixed name.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class UIUserProfilePanel : UIPanelBase
{
	[SerializeField]
	private FacebookAvatarImage m_playerAvatar;

	[SerializeField]
	private Text m_playerNameLabel;

	[SerializeField]
	private Text m_statisticsLabel;

	[SerializeField]
	private GameObject m_premiumAccountNotBoughtDummy;

	[SerializeField]
	private GameObject m_premiumAccountBoughtDummy;

	[SerializeField]
	private GameObject m_loginToFacebookDummy;

	[SerializeField]
	private GameObject m_logoutFromFacebookDummy;

	#region public methods

	protected override void OnEnable()
	{
		// Raises the parent canvas by 2 while the panel is enabled so it draws above other
		// canvases; OnDisable subtracts the same 2, so the pair must stay balanced.
		var canvas = GetComponentInParent<Canvas>();
		if (canvas != null)
		{
			canvas.sortingOrder += 2;
		}
	}

	protected override void OnDisable()
	{
		var canvas = GetComponentInParent<Canvas>();
		if (canvas != null)
		{
			canvas.sortingOrder -= 2;
		}
	}

	public override void Show()
	{
		base.Show();
		UpdateInterfaceElements();
		UpdatePlayerAvatar();
		FillStatisticsLabel();
	}

	#endregion
	#region private methods

	private void UpdateInterfaceElements()
	{
		bool isLoginedToFacebook;
		// True only when the key is stored and its value is true, so a missing key counts as
		// logged out.
		isLoginedToFacebook = SingletonGameObject<PersistentDataManager>.Instance.TryGetValue("localPlayer_LoginedToFacebook", out isLoginedToFacebook) && isLoginedToFacebook;

		// The login and logout elements, like the two premium elements below, are always in
		// opposite states.
		m_loginToFacebookDummy.SetActive(!isLoginedToFacebook);
		m_logoutFromFacebookDummy.SetActive(isLoginedToFacebook);

		m_playerNameLabel.text = GlobalDataKeeper.runtime.selectedProfile.playerName;
		m_premiumAccountNotBoughtDummy.SetActive(!SingletonGameObject<PremiumAccountController>.Instance.IsPremiumAccount);
		m_premiumAccountBoughtDummy.SetActive(SingletonGameObject<PremiumAccountController>.Instance.IsPremiumAccount);
	}

	private void FillStatisticsLabel()
	{
		int fightsNumber = StatisticsController.Instance.StatisticsData.ArenaFightsCount;
		int winsNumber = StatisticsController.Instance.StatisticsData.ArenaWinsCount;

		m_statisticsLabel.text = string.Format(
			"LabelProfileStatistic".Localize(),
			fightsNumber,
			fightsNumber != 0 ? Mathf.RoundToInt((float)winsNumber / fightsNumber * 100f) : 0);
	}

	private void UpdatePlayerAvatar()
	{
		bool isLoginedToFacebook = false;
		// The URL stays empty unless the player is logged in and a non-empty Facebook ID is
		// stored, and the avatar is requested at 320 by 320.
		string playerAvatarUrl = string.Empty;
		if (SingletonGameObject<PersistentDataManager>.Instance.TryGetValue("localPlayer_LoginedToFacebook", out isLoginedToFacebook) && isLoginedToFacebook)
		{
			string playerFacebookId = null;
			SingletonGameObject<PersistentDataManager>.Instance.TryGetValue("localPlayer_FacebookID", out playerFacebookId);
			playerAvatarUrl = !string.IsNullOrEmpty(playerFacebookId) ? FacebookManager.GetAvatarURLByFacebookId(playerFacebookId, 320, 320) : string.Empty;
		}

		m_playerAvatar.SetFacebookAvatarURL(playerAvatarUrl, SingletonGameObject<PremiumAccountController>.Instance.IsPremiumAccount);
		m_playerAvatar.ShowAvatar();
	}

	private void OnPlayerNameSuccessfullyChanged(ChangeNamePanel changeNamePanel)
	{
		// Unsubscribes itself, since a new subscription is added each time the change-name panel
		// is opened.
		changeNamePanel.EventNameSuccefullyChanged -= OnPlayerNameSuccessfullyChanged;
		UpdateInterfaceElements();
	}

	private void OnPremiumAccountPurchasedSuccessfully(UIConfirmBuyPremiumAccountMessage confirmationMessage)
	{
		// Whichever of the three outcome events fires first removes all three handlers, because
		// each buy click subscribes them afresh to a new dialog.
		confirmationMessage.EventPremiumAccountPurchasedSuccessfully -= OnPremiumAccountPurchasedSuccessfully;
		confirmationMessage.EventPremiumAccountPurchaseFailed -= OnPremiumAccountPurchaseFailed;
		confirmationMessage.EventPremiumAccountPurchaseCancelled -= OnPremiumAccountPurchaseCancelled;

		UpdateInterfaceElements();

		m_playerAvatar.SetPremiumAccountStatus(SingletonGameObject<PremiumAccountController>.Instance.IsPremiumAccount);

		// The inventory is saved locally, and for registered profiles also to the cloud, where a
		// failure is only logged.
		GlobalDataKeeper.runtime.SaveSelectedInventory();
		if (GlobalDataKeeper.runtime.selectedProfile.IsRegistered)
		{
			IWService<UserSessionService, IUserSessionManager>.Instance
				.Manager.SaveUserProgress(null, (error) => Debug.LogError("Failed to save user progress in cloud. Reason: " + error));
		}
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

	#endregion
	#region interface callbacks

	public void OnChangeNameButtonClick()
	{
		DateTime lastChangeNameDate;
		if (SingletonGameObject<PersistentDataManager>.Instance.TryGetValue("changeName_lastChangeNameDate", out lastChangeNameDate))
		{
			// One name change per calendar day: a stored date equal to today's local date shows a
			// notice and stops, and with no stored date the panel opens.
			if (lastChangeNameDate.Date.Equals(DateTime.Now.Date))
			{
				UIModalMessage.Show("ChangeNameIsNotAvailable");
				return;
			}
		}

		var changeNamePanel = ChangeNamePanel.ShowPanel();
		changeNamePanel.EventNameSuccefullyChanged += OnPlayerNameSuccessfullyChanged;
	}

	public void OnBuyPremiumAccountButtonClick()
	{
		UIConfirmBuyPremiumAccountMessage confirmationMessage = (UIConfirmBuyPremiumAccountMessage)UIModalMessage.Show("ConfirmBuyPremiumAccountMessage");
		confirmationMessage.EventPremiumAccountPurchasedSuccessfully += OnPremiumAccountPurchasedSuccessfully;
		confirmationMessage.EventPremiumAccountPurchaseFailed += OnPremiumAccountPurchaseFailed;
		confirmationMessage.EventPremiumAccountPurchaseCancelled += OnPremiumAccountPurchaseCancelled;
	}

	public void OnLoginToFacebookButtonClick()
	{
		// The loading window opened here is closed by whichever branch of the chain below ends it.
		IWUIManager.Instance.ShowWindow("LoadingWindow");
		SingletonGameObject<FacebookManager>.Instance.LogIn(() =>
		{
			SingletonGameObject<FacebookManager>.Instance.GetUserName((string playerName) =>
			{
				SingletonGameObject<FacebookManager>.Instance.GetUserId((string playerId) =>
				{
					// The login flag and ID are stored before the cloud restore, so they persist
					// even if the restore fails.
					SingletonGameObject<PersistentDataManager>.Instance.SetValue("localPlayer_LoginedToFacebook", true);
					SingletonGameObject<PersistentDataManager>.Instance.SetValue("localPlayer_FacebookID", playerId);

					IWService<UserSessionService, IUserSessionManager>.Instance.Manager.RestoreUserProgressByFacebookId(() =>
					{
						// On restore success the profile data and then the character are reloaded,
						// and premium status is refreshed only after the character reload
						// finishes; the loading window closes whether or not that refresh
						// succeeds.
						GlobalDataKeeper.runtime.LoadProfileData();

						GlobalDataKeeper.runtime.ReloadProfileCharacter(() =>
						{
							SingletonGameObject<PremiumAccountController>.Instance.RefreshPremiumAccountStatus(isPremium =>
							{
								if (UIProfileStatsController.runtime != null)
								{
									UIProfileStatsController.runtime.UpdateStats();
								}

								IWUIManager.Instance.CloseWindow("LoadingWindow");
							}, error =>
							{
								IWUIManager.Instance.CloseWindow("LoadingWindow");
							});
						});

						// These run right after ReloadProfileCharacter is called, not inside its
						// callback.
						UpdatePlayerAvatar();
						UpdateInterfaceElements();
					}, error =>
					{
						var isPremiumAccount = SingletonGameObject<PremiumAccountController>.Instance.IsPremiumAccount;

						// When restoring fails, the local profile is kept but renamed to the
						// Facebook name with a generated suffix.
						var uniquePlayerName = GlobalDataKeeper.GetUsernameWithGeneratedSuffix(playerName);

						GlobalDataKeeper.runtime.selectedProfile.playerName = uniquePlayerName;

						// If the local flag says premium but the refreshed status says otherwise,
						// premium is registered again with a reason string, and null is passed for
						// both error callbacks.
						if (isPremiumAccount)
						{
							SingletonGameObject<PremiumAccountController>.Instance.RefreshPremiumAccountStatus(isPremium =>
							{
								if (!isPremium)
								{
									SingletonGameObject<PremiumAccountController>.Instance.PurchasePremiumAccount("Restoring premium after facebook login", () =>
									{
										if (UIProfileStatsController.runtime != null)
										{
											UIProfileStatsController.runtime.UpdateStats();
										}
									}, null);
								}
							}, null);
						}

						// save changes
						SQLSaver.OpenDB(SQLSaver.DBPath_player, false);
						// Players are saved between OpenDB and CloseDB on the player database, and
						// after that come the inventory and, for registered profiles, the cloud
						// progress.
						GlobalDataKeeper.runtime.SavePlayers();
						SQLSaver.CloseDB();

						GlobalDataKeeper.runtime.SaveSelectedInventory();
						if (GlobalDataKeeper.runtime.selectedProfile.IsRegistered)
						{
							IWService<UserSessionService, IUserSessionManager>.Instance
								.Manager.SaveUserProgress(null, (saveProgressError) => Debug.LogError("Failed to save user progress in cloud. Reason: " + saveProgressError));
						}

						UpdatePlayerAvatar();
						UpdateInterfaceElements();

						IWUIManager.Instance.CloseWindow("LoadingWindow");
					}, true);
				}, (getFacebookIdError) =>
				{
					// Each failing step logs, shows the same login-failed message and closes the
					// loading window.
					Debug.LogError("Facebook debug: OnGetFacebookIdError, error = " + getFacebookIdError);
					UIModalMessage.Show("FacebookLoginFailed");
					IWUIManager.Instance.CloseWindow("LoadingWindow");
				});
			}, (getUsernameError) =>
			{
				Debug.LogError("Facebook debug: OnGetNameFailed");
				UIModalMessage.Show("FacebookLoginFailed");
				IWUIManager.Instance.CloseWindow("LoadingWindow");
			});
		}, (error) =>
		{
			Debug.LogError("Facebook debug: OnLoginFailed");
			UIModalMessage.Show("FacebookLoginFailed");
			IWUIManager.Instance.CloseWindow("LoadingWindow");
		}, () =>
		{
			// The fourth LogIn callback only closes the loading window, with no message.
			IWUIManager.Instance.CloseWindow("LoadingWindow");
		});
	}

	public void OnLogoutFromFacebookButtonClick()
	{
		// Logout clears the stored flag and ID, so the refreshed avatar gets an empty URL.
		SingletonGameObject<FacebookManager>.Instance.LogOut();
		SingletonGameObject<PersistentDataManager>.Instance.SetValue("localPlayer_LoginedToFacebook", false);
		SingletonGameObject<PersistentDataManager>.Instance.SetValue("localPlayer_FacebookID", string.Empty);

		UpdateInterfaceElements();
		UpdatePlayerAvatar();
	}
	#endregion
}
