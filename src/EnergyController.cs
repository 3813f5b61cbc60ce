/*
 * Keeps the player's energy pool, capped at 7, which regains one point every 720 seconds and is
 * stored as EnergyData in the player database. Awake loads it, Update grants points as time
 * passes, SpendEnergy deducts them unless the account is premium, and gold or rewarded-ad restores
 * add them back. Each of these paths saves the data, and the profile stats label is refreshed
 * whenever energy changes.
 */
using System;
using Extensions;
using UnityEngine;

public class EnergyController : SingletonGameObject<EnergyController>
{
    public const float EnergyRestorePeriod = 720;
    public const int MaxEnergy = 7;
    public const int FullRestoreCost = 4;

    private EnergyData EnergyData { get; set; }

    public int CurrentEnergy
    {
        // Reads as 0 and ignores writes while no data is loaded. Writes also refresh the energy
        // label.
        get { return EnergyData != null ? EnergyData.CurrentEnergy : 0; }
        private set
        {
            if (EnergyData != null)
            {
                EnergyData.CurrentEnergy = value;
                UpdateEnergyLabel();
            }
        }
    }

    public float TimeLeftToEnergyRestore
    {
        get
        {
            if (CurrentEnergy == MaxEnergy)
            {
                return 0;
            }

            // Seconds until the next point: last restore time plus 720, minus now, clamped at 0.
            // For example, a restore 600 s ago gives 120. Returns 0 at full energy, and the whole
            // period when no data is loaded.
            return EnergyData != null ? Mathf.Clamp((float)(EnergyData.LastEnergyRestoreDate.AddSeconds(EnergyRestorePeriod) - DateTime.UtcNow).TotalSeconds, 0f, float.MaxValue) : EnergyRestorePeriod;
        }
    }

    public float TimeLeftToEnergyRestoreForAd
    {
        get
        {
            if (CurrentEnergy == MaxEnergy)
            {
                return 0;
            }

            // Same calculation, measured from the last ad restore date instead.
            return EnergyData != null ? Mathf.Clamp((float)(EnergyData.LastEnergyRestoreForAdsDate.AddSeconds(EnergyRestorePeriod) - DateTime.UtcNow).TotalSeconds, 0f, float.MaxValue) : EnergyRestorePeriod;
        }
    }

    private void Awake()
    {
        LoadEnergyData();
        UpdateEnergyLabel();
    }

    private void Update()
    {
        // Grants at most one point per frame and advances the date by exactly one period rather
        // than to now. After 1800 s away with 5 energy, one frame adds a point and moves the date
        // 720 s forward; that date is still past, so the next frame adds the point that reaches 7.
        DateTime nextEnergyRestoreDate = EnergyData.LastEnergyRestoreDate.AddSeconds(EnergyRestorePeriod);

        if (EnergyData.CurrentEnergy < MaxEnergy && nextEnergyRestoreDate < DateTime.UtcNow)
        {
            CurrentEnergy += 1;
            EnergyData.LastEnergyRestoreDate = nextEnergyRestoreDate;
            UpdateEnergyLabel();
            SaveEnergyData();
        }
    }

    public void SpendEnergy(int count)
    {
        if (SingletonGameObject<PremiumAccountController>.Instance.IsPremiumAccount)
            return;

        // Spending from full restarts the clock, so the next point comes 720 s after this spend
        // rather than from an old date.
        if (CurrentEnergy == MaxEnergy)
        {
            EnergyData.LastEnergyRestoreDate = DateTime.UtcNow;
        }

        CurrentEnergy -= count;
        SaveEnergyData();
    }

    public void FullyRestoreEnergy(bool forMoney = true)
    {
        // Needs at least 4 gold even when forMoney is false; only forMoney actually deducts it.
        if (CurrentEnergy < MaxEnergy && GlobalDataKeeper.runtime.selectedProfile.goldCount >= FullRestoreCost)
        {
            if (forMoney)
            {
                GlobalDataKeeper.runtime.selectedProfile.goldCount -= FullRestoreCost;
            }

            CurrentEnergy = MaxEnergy;
            // Restarts the restore clock from now, since energy is full again.
            EnergyData.LastEnergyRestoreDate = DateTime.UtcNow;
            if (UIProfileStatsController.runtime != null)
                UIProfileStatsController.runtime.UpdateStats();
            GlobalDataKeeper.runtime.SaveSelectedInventory();
            SaveEnergyData();
        }
    }

    public void RestoreEnergyForAd()
    {
        EnergyData.LastEnergyRestoreForAdsDate = DateTime.UtcNow;
        // Adds one point, capped at 7, and records the ad time that TimeLeftToEnergyRestoreForAd
        // measures from.
        CurrentEnergy = Math.Min(CurrentEnergy + 1, MaxEnergy);
        SaveEnergyData();
    }

    public void SaveEnergyData()
    {
        // Each save and load opens the player database and closes it again around a single call.
        SQLSaver.OpenDB(SQLSaver.DBPath_player, false);
        SQLSaver_Knights.SaveEnergyData(EnergyData);
        SQLSaver.CloseDB();
    }

    private void LoadEnergyData()
    {
        SQLSaver.OpenDB(SQLSaver.DBPath_player, false);
        EnergyData = SQLSaver_Knights.LoadEnergyData();
        SQLSaver.CloseDB();
    }

    private void UpdateEnergyLabel()
    {
        if (UIProfileStatsController.runtime != null)
            UIProfileStatsController.runtime.SetEnergy(CurrentEnergy);
    }
}
