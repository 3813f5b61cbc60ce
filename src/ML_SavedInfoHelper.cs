using System;
using UnityEngine;

/// <summary>
/// Keeps the information saved about the level being fought.
/// </summary>
public class ML_SavedInfoHelper : MonoBehaviour
{
    public static ML_SavedInfoHelper runtime;

    public SavedLevelInfo level;

    private void Awake()
    {
        runtime = this;
    }
}

[Serializable]
public class SavedLevelInfo
{
    public string fightPointName;

    public string GetFightPointName()
    {
        return fightPointName;
    }
}
