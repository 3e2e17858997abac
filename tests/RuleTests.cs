/*
 * Unit tests call the food rules directly, without the host: command parsing, the eaten-food
 * percent, value reduction and multipliers, tooltip rewriting, and tier variants built from the
 * catalog.
 */
using System.Collections.Generic;
using RootsAndRemedies.Foods;
using Xunit;

namespace RootsAndRemedies.Tests;

public class RuleTests
{
    /// <summary>
    /// Each case gives the expected Valid flag with the Id, Amount and Tier the request holds.
    /// Amount and Tier default to 1, and an invalid request keeps what it parsed, as in "spawn f99"
    /// (upper-cased), an amount of 25 or a tier of 4.
    /// </summary>
    [Theory]
    [InlineData("spawn food F05 3 2", true, "F05", 3, 2)]
    [InlineData("spawn 4", true, null, 4, 1)]
    [InlineData("spawn f99", false, "F99", 1, 1)]
    [InlineData("list", true, null, 1, 1)]
    [InlineData("list all", false, null, 1, 1)]
    [InlineData("spawn food 25", false, null, 25, 1)]
    [InlineData("spawn F05 2 4", false, "F05", 2, 4)]
    [InlineData("spawn F05 2 3 extra", false, "F05", 2, 3)]
    [InlineData("eat F05", false, null, 1, 1)]
    [InlineData("", false, null, 1, 1)]
    public void CommandGrammar(string line, bool valid, string id, int amount, int tier)
    {
        // RemoveEmptyEntries turns the empty line into an empty token array, which must parse as
        // invalid.
        var request = FoodCommandRequest.Parse(line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries));
        Assert.Equal(valid, request.Valid);
        Assert.Equal(id, request.Id);
        Assert.Equal(amount, request.Amount);
        Assert.Equal(tier, request.Tier);
    }

    [Fact]
    public void PercentCountsEachSourceOnceAtItsBestTierAndTheThreeBest()
    {
        var foods = new[] { Pair("A", 1), Pair("A", 3), Pair("B", 2), Pair("C", 1), Pair("D", 2) };
        Assert.Equal(0.06f, FoodRules.Percent(foods), 5);
        // Source A eaten twice at tier 1 still gives 0.01, so it is counted once, and an empty
        // array gives 0.
        Assert.Equal(0.01f, FoodRules.Percent(new[] { Pair("A", 1), Pair("A", 1) }), 5);
        Assert.Equal(0f, FoodRules.Percent(new KeyValuePair<string, int>[0]));
    }

    [Fact]
    public void ReduceAndMultiplier()
    {
        // 10 reduced by 20 at 0.02 gives 9.6. A reduction past zero, 1 against 200, stops at 0,
        // and a negative percent leaves the value unchanged.
        Assert.Equal(9.6f, FoodRules.Reduce(10, 20, 0.02f), 5);
        Assert.Equal(0f, FoodRules.Reduce(1, 200, 0.02f));
        Assert.Equal(10f, FoodRules.Reduce(10, 20, -0.5f));
        // Multiplier is 1 − p, or 1 + p when the flag is set; a negative p gives 1.
        Assert.Equal(0.98f, FoodRules.Multiplier(0.02f), 5);
        Assert.Equal(1.03f, FoodRules.Multiplier(0.03f, true), 5);
        Assert.Equal(1f, FoodRules.Multiplier(-1f));
    }

    [Fact]
    public void TooltipRewritesTheDurationLineOnce()
    {
        // The 36m duration becomes 30m plus a red "+6min". The effect line follows in red with its
        // 1% scaled to 2%, and a second pass changes nothing.
        var text = "Food\n$item_food_duration: <color=orange>36m</color>\nmore";
        var once = FoodRules.Tooltip(text, "30m", "Block stamina cost −1%", 2);
        Assert.Equal("Food\n$item_food_duration: <color=orange>30m</color> <color=#FF0000>+6min</color>\n<color=#FF0000>Block stamina cost −2%</color>\nmore", once);
        Assert.Equal(once, FoodRules.Tooltip(once, "30m", "Block stamina cost −1%", 2));
    }

    [Fact]
    public void WithTierNamesPrefabsAndBase()
    {
        // Tier 3 of catalog entry 4 takes the "[Best]" name and a _T3 prefab, and keeps the entry
        // as Base. Asking it for tier 1 returns that very entry.
        var stew = FoodCatalog.All[4];
        var best = stew.WithTier(3);
        Assert.Equal("Smoked Deer Stew [Best]", best.Name);
        Assert.Equal("RNR_F05_SmokedDeerStew_T3", best.Prefab);
        Assert.Same(stew, best.Base);
        Assert.Same(stew, best.WithTier(1));
        Assert.Equal("Smoked Deer Stew [Fine]", best.WithTier(2).Name);
        Assert.True(best.Smoked);
    }

    private static KeyValuePair<string, int> Pair(string source, int tier) => new(source, tier);
}
