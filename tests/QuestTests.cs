using System.IO;
using System.Linq;
using RootsAndRemedies.Foods.Quests;
using Xunit;

namespace RootsAndRemedies.Tests;

/// <summary>The quests: the module's start, the trader's quest window, progress and rewards, the HUD and map, and rnr quest.</summary>
public class QuestTests
{
    private const string Trader = "--mods ImmersiveTrader=1.2.0";

    private static int Count(string text, string line) => text.Replace("\r", "").Split('\n').Count(l => l == line);

    [Fact]
    public void MidkasWindowAcceptsTracksAndAborts()
    {
        var output = HostRun.Run(new[]
        {
            "devcommands", "/look midka", "/screen",
            "/look midka", "/interact shift", "/screen", "/click Track", "/click Accept", "/screen", "/key Escape", "/wait 1", "/screen",
            "/look midka", "/interact shift", "/click Untrack", "/key Escape", "/wait 1", "/screen",
            "/look midka", "/interact shift", "/click Track", "/key Escape", "/wait 1", "/screen",
            "/look midka", "/interact shift", "/click Abort", "rnr quest list", "/goto 0 14", "/wait 1", "/screen",
            "/goto 0 2", "/look midka", "/interact shift", "/screen", "/kill Player", "/screen",
        }, Trader);
        var parts = output.Split("Facing midka").Skip(1).ToArray();
        // Before the window opens the crosshair names her; while it is open only its title does.
        Assert.Equal(1, Count(parts[0], "Midka"));
        var window = parts[1];
        Assert.Equal(1, Count(window.Split("The button Track is disabled.")[0], "Midka"));
        foreach (var shown in new[] { "For a Darker Day", "• Find the ruined stone house", "100", "Coins", "Leather scraps", "Minor healing mead", "Abort", "Track", "Accept" })
            Assert.Contains(shown, window);
        // Locked quests are not listed; Abort and Track wait for an accepted quest.
        Assert.DoesNotContain("Ninety to One", window);
        Assert.Contains("The button Track is disabled.", window);
        Assert.Contains("Quest accepted: For a Darker Day", window);
        Assert.Contains("Accepted", window);
        // Escape closes the window; the HUD tracks the quest and the map circles the found stone house.
        var hud = window.Split("Accepted").Last();
        Assert.Contains("<color=#FFD140>For a Darker Day</color>", hud);
        Assert.Contains("- Search for Midka's old hiding place", hud);
        Assert.Contains("[Map] EventArea pin  at ", hud);
        Assert.Contains("circle 100 m across", hud);
        // Untrack takes it off the HUD, Track puts it back.
        Assert.DoesNotContain("<color=#FFD140>For a Darker Day</color>", parts[2]);
        Assert.Contains("<color=#FFD140>For a Darker Day</color>", parts[3]);
        Assert.Contains("Quest aborted: For a Darker Day", parts[4]);
        Assert.Contains("midka_q1_supplies [midka] Available", parts[4]);
        // 10 m away from her the window closes, and so it does when the player dies.
        Assert.DoesNotContain("Abort", parts[4].Split("The player is at 0, 14.")[1].Split("The player is at 0, 2.")[0]);
        var death = parts[5].Split("Player died.");
        Assert.Contains("Accept", death[0]);
        Assert.DoesNotContain("Accept", death[1]);
    }

    [Fact]
    public void TurnInAtTheTraderAndDeliveryLine()
    {
        var output = HostRun.Run(new[]
        {
            "devcommands", "/look midka", "/interact shift", "/click Accept", "/key Escape", "rnr quest step", "rnr quest step",
            "/look midka", "/interact shift", "/screen", "/key Escape",
            "rnr quest complete midka_q1_supplies", "rnr quest complete midka_q2_miki", "rnr quest open midka", "/click Accept", "/key Escape", "rnr quest step", "rnr quest step",
            "/give RNR_MidkaSupplies 2", "/give Raspberry 10", "/give Mushroom 10", "/give Thistle 2", "/goto -60 47", "/look rudy_warg", "/interact shift", "/screen", "/inventory",
        }, Trader);
        var parts = output.Split("Facing ");
        // Without the crate nothing is handed in: the window shows the quest still in progress.
        var window = parts[2].Split("Accepted")[0];
        Assert.Contains("In progress", window);
        Assert.DoesNotContain("Quest completed", window);
        // At Rudy the delivery shows his line in the text viewer and takes the goods; no quest window opens.
        Assert.Contains("Rudy Warg\nMidka sent this?", parts[3].Replace("\r", ""));
        Assert.DoesNotContain("Accept", parts[3]);
        Assert.DoesNotContain("Raspberry", parts[3].Split("Midka sent this?")[1]);
        // Of the two crates one is left.
        Assert.Equal(1, Count(parts[3].Split("Midka sent this?")[1], "RNR_MidkaSupplies x1 (Midka's Medical Supplies)"));
    }

    [Fact]
    public void QuestCommands()
    {
        var output = HostRun.Run(new[]
        {
            "devcommands", "rnr quest", "rnr quest complete nosuch", "rnr quest frob", "rnr quest goto midka_q1_supplies",
            "rnr quest step", "rnr quest complete midka_q1_supplies", "/inventory", "rnr quest list", "rnr quest reset midka_q1_supplies",
            "rnr quest reset", "rnr quest list", "rnr quest open troldad", "/screen", "rnr quest dumpui", "rnr quest dumpprefabs Troll",
            "rnr quest open midka", "/click Accept", "/wait 1", "rnr quest goto midka_q1_supplies",
        }, Trader);
        var list = output.Replace("\r", "").Split("No quest matches")[0].Split('\n');
        Assert.Equal(30, list.Count(l => l.EndsWith("] Available") || l.EndsWith("] Locked")));
        Assert.Contains("midka_q1_supplies [midka] Available", output);
        Assert.Contains("midka_q2_miki [midka] Locked", output);
        Assert.Contains("No quest matches 'nosuch'.", output);
        Assert.Contains(QuestCommand.Help, output);
        Assert.Contains("This quest has no target yet", output);
        Assert.Contains("No tracked quest.", output);
        Assert.Contains("Coins x100 (Coins)", output);
        Assert.Contains("midka_q2_miki [midka] Available", output);
        Assert.Contains("Reset midka_q1_supplies.", output);
        Assert.Contains("All quest progress reset.", output);
        Assert.Contains("Jackie's Supper", output);
        Assert.Contains("Quest window skin:", output);
        Assert.Contains("rnr_prefabs.txt", output);
        Assert.Contains("Teleporting to the target of midka_q1_supplies (600, 200).", output);
    }

    [Fact]
    public void StartFollowsTheItemSource()
    {
        string settings = null;
        var quests = HostRun.Run(new[] { "devcommands", "rnr quest list" }, "", HostRun.Config("[Items]\nItemSource = Quests\n"),
            folder => settings = File.ReadAllText(Path.Combine(folder, "BepInEx", "config", "pl.rootsandremedies.foods.cfg")));
        Assert.Contains("ImmersiveTrader not found: trader quest panel (Shift+E) is unavailable.", quests);
        Assert.Contains("R&R quest items: 16/16", quests);
        foreach (var entry in new[] { "[Quests]", "HudOffsetX = -30", "HudOffsetY = -290", "ShoalSize = 30", "WyrmHealth = 1000", "WyrmWaterScale = 0.6", "WyrmAirScale = 2.2", "WyrmSpitInterval = 2" })
            Assert.Contains(entry, settings);
        // With the quests off, Shift+E at Midka opens no window and rnr quest is a word rnr does not know.
        var world = HostRun.Run(new[] { "devcommands", "/look midka", "/interact shift", "/screen", "rnr quest list" }, Trader, HostRun.Config("[Items]\nItemSource = World\n"));
        Assert.DoesNotContain("For a Darker Day", world);
        Assert.DoesNotContain("midka_q1_supplies", world);
        Assert.Contains("rnr spawn food [Fxx]", world);
    }

    [Fact]
    public void ClientsQuestsFollowTheServersItemSource()
    {
        // The client's own file says one thing, its server's the other: the server's admin-only setting is in force.
        string Client(string own, string server, params string[] lines) => HostRun.Run(new[] { "devcommands", "god" }.Concat(lines).ToArray(), Trader + " --client admin",
            folder => { HostRun.Config("[Items]\nItemSource = " + own + "\n")(folder); HostRun.Config("[Items]\nItemSource = " + server + "\n", "server")(folder); });
        Assert.DoesNotContain("For a Darker Day", Client("Quests", "World", "/look midka", "/interact shift", "/screen"));
        Assert.Contains("Quest accepted: For a Darker Day", Client("World", "Quests", "/look midka", "/interact shift", "/click Accept"));
        // A boss killed with the quests off is no error.
        var boss = Client("World", "World", "/goto 2000 1000", "/wait 1", "/hit Bonemass 100", "/hit Bonemass 5000", "/wait 1");
        Assert.Contains("Bonemass(Clone) takes 5000 damage: health 0/5000, dead.", boss);
        Assert.DoesNotContain("Quest boss patch", boss);
    }

    [Fact]
    public void MikisLetterReadBeforeItsStepChangesNothing()
    {
        var output = HostRun.Run(new[]
        {
            "devcommands", "rnr quest complete midka_q1_supplies", "rnr quest open midka", "/click Accept", "/key Escape",
            "/give RNR_MikiLetter", "/eat RNR_MikiLetter", "/wait 1", "rnr quest list",
        }, Trader);
        Assert.StartsWith(" step 0", output.Split("midka_q2_miki [midka] Active")[1]);
    }
}
