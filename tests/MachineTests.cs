using System.Linq;
using RootsAndRemedies.Foods;
using Xunit;

namespace RootsAndRemedies.Tests;

/// <summary>The food machines in play (smokehouse, drying rack, the made-food stamp, salt pan) and their fuel and queue rules.</summary>
public class MachineTests
{
    // A workbench to build at, and the player 3 m aside so that the machine stands 2 m in front.
    private static readonly string[] Bench = { "devcommands", "/give Wood 30", "/give Stone 40", "/give RoundLog 10", "/give RNR_Clay 2", "/build piece_workbench", "/goto 3 0" };

    private static string[] Lines(params object[] parts) =>
        Bench.Concat(parts.SelectMany(p => p as string[] ?? new[] { (string)p })).ToArray();

    private static string[] Times(int n, string line) => Enumerable.Repeat(line, n).ToArray();

    private static int Count(string output, string text) => output.Split(text).Length - 1;

    [Fact]
    public void SmokehouseSmokesAtTheTierOfTheWoodBurned()
    {
        var output = HostRun.Run(Lines("/build RNR_Smokehouse", "/look RNR_Smokehouse", "/hover", "/give DeerStew 1", "/give FineWood 4", "/give Wood 1",
            "/use DeerStew", Times(4, "/use FineWood"), "/use Wood", "/hover", "/wait 1799", "/near", "/wait 1", "/near", "/give SmokedFish 1", "/use SmokedFish"));
        Assert.Contains("Clay Smokehouse (Wood 0/50)\n[<color=yellow><b>E</b></color>] Add Wood", output.Replace("\r", ""));
        Assert.Contains("Clay Smokehouse (1/12)", output);
        Assert.Contains("Clay Smokehouse (Wood 4/50, Fine)", output);
        // Plain wood while fine wood burns is refused; the food comes out after 30 minutes, not before.
        Assert.Equal(1, Count(output, "[Message] Wrong item"));
        Assert.Equal(1, Count(output, "RNR_F05_SmokedDeerStew_T2(Clone) x1 at"));
        // Smoked fish goes in to be smoked twice.
        Assert.Contains("[Message] Added Smoked Fish", output);
    }

    [Fact]
    public void DryingRackTakesTwelveAndOneTierOfWoodAtATime()
    {
        var output = HostRun.Run(Lines("/give Wood 4", "/build RNR_DryingRack", "/give CarrotSoup 13", Times(13, "/use CarrotSoup"), "/give ElderBark 4",
            Times(4, "/use Wood"), "/use ElderBark", "/wait 300", "/near", Times(4, "/use ElderBark"), "/wait 300", "/near", "/hover"),
            prepare: HostRun.Config("[Garden]\nDryingRackMinutes = 5\n"));
        Assert.Equal(1, Count(output, "[Message] It's full"));
        // Elder bark is refused while wood burns, and taken once the fire is out.
        Assert.Equal(1, Count(output, "[Message] Wrong item"));
        Assert.Equal(2, Count(output, "RNR_F04_DriedCarrotSoup(Clone) x1 at"));
        Assert.Equal(1, Count(output, "RNR_F04_DriedCarrotSoup_T3(Clone) x1 at"));
        Assert.Contains("Wicker Drying Rack (10/12)", output);
    }

    [Fact]
    public void TheMadeFoodStampComesOutOnTheSmokedFood()
    {
        var output = HostRun.Run(Lines("/build RNR_Smokehouse", "/give DeerStew 1 pt.food=Anna pt.fooddur=5 pt.foodfresh=2", "/use DeerStew",
            "/give DeerStew 1", "/use DeerStew", "/give ElderBark 8", Times(8, "/use ElderBark"), "/wait 299", "/near", "/wait 1", "/near", "/wait 300", "/near"),
            prepare: HostRun.Config("[Garden]\nSmokehouseMinutes = 5\n"));
        // The stamped stew is done after 5 minutes and the plain one 5 minutes later, without a stamp.
        Assert.Equal(2, Count(output, "RNR_F05_SmokedDeerStew_T3(Clone) x1 {pt.food=Anna, pt.fooddur=5, pt.foodfresh=2} at"));
        Assert.Equal(1, Count(output, "RNR_F05_SmokedDeerStew_T3(Clone) x1 at"));
    }

    [Fact]
    public void SaltPanBoilsFourStonesIntoKaolinAndKeepsTheRest()
    {
        var output = HostRun.Run(Lines("/give Wood 31", "/give Resin 1", "/build RNR_SaltPan", "/hover", "/use Resin", Times(51, "/use Wood"), "/hover",
            Times(5, "/use Stone"), "/wait 300", "/near", "/hover", Times(3, "/use Stone"), "/wait 180", "/near"));
        Assert.Contains("Clay Salt Pan (Wood 0/50)", output);
        Assert.Contains("Clay Salt Pan (Wood 50/50)", output);
        Assert.Equal(1, Count(output, "[Message] Wrong item"));
        Assert.Equal(1, Count(output, "[Message] It's full"));
        // Five stones burned five wood and made one Kaolin; the fifth and three more make the second.
        Assert.Contains("Clay Salt Pan (Wood 45/50)", output);
        Assert.Equal(1 + 2, Count(output, "RNR_Kaolin(Clone) x1 at"));
    }

    [Theory]
    [InlineData(49.0001f, 1f, 1)]
    [InlineData(49.5f, 1f, 0)]
    [InlineData(3100f, 60f, -2)]
    public void FuelSpaceCountsWholeWoods(float fuel, float secondsPerWood, int space) =>
        Assert.Equal(space, ProcessingRules.FuelSpace(fuel, secondsPerWood));

    [Theory]
    [InlineData(0, new[] { 0, 0, 0 }, false, 0, false)]
    [InlineData(0, new[] { 3, 2, 0 }, false, 1, false)]
    [InlineData(0, new[] { 3, 2, 0 }, true, 2, false)]
    [InlineData(2, new[] { 1, 4, 0 }, false, 2, false)]
    [InlineData(2, new[] { 1, 0, 0 }, false, 0, true)]
    [InlineData(3, new[] { 0, 0, 0 }, true, 0, false)]
    public void FuelTierFollowsTheBurningWood(int burning, int[] have, bool best, int tier, bool blocked)
    {
        Assert.Equal(tier, ProcessingRules.ChooseFuelTier(burning, have, best, out var other));
        Assert.Equal(blocked, other);
    }

    [Theory]
    [InlineData(2, 5, 12, 9)]
    [InlineData(2, 5, 9, -1)]
    [InlineData(5, 5, 1, 0)]
    public void RackSlotShowsTheQueueFromTheHead(int slot, int head, int queue, int index) =>
        Assert.Equal(index, ProcessingRules.RackIndex(slot, head, queue));

    [Theory]
    [InlineData(1, 4, -1)]
    [InlineData(1, 5, 4)]
    public void ShelfStartsAtItsFirstFood(int shelf, int queue, int first) =>
        Assert.Equal(first, ProcessingRules.ShelfIndex(shelf, queue));
}
