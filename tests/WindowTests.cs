/*
 * Host tests of the food window on the smokehouse. With the RuneheimQOL mod, alt-interact opens
 * this window in place of Runeheim's, which stays reachable through a button, and ticked items are
 * kept per machine. Every script starts from a shared setup that builds a workbench and a
 * smokehouse and faces it.
 */
using Xunit;

namespace RootsAndRemedies.Tests;

/// <summary>The food machine window, opened on the mod's smokehouse when Runeheim QOL is installed.</summary>
public class WindowTests
{
    // A workbench, a smokehouse 2 m in front of the player, and the player facing it.
    private static readonly string[] Smokehouse =
    {
        "devcommands", "/give Wood 15", "/build piece_workbench", "/goto 0 4", "/give Stone 20", "/give RoundLog 10",
        "/give RNR_Clay 1", "/build RNR_Smokehouse", "/look RNR_Smokehouse",
    };

    /// <summary>
    /// Puts the shared setup in front of the given commands, so every run starts with the
    /// smokehouse in view.
    /// </summary>
    private static string[] Lines(params string[] more) => [.. Smokehouse, .. more];

    [Fact]
    public void AltInteractOpensTheFoodWindowInPlaceOfRuneheims()
    {
        // Each "/look RNR_Smokehouse" starts the next part of the output.
        var output = HostRun.Run(Lines(
            "/interact alt", "/screen", "/click Stamina", "/screen",
            "/look RNR_Smokehouse", "/click Eitr", "/screen", "/click Runeheim window", "/screen",
            "/look RNR_Smokehouse", "/interact shift", "/click Close", "/interact alt", "/key Escape", "/screen",
            "/give Stone 15", "/goto 6 0", "/build piece_oven", "/look piece_oven", "/interact alt", "/screen",
            "/look RNR_Smokehouse", "/interact alt", "/screen", "/kill Player", "/screen"), "--mods RuneheimQOL");
        Assert.DoesNotContain("No button shows", output);
        // Splitting on "Facing RNR_Smokehouse" gives one part per /look at it, and the setup's own
        // look opens parts[1].
        var parts = output.Split("Facing RNR_Smokehouse");
        foreach (var shown in new[] { "Clay Smokehouse", "HP", "Stamina", "Eitr", "TAKE FROM CHESTS", "PUT INTO CHESTS", "[ ] Wood",
            "[ ] Deer Stew", "[ ] Smoky Deer Stew", "Runeheim window", "Close", "Nothing in this category." })
            Assert.Contains(shown, parts[1]);
        Assert.DoesNotContain("Runeheim QOL", parts[1]);
        // The Runeheim window button shows Runeheim's own window exactly once; it lists Eyescream
        // instead of the stews.
        var qol = parts[2].Split("Runeheim QOL: Clay Smokehouse");
        Assert.Equal(2, qol.Length);
        Assert.Contains("[ ] Eyescream", qol[0]);
        Assert.DoesNotContain("Deer Stew", qol[0]);
        Assert.DoesNotContain("TAKE FROM CHESTS", qol[1]);
        // Escape closes the food window before the next screen, and the oven gets only Runeheim's
        // window.
        Assert.DoesNotContain("TAKE FROM CHESTS", parts[3]);
        Assert.Contains("Runeheim QOL: Stone oven", parts[3]);
        // Dying closes the open food window.
        var death = parts[4].Split("Player died.");
        Assert.Contains("TAKE FROM CHESTS", death[0]);
        Assert.DoesNotContain("TAKE FROM CHESTS", death[1]);

        // Without RuneheimQOL, alt and shift interact only give the host's "nothing to process"
        // message.
        var without = HostRun.Run(Lines("/interact alt", "/interact shift", "/screen"));
        Assert.Contains("[Message] You don't have anything to process", without);
        Assert.DoesNotContain("TAKE FROM CHESTS", without);
    }

    [Fact]
    public void TicksStayOnTheirMachine()
    {
        var output = HostRun.Run(Lines(
            "/interact alt", "/click Deer Stew", "/click Smoky Deer Stew", "/click Close",
            "/look RNR_Smokehouse", "/interact alt", "/screen", "/click Deer Stew", "/key Escape",
            "/look RNR_Smokehouse", "/interact alt", "/screen", "/key Escape",
            "/give Stone 20", "/give Wood 5", "/give RoundLog 10", "/give RNR_Clay 1", "/goto 3 4", "/build RNR_Smokehouse",
            "/interact alt", "/screen"), "--mods RuneheimQOL");
        Assert.DoesNotContain("No button shows", output);
        var parts = output.Split("Facing RNR_Smokehouse");
        // Ticks set before Close are still there when the same machine reopens, and Wood stays
        // unticked.
        Assert.Contains("[x] Deer Stew", parts[2]);
        Assert.Contains("[x] Smoky Deer Stew", parts[2]);
        Assert.Contains("[ ] Wood", parts[2]);
        // Then the same machine reopened, and a second smokehouse 3 m away.
        var machines = parts[3].Split("The player is at 3, 4.");
        // After Deer Stew is unticked on the second visit, only Smoky Deer Stew stays ticked
        // there, while the smokehouse newly built at 3, 4 starts with nothing ticked.
        Assert.Contains("[ ] Deer Stew", machines[0]);
        Assert.Contains("[x] Smoky Deer Stew", machines[0]);
        Assert.Contains("[ ] Deer Stew", machines[1]);
        Assert.Contains("[ ] Smoky Deer Stew", machines[1]);
    }
}
