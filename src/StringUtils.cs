using System;
using System.Globalization;

/// <summary>
/// Texts for prices and time intervals.
/// </summary>
public static class StringUtils
{
    /// <summary>
    /// Short price text: 950, 1.5K, 2M.
    /// </summary>
    public static string GetConvertedPriceString(this int value)
    {
        if (Math.Abs(value) >= 1000000)
        {
            return (value / 1000000f).ToString("0.#", CultureInfo.InvariantCulture) + "M";
        }
        if (Math.Abs(value) >= 1000)
        {
            return (value / 1000f).ToString("0.#", CultureInfo.InvariantCulture) + "K";
        }
        return value.ToString(CultureInfo.InvariantCulture);
    }

    public static string GetTimeIntervalRepresentation(float seconds)
    {
        return GetTimeIntervalRepresentation(TimeSpan.FromSeconds(Math.Max(0f, seconds)));
    }

    /// <summary>
    /// "mm:ss", or "h:mm:ss" from one hour on.
    /// </summary>
    public static string GetTimeIntervalRepresentation(TimeSpan interval)
    {
        if (interval.TotalHours >= 1)
        {
            return string.Format("{0}:{1:00}:{2:00}", (int)interval.TotalHours, interval.Minutes, interval.Seconds);
        }
        return string.Format("{0:00}:{1:00}", interval.Minutes, interval.Seconds);
    }
}
