/*
 * End-to-end tests run the plug-in inside the host through HostRun.Run, which takes a list of
 * console commands, an optional argument string such as "--client player" or "--mods ...", and an
 * optional prepare step from HostRun.Config, and returns the whole text output. Where an exact
 * line end matters, carriage returns are removed before comparing.
 */
using System.Linq;
using Xunit;

namespace RootsAndRemedies.Tests;

/// <summary>The start: the plug-in loads in the host, the foods register, and rnr's food, status and world commands work.</summary>
public class StartTests
{
    [Fact]
    public void RnrNeedsDevcommands()
    {
        // Without devcommands first, rnr only prints the hint and lists no food.
        var output = HostRun.Run(new[] { "rnr list" });
        Assert.Contains("Type devcommands first.", output);
        Assert.DoesNotContain("F01 — ", output);
    }

    [Fact]
    public void RegistersEveryTierAndCountsItInStatus()
    {
        var output = HostRun.Run(new[] { "devcommands", "rnr status", "rnr list", "/give RNR_F05_SmokedDeerStew_T3", "/give RNR_F04_DriedCarrotSoup", "/inventory", "/eat RNR_F05_SmokedDeerStew_T3", "/foods" });
        Assert.Contains("R&R foods: 147/147 (3 tiers each)", output);
        // Unlike the list header, the status line ends right after 147/147; removing "\r" lets
        // this match on any line ending.
        Assert.Contains("R&R foods: 147/147\n", output.Replace("\r", ""));
        Assert.DoesNotContain("Missing:", output);
        Assert.Contains("R&R plants: 6/6; items: 6/6", output);
        Assert.Contains("R&R garden: 8/8 pieces; 12/12 items", output);
        Assert.Contains("F01 — Smoked Boar Jerky — RNR_F01_SmokedBoarJerky", output);
        // The list shows 49 base foods, one line each, which with three tiers makes the 147
        // counted.
        Assert.Equal(49, output.Split('\n').Count(line => line.Contains(" — RNR_F")));
        // Each tier is named with its adjective and burns its extra minutes: 30 min + 7 min for tier 3.
        Assert.Contains("RNR_F05_SmokedDeerStew_T3 x1 (Golden Deer Stew)", output);
        // A prefab without a tier suffix also shows under a tier name in the host.
        Assert.Contains("RNR_F04_DriedCarrotSoup x1 (Crisp Carrot Soup)", output);
        Assert.Contains("Golden Deer Stew: 2220 s left", output);
    }

    [Fact]
    public void SpawnFood()
    {
        // F05 3 2 spawns three of tier 2. F99 and an amount of 25 are both rejected with the usage
        // line, so it appears twice.
        var output = HostRun.Run(new[] { "devcommands", "rnr spawn food F05 3 2", "/near", "rnr spawn food F99", "rnr spawn food 25" });
        Assert.Contains("Spawned 1 kinds of food in front of the player.", output);
        Assert.Contains("RNR_F05_SmokedDeerStew_T2(Clone) x3", output);
        Assert.Equal(2, output.Split('\n').Count(line => line.StartsWith("rnr spawn food [Fxx] [1–20] [tier 1–3]")));
    }

    [Fact]
    public void SpawnRaw()
    {
        // Amount 2 is accepted, while 21 lies outside 1–20 and only prints the usage line.
        var output = HostRun.Run(new[] { "devcommands", "rnr spawn raw 2", "rnr spawn raw 21" });
        Assert.Contains("Spawned 49 raw foods.", output);
        Assert.Contains("rnr spawn raw [1–20]", output);
    }

    [Fact]
    public void WorldRefreshFollowsTheItemSource()
    {
        var world = HostRun.Run(new[]
        {
            "devcommands", "/near 40", "rnr world refresh", "/near 40", "/kill RNR_SunflowerSeeds", "/kill RNR_MugwortSeeds",
            "rnr world refresh", "rnr world refresh", "rnr world refresh",
        });
        var lines = world.Replace("\r", "").Split('\n');
        // The chest the world held before gets one item; each area gets its chance once, even with its seeds gone.
        Assert.Contains("TreasureChest_meadows(Clone) {Resin x9} at 28.3 m", lines);
        Assert.Contains(lines, line => line.StartsWith("World refresh: placed ") && !line.StartsWith("World refresh: placed 0") && line.EndsWith(" seed stacks in 1 explored areas and 1 items in chests."));
        Assert.Contains(lines, line => line.StartsWith("TreasureChest_meadows(Clone) {Resin x9, RNR_"));
        // The three refreshes after the seeds are killed each place nothing, because every area
        // and chest has had its turn.
        Assert.Equal(3, lines.Count(line => line == "World refresh: placed 0 seed stacks in 1 explored areas and 0 items in chests."));
        // With ItemSource set to Quests in the config, refresh places nothing at all.
        var quests = HostRun.Run(new[] { "devcommands", "rnr world refresh" }, prepare: HostRun.Config("[Items]\nItemSource = Quests\n"));
        Assert.Contains("nothing was placed", quests);
    }

    [Fact]
    public void NewlyExploredAreasHoldTheWorldItems()
    {
        // Each /goto enters a new area. /near 5 is taken at the detour, and /near 400 at the end
        // lists what the explored areas now hold.
        var walk = new[] { "/goto 64 0", "/goto 128 0", "/goto 150 100", "/near 5", "/goto 192 0", "/goto 256 0", "/goto 256 64", "/goto 192 64", "/goto 128 64", "/goto 64 64", "/near 400" };
        var world = HostRun.Run(walk);
        Assert.Contains("RNR_SunflowerSeeds(Clone) x1", world);
        Assert.Contains("RNR_MugwortSeeds(Clone) x1", world);
        // The chest of the wood house at 150, 100 comes with the area.
        Assert.Contains("TreasureChest_meadows(Clone) {RNR_", world);
        // Under ItemSource = Quests the same walk brings no seeds, and the chest keeps only its
        // own resin.
        var quests = HostRun.Run(walk, prepare: HostRun.Config("[Items]\nItemSource = Quests\n"));
        Assert.DoesNotContain("Seeds(Clone)", quests);
        Assert.Contains("TreasureChest_meadows(Clone) {Resin x9} at 2.8 m", quests);
    }

    [Fact]
    public void OnlyTheServerOrAnAdminUsesRnr()
    {
        // A plain client is refused, while an admin client gets the normal status.
        Assert.Contains("Only the server or an admin may use rnr.", HostRun.Run(new[] { "devcommands", "rnr status" }, "--client player"));
        var admin = HostRun.Run(new[] { "devcommands", "rnr status" }, "--client admin");
        Assert.DoesNotContain("Only the server", admin);
        Assert.Contains("R&R foods: 147/147\n", admin.Replace("\r", ""));
    }

    [Fact]
    public void TraderVersions()
    {
        // Trader 1.5.0 turns the mod off, 1.0.0 is reported as too old, and 1.2.0 makes the items
        // come from quests.
        var off = HostRun.Run(new[] { "devcommands", "rnr list" }, "--mods ImmersiveTrader=1.5.0");
        Assert.Contains("this mod stays off", off);
        Assert.DoesNotContain("R&R foods:", off);
        Assert.Contains("too old for Roots & Remedies", HostRun.Run(new string[0], "--mods ImmersiveTrader=1.0.0"));
        Assert.Contains("the items of this mod come from its quests", HostRun.Run(new string[0], "--mods ImmersiveTrader=1.2.0"));
        // Auto follows the trader's presence, whatever its version.
        Assert.Contains("nothing was placed", HostRun.Run(new[] { "devcommands", "rnr world refresh" }, "--mods ImmersiveTrader=1.0.0"));
    }

    [Fact]
    public void ScanPreservesTheWorldsOwnDishes()
    {
        // Slash commands work here without devcommands; only rnr is gated. The scan reports the
        // host's own dishes and feasts, and a tier-2 variant of CookedMeat can be given like any
        // mod food.
        var output = HostRun.Run(new[] { "/give RNR_X_CookedMeat_T2", "/inventory" });
        Assert.Contains("3 dishes and 1 feasts. Dishes: Bread, CookedMeat, OnionSoup. Feasts: Raspberry.", output);
        Assert.Contains("RNR_X_CookedMeat_T2 x1", output);
        Assert.Contains("Foods: 147/147", output);
    }
}
