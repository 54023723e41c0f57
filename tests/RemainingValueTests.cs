/*
 * Checks the HUD's haul line, $300 extracted against the level's $5,000 goal, and the
 * remaining-value text after it: $1,200 for the vase still on the map. Hud slices a screen from
 * the HUD canvas to the monitor canvas.
 */
using Xunit;

namespace BlackBoxReborn.Tests;

/// <summary>The value left on the map beside the game's haul goal.</summary>
public class RemainingValueTests
{
    const string Level = "player Red; level Attic 5000; spawn Vase 1200; spawn Cup 300; wait 1; extract Cup; ";

    static string Hud(string screen) => screen[screen.IndexOf("canvas HUD")..screen.IndexOf(" | canvas BlackBoxMonitor")];

    [Fact]
    public void InTheTruckTheHudShowsTheValueLeftOnTheMap()
    {
        var screens = Host.Screens(Host.Play(Level + "truck on; wait 1; screen"));

        Assert.Equal("canvas HUD | $300 / $5,000 $1,200 left", Hud(screens[0]));
    }

    [Fact]
    public void TheModeDecidesWhenItShowsAndOnlyAnOpenLevelHasOne()
    {
        var script = Level + "wait 1; screen; truck on; wait 1; screen; shop; wait 1; screen";
        var inTruck = Host.Screens(Host.Play(script));
        var always = Host.Screens(Host.Play(script, Host.Configured("RemainingValue = Always", "Language = Spanish")));
        var off = Host.Screens(Host.Play(script, Host.Configured("RemainingValue = Off")));

        // InTruck, the default, shows nothing outside the truck. After the shop no level is open
        // and both figures read $0.
        Assert.Equal("canvas HUD | $300 / $5,000", Hud(inTruck[0]));
        Assert.Equal("canvas HUD | $0 / $0", Hud(inTruck[2]));
        Assert.Equal("canvas HUD | $300 / $5,000 $1,200 restante", Hud(always[0]));
        Assert.Equal("canvas HUD | $0 / $0", Hud(always[2]));
        // Off hides the remaining value even in the truck.
        Assert.Equal("canvas HUD | $300 / $5,000", Hud(off[1]));
    }
}
