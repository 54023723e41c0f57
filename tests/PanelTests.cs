/*
 * Drives the stats panel with key presses and reads its state from the screen text. A "group alpha
 * … scale …" line right after the panel canvas means the panel is showing, and the HUD canvas
 * following directly means it is closed. Digits and left and right arrows pick the tab, and up and
 * down pick the player.
 */
using System.Linq;
using Xunit;

namespace BlackBoxReborn.Tests;

/// <summary>The stats panel driven by keys through the host.</summary>
public class PanelTests
{
    const string Crew = "player Red; player Blue; player Green; level Attic; ";

    [Fact]
    public void ItsKeyFadesThePanelInAndOutAndEscClosesItBeforeThePauseMenu()
    {
        var screens = Host.Screens(Host.Play(Crew + "key F6; wait 0.05; screen; wait 0.5; screen; key F6; wait 0.5; screen; " +
            "key F6; wait 0.5; key Escape; wait 0.5; screen; key Escape; screen"));

        // At 0.05 seconds the fade-in is only part way, and by 0.5 seconds it is done.
        Assert.StartsWith("canvas BlackBoxPanel | group alpha 0.85 scale 0.99 | BLACK BOX REBORN", screens[0]);
        Assert.StartsWith("canvas BlackBoxPanel | group alpha 1 scale 1 |", screens[1]);
        Assert.StartsWith("canvas BlackBoxPanel | canvas HUD", screens[2]);
        Assert.StartsWith("canvas BlackBoxPanel | canvas HUD", screens[3]);
        // Esc with the panel open closes only the panel. The next Esc, taken with no wait, opens
        // the pause menu.
        Assert.EndsWith("pause menu closed", screens[3]);
        Assert.EndsWith("pause menu open", screens[4]);
    }

    [Fact]
    public void ArrowsAndDigitsPickTheTabAndUpDownThePlayer()
    {
        var screens = Host.Screens(Host.Play(Crew + "key F6; key RightArrow; key DownArrow; wait 0.5; screen; " +
            "key LeftArrow; key LeftArrow; wait 0.5; screen; key Digit1; wait 0.5; screen; key Digit2; key UpArrow; wait 0.5; screen"));

        // Right goes from Level to Players, and Down moves the selection from Red to Blue.
        Assert.Contains("VALUABLES DAMAGED BY BLUE", screens[0]);
        // Two lefts from Players reach Run, so the tabs wrap around.
        Assert.Contains("TOTAL EXTRACTED", screens[1]);
        Assert.Contains("RECENT ACTIVITY", screens[2]);
        Assert.Contains("VALUABLES DAMAGED BY RED", screens[3]);
    }

    [Fact]
    public void TheLevelTabShowsKpisShareBarDamageAndFeed()
    {
        var screens = Host.Screens(Host.Play(Crew + "spawn A 600; spawn B 150; spawn C 250; wait 1; discover C; grab Red A; " +
            "wait 1; extract A; grab Blue B; hit B 50; hit B 100; wait 2; key F6; wait 0.5; screen; shop; wait 1; screen"));

        // The 1,000 spawned splits into A's 600 extracted, B's 150 lost over two hits, and C's 250
        // remaining: 60%, 15% and 25%. Only C was discovered, so 1 of 3.
        Assert.Contains("EXTRACTED | $600 | 60% of the map · 1 items | LOST | -$150 | 1 destroyed · 2 hits | " +
                        "DISCOVERED | 1 / 3 | of 3 valuables | REMAINING | $250 | still on the map | " +
                        "Extracted 60% | Lost 15% | Left 25% | DAMAGE TO VALUABLES | Blue | -$150 · 2 | " +
                        "RECENT ACTIVITY | A extracted | +$600 | 1s ago | Blue destroyed B | -$100 | 2s ago | Blue damaged B | -$50 | 2s ago",
            screens[0]);
        // Once the shop closes the level, the 250 no longer counts as left, and the shares are of
        // 750: 600 is 80% and 150 is 20%.
        Assert.Contains("REMAINING | $250 | level closed | Extracted 80% | Lost 20% | Left 0%", screens[1]);
    }

    [Fact]
    public void ThePlayersTabCrownsTheEndsAndListsTheSelectedPlayersItems()
    {
        var spawns = string.Concat(Enumerable.Range(1, 19).Select(i => $"spawn V{i} 100; "));
        // V1's 95 hit leaves 5%, under 15%, so it is destroyed. The others lose 10 each.
        var breaks = string.Concat(Enumerable.Range(1, 19).Select(i => $"grab Blue V{i}; hit V{i} {(i == 1 ? 95 : 10)}; "));
        var screens = Host.Screens(Host.Play(Crew + spawns + "spawn Gold 500; spawn Far 100; move Far 99 0 0; wait 1; " + breaks +
            "grab Red Gold; wait 1; extract Gold; wait 1; key F6; key Digit2; wait 0.5; screen; hit Far 10; key DownArrow; wait 0.5; screen"));

        // Blue's -$280 is V1's whole 100 plus 18 × 10, over 19 hits.
        Assert.Contains("Red | MVP | $500 | $0 | 0 | 0 | 0 | 0 | Blue | BUTTERFINGERS | $0 | -$280 | 1 | 19 | 0 | 0 | " +
                        "Green | $0 | $0 | 0 | 0 | 0 | 0 | VALUABLES DAMAGED BY RED | Clean hands.", screens[0]);
        // Far, 99 away and never touched, is hit by nobody and lands on the Environment.
        Assert.Contains("| Green | $0 | $0 | 0 | 0 | 0 | 0 | Environment | $0 | -$10 | 0 | 1 | 0 | 0 | " +
                        "VALUABLES DAMAGED BY BLUE | V1 | DESTROYED | -$100 |", screens[1]);
        // Blue's 19 damaged valuables show as 15 rows plus a line for the other 4.
        Assert.Contains("| +4 more |", screens[1]);
    }

    [Fact]
    public void TheRunTabShowsRunKpisLevelsAndTheRunsPlayers()
    {
        var screens = Host.Screens(Host.Play(Crew + "spawn A 500; wait 1; grab Red A; wait 1; extract A; wait 1; shop; wait 1; " +
            "level Basement; spawn B 200; wait 1; grab Blue B; wait 1; extract B; wait 2; key F6; key Digit3; wait 0.5; screen"));

        Assert.Contains("TOTAL EXTRACTED | $700 | 100% of the map · 2 items | TOTAL LOST | $0 | 0 destroyed · 0 hits | " +
                        "LEVELS | 2 | best: level 1 · $500 | TIME PLAYED | 00:07 | 00:03 per level", screens[0]);
        // ● marks the level being played. WHOLE RUN adds up each player's figures over both
        // levels.
        Assert.Contains("| 1 | Attic | $500 | $0 | 0/1 | 00:02 | 2 | Basement  ● | $200 | $0 | 0/1 | 00:04 | " +
                        "WHOLE RUN | Red | $500 | $0 | Blue | $200 | $0 | Green | $0 | $0 |", screens[0]);
    }

    [Fact]
    public void TheKeyDoesNothingWhenSetToNoneOrWhileChatIsOpenAndThenEscIsTheGames()
    {
        var none = Host.Screens(Host.Play("level Attic; key F6; wait 0.5; screen", Host.Configured("ToggleKey = None")));
        var chat = Host.Screens(Host.Play("level Attic; chat on; key F6; wait 0.5; screen; chat off; key F6; chat on; " +
            "key Escape; wait 0.5; screen"));

        Assert.StartsWith("canvas BlackBoxPanel | canvas HUD", none[0]);
        Assert.StartsWith("canvas BlackBoxPanel | canvas HUD", chat[0]);
        // While chat is open, Esc leaves the panel open and goes to the game, which opens its
        // pause menu.
        Assert.StartsWith("canvas BlackBoxPanel | group alpha 1", chat[1]);
        Assert.EndsWith("pause menu open", chat[1]);
    }

    [Fact]
    public void WithNothingToShowThePanelSaysSoAndArrowsWhileClosedDoNothing()
    {
        var screens = Host.Screens(Host.Play("lobby; key F6; wait 0.5; screen; level Attic; key Digit2; wait 0.5; screen; " +
            "key F6; wait 0.5; key RightArrow; key F6; wait 0.5; screen"));

        Assert.Contains("| No level recorded yet | Stats start when a level loads. |", screens[0]);
        Assert.Contains("| 1  Level | F6 / Esc close", screens[1]);
        // The same text after the RightArrow pressed while closed shows the tab stayed put.
        Assert.Contains("| 1  Level | F6 / Esc close", screens[2]);
    }

    [Fact]
    public void AutoFollowsTheGamesLocaleAndAnExplicitLanguageWins()
    {
        const string script = "locale es-419; level Attic; key F6; wait 0.5; screen";
        var auto = Host.Screens(Host.Play(script));
        var english = Host.Screens(Host.Play(script, Host.Configured("Language = English")));

        Assert.Contains("Nivel 1  ·  Attic", auto[0]);
        Assert.Contains("EXTRAÍDO", auto[0]);
        Assert.Contains("Level 1  ·  Attic", english[0]);
    }
}
