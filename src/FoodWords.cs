/*
 * Builds the tiered food-name adjectives and their localization keys, and assigns each food a
 * fixed effect line. Dish names are formed as a "$" key plus the dish. AddWords, run after every
 * language setup, registers those keys with the localized adjective. Effect picks a stamina line
 * by a stable hash of the prefab name, or a single eitr line.
 */
using System.Reflection;
using HarmonyLib;

namespace RootsAndRemedies.Foods
{
    internal static class FoodWords
    {
        internal const string EitrText = "Eitr cost when casting −1%";

        private static readonly string[] Smoke = { Tr.N("Smoky"), Tr.N("Hearty"), Tr.N("Golden") };
        private static readonly string[] Dry = { Tr.N("Crisp"), Tr.N("Crispy"), Tr.N("Crunchy") };

        /// <summary>
        /// The tier is clamped to 1..3, so 0 gives Smoky or Crisp and 5 gives Golden or Crunchy.
        /// </summary>
        private static string Adjective(bool smoke, int tier)
        {
            return (smoke ? Smoke : Dry)[System.Math.Max(1, System.Math.Min(3, tier)) - 1];
        }

        /// <summary>
        /// Example: smoke at tier 2 gives "rnr_food_hearty".
        /// </summary>
        private static string Key(bool smoke, int tier)
        {
            return "rnr_food_" + Adjective(smoke, tier).ToLowerInvariant();
        }

        /// <summary>
        /// Returns a "$" key, a space and the dish, for the game's localization to replace the key.
        /// </summary>
        internal static string Name(bool smoke, int tier, string dish)
        {
            return "$" + Key(smoke, tier) + " " + dish;
        }

        /// <summary>
        /// Registers six keys, two styles times three tiers, through the non-public AddWord found
        /// by reflection. It returns quietly when the localization or that method is missing.
        /// </summary>
        internal static void AddWords(Localization loc)
        {
            if (loc == null)
            {
                return;
            }
            MethodInfo add = AccessTools.Method(typeof(Localization), "AddWord");
            if (add == null)
            {
                return;
            }
            foreach (bool smoke in new[] { true, false })
            {
                foreach (int tier in new[] { 1, 2, 3 })
                {
                    add.Invoke(loc, new object[] { Key(smoke, tier), Tr.T(Adjective(smoke, tier)) });
                }
            }
        }

        // Which food gets which line is chosen by a hash of its prefab name, so it stays the
        // same across restarts and each time a language is set up.
        private static readonly string[] Stamina =
        {
            "attack stamina", "run stamina", "jump stamina", "block stamina", "dodge stamina"
        };

        private static readonly string[] StaminaText =
        {
            Tr.N("Attack stamina cost −1%"),
            Tr.N("Run stamina cost −1%"),
            Tr.N("Jump stamina cost −1%"),
            Tr.N("Block stamina cost −1%"),
            Tr.N("Dodge stamina cost −1%")
        };

        internal static void Effect(string prefab, bool eitr, out string effect, out string text)
        {
            if (eitr)
            {
                effect = "eitr cost";
                text = Tr.N(EitrText);
                return;
            }

            // Hash is never negative, so the remainder is a valid index in 0..4.
            int i = Hash(prefab) % Stamina.Length;
            effect = Stamina[i];
            text = StaminaText[i];
        }

        // FNV-1a over the item name, deterministic across restarts.
        internal static int Hash(string text)
        {
            unchecked
            {
                uint h = 2166136261u;
                foreach (char c in text)
                {
                    h ^= c;
                    h *= 16777619u;
                }
                return (int)(h & 0x7fffffff);
            }
        }
    }

    // Adds the adjectives whenever a language is set up.
    [HarmonyPatch(typeof(Localization), nameof(Localization.SetupLanguage))]
    internal static class FoodWordsLanguagePatch
    {
        /// <summary>
        /// Errors are swallowed so a failed registration cannot break the game's language setup.
        /// </summary>
        private static void Postfix(Localization __instance)
        {
            try { FoodWords.AddWords(__instance); }
            catch (System.Exception) { }
        }
    }
}
