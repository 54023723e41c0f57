/*
 * Checks Loc.T's choice of language and Format's money, duration and relative-time strings. The
 * static constructor binds Settings once, and Use sets the language setting and the game's
 * selected locale. Both are static state, which works because xUnit runs the tests of one class
 * one after another.
 */
using System.IO;
using BepInEx.Configuration;
using BlackBoxReborn.UI;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Xunit;

namespace BlackBoxReborn.Tests;

/// <summary>Loc and Format with the settings bound as the plugin binds them.</summary>
public class LocFormatTests
{
    static LocFormatTests() => Settings.Bind(new ConfigFile(Path.Combine(Host.NewFolder(), "test.cfg"), false));

    static void Use(UiLanguage language, string locale)
    {
        Settings.Language.Value = language;
        LocalizationSettings.SelectedLocale = locale == null ? null : Locale.CreateLocale(locale);
    }

    [Theory]
    [InlineData(UiLanguage.Auto, "es-419", "Nivel 3")]
    [InlineData(UiLanguage.Auto, "en-GB", "Level 3")]
    [InlineData(UiLanguage.Auto, null, "Level 3")]
    [InlineData(UiLanguage.English, "es", "Level 3")]
    [InlineData(UiLanguage.Spanish, "en", "Nivel 3")]
    public void TheSettingWinsAndAutoFollowsTheLocale(UiLanguage language, string locale, string expected)
    {
        Use(language, locale);
        // Under Auto any Spanish locale, regional ones included, gives Spanish, and no locale
        // gives English.
        Assert.Equal(expected, Loc.T("level.n", 3));
        // An unknown key comes back unchanged.
        Assert.Equal("no.such.key", Loc.T("no.such.key"));
    }

    [Fact]
    public void LossShowsNothingLostForNaNNegativesAndUnderHalfADollar()
    {
        Assert.Equal("$0", Format.Loss(float.NaN));
        Assert.Equal("$0", Format.Loss(-20f));
        Assert.Equal("$0", Format.Loss(0.4f));
        // 1,234.6 rounds to 1,235 and takes the minus sign.
        Assert.Equal("-$1,235", Format.Loss(1234.6f));
    }

    [Fact]
    public void DurationShowsHoursOnlyPastAnHour()
    {
        // 3,725 seconds is 1 hour, 2 minutes and 5 seconds.
        Assert.Equal("1:02:05", Format.Duration(3725f));
        // 3,599.9 is cut to 59:59 rather than rounded up to an hour.
        Assert.Equal("59:59", Format.Duration(3599.9f));
        Assert.Equal("00:00", Format.Duration(-4f));
    }

    [Theory]
    [InlineData(UiLanguage.English, 59.9f, "59s ago")]
    [InlineData(UiLanguage.English, 125f, "2m ago")]
    [InlineData(UiLanguage.Spanish, 30f, "hace 30 s")]
    [InlineData(UiLanguage.Spanish, 60f, "hace 1 min")]
    public void AgoTurnsToWholeMinutesFromAMinute(UiLanguage language, float seconds, string expected)
    {
        Use(language, null);
        // 59.9 is cut to 59 seconds, and from 60 on it shows whole minutes, so 125 gives 2.
        Assert.Equal(expected, Format.Ago(seconds));
    }
}
