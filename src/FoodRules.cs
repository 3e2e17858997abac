/*
 * Tier-dependent numbers and tooltip text for the foods: tier 1 is worth 1% and higher tiers 2%,
 * and duration and health tick clamp the tier to 1 through 3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace RootsAndRemedies.Foods
{
    internal static class FoodRules
    {
        /// <summary>
        /// Tier 2 gives (4 + 2) * 60 = 360 seconds; a tier of 0 or 5 is clamped to 1 or 3.
        /// </summary>
        internal static float ExtraSeconds(int tier) => (4 + Math.Max(1, Math.Min(3, tier))) * 60f;
        internal static float Percent(int tier) => tier <= 1 ? 0.01f : 0.02f;
        internal static int HealthTick(int tier) => Math.Max(1, Math.Min(3, tier));

        internal static string TierLabel(int tier) => tier <= 1 ? Tr.N("Poor") : tier == 2 ? Tr.N("Fine") : Tr.N("Best");

        /// <summary>
        /// Keeps the highest tier per source, then sums the best three. Example: A at 1 and 3, B at
        /// 2, C and D at 1 gives tiers 3, 2, 1, so 0.02 + 0.02 + 0.01 = 0.05.
        /// </summary>
        internal static float Percent(IEnumerable<KeyValuePair<string, int>> sourceTiers)
        {
            var best = new Dictionary<string, int>();
            foreach (var kv in sourceTiers)
                if (!best.TryGetValue(kv.Key, out var t) || kv.Value > t) best[kv.Key] = kv.Value;
            return best.Values.OrderByDescending(t => t).Take(3).Sum(t => Percent(t));
        }

        /// <summary>
        /// A negative percent counts as 0 and the result never drops below 0.
        /// </summary>
        internal static float Reduce(float current, float basis, float percent) => Math.Max(0f, current - basis * Math.Max(0f, percent));
        internal static float Multiplier(float percent, bool increase = false) => 1f + (increase ? 1f : -1f) * Math.Max(0f, percent);
        internal static string Attribute(string attribute, int tier)
            => Regex.Replace(attribute, "1%", Math.Round(Percent(tier) * 100).ToString() + "%");

        internal static string Tooltip(string text, string duration, string attribute, int tier = 1)
        {
            var mark = "<color=#FF0000>+" + (4 + Math.Max(1, Math.Min(3, tier))) + "min</color>";
            // Returns the text unchanged when the mark is already present, so repeated calls do
            // not append twice; otherwise the duration value is replaced and the mark and tier
            // attribute line are added after it.
            if (text.Contains(mark)) return text;
            return Regex.Replace(text, @"(\$item_food_duration:\s*<color=orange>)[^<]*(</color>)",
                m => m.Groups[1].Value + duration + m.Groups[2].Value + " " + mark + "\n<color=#FF0000>" + Attribute(attribute, tier) + "</color>");
        }
    }
}
