using System.Linq;
using Xunit;

namespace RootsAndRemedies.Tests;

/// <summary>The quests' objectives in the world: targets found and marked, steps advanced by what the player does,
/// the props, creatures and items the quests place, the dungeon stage and the counters.</summary>
public class QuestWorldTests
{
    private const string Trader = "--mods ImmersiveTrader=1.2.0";

    private static readonly string[] Accept = { "/look midka", "/interact shift", "/click Accept", "/key Escape" };

    private static string[] Lines(params string[][] parts) => new[] { "devcommands", "god" }.Concat(parts.SelectMany(p => p)).ToArray();

    [Fact]
    public void BuildingQuestFromAcceptToTurnIn()
    {
        var output = HostRun.Run(Lines(Accept, new[]
        {
            "/wait 1", "/screen", "/goto 598 280", "/wait 1", "/near 10", "/goto 600 240", "/wait 1", "/screen", "/goto 600 200", "/wait 1", "/near 6", "/pickup", "/wait 1", "/screen",
            "/goto 0 2", "/look midka", "/interact shift", "/inventory",
        }), Trader);
        // The stone house in the black forest is found and circled on the map.
        Assert.Contains("Quest midka_q1_supplies: 1 matching locations in the world (StoneHouse), 1 usable.", output);
        var parts = output.Split("The player is at ");
        Assert.Contains("[Map] EventArea pin  at ", parts[0]);
        // Far from it nothing is there; near it the marker step is done, at it the house stands and the crate lies in it.
        Assert.Contains("Nothing within 10 m.", parts[1]);
        Assert.Contains("<color=#59D959>- Search for Midka's old hiding place</color>", parts[2]);
        Assert.Contains("- Find the ruined stone house  <color=#999999>", parts[2]);
        Assert.Contains("RNR_MidkaSupplies(Clone) x1", parts[3]);
        Assert.Equal(4, parts[3].Split("stone_wall_1x1(Clone) at 4.0 m").Length - 1);
        Assert.Contains("<color=#59D959>- Search the building for Midka's medical supplies</color>", parts[3]);
        Assert.Contains("- Return to Midka with the crate", parts[3]);
        // Shift+E at Midka with the crate completes the quest and pays; the crate is kept for the next one.
        Assert.Contains("Quest completed: For a Darker Day", parts[4]);
        Assert.Contains("Coins x100 (Coins)", parts[4]);
        Assert.Contains("RNR_MidkaSupplies x1", parts[4]);
    }

    [Fact]
    public void TrollAtTheCaveAndMikisLetterInside()
    {
        var output = HostRun.Run(Lines(new[] { "rnr quest complete midka_q1_supplies" }, Accept, new[]
        {
            "/goto -500 560", "/wait 1", "/near 100", "/goto -500 630", "/wait 1", "/near 50", "/screen", "/kill Troll", "/wait 1", "/screen",
            "/look dungeon_entrance", "/hover", "/interact", "/wait 7", "/screen", "/goto RNR_MikiLetter", "/pickup", "/wait 1", "/screen",
            "/eat RNR_MikiLetter", "/wait 1", "/screen", "/look dungeon_exit", "/interact", "/goto 0 2", "/look midka", "/interact shift",
        }), Trader);
        var parts = output.Replace("\r", "").Split("The player is at ");
        // No troll far from the cave; near its mouth a two-star troll stands, and its death advances the kill step.
        Assert.Contains("Nothing within 100 m.", parts[1]);
        Assert.Contains("quest troll (2 stars) spawned at the cave entrance", parts[2]);
        Assert.Contains("Troll(Clone) {health 600/600", parts[2]);
        var killed = parts[2].Split("Troll(Clone) died.");
        Assert.Contains("- Kill the Troll at the cave entrance  <color=#999999>", killed[0]);
        Assert.Contains("<color=#59D959>- Kill the Troll at the cave entrance</color>", killed[1]);
        // Through the entrance into the cave: after a while Miki's remains and letter lie on a floor of its rooms.
        Assert.Contains("[<color=yellow><b>E</b></color>] Enter", killed[1]);
        Assert.Contains("Miki's remains and letter placed inside at", killed[1]);
        Assert.Contains("Added Miki Ninety's Letter", parts[3]);
        // Reading it advances the step; with the letter and the crate the quest is turned in.
        Assert.Contains("- Read Miki Ninety's letter\n", parts[3]);
        Assert.Contains("Miki Ninety's Letter\nA letter in Miki Ninety's crooked hand.", parts[3]);
        Assert.Contains("<color=#59D959>- Read Miki Ninety's letter</color>", parts[3]);
        Assert.Contains("Quest completed: Ninety to One", parts[4]);
    }
}
