/*
 * Checks the truck monitor's text as scenes change: live figures in a level, a paged report in the
 * shop, only the title in the lobby, and nothing when switched off. Monitor slices a screen from
 * the monitor canvas to the pause menu text. A screen lacking either would make the slice throw,
 * so the switched-off case searches the whole screen.
 */
using Xunit;

namespace BlackBoxReborn.Tests;

/// <summary>The monitor in the truck, as the host's scenes build and tear it down.</summary>
public class MonitorTests
{
    static string Monitor(string screen) => screen[screen.IndexOf("canvas BlackBoxMonitor")..screen.IndexOf(" | pause menu")];

    [Fact]
    public void InALevelItShowsTheLiveFiguresAndTheLatestEvent()
    {
        var screens = Host.Screens(Host.Play("player Red; level Attic; spawn A 600; spawn B 400; wait 1; grab Red A; " +
            "wait 1; extract A; wait 0.5; hit B 100; wait 1; screen"));

        // Remaining is B's 400 less the 100 hit.
        Assert.Equal("canvas BlackBoxMonitor | BLACK BOX | ● 00:02 | EXTRACTED | $600 | LOST | -$100 | REMAINING | $300 | " +
                     "DAMAGE TO VALUABLES | Red damaged B | -$100 | Red | -$100", Monitor(screens[0]));
    }

    [Fact]
    public void InTheShopItReportsTheLastLevelThreePlayersAPage()
    {
        var screens = Host.Screens(Host.Play("player Red; player Blue; player Green; player Pink; level Attic; spawn A 500; " +
            "spawn B 200; wait 1; discover A; grab Blue A; grab Red B; hit B 50; wait 1; extract A; wait 1; shop; wait 0.5; screen; wait 7; screen"));

        // Four players fill two pages of three. Seven seconds, the default PageSeconds, later the
        // other page shows.
        Assert.Equal("canvas BlackBoxMonitor | BLACK BOX | REPORT · LEVEL 1 | EXTRACTED | $500 | LOST | -$50 | " +
                     "DISCOVERED | 1/2 | HAULED | BROKEN | Pink | $0 | $0", Monitor(screens[0]));
        Assert.Contains("| HAULED | BROKEN | Blue | MVP | $500 | $0 | Red | BUTTERFINGERS | $0 | -$50 | Green | $0",
            Monitor(screens[1]));
    }

    [Fact]
    public void ItIsBuiltWithEachSceneEmptyBeforeAnyLevelAndGoneWhenSwitchedOff()
    {
        var on = Host.Screens(Host.Play("lobby; wait 0.5; screen; level Attic; wait 0.5; screen"));
        var off = Host.Screens(Host.Play("level Attic; wait 0.5; screen", Host.Configured("Enabled = False")));

        Assert.Equal("canvas BlackBoxMonitor | BLACK BOX", Monitor(on[0]));
        Assert.StartsWith("canvas BlackBoxMonitor | BLACK BOX | ● 00:00 | EXTRACTED | $0 |", Monitor(on[1]));
        Assert.DoesNotContain("BlackBoxMonitor", off[0]);
    }
}
