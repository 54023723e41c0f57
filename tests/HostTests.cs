/*
 * Starts the plugin through Host with a config folder and checks its load line, the config file it
 * writes and how edited values take effect. Host.NewFolder gives an empty folder, and
 * Host.Configured gives one seeded with the given lines.
 */
using System.IO;
using Xunit;

namespace BlackBoxReborn.Tests;

/// <summary>The plugin started through the stand-in host as BepInEx starts it.</summary>
public class HostTests
{
    static string ConfigOf(string folder) => File.ReadAllText(Host.ConfigPath(folder));

    [Fact]
    public void ThePluginStartsWritesItsConfigAndOpensThePanelOnItsKey()
    {
        var folder = Host.NewFolder();
        var output = Host.Play("player Red; level Attic; spawn Vase 1200; wait 1; key F6; wait 1; screen", folder);

        Assert.Contains("[Info   : Black Box Reborn] Black Box Reborn 1.0.0 cargado", output);
        // A fresh folder gets every setting at its default.
        foreach (var entry in new[] { "[General]", "Language = Auto", "[Panel]", "ToggleKey = F6", "Scale = 1", "[Monitor]",
                     "Enabled = True", "PageSeconds = 7", "[HUD]", "RemainingValue = InTruck" })
            Assert.Contains(entry, ConfigOf(folder));
        Assert.StartsWith("canvas BlackBoxPanel | group alpha 1 scale 1 | BLACK BOX REBORN | Level 1  ·  Attic",
            Host.Screens(output)[0]);
    }

    [Fact]
    public void EditedSettingsApplyAtTheNextStartClampedToTheirRange()
    {
        var folder = Host.Configured("ToggleKey = F7", "Scale = 5", "Language = Spanish");
        var screens = Host.Screens(Host.Play("level Attic; key F6; wait 1; screen; key F7; wait 1; screen", folder));

        // With ToggleKey set to F7, F6 leaves the panel closed, so no group line follows its
        // canvas.
        Assert.StartsWith("canvas BlackBoxPanel | canvas HUD", screens[0]);
        Assert.StartsWith("canvas BlackBoxPanel | group alpha 1 scale 1.6 | BLACK BOX REBORN | Nivel 1  ·  Attic", screens[1]);
        // Scale 5 is clamped to 1.6, and the clamped value is written back to the file.
        Assert.Contains("Scale = 1.6", ConfigOf(folder));
    }
}
