/*
 * Feeds console lines to a host run and checks the printed text for food tiers, eating slots, cost
 * changes, badges and translations. Each host test strips "\r" so that "\n" matches on any
 * platform. The last test instead writes a Swedish file next to the plug-in assembly and calls
 * RootsNames.Translate in this process, so it must reset the language afterwards. Translation
 * returns a prepare action that places a German file in the run folder before the host starts.
 */
using System;
using System.IO;
using System.Linq;
using RootsAndRemedies.Foods;
using Xunit;

namespace RootsAndRemedies.Tests;

/// <summary>The foods in play: tooltip, one slot per dish, stamina and eitr effects, badges, tier words and translations.</summary>
public class FoodTests
{
    [Fact]
    public void TooltipShowsTheBaseDurationTheTierMarkAndEffect()
    {
        // The tooltips cover three stews: tier 2, the base tier and the game's own stew, in that
        // order.
        var output = HostRun.Run(new[] { "/give RNR_F05_SmokedDeerStew_T2", "/tooltip RNR_F05_SmokedDeerStew_T2", "/tooltip RNR_F05_SmokedDeerStew", "/tooltip DeerStew" }).Replace("\r", "");
        Assert.Contains("Hearty Deer Stew\n", output);
        // Tier 2 adds 6 minutes and 2% to block cost, while the base tier below adds 5 minutes and
        // 1%.
        Assert.Contains("$item_food_duration: <color=orange>30m</color> <color=#FF0000>+6min</color>\n<color=#FF0000>Block stamina cost −2%</color>", output);
        Assert.Contains("Smoky Deer Stew\n", output);
        Assert.Contains("<color=orange>30m</color> <color=#FF0000>+5min</color>\n<color=#FF0000>Block stamina cost −1%</color>", output);
        // The split needs a newline before the name, so "Hearty Deer Stew\n" does not split the
        // text. Element [1] therefore starts at the game stew's own tooltip.
        var game = output.Split("\nDeer Stew\n")[1];
        Assert.Contains("$item_food_duration: <color=orange>30m</color>\n$item_food_regen", game);
        Assert.DoesNotContain("#FF0000", game);
    }

    [Fact]
    public void EveryTierOfADishTakesOneSlot()
    {
        var output = HostRun.Run(new[]
        {
            "/give RNR_F05_SmokedDeerStew", "/give RNR_F05_SmokedDeerStew_T3", "/give DeerStew", "/give RNR_F03_DriedQueensJam",
            "/eat RNR_F05_SmokedDeerStew", "/eat RNR_F05_SmokedDeerStew_T3", "/eat DeerStew", "/foods",
            "/wait 1100", "/eat RNR_F05_SmokedDeerStew_T3", "/foods", "/eat RNR_F03_DriedQueensJam", "/foods",
        });
        // Eating tier 3 while the smoky tier is in a slot is refused under tier 3's name, and the
        // game's Deer Stew is refused too. Every tier shares one slot with the dish.
        Assert.Contains("[Message] You can't eat more Golden Deer Stew", output);
        Assert.Contains("[Message] You can't eat more Deer Stew", output);
        // Three /foods listings follow the last "Nothing happened." line. The first shows smoky at
        // 2100 s (30 min + 5 min). After the 1100 s wait, the second shows golden at 2220 s (30
        // min + 7 min). The third shows golden again plus the jam.
        var lists = output.Replace("\r", "").Split("Nothing happened.\n").Last().Split("\n").Where(l => l.Contains(" s left")).ToArray();
        Assert.Equal(new[] { "Smoky Deer Stew: 2100 s left", "Golden Deer Stew: 2220 s left", "Golden Deer Stew: 2220 s left", "Crisp Queens Jam: 2100 s left" }, lists);
    }

    [Fact]
    public void FoodsLowerStaminaAndEitrCostsAndRaiseRegeneration()
    {
        // The nine foods are eaten in three groups of three, with a 2300 s wait between groups.
        // That wait is longer than the 2220 s that the longest tier lasts, so each group's effects
        // are gone before the next group is eaten.
        var foods = new[] { "RNR_F03_DriedQueensJam", "RNR_F15_SmokedWolfJerky_T2", "RNR_F19_SmokedFishWraps_T3", "RNR_F04_DriedCarrotSoup", "RNR_F01_SmokedBoarJerky_T2", "RNR_F24_SmokedHoneyGlazedChicken_T3", "RNR_F05_SmokedDeerStew_T2", "RNR_F46_DriedBakedPoteitr", "RNR_F17_SmokedEyescream_T3" };
        var all = new[] { "/stamina run", "/stamina jump", "/stamina attack", "/stamina block", "/stamina dodge", "/stamina regen", "/eitr StaffFireball", "/eitr BowAshlands" };
        var lines = foods.Select(f => "/give " + f).Concat(all)
            .Concat(foods.Take(3).Select(f => "/eat " + f)).Append("/stamina run").Append("/stamina jump").Append("/wait 2300")
            .Concat(foods.Skip(3).Take(3).Select(f => "/eat " + f)).Concat(new[] { "/stamina jump", "/stamina attack", "/stamina dodge", "/stamina run", "/wait 2300" })
            .Concat(foods.Skip(6).Select(f => "/eat " + f)).Concat(all).ToArray();
        var output = HostRun.Run(lines).Replace("\r", "");
        var game = "Stamina run: 10 per second\nStamina jump: 10\nStamina attack: 20\nStamina block: 10\nStamina dodge: 10\nStamina regen: 5 per second\nEitr cast: 30\nEitr draw: 10 per second\n";
        // The first group cuts running from 10 to 9.5 per second and leaves jumping at 10.
        Assert.Contains(game + "Stamina run: 9.5 per second\nStamina jump: 10\n", output);
        // With the first foods expired, running is back to 10 per second. The second group gives
        // 10 × 0.99 = 9.9 for a jump and 20 × 0.98 = 19.6 for an attack.
        Assert.Contains("Stamina jump: 9.9\nStamina attack: 19.6\nStamina dodge: 9.8\nStamina run: 10 per second\n", output);
        // In the third group, eitr cast is 30 × 0.98 = 29.4, and regeneration rises by 1%, from 5
        // to 5.05.
        Assert.Contains("Stamina run: 10 per second\nStamina jump: 10\nStamina attack: 20\nStamina block: 9.8\nStamina dodge: 10\nStamina regen: 5.05 per second\nEitr cast: 29.4\nEitr draw: 9.8 per second\n", output);
    }

    [Fact]
    public void BadgesMarkTheModsFoodsOnSlotsHotbarAndTooltip()
    {
        var output = HostRun.Run(new[] { "/give RNR_F05_SmokedDeerStew_T2", "/give RNR_F03_DriedQueensJam", "/give Wood", "/tooltip RNR_F05_SmokedDeerStew_T2", "/screen", "/tooltip Wood", "/screen" }).Replace("\r", "");
        // parts[0] holds output from before the Wood tooltip, and parts.Last() holds the final
        // /screen output.
        var parts = output.Split("\nWood\n");
        // Only the first two inventory elements and hotbar slots carry a badge, because those hold
        // the two mod foods; Wood in the third gets none.
        foreach (var slot in new[] { "Element 0", "Element 1", "Slot 1", "Slot 2" }) Assert.Contains("[badge RNR food mark] on " + slot + "\n", parts.Last());
        // The space tag after the name leaves room for the tooltip mark.
        Assert.Contains("Hearty Deer Stew<space=1.3em>\n", parts[0]);
        Assert.Contains("[badge RNR tooltip mark] on Topic", parts[0]);
        Assert.DoesNotContain("[badge RNR tooltip mark]", parts.Last());
        Assert.DoesNotContain("on Element 2\n", output);
        Assert.DoesNotContain("on Slot 3\n", output);
    }

    [Fact]
    public void TierWordsStayAndTranslate()
    {
        var tiers = new[] { "RNR_F05_SmokedDeerStew", "RNR_F05_SmokedDeerStew_T2", "RNR_F05_SmokedDeerStew_T3", "RNR_F03_DriedQueensJam", "RNR_F03_DriedQueensJam_T2", "RNR_F03_DriedQueensJam_T3" };
        var english = HostRun.Run(tiers.Select(t => "/give " + t).Concat(new[] { "/language English", "/inventory" }).ToArray());
        foreach (var word in new[] { "Smoky Deer", "Hearty Deer", "Golden Deer", "Crisp Queens", "Crispy Queens", "Crunchy Queens" }) Assert.Contains("(" + word, english);

        var lines = new[] { "/give RNR_F05_SmokedDeerStew_T2", "/give RNR_Clay", "/tooltip RNR_Clay", "/language German", "/inventory" };
        // The file turns "Hearty" into "Herzhafter" and "Clay" into "Ton", but the inventory still
        // shows "Deer Stew".
        var german = HostRun.Run(lines, "--language German", Translation("{\"Smoked Deer Stew\": \"Geräucherter Hirscheintopf\", \"Fine\": \"Fein\", \"Hearty\": \"Herzhafter\", \"Clay\": \"Ton\"}"));
        Assert.Contains("(Herzhafter Deer Stew)", german);
        Assert.Contains("\nTon\n", german.Replace("\r", ""));
        // A file that breaks after some entries gives none of them.
        var broken = HostRun.Run(lines, "--language German", Translation("{\"Hearty\": \"Herzhafter\", \"Clay\": \"Ton\", \"Fine\": "));
        Assert.Contains("Translations: the German file could not be read", broken);
        // With the file unreadable, the tier word and the clay name stay in English.
        Assert.Contains("(Hearty Deer Stew)", broken);
        Assert.Contains("\nClay\n", broken.Replace("\r", ""));
    }

    [Fact]
    public void NamesWithATierLabelTranslateBothParts()
    {
        // This file lives beside the built plug-in, not in a run folder, so the finally block must
        // remove it.
        var file = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location)!, "Translations", "RootsAndRemedies.Swedish.json");
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, "{\"Smoked Deer Stew\": \"Rökt hjortgryta\", \"Fine\": \"Fin\"}");
        try
        {
            Localization.SetLanguage("Swedish");
            Assert.Equal("Rökt hjortgryta", RootsNames.Translate("Smoked Deer Stew"));
            Assert.Equal("Rökt hjortgryta [Fin]", RootsNames.Translate("Smoked Deer Stew [Fine]"));
            // No "Best" entry exists, so the label stays while the name is still translated.
            Assert.Equal("Rökt hjortgryta [Best]", RootsNames.Translate("Smoked Deer Stew [Best]"));
            // With "Great", the whole string comes back unchanged.
            Assert.Equal("Smoked Deer Stew [Great]", RootsNames.Translate("Smoked Deer Stew [Great]"));
            // "Deer Stew" has no entry, so nothing is translated, not even the known label "Fine".
            Assert.Equal("Deer Stew [Fine]", RootsNames.Translate("Deer Stew [Fine]"));
        }
        finally
        {
            File.Delete(file);
            // The folder is deleted only when it is empty, so files placed there by anything else
            // survive.
            if (!Directory.EnumerateFileSystemEntries(Path.GetDirectoryName(file)!).Any()) Directory.Delete(Path.GetDirectoryName(file)!);
            // The language is reset to English so that tests in this process that run afterwards
            // see English names.
            Localization.SetLanguage("English");
        }
    }

    /// <summary>
    /// The German file must sit under the run folder's
    /// BepInEx/config/RootsAndRemedies/Translations/German path for the host to find it.
    /// </summary>
    private static Action<string> Translation(string json) => folder =>
    {
        var path = Path.Combine(folder, "BepInEx", "config", "RootsAndRemedies", "Translations", "German");
        Directory.CreateDirectory(path);
        File.WriteAllText(Path.Combine(path, "RootsAndRemedies.json"), json);
    };
}
