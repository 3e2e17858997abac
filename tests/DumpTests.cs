using System.Linq;
using Xunit;

namespace RootsAndRemedies.Tests;

/// <summary>The developer tools: built pieces copied to a file and pasted back as a local preview; the dumps without graphics.</summary>
public class DumpTests
{
    [Fact]
    public void CopyAreaAndPaste()
    {
        var output = HostRun.Run(new[]
        {
            "devcommands", "/give Wood 10", "/give Stone 10", "/build piece_workbench", "rnr spawn food F05", "/goto 3 0", "/build piece_cauldron", "/goto 0 0",
            "rnr copyarea hut 0 0 0 10", "rnr copyarea hut 0 0", "rnr copyarea hut 500 0 500",
            "rnr paste hut", "/near 7", "rnr copyarea again 0 0 6 3", "rnr paste nosuch", "rnr paste clear", "/near 7",
            "rnr dumploc StoneHouse", "rnr dumpnear", "rnr dumpsprites items",
        });
        Assert.Contains("Saved 2 objects to ", output);
        Assert.Contains("copy-hut.txt: ", output);
        Assert.Contains("(left out: creatures, items, plants, trees: ", output);
        Assert.Contains("rnr copyarea <name> <x> <y> <z> [radius 3-60, default 15]", output);
        Assert.Contains("No saved objects within 15 m of (500, 0, 500).", output);
        // Turned to face the player, 8 m ahead: the workbench 2 m in front of the centre is 6 m away.
        Assert.Contains("Pasted hut: 2 parts, 8 m in front of you.", output);
        Assert.Contains("piece_workbench(Clone) at 6.0 m (no ZDO)", output);
        Assert.Contains("piece_cauldron(Clone) at 6.7 m (no ZDO)", output);
        Assert.Contains("No saved objects within 3 m of (0, 0, 6).", output);
        Assert.Contains("copy-nosuch.txt (rnr copyarea first).", output);
        Assert.Contains("Removed 1 pasted copies.", output);
        Assert.Equal(2, output.Split('\n').Count(line => line.EndsWith("(no ZDO)")));
        Assert.Equal(3, output.Split('\n').Count(line => line.StartsWith("No graphics device (dedicated server): nothing to dump.")));
    }
}
