/*
 * Confirmation dialog that buys the premium account through the in-app purchase manager, then
 * registers it with the premium controller and grants bonuses. Listeners learn the outcome through
 * three instance events: success and registration failure come from the purchase callbacks, and
 * cancellation comes from the close button. A failed store purchase raises none of them and leaves
 * the dialog open.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System;

public class UIConfirmBuyPremiumAccountMessage : UIModalMessage
{
	#region events

	public Action<UIConfirmBuyPremiumAccountMessage> EventPremiumAccountPurchasedSuccessfully;
	public Action<UIConfirmBuyPremiumAccountMessage> EventPremiumAccountPurchaseFailed;
	public Action<UIConfirmBuyPremiumAccountMessage> EventPremiumAccountPurchaseCancelled;

	#endregion
	#region interface callbacks

	public void OnConfirmButtonClick()
	{
        // Does nothing if the account is already premium.
        if (!SingletonGameObject<PremiumAccountController>.Instance.IsPremiumAccount)
        {
            IWUIManager.Instance.ShowWindow("LoadingWindow");
            SingletonGameObject<IAPManager>.Instance.BuyIAP(IAPManager.IAPType.PremiumAccount, (purchaseEventArgs) =>
            {
                // Runs only after the store purchase succeeds, and the loading window stays up
                // until this registration call reports back.
                SingletonGameObject<PremiumAccountController>.Instance.PurchasePremiumAccount(string.Empty, () =>
                {
                    IWUIManager.Instance.CloseWindow("LoadingWindow");

                    SingletonGameObject<EnergyController>.Instance.FullyRestoreEnergy(false);

                    GlobalDataKeeper.runtime.selectedProfile.goldCount += 50;
                    if (UIProfileStatsController.runtime != null)
                    {
                        UIProfileStatsController.runtime.UpdateStats();
                    }

                    UIModalMessage.Show("PremiumAccountPurchasedSuccessfully");
                    EventPremiumAccountPurchasedSuccessfully.SafeInvoke(this);
                    // Calls the base close directly, so the cancelled event is not also raised
                    // after success.
                    base.OnCloseButtonClick();
                }, (purchasePremiumError) =>
                {
                    IWUIManager.Instance.CloseWindow("LoadingWindow");

                    UIModalMessage.Show("PurchasePremiumAccountFailed");
                    EventPremiumAccountPurchaseFailed.SafeInvoke(this);
                    base.OnCloseButtonClick();
                });
            }, (purchaseFailReason) =>
            {
                IWUIManager.Instance.CloseWindow("LoadingWindow");

                UIModalMessage.Show("InAppPurchaseFailed");
            });
        }
	}

	public override void OnCloseButtonClick()
	{
		EventPremiumAccountPurchaseCancelled.SafeInvoke(this);
		base.OnCloseButtonClick();
	}

	#endregion
}
