/*
 * Plays scripted sessions through Host.Play, a semicolon-separated list of commands, and checks
 * how loot, blame for damage, destructions, deaths and level numbering show on the panel and in
 * the log lines of the returned text. Host.Screens splits that text into the captures taken by the
 * script's screen commands, in order, so screens[0] is the first one. Tests with a single capture
 * search it through Host.Texts instead.
 */
using Xunit;

namespace BlackBoxReborn.Tests;

/// <summary>The game's events, acted out through the host, as the panel, the monitor and the log show them.</summary>
public class GameEventsTests
{
    /// <summary>
    /// Two players and the Attic level. The scripts then press F6 to open the panel on its level
    /// tab and Digit2 for the players tab.
    /// </summary>
    const string Crew = "player Red; player Blue; level Attic; ";

    [Fact]
    public void LootIsCountedAndExtractionsAreCreditedByCarryTime()
    {
        var screens = Host.Screens(Host.Play(Crew + "spawn Vase 1000; spawn Cup 600; spawn Lamp 300; cart C1; wait 1; " +
            "discover Vase; discover Vase; discover Cup; grab Red Vase; grab Blue Vase; grab Red Cup; wait 2; " +
            "drop Red Cup; load Cup C1; grab Blue C1; wait 2; drop Blue C1; extract Cup; wait 1; extract Vase; wait 1; " +
            "key F6; wait 0.5; screen; key Digit2; wait 0.5; screen"));

        // 1,600 is the vase's 1,000 plus the cup's 600. Against the 1,900 spawned that is 84.2%,
        // shown as 84%.
        Assert.Contains("EXTRACTED | $1,600 | 84% of the map · 2 items", screens[0]);
        // The vase was discovered twice but counts once, so 2 of 3. The lamp's 300 is what
        // remains.
        Assert.Contains("DISCOVERED | 2 / 3 | of 3 valuables | REMAINING | $300 | still on the map", screens[0]);
        Assert.Contains("RECENT ACTIVITY | 2 valuables extracted | +$1,600", screens[0]);
        // The vase is split evenly; the cup gives Blue half weight for pushing the cart.
        Assert.Contains("Red | MVP | $900 | $0 | 0 | 0 | 0 | 0 | Blue | $700 |", screens[1]);
    }

    [Fact]
    public void DestructionsAreBlamedOnTheirCause()
    {
        // The 31-second wait takes the session past the early stretch in which an untouched fall
        // is taken off the loot, so V4 and V5 count as losses.
        var output = Host.Play(Crew + "move Red 50 0 0; move Blue 60 0 0; spawn V1 1000; spawn V2 800; spawn V3 600; " +
            "spawn V4 400; spawn V5 200; spawn V6 500; enemy E Huntsman; item G Shotgun; wait 31; grab Red V6; hit V6 100; " +
            "hurt trap V1 1000; hurt E V2 800; grab Red G; hurt G V3 600; grab Blue V4; wait 0.5; fall V4; fall V5; wait 1; " +
            "key F6; wait 0.5; screen; key Digit2; wait 0.5; screen");
        var screens = Host.Screens(output);

        // The log names the enemy as the cause of V2's destruction, which came with no hit.
        Assert.Contains("V2 ($800) destruido sin golpe: causa=Enemy Huntsman", output);
        foreach (var line in new[] { "V5 fell off the map | -$200", "Blue dropped V4 into the void | -$400",
                     "Red (Shotgun) destroyed V3 | -$600", "Huntsman destroyed V2 | -$800", "A trap destroyed V1 | -$1,000",
                     "Red damaged V6 | -$100" })
            Assert.Contains(line, screens[0]);
        // Red's -$700 is V3's 600 plus V6's 100 over 2 hits. The Environment row gathers the trap,
        // the enemy and the fall: 1,000 + 800 + 200.
        Assert.Contains("Red | BUTTERFINGERS | $0 | -$700 | 1 | 2 | 0 | 0 | Blue | $0 | -$400 | 1 | 1 | 0 | 0 | " +
                        "Environment | $0 | -$2,000 | 3 | 3 | 0 | 0", screens[1]);
        Assert.Contains("VALUABLES DAMAGED BY RED | V3 | DESTROYED | -$600 | V6 | -$100", screens[1]);
    }

    [Fact]
    public void ABoxSplitsItsValueProRataAndLosesAllItHeldWhenDestroyed()
    {
        var screens = Host.Screens(Host.Play("player Red; level Attic; move Red 50 0 0; spawn A 600; spawn B 400; " +
            "box X; box Y; spawn C 300; spawn D 200; wait 1; grab Red X; absorb X A; absorb X B; wait 1; hit X 250; wait 1; " +
            "extract X; wait 1; absorb Y C; absorb Y D; wait 1; fall Y; wait 1; key F6; wait 0.5; screen"));

        // X held 600 + 400 and lost 250 to the hit, so 750 is extracted, which is 50% of the 1,500
        // spawned. Y's fall loses everything it held, 300 + 200.
        Assert.Contains("EXTRACTED | $750 | 50% of the map · 2 items | LOST | -$500 | 2 destroyed · 2 hits", screens[0]);
        // The destroyed box is booked as one Environment entry per valuable it held.
        Assert.Contains("Environment destroyed D | -$200 | 0s ago | Environment destroyed C | -$300 | 0s ago | " +
                        "2 valuables extracted | +$750", screens[0]);
    }

    [Fact]
    public void DeathsAndDamageTakenAreCounted()
    {
        var screens = Host.Screens(Host.Play(Crew + "enemy E Huntsman; wait 1; damage Red 30; wait 0.5; damage Red 20; " +
            "wait 0.5; kill Blue E; wait 0.5; key F6; wait 0.5; screen; key Digit2; wait 0.5; screen"));

        Assert.Contains("RECENT ACTIVITY | Blue was killed by Huntsman", screens[0]);
        // Red's 30 + 20 shows as 50 HP taken. Blue's death counts as 100 HP and one death.
        Assert.Contains("Red | $0 | $0 | 0 | 0 | 50 HP | 0 | Blue | $0 | $0 | 0 | 0 | 100 HP | 1", screens[1]);
    }

    [Fact]
    public void AHitOnAnUnheldValuableFallsBackToTheRecentToucherThenTheNearestThenNobody()
    {
        // Red stands on A at x 10 and Blue at x 20. B, C and D lie 10, 20 and 30 from Blue.
        var output = Host.Play(Crew + "move Red 10 0 0; move Blue 20 0 0; spawn A 1000; spawn B 1000; spawn C 1000; " +
            "spawn D 1000; move A 10 0 0; move B 30 0 0; move C 40 0 0; move D 50 0 0; wait 1; grab Blue B; grab Blue C; " +
            "wait 0.5; drop Blue B; drop Blue C; wait 3; hit A 100; hit B 100; wait 10; hit C 100; hit D 100; " +
            "wait 0.5; key F6; key Digit2; wait 0.5; screen");

        // A goes to Red, who stands on it, and B to Blue, who let it go 3 seconds earlier. Ten
        // seconds later Blue's touch on C is too old and Blue, 20 away, does not count as near, so
        // C, like D, is blamed on nobody.
        Assert.Contains("Golpe sin culpable: C", output);
        Assert.Contains("Red | BUTTERFINGERS | $0 | -$100 | 0 | 1 | 0 | 0 | Blue | $0 | -$100 | 0 | 1 | 0 | 0 | " +
                        "Environment | $0 | -$200 | 0 | 2 |", Host.Screens(output)[0]);
    }

    [Fact]
    public void AHitLeavingUnder15PercentDestroysOutsideTheTutorialOnly()
    {
        var output = Host.Play("player Red; tutorial; spawn A 1000; wait 1; hit A 900; wait 1; " +
            "level Attic; spawn B 1000; wait 1; hit B 800; hit B 100; wait 1; key F6; wait 0.5; screen");

        // In the tutorial the 900 hit leaves 100, which is 10%, yet nothing is destroyed. The log
        // reports level 1 ending when Attic loads.
        Assert.Contains("Nivel 1 terminado: extraído 0 de 1000, perdido 900 (0 destruidos), restante 100", output);
        // In Attic, 800 leaves 200 (20%), then 100 leaves 100 (10%), which is under 15%. So B is
        // destroyed and all 1,000 is lost over 2 hits.
        Assert.Contains("LOST | -$1,000 | 1 destroyed · 2 hits", Host.Texts(output));
        // The destroying hit's entry carries its own 100 and the 100 that was left.
        Assert.Contains("Red destroyed B | -$200", Host.Texts(output));
    }

    [Fact]
    public void AHurtIsACauseOnlyWhileItRunsEvenWhenItFails()
    {
        var output = Host.Play(Crew + "move Red 50 0 0; move Blue 60 0 0; spawn B 500; cart C1; wait 31; hurt trap C1 10; " +
            "hit B 10; fall B; wait 1; key F6; wait 0.5; screen");

        // The failing hurt is the ninth command of the script.
        Assert.Contains("error: line 9: hurt trap C1 10:", output);
        // With the hurt over and both players far off, the fall books B's remaining 490 on the
        // Environment.
        Assert.Contains("RECENT ACTIVITY | Environment destroyed B | -$490", Host.Texts(output));
    }

    [Fact]
    public void AFallNobodyTouchedEarlyInTheLevelIsTakenOffTheLoot()
    {
        var output = Host.Play("player Red; level Attic; spawn A 1000; spawn B 500; move Red 50 0 0; wait 1; " +
            "discover A; fall A; wait 1; key F6; wait 0.5; screen");

        // A fell one second in, untouched, so it is dropped from the level's loot.
        Assert.Contains("A se perdió al generarse el nivel: se descuenta del botín", output);
        // Nothing shows as lost, and A leaves both the discovered count and its total, leaving 0
        // of B alone.
        Assert.Contains("LOST | $0 | 0 destroyed · 0 hits | DISCOVERED | 0 / 1", Host.Texts(output));
    }

    [Fact]
    public void LevelsAreNumberedThroughTheRunAndANewRunStartsAgain()
    {
        var screens = Host.Screens(Host.Play("player Red; newrun one; level Attic; wait 1; shop; wait 1; " +
            "level Basement; wait 1; key F6; key Digit3; wait 0.5; screen; newrun two; level Cellar; wait 1.5; screen"));

        // The run tab opened with Digit3 heads with the level being played, which ● marks.
        Assert.Contains("Level 2  ·  Basement", screens[0]);
        Assert.Contains("| 1 | Attic | $0 | $0 | 0/0 |", screens[0]);
        Assert.Contains("| 2 | Basement  ● |", screens[0]);
        // The second run counts from 1 again and lists only its own levels. The panel is still
        // open on the run tab.
        Assert.Contains("Level 1  ·  Cellar", screens[1]);
        Assert.DoesNotContain("Attic", screens[1]);
    }
}
