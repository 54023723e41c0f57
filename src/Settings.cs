/*
 * Declares the mod's configuration entries and binds them to the BepInEx config file under
 * General, Panel, Monitor and HUD sections.
 */
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.InputSystem;

namespace BlackBoxReborn;

internal static class Settings
{
    public static ConfigEntry<UiLanguage> Language;
    public static ConfigEntry<Key> PanelKey;
    public static ConfigEntry<float> PanelScale;
    public static ConfigEntry<bool> MonitorEnabled;
    public static ConfigEntry<float> MonitorPageSeconds;
    public static ConfigEntry<RemainingValueMode> RemainingValue;

    /// <summary>
    /// Must run before anything reads an entry's Value, as every field stays null until then;
    /// values already in the file override these defaults.
    /// </summary>
    public static void Bind(ConfigFile cfg)
    {
        Language = cfg.Bind("General", "Language", UiLanguage.Auto,
            "Language of the panel and the monitor. Auto follows the game language.");
        PanelKey = cfg.Bind("Panel", "ToggleKey", Key.F6, "Key that opens and closes the stats panel.");
        // The acceptable range makes BepInEx clamp the scale to 0.6–1.6, so a file value of 2 is
        // read as 1.6.
        PanelScale = cfg.Bind("Panel", "Scale", 1f, new ConfigDescription("Size of the stats panel.",
            new AcceptableValueRange<float>(0.6f, 1.6f)));
        MonitorEnabled = cfg.Bind("Monitor", "Enabled", true,
            "Show the stats monitor inside the truck and the level report in the shop.");
        // Page time is likewise clamped, to 3–30 seconds.
        MonitorPageSeconds = cfg.Bind("Monitor", "PageSeconds", 7f, new ConfigDescription(
            "Seconds each page stays on the monitor when there are too many players to fit.",
            new AcceptableValueRange<float>(3f, 30f)));
        RemainingValue = cfg.Bind("HUD", "RemainingValue", RemainingValueMode.InTruck,
            "Show the value still left on the map next to the haul goal.");
    }
}
