/*
 * Serializable record of current energy and the last restore times. Init sets a fresh state with
 * full energy, the restore clock at now, and DateTime.MinValue as the last ad restore.
 */
using System;

[Serializable]
public sealed class EnergyData
{
    public int CurrentEnergy { get; set; }
    public DateTime LastEnergyRestoreDate { get; set; }
    public DateTime LastEnergyRestoreForAdsDate { get; set; }

    public void Init()
    {
        CurrentEnergy = EnergyController.MaxEnergy;
        LastEnergyRestoreDate = DateTime.UtcNow;
        LastEnergyRestoreForAdsDate = DateTime.MinValue;
    }
}
