/*
 * Checks the money shop, the premium account, the starter-kit offer and the options screen against
 * the profile, saved data and shown messages. Each test builds the scene with Scene and drives the
 * panels through their click handlers. Restart shows what was saved. Purchases fail unless
 * StoreStandIn.ApprovePurchases(true) is on during the click.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class ShopTests : EnergyShopTest
{
    private static string[] Labels(Component panel, string name)
    {
        // Matching texts come back in hierarchy order, inactive ones included, so their indexes
        // line up with the packs.
        return panel.GetComponentsInChildren<Text>(true).Where(t => t.name == name).Select(t => t.text).ToArray();
    }

    private static void SignIn()
    {
        IWService<DataStorageService, IDataStorageManager>.Instance.Manager.SignInOrSignUp("tester", "secret", (id, error) => { });
        // Five frames give the sign-in call time to finish; its callback is ignored.
        Engine.RunFrames(5);
    }

    [Fact]
    public void MoneyShopListsThePacksAndAnUnpaidPurchaseAddsNothing()
    {
        Scene();
        UIController.runtime.ShowMoneyShopPanel((int)PriceType.Silver);
        Engine.RunFrames(2);
        UIMoneyShopPanel shop = Panel<UIMoneyShopPanel>();
        Assert.True(shop.gameObject.activeSelf);
        Assert.Equal(new[] { "1K", "2K", "5.5K", "12K", "26K", "75K" }, Labels(shop, "AmountLabel"));
        // The first two initial-amount labels are skipped. Each later pack adds a bonus: 5.5K is
        // 5K plus the third pack's 10%, and 12K, 26K and 75K are 10K, 20K and 50K plus 20%, 30%
        // and 50%.
        Assert.Equal(new[] { "5K", "10K", "20K", "50K" }, Labels(shop, "InitialAmountLabel").Skip(2));
        Assert.Equal("+10% free", Labels(shop, "FreePercentLabel")[2]);
        Assert.False(Child<Transform>(shop, "FreePercentDummy").gameObject.activeSelf);
        Assert.Equal(new[] { "$0.99", "$1.99", "$4.99", "$9.99", "$19.99", "$49.99" }, Labels(shop, "PriceLabel"));

        shop.OnBuyButtonClick(2);
        Engine.Step();
        Assert.True(MessageShown("InAppPurchaseFailed"));
        // A failed purchase leaves no UI window open and silver stays at 500.
        Assert.Empty(IWUIManager.Instance.GetComponentsInChildren<IWUIWindow>(true));
        Assert.Equal(500, Profile.silverCount);

        shop.OnGetFreeMoneyButtonClick();
        // Free money adds 100 silver, taking 500 to 600, and the stats label shows it at once.
        Assert.Equal(600, Profile.silverCount);
        Assert.Equal("600", UIProfileStatsController.runtime.silverText.text);

        UIController.runtime.ShowMoneyShopPanel((int)PriceType.Gold);
        Assert.Equal(new[] { "10", "20", "55", "120", "260", "750" }, Labels(shop, "AmountLabel"));
        // Only silver and gold open a money shop; asking for the real-money price type throws.
        Assert.Throws<Exception>(() => UIController.runtime.ShowMoneyShopPanel((int)PriceType.Real));

        shop.OnCloseButtonClick();
        Assert.False(shop.gameObject.activeSelf);
    }

    [Fact]
    public void ApprovedMoneyPurchaseAddsTheCoinsAndSavesThem()
    {
        Scene();
        UIController.runtime.ShowMoneyShopPanel((int)PriceType.Gold);
        StoreStandIn.ApprovePurchases(true);
        Panel<UIMoneyShopPanel>().OnBuyButtonClick(5);
        StoreStandIn.ApprovePurchases(false);
        // Gold pack index 5 adds 750 to the starting 10, giving 760. The amount is still there
        // after Restart reloads the saved profile.
        Assert.Equal("760", UIProfileStatsController.runtime.goldText.text);
        Assert.False(MessageShown("InAppPurchaseFailed"));

        Restart();
        Assert.Equal(760, Profile.goldCount);
    }

    [Fact]
    public void OfflineTheStoreWaitsAndRestoringPurchasesFails()
    {
        // The offline variable is set before Scene, so the store never initializes and restoring
        // purchases reports failure.
        Environment.SetEnvironmentVariable("GAME_OFFLINE", "1");
        Scene();
        Add<UIOptionsController>().OnRestorePurchasesButtonClick();
        Assert.False(IAPManager.Instance.IsInitialized);
        Assert.True(MessageShown("RestoringPurchasesFailedMessage"));
    }

    [Fact]
    public void PremiumAccountIsBoughtOnlyWhenPaid()
    {
        Scene();
        SignIn();
        // Energy is spent before buying, so the 7 asserted afterwards reflects what the purchase
        // does to it.
        EnergyController.Instance.SpendEnergy(2);
        var unpaid = (UIConfirmBuyPremiumAccountMessage)UIModalMessage.Show("ConfirmBuyPremiumAccountMessage");
        unpaid.OnConfirmButtonClick();
        Engine.RunFrames(5);
        Assert.True(MessageShown("InAppPurchaseFailed"));
        Assert.False(PremiumAccountController.Instance.IsPremiumAccount);
        Assert.Equal(10, Profile.goldCount);

        bool raised = false;
        var confirmation = (UIConfirmBuyPremiumAccountMessage)UIModalMessage.Show("ConfirmBuyPremiumAccountMessage");
        confirmation.EventPremiumAccountPurchasedSuccessfully += m => raised = true;
        StoreStandIn.ApprovePurchases(true);
        confirmation.OnConfirmButtonClick();
        StoreStandIn.ApprovePurchases(false);
        Engine.RunFrames(5);
        Assert.True(raised);
        Assert.True(PremiumAccountController.Instance.IsPremiumAccount);
        Assert.True(MessageShown("PremiumAccountPurchasedSuccessfully"));
        Assert.Equal(7, EnergyController.Instance.CurrentEnergy);
        Assert.Equal(60, Profile.goldCount);

        // With premium, spending energy leaves it at 7, and both energy readouts show it as
        // unlimited.
        EnergyController.Instance.SpendEnergy(3);
        Assert.Equal(7, EnergyController.Instance.CurrentEnergy);
        Assert.Equal("Unlimited", Child<Text>(EnergyMessage.Show(), "m_currentEnergyLabel").text);
        Assert.Equal("∞", UIProfileStatsController.runtime.energyText.text);

        StoreStandIn.ApprovePurchases(true);
        ((UIConfirmBuyPremiumAccountMessage)UIModalMessage.Show("ConfirmBuyPremiumAccountMessage")).OnConfirmButtonClick();
        Engine.RunFrames(5);
        // Buying premium a second time adds no more gold.
        Assert.Equal(60, Profile.goldCount);
    }

    [Fact]
    public void StarterKitCountsDownAndGivesItsCoinsWhenPaid()
    {
        // Backdating the offer start by 47 hours leaves an hour of a 48-hour window. The timer
        // therefore reads 59:5x once a few seconds have passed.
        SingletonGameObject<PersistentDataManager>.Instance.SetValue("specialOffer_StarterKitStartDate", DateTime.UtcNow.AddHours(-47));
        Scene();
        var offer = Add<UIStarterKitSpecialOfferMessage>();
        Engine.RunFrames(2);
        Assert.StartsWith("Offer ends in: 59:5", Child<Text>(offer, "m_timerText").text);

        offer.OnBuyButtonClick();
        Assert.True(MessageShown("InAppPurchaseFailed"));
        Assert.Equal(10, Profile.goldCount);

        StoreStandIn.ApprovePurchases(true);
        offer.OnBuyButtonClick();
        StoreStandIn.ApprovePurchases(false);
        Restart();
        // The paid kit raises gold from 10 to 50. After Restart the offer has no time left and
        // shows its last-chance text.
        Assert.Equal(50, Profile.goldCount);
        Assert.Equal(40500, Profile.silverCount);
        offer = Add<UIStarterKitSpecialOfferMessage>();
        Engine.RunFrames(2);
        Assert.Equal(TimeSpan.Zero, SpecialOfferController.Instance.StarterKitSpecialOffer.OfferTimeLeft);
        Assert.Equal("Last chance!", Child<Text>(offer, "m_timerText").text);
    }

    [Fact]
    public void OptionsApplyAndSaveTheConfigAndOpenTheirPanels()
    {
        Scene();
        var options = Add<UIOptionsController>();
        // Both toggles start on; switching them off is written to the config and survives Restart.
        Assert.True(options.musicToggle.isOn && options.sfxToggle.isOn);
        options.sfxToggle.isOn = false;
        options.OnSfxToggle();
        options.musicToggle.isOn = false;
        options.OnMusicToggle();
        Assert.False(GlobalDataKeeper.runtime.curConfig.isSoundVolume || GlobalDataKeeper.runtime.curConfig.isMusicVolume);
        Assert.True(Printed("Sound off") && Printed("Music off"));
        options.OnBackBtn();

        Restart();
        options = Add<UIOptionsController>();
        Assert.False(options.musicToggle.isOn || options.sfxToggle.isOn);

        options.OnShowLanguagesListButtonClick();
        UIPanelBase languages = Child<UIPanelBase>(options, "m_languagesPanel");
        Assert.True(languages.gameObject.activeSelf);
        // The profile-stats back button closes the languages panel, leaving two triggers on the
        // options animator.
        UIController.runtime.OnProfileStatsPanelBackButtonClick();
        Assert.False(languages.gameObject.activeSelf);
        Assert.Equal(2, options.GetComponent<Animator>().triggers.Count);

        // Online, restoring purchases completes instead of failing.
        options.OnRestorePurchasesButtonClick();
        Assert.True(MessageShown("RestorationCompletedMessage"));
        options.OnShowCreditsButtonClick();
        Assert.True(Child<Transform>(UIController.runtime, "m_creditsPanel").gameObject.activeSelf);
    }
}
