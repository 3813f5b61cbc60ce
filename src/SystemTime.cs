using System;
using UnityEngine;

/// <summary>
/// Ticks are 100 ns, so ×0.0000001 gives seconds; launch time is fixed at type initialisation,
/// before first use.
/// </summary>
public static class SystemTime
{
    /// <summary>
    /// The time at the beginning of this session (specified in seconds).
    /// </summary>
    private static double _timeAtLaunch = SystemTime.time;

    /// <summary>
    /// Gets the time (specified in seconds) since Jan 1, 0001.
    /// </summary>
    /// <value>The time.</value>
    public static double time { get { return DateTime.Now.Ticks * 0.0000001; } }

    /// <summary>
    /// Gets the time (specified in seconds) since the beginning of this session.
    /// </summary>
    /// <value>The time since launch.</value>
    public static double timeSinceLaunch { get { return SystemTime.time - _timeAtLaunch; } }
}
