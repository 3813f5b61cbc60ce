/*
 * Checks the energy counter, its refill rules and the menu's stats bar against a menu scene that
 * EnergyShopTest builds from four components. Scene adds the components and runs two frames;
 * Restart resets the engine and builds the scene again, and because the data folder set by
 * EngineTest stays the same, what the game saved is read back, which is how the tests check that
 * values survive a restart. Dispose clears the static purchase approval, the GAME_OFFLINE variable
 * and the server state before the base resets the engine, so one test's settings do not reach the
 * next. The helpers find live objects, panels (hidden ones too) and named children for the
 * assertions.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>The menu scene as the energy and shop tests need it; Restart rebuilds it from the saved data.</summary>
public abstract class EnergyShopTest : EngineTest
{
    public override void Dispose()
    {
        // PurchasesApproved is static and tests run one at a time (see EngineTest), so an approval
        // left set would make the next test's purchases succeed.
        StoreStandIn.ApprovePurchases(false);
        Environment.SetEnvironmentVariable("GAME_OFFLINE", null);
        Parse.ParseServer.Reset();
        base.Dispose();
    }

    protected static void Scene()
    {
        Add<GlobalDataKeeper>();
        Add<AudioControllerWrapper>();
        Add<UIController>();
        Add<UIProfileStatsController>();
        Engine.RunFrames(2);
    }

    protected static void Restart()
    {
        // The reset clears the scene but leaves GAME_DATA_PATH alone, so the rebuilt scene loads
        // the same saved data.
        Engine.Reset();
        Scene();
    }

    protected static PlayerProfile Profile
    {
        // Read anew on each use, so after Restart it gives the profile of the new keeper, not the
        // old one.
        get { return GlobalDataKeeper.runtime.selectedProfile; }
    }

    protected static T Live<T>() where T : UnityEngine.Object
    {
        // Gives null when no such object is found; the tests read that as a message that has
        // closed.
        return UnityEngine.Object.FindObjectOfType<T>();
    }

    protected static T Panel<T>() where T : Component
    {
        // Inactive children are included, so a hidden panel is still found and its activeSelf can
        // be checked.
        return UIController.runtime.GetComponentInChildren<T>(true);
    }

    protected static T Child<T>(Component root, string name) where T : Component
    {
        // Inactive children are searched too; First throws if no child has the name, which fails
        // the test.
        return root.GetComponentsInChildren<T>(true).First(c => c.name == name);
    }

    /// <summary>
    /// Instantiated copies carry a "(Clone)" suffix, so this looks for a scene root made from the
    /// named prefab.
    /// </summary>
    protected static bool MessageShown(string name)
    {
        return Engine.SceneRoots.Any(root => root.name == name + "(Clone)");
    }
}

public class EnergyTests : EnergyShopTest
{
    private static void SetStoredRestoreDate(DateTime date)
    {
        SQLSaver.OpenDB(SQLSaver.DBPath_player, false);
        // Writes straight into the player database, in round-trip ("o") format, so the next load
        // sees an older restore time.
        SQLSaver.Execute("UPDATE energy SET lastEnergyRestoreDate = $date", "$date", date.ToString("o"));
        SQLSaver.CloseDB();
    }

    [Fact]
    public void EnergyComesBackOnePointPerDueFrameRefillsForGoldAndSurvivesRestart()
    {
        Scene();
        var energy = EnergyController.Instance;
        Assert.Equal(7, energy.CurrentEnergy);
        energy.SpendEnergy(1);
        energy.SpendEnergy(2);
        Assert.Equal("4/7", UIProfileStatsController.runtime.energyText.text);
        // Between 710 and 720 seconds are expected until the next point, about twelve minutes per
        // point.
        Assert.InRange(energy.TimeLeftToEnergyRestore, 710f, 720f);

        // Thirty minutes at about twelve per point earns two points: the test expects 4 to become
        // 5 at load and 6 after one step, then stay at 6 over three more frames.
        SetStoredRestoreDate(DateTime.UtcNow.AddMinutes(-30));
        Restart();
        Assert.Equal(5, EnergyController.Instance.CurrentEnergy);
        Engine.Step();
        Assert.Equal(6, EnergyController.Instance.CurrentEnergy);
        Engine.RunFrames(3);
        Assert.Equal(6, EnergyController.Instance.CurrentEnergy);

        // The default 10 gold drops to 6, so a full refill costs 4; both values are checked after
        // a restart.
        EnergyController.Instance.FullyRestoreEnergy();
        Restart();
        Assert.Equal(7, EnergyController.Instance.CurrentEnergy);
        Assert.Equal(6, Profile.goldCount);
    }

    [Fact]
    public void FullRestoreNotForMoneyTakesNoGoldButStillNeedsFour()
    {
        Scene();
        EnergyController.Instance.SpendEnergy(3);
        Profile.goldCount = 3;
        // With 3 gold nothing is restored (energy stays 4); with 4 it refills to 7 and the gold
        // stays 4, so the gold is required but not taken.
        EnergyController.Instance.FullyRestoreEnergy(false);
        Assert.Equal(4, EnergyController.Instance.CurrentEnergy);

        Profile.goldCount = 4;
        EnergyController.Instance.FullyRestoreEnergy(false);
        Assert.Equal(7, EnergyController.Instance.CurrentEnergy);
        Assert.Equal(4, Profile.goldCount);
    }

    [Fact]
    public void EnergyMessageOffersGoldAdAndPremium()
    {
        Scene();
        EnergyMessage full = EnergyMessage.Show();
        Assert.Equal("7/7", Child<Text>(full, "m_currentEnergyLabel").text);
        Assert.False(Child<Transform>(full, "m_restoringInTimerDummy").gameObject.activeSelf);
        // At full energy both restore buttons are off and the free one is also tinted grey.
        Assert.False(Child<Button>(full, "m_restoreForGoldButton").interactable || Child<Button>(full, "m_restoreForFreeButton").interactable);
        Assert.Equal(Color.gray, Child<Image>(full, "m_restoreForFreeButton").color);
        full.OnCloseButtonClick();

        EnergyController.Instance.SpendEnergy(2);
        EnergyMessage message = EnergyMessage.Show();
        Engine.Step();
        Assert.Equal("5/7", Child<Text>(message, "m_currentEnergyLabel").text);
        // Two points spent leaves between 710 and 720 seconds, shown as 11:50 to 11:59, hence the
        // "11:5" prefix.
        Assert.StartsWith("11:5", Child<Text>(message, "m_timerLabel").text);
        Assert.True(Child<Button>(message, "m_restoreForFreeButton").interactable);

        message.OnFreeEnergyButtonClick();
        Assert.True(Printed("Ad: rewarded video played"));
        Assert.Equal(6, EnergyController.Instance.CurrentEnergy);

        message.OnFullRefreshButtonClick();
        Engine.Step();
        Assert.Equal(7, EnergyController.Instance.CurrentEnergy);
        Assert.Equal(6, Profile.goldCount);
        Assert.Null(Live<EnergyMessage>());

        EnergyController.Instance.SpendEnergy(1);
        Profile.goldCount = 3;
        // With 3 gold the refill fails: energy stays 6, the message closes and the money shop
        // opens on gold instead.
        EnergyMessage.Show().OnFullRefreshButtonClick();
        Engine.RunFrames(2);
        Assert.Equal(6, EnergyController.Instance.CurrentEnergy);
        Assert.True(Panel<UIMoneyShopPanel>().gameObject.activeSelf);
        Assert.Equal(PriceType.Gold, Panel<UIMoneyShopPanel>().PriceType);
        Assert.Null(Live<EnergyMessage>());

        EnergyMessage.Show().OnPremiumAccountButtonClick();
        Assert.NotNull(Live<UIConfirmBuyPremiumAccountMessage>());
    }

    [Fact]
    public void StatsBarShowsTheProfileAndOpensItsPanels()
    {
        Scene();
        var stats = UIProfileStatsController.runtime;
        Assert.Equal(Profile.playerName, stats.profileNameText.text);
        // Expected start values, in order: silver, gold, medals, lives, energy and the last
        // counter.
        Assert.Equal(new[] { "500", "10", "0", "3", "7/7", "0" }, new[] { stats.silverText, stats.goldText, stats.medalsText, stats.lifeText, stats.energyText, stats.realText }.Select(t => t.text));
        Assert.Equal(Profile.GetRating() / 100f, stats.ratingSlider.value);

        // While locked, none of the four clicks may open a panel or the energy message.
        stats.SetAllPanelButtonsLocked(true);
        stats.OnSilverLabelClick();
        stats.OnMedalsLabelClick();
        stats.OnEnergyLabelClick();
        stats.OnShowUserProfilePanelButtonClick();
        Engine.RunFrames(2);
        Assert.False(Panel<UIMoneyShopPanel>().gameObject.activeSelf || Panel<WinInMultiplayerToEarnMedalsMessage>().gameObject.activeSelf || Panel<UIUserProfilePanel>().gameObject.activeSelf);
        Assert.Null(Live<EnergyMessage>());

        stats.SetAllPanelButtonsLocked(false);
        stats.OnSilverLabelClick();
        Engine.RunFrames(2);
        Assert.Equal(PriceType.Silver, Panel<UIMoneyShopPanel>().PriceType);
        stats.OnGoldLabelClick();
        Assert.Equal(PriceType.Gold, Panel<UIMoneyShopPanel>().PriceType);
        stats.OnMedalsLabelClick();
        Assert.True(Panel<WinInMultiplayerToEarnMedalsMessage>().gameObject.activeSelf);
        stats.OnEnergyLabelClick();
        Assert.NotNull(Live<EnergyMessage>());

        stats.OnShowUserProfilePanelButtonClick();
        Assert.True(Panel<UIUserProfilePanel>().gameObject.activeSelf);
        UIController.runtime.OnProfileStatsPanelBackButtonClick();
        Assert.False(Panel<UIUserProfilePanel>().gameObject.activeSelf);
    }

    [Fact]
    public void StatsBarMoneyLabelsNeedInternetAndInitialiseTheStoreFirst()
    {
        // Offline, the gold label shows the connection message and leaves the store uninitialised.
        Environment.SetEnvironmentVariable("GAME_OFFLINE", "1");
        Scene();
        UIProfileStatsController.runtime.OnGoldLabelClick();
        Assert.True(MessageShown("InternetConnectionRequired"));
        Assert.False(IAPManager.Instance.IsInitialized);

        Environment.SetEnvironmentVariable("GAME_OFFLINE", null);
        UIProfileStatsController.runtime.OnGoldLabelClick();
        Engine.RunFrames(2);
        Assert.True(IAPManager.Instance.IsInitialized);
        Assert.True(Panel<UIMoneyShopPanel>().gameObject.activeSelf);
        // Once online, the store initialises, the shop opens and no window is left open under
        // IWUIManager.
        Assert.Empty(IWUIManager.Instance.GetComponentsInChildren<IWUIWindow>(true));
    }
}
