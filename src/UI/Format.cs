/*
 * Turns raw numbers into display strings for money, losses, durations, relative times and
 * percentages.
 */
using System.Globalization;
using UnityEngine;

namespace BlackBoxReborn.UI;

/// <summary>Money, time and percent formatting aligned with the vanilla UI.</summary>
internal static class Format
{
    public static string Money(float value)
    {
        var rounded = Mathf.RoundToInt(value);
        try
        {
            return SemiFunc.DollarGetString(rounded);
        }
        catch (System.Exception)
        {
            // Fallback when the game's formatter fails: grouped digits in invariant culture, so
            // 12345.6 becomes 12,346.
            return rounded.ToString("#,0", CultureInfo.InvariantCulture);
        }
    }

    public static string Dollars(float value) => "$" + Money(value);

    /// <summary>
    /// Written as a negated comparison so NaN and anything below 0.5 show $0; 2.6 gives -$3.
    /// </summary>
    public static string Loss(float value) => !(value >= 0.5f) ? "$0" : "-$" + Money(value);

    public static string Duration(float seconds)
    {
        if (seconds < 0f)
            seconds = 0f;

        var total = Mathf.FloorToInt(seconds);
        var h = total / 3600;
        var m = (total / 60) % 60;
        var s = total % 60;
        // Example: 3725.9 floors to 3725, giving 1:02:05; 75 gives 01:15.
        return h > 0 ? $"{h}:{m:00}:{s:00}" : $"{m:00}:{s:00}";
    }

    public static string Ago(float seconds)
    {
        var value = Mathf.Max(0, Mathf.FloorToInt(seconds));
        if (Loc.Spanish)
            return value >= 60 ? $"hace {value / 60} min" : $"hace {value} s";

        // Whole minutes are floored, so 125 reads 2m ago.
        return value >= 60 ? $"{value / 60}m ago" : $"{value}s ago";
    }

    public static string Percent(float value) => Mathf.RoundToInt(value).ToString(CultureInfo.InvariantCulture);
}
