/*
 * Checks the garden in host runs: console listings, traps, planters, crops, bushes, the screw
 * press, improved potions and what the player has discovered. Most tests check the order of
 * printed lines with InOrder, which searches each expected part after the end of the previous
 * match. Settings such as spacing or regrow time come from HostRun.Config. With "--client admin",
 * that config is written under "server", so the client's server applies it.
 * BileYieldFollowsTheFishName calls Potions.BileYield directly without starting a host.
 */
using System;
using System.Linq;
using RootsAndRemedies.Foods;
using Xunit;

namespace RootsAndRemedies.Tests;

/// <summary>The garden in play: its console tools, traps, planters, crops and bushes, the screw press, the improved
/// potions and the discovery of the mod's pieces and recipes.</summary>
public class GardenTests
{
    [Fact]
    public void GardenConsole()
    {
        // A count of 3 spawns three of each of the 12 items. A count of 60 is out of range and
        // prints the usage line.
        var output = HostRun.Run(new[] { "devcommands", "rnr garden", "rnr spawn garden 3", "/near", "rnr spawn garden 60" });
        Assert.Contains("R&R garden: 8/8 pieces; 12/12 items", output);
        foreach (var id in GardenObjects.Ids) Assert.Contains("\nRNR_" + id + "\n", output.Replace("\r", ""));
        // Twelve lines, one per item kind, each show three clones.
        Assert.Equal(12, Lines(output).Count(line => line.StartsWith("RNR_") && line.Contains("(Clone) x3 at ")));
        Assert.Contains("rnr spawn garden [1–50]", output);
    }

    [Fact]
    public void PlantConsole()
    {
        var output = HostRun.Run(new[] { "devcommands", "rnr plants", "rnr spawn seeds 2", "/near", "rnr spawn harvest", "rnr spawn seeds 0" });
        Assert.Contains("R&R plants: 6/6; items: 6/6", output);
        Assert.Equal(6, Lines(output).Count(line => line.StartsWith("RNR_") && line.Contains(" — ")));
        Assert.Contains("RNR_SunflowerSeeds(Clone) x2", output);
        Assert.Contains("RNR_MugwortSeeds(Clone) x2", output);
        // Both spawn messages come before the usage line, which "seeds 0" prints because 0 is
        // below the 1–50 range.
        InOrder(output, "R&R plant items spawned: 2", "R&R plant items spawned: 4", "rnr spawn seeds|harvest|plants [1–50]");
    }

    [Fact]
    public void TrapsProduceAndAreCollected()
    {
        var output = HostRun.Run(new[]
        {
            "devcommands", "/give Wood 10", "/build piece_workbench", "/give RNR_MosquitoNet 1", "/give FineWood 4", "/give RNR_LiveFlytrap 1", "/give Stone 3",
            "/goto 4 0", "/build RNR_MosquitoTrap", "/goto 8 0", "/build RNR_FlytrapPlanter", "/hover", "/wait 1200",
            "/look RNR_FlytrapPlanter", "/hover", "/interact", "/goto 8 2", "/pickup", "/goto 4 0", "/look RNR_MosquitoTrap", "/hover", "/interact", "/goto 4 2", "/pickup", "/inventory",
        });
        // After 1200 s each trap holds one of four. /pickup needs the player moved 2 m aside to
        // where the collected item lands.
        InOrder(output, "Potted Flytrap ( Fly 0/4 )", "Potted Flytrap ( Fly 1/4 )", "] Collect", "Mosquito Trap ( Needle 1/4 )", "] Collect", "RNR_Fly x1", "Needle x1");
    }

    [Fact]
    public void TrapsCloserThanTheirSpacingRest()
    {
        // The two traps stand 2 m apart.
        string[] lines = { "devcommands", "/give Wood 10", "/build piece_workbench", "/give RNR_MosquitoNet 2", "/give FineWood 8", "/goto 2 0", "/build RNR_MosquitoTrap",
            "/goto 4 0", "/build RNR_MosquitoTrap", "/wait 1200", "rnr garden nearby", "/look RNR_MosquitoTrap", "/hover" };
        var close = HostRun.Run(lines);
        Assert.Contains("Traps and planters within 20 m: 2", close);
        // Under the default 3 m spacing, 2 m is too close, so after 1200 s the trap is still at
        // 0/4.
        Assert.Contains("  mosquito trap 2.0 m away, spacing 3 m: nearest mosquito trap 2.0 m, too close, not producing", close);
        Assert.Contains("Mosquito Trap ( Needle 0/4 )", close);
        // With the spacing set to 1.5 m, the same 2 m gap is enough and the trap reaches 1/4.
        var spaced = HostRun.Run(lines, prepare: HostRun.Config("[Garden]\nMosquitoTrapSpacing = 1.5\n"));
        Assert.Contains("  mosquito trap 2.0 m away, spacing 1.5 m: nearest mosquito trap 2.0 m\n", spaced.Replace("\r", ""));
        Assert.Contains("Mosquito Trap ( Needle 1/4 )", spaced);
    }

    [Fact]
    public void PlantersArePickedAndRegrow()
    {
        var output = HostRun.Run(new[]
        {
            "devcommands", "/give Wood 10", "/build piece_workbench", "/give Stone 3", "/give RNR_RosemaryRoot 1", "/give RNR_OysterMycelium 1",
            "/goto 3 0", "/build RNR_RosemaryPlanter", "/hover", "/wait 5400", "/hover", "/interact", "/hover", "/wait 5390", "/hover", "/wait 10", "/hover",
            "/goto 6 0", "/build RNR_OysterWall", "/wait 600", "/hover", "/interact", "/hover", "/inventory",
        }, "--client admin", HostRun.Config("[Garden]\nOysterRegrowMinutes = 10\n", "server"));
        // Rosemary regrows in 5400 s: after picking, it is still trimmed at 5390 s and grown at
        // 5400 s. The oyster regrows in 600 s because the server config sets 10 minutes.
        InOrder(output, "It shows: rosemary trimmed.", "] Pick", "It shows: rosemary grown.", "It shows: rosemary trimmed.", "It shows: rosemary trimmed.",
            "] Pick", "It shows: rosemary grown.", "It shows: oyster grown.", "It shows: oyster trimmed.", "RNR_RosemaryLeaves x3", "RNR_OysterMushroom x3");
    }

    [Fact]
    public void SeedsGrowOnlyOnCultivatedGround()
    {
        var output = HostRun.Run(new[]
        {
            "devcommands", "/give RNR_SunflowerSeeds 1", "/build RNR_Crop0", "/build cultivate", "/build RNR_Crop0", "/wait 2390", "/near 3", "/wait 10", "/near 3",
            "/look RNR_Crop0_Mature", "/interact", "/inventory", "/near 3",
        });
        // The first build fails on untilled ground. The crop is still young at 2390 s and mature
        // at 2400 s, and the harvest removes it.
        InOrder(output, "Needs cultivated ground", "Built Sunflower — flower crop at 0, 2.", "RNR_Crop0(Clone) at 2.0 m", "RNR_Crop0_Mature(Clone) at 2.0 m",
            "RNR_SunflowerHead x1", "Nothing within 3 m.");
    }

    [Fact]
    public void BushesGiveTheirFlowersAndStay()
    {
        var output = HostRun.Run(new[]
        {
            "devcommands", "/give RNR_FoxgloveFlowers 3", "/build cultivate", "/build RNR_Crop4", "/wait 4500", "/look RNR_Crop4_Mature", "/hover", "/interact",
            "/inventory", "/hover", "/wait 3590", "/hover", "/wait 10", "/hover",
        }, "--client admin", HostRun.Config("[Plants]\nFlowersPerPick = 2\nFlowerRegrowMinutes = 60\n", "server"));
        // Each pick gives 2 flowers. The bush shows foliage until 60 minutes (3600 s) have passed
        // and then offers flowers again.
        InOrder(output, "Facing RNR_Crop4_Mature(Clone)", "] Pick", "/Flowers.", "RNR_FoxgloveFlowers x2", "It shows: RNR Visual 18/Foliage.\n",
            "It shows: RNR Visual 18/Foliage.\n", "] Pick", "RNR Visual 18/Flowers.");
    }

    [Fact]
    public void ScrewPressRaisesThePrepTable()
    {
        var output = HostRun.Run(new[]
        {
            "devcommands", "/give Wood 10", "/build piece_preptable", "/hover", "/give RNR_SunflowerHead 1", "/craft RNR_SunflowerOil",
            "/give FineWood 10", "/give BronzeNails 5", "/give Stone 5", "/give RNR_PressCrank 1", "/goto 2 0", "/build RNR_ScrewPress",
            "/look piece_preptable", "/hover", "/craft RNR_SunflowerOil", "/give Fish7 1", "/craft RNR_FishBile", "/give SerpentMeat 1", "/craft RNR_FishBile", "/inventory",
        });
        // The press raises the prep table from level 1 to level 2, which unlocks sunflower oil.
        // The two fish give 4 and 5 bile, 9 in all.
        InOrder(output, "Food preparation table ( level 1 )", "Cannot craft RNR_SunflowerOil here", "Built Screw Press", "Food preparation table ( level 2 )",
            "Crafted 1 Sunflower Oil.", "Crafted 4 Fish Bile.", "Crafted 5 Fish Bile.", "RNR_SunflowerOil x1", "RNR_FishBile x9");
    }

    [Theory]
    [InlineData("Perch", 2)]
    [InlineData("Pike", 3)]
    [InlineData("Grouper", 4)]
    [InlineData("Northern salmon", 5)]
    [InlineData("Eel", 3)]
    [InlineData(null, 3)]
    public void BileYieldFollowsTheFishName(string fish, int yield) => Assert.Equal(yield, Potions.BileYield(fish));

    [Fact]
    public void ImprovedPotionsChangeTheirEffect()
    {
        var output = HostRun.Run(new[]
        {
            "devcommands", "/give Wood 10", "/build piece_preptable", "/give MeadTasty 1", "/give RNR_LavenderFlowers 1", "/give RNR_SunflowerHead 2",
            "/give RNR_OysterMushroom 1", "/give RNR_Mugwort 1", "/craft RNR_MeadTasty", "/inventory", "/tooltip RNR_MeadTasty", "/tooltip RNR_MeadHealthMinor",
            "/eat RNR_MeadTasty", "/give RNR_MeadBzerker 1", "/give MeadBzerker 1", "/eat RNR_MeadBzerker", "/eat MeadBzerker", "/foods",
        });
        // The berserker keeps its 20 s time, and its 120 s cooldown becomes 120 × 0.8 = 96.
        Assert.Contains("R&R potion RNR_MeadBzerker: time 20 -> 20, cooldown 120 -> 96", output);
        InOrder(output, "Crafted 1 Improved Mead Tasty.", "RNR_MeadTasty x1", "duration and cooldown 20% longer",
            "$se_ttl: <color=yellow><s>600</s></color> <color=red>720</color>", "cooldown 20% shorter", "$se_ttl: <color=yellow><s>120</s></color> <color=red>96</color>");
        // Crafting used up the plain MeadTasty, so none is left.
        Assert.DoesNotContain("MeadTasty x1 (Mead Tasty)", output);
        // Drunk, the improved meads run their own time; the berserker's cooldown, shared with the plain mead, is shorter.
        InOrder(output, "You can't consume this yet", "Effect RNR_Potion_tasty: 720 s left", "Effect RNR_Potion_bzerker: 20 s left", "Cooldown rnr_Potion_bzerker: 96 s left");
    }

    [Fact]
    public void PiecesAndRecipesAreDiscovered()
    {
        var output = HostRun.Run(new[]
        {
            "devcommands", "/build RNR_MosquitoTrap", "/craft RNR_MeadTasty", "/give RNR_MosquitoNet 1", "/build RNR_MosquitoTrap",
            "/give Wood 20", "/build piece_workbench", "/build RNR_MosquitoTrap", "/build RNR_RosemaryPlanter",
            "rnr spawn garden", "/pickup", "/build RNR_RosemaryPlanter", "/craft RNR_MeadTasty", "/craft RNR_FishBile",
            "/build RNR_ScrewPress", "/goto 3 0", "/build piece_preptable", "/build RNR_ScrewPress",
        });
        // Owning an ingredient or a crafting station in turn moves each piece from unknown to
        // known, after which the build fails only on missing materials.
        InOrder(output, "Mosquito Trap is not in the build menu: not known yet.", "No known recipe for RNR_MeadTasty: not known yet.",
            "Mosquito Trap is not in the build menu: not known yet.", "Built Workbench", "Missing requirements: Mosquito Trap",
            "Rosemary Planter is not in the build menu: not known yet.", "Rosemary Root", "Missing requirements: Rosemary Planter",
            "Cannot craft RNR_MeadTasty here", "No known recipe for RNR_FishBile: not known yet.", "Screw Press is not in the build menu: not known yet.",
            "Built Food preparation table", "Missing requirements: Screw Press");
    }

    private static string[] Lines(string output) => output.Replace("\r", "").Split('\n');

    /// <summary>Each part is printed, after the one before it.</summary>
    private static void InOrder(string output, params string[] parts)
    {
        output = output.Replace("\r", "");
        var at = 0;
        foreach (var part in parts)
        {
            var found = output.IndexOf(part, at, StringComparison.Ordinal);
            Assert.True(found >= 0, "Not printed (in this order): " + part + "\n" + output.Substring(at));
            at = found + part.Length;
        }
    }
}
