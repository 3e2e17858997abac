using System.Linq;
using Xunit;

namespace RootsAndRemedies.Tests;

/// <summary>The sea: the Brinewyrm and its two forms, the test encounter, and the encounter steps of Grimvald's quests.</summary>
public class WyrmTests
{
    private const string Trader = "--mods ImmersiveTrader=1.2.0";
    // Three foods and a minute of their healing: enough health to live through the air form's spits.
    private static readonly string[] Fed =
    {
        "devcommands", "/give RNR_F05_SmokedDeerStew_T3", "/give RNR_F04_DriedCarrotSoup_T3", "/give RNR_F01_SmokedBoarJerky_T3",
        "/eat RNR_F05_SmokedDeerStew_T3", "/eat RNR_F04_DriedCarrotSoup_T3", "/eat RNR_F01_SmokedBoarJerky_T3", "/wait 60",
    };
    // Grimvald's first two quests done; a boat built at the shore and the player on its deck.
    private static float Speed(string line) => float.Parse(line.Split("moving ")[1].Split(" m/s")[0], System.Globalization.CultureInfo.InvariantCulture);

    private static string[] Quest(string done, params string[] then) => new[]
    {
        "devcommands", "rnr quest complete grimvald_q1_recipe", "rnr quest complete grimvald_q2_barrels", done,
        "/goto grimvald", "/look grimvald", "/interact shift", "/click Track", "/click Accept", "/key Escape",
        "/goto 0 1134", "/give FineWood 30", "/give Resin 20", "/build Karve", "/goto Karve",
    }.Concat(then).ToArray();

    [Fact]
    public void WaterFormDivesAirFormSpitsPlungesAndWaterFormResurfaces()
    {
        var output = HostRun.Run(Fed.Concat(new[]
        {
            "/goto 0 1130", "rnr spawn wyrm", "/near 30", "/hit RNR_Brinewyrm 600", "/wait 7", "/near 40", "/foods",
            "/goto 0 1130", "/wait 5", "/near 40", "/goto 0 1130", "/wait 5", "/near 40",
            "/goto 0 1130", "/hit RNR_Brinewyrm 200", "/wait 6", "/near 40", "rnr spawn wyrm air", "/near 40",
        }).ToArray());
        var parts = output.Split("The player is at 0, 1130.");
        Assert.Contains("R&R Brinewyrm: registered (5 prefabs)", output);
        // The water form lies on the water 22 m ahead; below half its health it dives and the air form rises with it.
        Assert.Contains("RNR_Brinewyrm(Clone) {health 1000/1000, size 0.6, 0.0 m over the water} at 22.0 m", parts[1]);
        Assert.Contains("RNR_Brinewyrm(Clone) takes 600 damage: health 400/1000.", parts[1]);
        Assert.Contains("RNR_BrinewyrmAir(Clone) {health 400/1000, size 2.2, ", parts[1]);
        Assert.DoesNotContain("RNR_Brinewyrm(Clone) {", parts[1].Split("takes 600")[1]);
        // Its spit poisons the player.
        Assert.Contains("Effect RNR_BrinePoison: ", parts[1]);
        // After its third spit it plunges and vanishes with a splash; 3 s later the water form rises, roars and stays.
        Assert.DoesNotContain("RNR_BrinewyrmAir(Clone)", parts[2]);
        Assert.Contains("sfx_water_splash(Clone)", parts[2]);
        Assert.Contains("RNR_Brinewyrm(Clone) {health 400/1000, size 0.6, -1.2 m over the water}", parts[3]);
        Assert.Contains("sfx_serpent_alerted(Clone)", parts[3]);
        Assert.Contains("RNR_Brinewyrm(Clone) {health 200/1000, size 0.6, -1.2 m over the water}", parts[4]);
        Assert.Contains("RNR_BrinewyrmAir(Clone) {health 1000/1000, size 2.2, 8.0 m over the water} at 23.4 m", parts[4]);
        Assert.Equal(1, parts[4].Split('\n').Count(line => line.StartsWith("RNR_BrinewyrmAir(Clone)")));
    }

    [Fact]
    public void WyrmSettingsHoldAtTheNextStart()
    {
        var output = HostRun.Run(Fed.Concat(new[] { "/goto 0 1130", "rnr spawn wyrm", "rnr spawn wyrm air", "/near 40", "/wait 8", "/near 40", "/foods" }).ToArray(), "",
            HostRun.Config("[Brinewyrm]\nWyrmHealth = 1500\nWyrmWaterScale = 0.8\nWyrmAirScale = 3\nWyrmSpitInterval = 10\n"));
        Assert.Contains("RNR_Brinewyrm(Clone) {health 1500/1500, size 0.8, 0.0 m over the water} at 22.0 m", output);
        Assert.Contains("RNR_BrinewyrmAir(Clone) {health 1500/1500, size 3.0, 8.0 m over the water} at 23.4 m", output);
        // One spit in 8 s (25 damage and the poison's 5 a second), so no third attack and no plunge.
        var later = output.Split("The player is at 0, 1130.")[1].Split("Spawned Brinewyrm (air).")[1].Split("RNR_BrinewyrmAir(Clone)")[2];
        Assert.Contains("Health: 55/115", later);
        Assert.DoesNotContain("sfx_water_splash", later);
    }

    [Fact]
    public void TestEncounterShoalBoilAndSerpents()
    {
        var output = HostRun.Run(new[]
        {
            "devcommands", "/goto 0 1500", "rnr encounter", "/effects", "/goto 0 1530", "/wait 3", "/goto 0 1560", "/goto 0 1530", "/wait 3", "/effects",
            "/wait 2", "/effects", "/wait 5.5", "/effects", "/near 20", "/hit Serpent 900", "/hit Serpent 900", "/hit Serpent 900", "/wait 3", "/near 20",
        }, Trader, HostRun.Config("[Quests]\nShoalSize = 45\n"));
        var parts = output.Split("The player is at 0, 1530.");
        Assert.Contains("Test encounter 40 m ahead of you: shoal now, then stay within 15 m for 5 s.", parts[0]);
        var calm = parts[0].Split('\n').Single(line => line.StartsWith("RNR Shoal at 40.0 m: 45 models moving "));
        Assert.InRange(Speed(calm), 2f, 4f);
        var effects = parts[2].Split('\n').Where(line => line.StartsWith("RNR ")).ToList();
        // Leaving the 15 m before 5 s starts the wait over: 3 s after coming back nothing boils yet; 2 s later the water
        // boils and the fish panic.
        Assert.StartsWith("RNR Shoal at 10.0 m: 45 models", effects[0]);
        Assert.StartsWith("RNR Shoal at 10.0 m: 45 models", effects[1]);
        Assert.True(Speed(effects[1]) > 4f);
        Assert.Equal("RNR Boil at 10.0 m: 0 models moving 0.0 m/s, 5 of 5 particle systems emitting", effects[2]);
        // 5 s later three serpents rise around the boil, the shoal is gone and the boil dies down.
        Assert.Equal("RNR Boil at 10.0 m: 0 models moving 0.0 m/s, 0 of 5 particle systems emitting", effects[3]);
        Assert.Equal(4, effects.Count);
        var boil = parts[2];
        Assert.Equal(3, boil.Split('\n').Count(line => line.StartsWith("Serpent(Clone) {health 800/800, size 1.0, -0.5 m over the water}")));
        Assert.Equal(3, boil.Split('\n').Count(line => line.EndsWith(", dead.")));
        // Their own trophy drops are taken away, meat and scales stay; the test encounter has no quest, so no trophy floats.
        Assert.Contains("SerpentMeat(Clone) x1", boil);
        Assert.DoesNotContain("TrophySerpent", boil);
    }

    [Fact]
    public void ShoalQuestFledAndItsReport()
    {
        var output = HostRun.Run(Quest("rnr quest list",
            "/sail pin", "rnr quest list", "/sail RNR Shoal", "rnr quest list", "/wait 6", "/sail 0 1140", "rnr quest list", "/screen",
            "/goto grimvald", "/look grimvald", "/interact shift", "/screen"), Trader);
        // Near the shoal's circle the Near step is done; at the shoal by boat the EnterByBoat step.
        Assert.Contains("grimvald_q3_shoal [grimvald] Active step 1", output);
        Assert.Contains("grimvald_q3_shoal [grimvald] Active step 2", output);
        // Sailing off while the water boils: beyond 180 m once the serpents are up it is "fled", and the report asks
        // for what was seen.
        Assert.Contains("grimvald_q3_shoal [grimvald] Active step 3", output);
        Assert.Contains("- Tell Grimvald what you saw out there", output);
        Assert.Contains("Fled? Good! A dead hero sells nothing", output);
    }

    [Fact]
    public void BrinewyrmQuestFleeResetsThenKillAndTrophyTurnIn()
    {
        var output = HostRun.Run(Quest("rnr quest complete grimvald_q3_shoal",
            "/sail pin", "/sail RNR Shoal", "/wait 6", "/sail 0 1140", "rnr quest list",
            "/sail pin", "/sail RNR Shoal", "rnr quest list", "/wait 10.5", "rnr quest list", "/hit Serpent 900", "/hit Serpent 900", "/hit Serpent 900", "/wait 3", "rnr quest list",
            "/near 3", "/pickup", "/sail 0 1140", "/goto grimvald", "/look grimvald", "/interact shift", "/screen", "rnr quest list"), Trader);
        Assert.Contains("[Message] Quest accepted: A Tale Come True", output);
        // Sailing off while the water boils sends the quest back to its first step (FleeResetsTo 0).
        var fled = output.Split("Sailed to 0, 1140.")[1].Split('\n').First(line => line.StartsWith("grimvald_q4"));
        Assert.Equal("grimvald_q4_brinewyrm [grimvald] Active step 0", fled.Trim());
        // Back at the shoal by boat, then the serpents rise: EnterByBoat and EncounterWait are done.
        Assert.Contains("grimvald_q4_brinewyrm [grimvald] Active step 1", output);
        Assert.Contains("grimvald_q4_brinewyrm [grimvald] Active step 2", output);
        // Back again and all three killed: the trophy floats where the fight ended, and Grimvald takes it.
        Assert.Contains("grimvald_q4_brinewyrm [grimvald] Active step 3", output);
        Assert.Contains("TrophySerpent(Clone) x1 at 0.0 m", output);
        Assert.Contains("[Message] Added Serpent trophy", output);
        Assert.Contains("By all the gods of the sea... so it's real.", output);
        Assert.Contains("grimvald_q4_brinewyrm [grimvald] Done", output);
        // Moved on to the wait far from the shoal, the quest stays there: nothing has risen to flee from yet.
        var early = HostRun.Run(Quest("rnr quest complete grimvald_q3_shoal", "rnr quest step", "/wait 1", "rnr quest list"), Trader);
        Assert.Contains("grimvald_q4_brinewyrm [grimvald] Active step 1", early);
    }
}
