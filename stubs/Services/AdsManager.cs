// Stands in for the ad network behind the game's AdsManager: no ad is fetched or shown. Every ad is
// ready, plays out at once (it prints that it played) and its reward or viewed callback runs.
using System;
using UnityEngine;

public class AdsManager : SingletonGameObject<AdsManager>
{
    public enum AdType
    {
        SkippableVideo,
        Interstitial
    }

    // What a rewarded video in the money shop credits.
    private const int SilverForMoneyReward = 100;
    private const int GoldForMoneyReward = 1;

    public void ShowRewardedVideo(Action rewardCallback, Action notReadyCallback = null, bool needCaching = true)
    {
        Debug.Log("Ad: rewarded video played");
        rewardCallback.SafeInvoke();
    }

    public void ShowInterstitial(Action viewedCallback, Action notReadyCallback, bool needCaching)
    {
        Debug.Log("Ad: interstitial played");
        viewedCallback.SafeInvoke();
    }

    public bool AreAdsReadyToBeShown(AdType type)
    {
        return true;
    }

    public void TryShowRewardedVideoForMoneyReward(PriceType priceType)
    {
        ShowRewardedVideo(() =>
        {
            if (priceType == PriceType.Silver)
                GlobalDataKeeper.runtime.selectedProfile.silverCount += SilverForMoneyReward;
            else if (priceType == PriceType.Gold)
                GlobalDataKeeper.runtime.selectedProfile.goldCount += GoldForMoneyReward;

            if (UIProfileStatsController.runtime != null)
                UIProfileStatsController.runtime.UpdateStats();
            GlobalDataKeeper.runtime.SaveSelectedInventory();
        });
    }
}
