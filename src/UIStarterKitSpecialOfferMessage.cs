/*
 * Starter kit offer dialog that shows a countdown each frame and buys the kit through the in-app
 * purchase manager, crediting 40 gold and 40000 silver on success.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIStarterKitSpecialOfferMessage : UIModalMessage
{
	private const int StarterKitGoldenCoinsAmount = 40;
    private const int StarterKitSilverCoinsAmount = 40000;
	private const IAPManager.IAPType StarterKitIAPType = IAPManager.IAPType.StarterKit;

	#region fields

	[SerializeField]
	private Text m_timerText;

	#endregion
	#region private methods

	private void Update()
	{
		var timeSpan = SingletonGameObject<SpecialOfferController>.Instance.StarterKitSpecialOffer.OfferTimeLeft;

		// Zero or negative time left shows the last-chance text instead of a countdown.
		if (timeSpan <= new System.TimeSpan(0))
			m_timerText.text = "LabelStarterKitOfferLastChance".Localize();
		else
			m_timerText.text = "LabelStarterKitOfferTimerText".Localize() + StringUtils.GetTimeIntervalRepresentation(timeSpan);
	}

	#endregion
	#region interface callbacks

	public void OnBuyButtonClick()
	{
		SingletonGameObject<IAPManager>.Instance.BuyIAP(IAPManager.IAPType.StarterKit, (purchaseEventArgs) =>
		{
            // On success the coins are added, the stats display is refreshed and the inventory is
            // saved locally, and for registered profiles also to the cloud; then the offer is
            // marked bought.
            GlobalDataKeeper.runtime.selectedProfile.goldCount += StarterKitGoldenCoinsAmount;
            GlobalDataKeeper.runtime.selectedProfile.silverCount += StarterKitSilverCoinsAmount;
            UIProfileStatsController.runtime.UpdateStats();
            GlobalDataKeeper.runtime.SaveSelectedInventory();
            if (GlobalDataKeeper.runtime.selectedProfile.IsRegistered)
            {
                IWService<UserSessionService, IUserSessionManager>.Instance
                    .Manager.SaveUserProgress(null, (error) => Debug.LogError("Failed to save user progress in cloud. Reason: " + error));
            }

            SingletonGameObject<SpecialOfferController>.Instance.StarterKitSpecialOffer.BuyOffer();
		}, (purchaseFailReason) =>
		{
			UIModalMessage.Show("InAppPurchaseFailed");
		});

		// The sound and close follow the BuyIAP call directly rather than its callbacks, so the
		// dialog closes whatever the purchase outcome.
		AudioControllerWrapper.runtime.PlaySound("UIShopOnBuyButtonClick", false, false);
		OnCloseButtonClick();
	}

	#endregion
}
