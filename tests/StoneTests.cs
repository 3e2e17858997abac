using System.Linq;
using Xunit;

namespace RootsAndRemedies.Tests;

/// <summary>The stone beasts: built as each scene loads, spawned with rnr spawn stag|greyling, the stone turn and the attack pick.</summary>
public class StoneTests
{
    private static string[] Lines(string output, string start) => output.Replace("\r", "").Split('\n').Where(l => l.StartsWith(start)).ToArray();

    [Fact]
    public void SpawnsGreylingsAndStagsInRowsFacingThePlayer()
    {
        var output = HostRun.Run(new[] { "devcommands", "rnr spawn greyling 11", "rnr spawn greyling x", "rnr spawn wolf", "rnr spawn greyling 4", "/near" });
        Assert.Contains("HP 400 (80% of 500), below 20% HP turns to stone", output);
        Assert.Contains("Faction MountainMonsters (Fenring Cultist)", output);
        Assert.Contains("RNR_StoneGreyling_quick: blunt 82.0 (seeker_pincers), ai range 0-1.8", output);
        Assert.Contains("RNR_StoneGreyling_strike: blunt 90.0 (seeker_groundslam)", output);
        Assert.Contains("RNR_StoneGreyling_rush: blunt 105.0 (seeker_claw_left), ai range 3-7", output);
        Assert.Equal(2, Lines(output, "rnr spawn greyling [1-10]").Length);
        // Any other spawn goes on to the food commands, whose help names the stone beasts.
        Assert.Contains("| rnr spawn stag|greyling [1-10] |", Lines(output, "rnr spawn food [Fxx]").Single());
        Assert.Contains("Spawned 4 x RNR_StoneGreyling.", output);
        // Three 6 m ahead (centre and 2.5 m either side), the fourth 9 m ahead and 2.5 m to the left (9.3 m).
        var greylings = Lines(output, "RNR_StoneGreyling(Clone)");
        Assert.Equal(new[] { "6.0", "6.5", "6.5", "9.3" }, greylings.Select(l => l.Split(" at ")[1].Split(' ')[0]));
        Assert.All(greylings, l => Assert.Contains("health 400/400", l));
        Assert.All(greylings, l => Assert.Contains("faces the player", l));
        var stags = HostRun.Run(new[] { "devcommands", "rnr spawn stag 2", "/near" });
        Assert.Contains("Spawned 2 x RNR_StoneStag.", stags);
        Assert.Equal(2, Lines(stags, "RNR_StoneStag(Clone)").Length);
    }

    [Fact]
    public void TurnsToStoneBelowAFifthAtMostOnceIn30SecondsAndDiesToStone()
    {
        // The player stands back, out of the greyling's reach.
        var output = HostRun.Run(new[]
        {
            "devcommands", "rnr spawn greyling 1", "/goto 0 -40", "/hit RNR_StoneGreyling 330", "/wait 7", "/near 60",
            "/hit RNR_StoneGreyling 250", "/wait 8", "/near 60", "/wait 15", "/wait 7", "/near 60",
            "/hit RNR_StoneGreyling 80", "/kill RNR_StoneGreyling", "/goto 0 0", "/near",
        });
        var health = Lines(output, "RNR_StoneGreyling(Clone) {").Select(l => l.Split("health ")[1].Split(',')[0]).ToArray();
        Assert.Contains("RNR_StoneGreyling(Clone) takes 330 damage: health 70/400.", output);
        // 75% 7 s after the turn; hit low again 15 s after it, it stays low until 30 s have passed, then turns again.
        Assert.Equal(new[] { "300/400", "50/400", "300/400" }, health);
        Assert.Contains("health 220/400.", output);
        Assert.Contains("RNR_StoneGreyling_Ragdoll(Clone) at", output);
        Assert.DoesNotContain("Greyling_ragdoll", output);
        Assert.InRange(Lines(output, "Stone(Clone) x1").Length, 2, 4);
    }

    [Fact]
    public void RushesFromRangeAndTakesTheQuickAttackUpClose()
    {
        // The player steps back out of reach (8.4 m); a stag set down 2 m from the greyling is rushed and killed at once,
        // and for the stag so close it takes the quick attack in hand; then the player is the nearest again.
        var output = HostRun.Run(new[] { "devcommands", "rnr spawn greyling 1", "/goto 0 -2", "/near 20", "rnr spawn stag 1", "/near 20", "/wait 1", "/near 20" });
        var held = Lines(output, "RNR_StoneGreyling(Clone)").Select(l => l.Split("holds ")[1].Split(',')[0]);
        Assert.Equal(new[] { "RNR_StoneGreyling_rush", "RNR_StoneGreyling_quick", "RNR_StoneGreyling_rush" }, held);
        Assert.DoesNotContain("RNR_StoneStag(Clone) {", output);
        Assert.Contains("RawMeat(Clone) x1", output);
    }

    [Fact]
    public void RudysHuntedGroupIsTheStoneBeastsAndKillingThemMovesItOn()
    {
        var output = HostRun.Run(new[]
        {
            "devcommands", "rnr quest complete rudy_01_hunters_stock", "rnr quest complete rudy_02_broken_trail", "rnr quest complete rudy_03_bait",
            "rnr quest complete rudy_04_no_arrow_wasted", "rnr quest open rudy_warg", "/click Accept", "/key Escape",
            "rnr quest step", "rnr quest step", "rnr quest step", "rnr quest step", "/wait 1", "/near 40",
            "/kill RNR_StoneStag", "/wait 1", "rnr quest list", "/kill RNR_StoneGreyling", "/wait 1", "rnr quest list",
        }, "--mods ImmersiveTrader=1.2.0");
        Assert.Contains("Quest rudy_05_hunted: group kg5 spawned (2 creatures)", output);
        Assert.Single(Lines(output, "RNR_StoneStag(Clone) {"));
        Assert.Single(Lines(output, "RNR_StoneGreyling(Clone) {"));
        Assert.DoesNotContain("Deer(Clone)", output);
        // One of the two killed leaves the step as it is; both move the quest on to telling Rudy.
        var lists = output.Split("rudy_05_hunted [rudy_warg] Active");
        Assert.StartsWith(" step 5", lists[1]);
        Assert.StartsWith(" step 6", lists[2]);
    }
}
