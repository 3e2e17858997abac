/*
 * Creates an "improved" copy of each vanilla mead that can be upgraded at the preparation table.
 * Register looks up each mead prefab and keeps those that have a consume status effect. It gives
 * effects with an empty category their own category, then calls Make once per definition. Make
 * clones the prefab, copies its shared data field by field, instantiates a separate status effect
 * with an adjusted duration or cooldown, tints the icon, and registers the effect, the item and a
 * recipe. BaseTime stores each clone effect's original duration, which PotionTooltipPatch reads to
 * show the old and new values; BileYield is an independent name-to-count helper.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace RootsAndRemedies.Foods
{
    // Improved potions: key = vanilla effect name; extras are the ingredients added to the base mead.
    // The upgrade recipe consumes one base mead at the preparation table.
    internal static class Potions
    {
        /// <summary>
        /// Rule selects one of the balancing branches in Make, and Extras alternates ingredient
        /// name and amount text.
        /// </summary>
        private struct Def
        {
            internal string Effect, Rule;
            /// <summary>
            /// Make reads these in pairs, so the length must be even; an odd length or a
            /// non-numeric amount throws, and Register reports it as a failed potion.
            /// </summary>
            internal string[] Extras; // item, amount, ...
            internal Def(string effect, string rule, params string[] extras)
            {
                Effect = effect; Rule = rule; Extras = extras;
            }
        }

        private const string Fox = "RNR_FoxgloveFlowers", Lav = "RNR_LavenderFlowers", Mug = "RNR_Mugwort",
            Head = "RNR_SunflowerHead", Oil = "RNR_SunflowerOil", Bile = "RNR_FishBile", Kaolin = "RNR_Kaolin",
            Rose = "RNR_RosemaryLeaves", Oyster = "RNR_OysterMushroom", Fly = "RNR_Fly";

        /// <summary>
        /// Each Effect must also be a key of the vanilla map in Register, otherwise that entry is
        /// reported as not found.
        /// </summary>
        private static readonly Def[] Defs = {
            new Def("Potion_health_minor", "Cd", Fox, "1", Mug, "1", Head, "1"),
            new Def("Potion_stamina_minor", "Cd", Lav, "1", Mug, "1", Oil, "1"),
            new Def("Potion_poisonresist", "Long", Mug, "1", Rose, "1", Kaolin, "1", Oil, "1"),
            new Def("Potion_tasty", "Long", Lav, "1", Head, "2", Oyster, "1", Mug, "1"),
            new Def("Potion_swimmer", "Long", Bile, "1", Rose, "1", Oil, "1", Mug, "1", Kaolin, "1"),
            new Def("Potion_frostresist", "Long", Rose, "1", Oil, "1", Kaolin, "1", Mug, "1"),
            new Def("Potion_TrollPheromones", "Long", Fly, "1", Bile, "1", Oil, "1", Mug, "1"),
            new Def("Potion_strength", "Long", Oyster, "2", Bile, "1", Oil, "1", Mug, "1", Kaolin, "1"),
            new Def("Potion_health_medium", "Cd", Fox, "2", Bile, "1", Kaolin, "1", Oyster, "1", Oil, "1"),
            new Def("Potion_hasty", "Long", Bile, "1", Head, "1", Kaolin, "1", Oil, "1", Mug, "1"),
            new Def("Potion_bzerker", "Berserk", Oyster, "2", Fox, "1", Bile, "1", Oil, "1", Kaolin, "1"),
            new Def("Potion_tamer", "Long", Fly, "1", Bile, "1", Rose, "1", Mug, "1", Oil, "1"),
            new Def("Potion_BugRepellent", "Long", Fly, "2", Kaolin, "1", Oil, "1", Mug, "1"),
            new Def("Potion_barleywine", "Long", Rose, "1", Oil, "1", Kaolin, "1", Head, "1"),
            new Def("Potion_stamina_medium", "Cd", Lav, "2", Oil, "1", Kaolin, "1", Oyster, "1", Mug, "1"),
            new Def("Potion_LightFoot", "Long", Bile, "1", Fly, "1", Oil, "1", Mug, "1"),
            new Def("Potion_stamina_lingering", "Long", Bile, "1", Oil, "2", Kaolin, "1", Mug, "1"),
            new Def("Potion_health_major", "Cd", Fox, "2", Bile, "2", Oil, "1", Kaolin, "1", Oyster, "1", Mug, "1"),
            new Def("Potion_eitr_minor", "Cd", Mug, "2", Bile, "1", Oil, "1", Oyster, "1"),
            new Def("Potion_eitr_lingering", "Long", Mug, "2", Oil, "2", Kaolin, "1", Oyster, "1"),
            new Def("Potion_health_lingering", "Long", Fox, "1", Rose, "1", Oil, "2", Kaolin, "1", Mug, "1"),
        };

        /// <summary>
        /// Incremented once for each Make call that returns without throwing.
        /// </summary>
        internal static int Count;
        /// <summary>
        /// Keyed by the clone effect's name ("RNR_" plus the vanilla effect name), holding the
        /// vanilla duration from before any adjustment.
        /// </summary>
        internal static readonly Dictionary<string, float> BaseTime = new Dictionary<string, float>();

        /// <summary>
        /// Per-potion failures go to the error callback, while lookup problems are only logged and
        /// the potion is skipped.
        /// </summary>
        internal static void Register(Action<string> error)
        {
            // index existing potions by their effect
            var potions = new Dictionary<string, GameObject>();
            // Maps the expected status-effect name to the vanilla prefab name that should carry
            // it.
            var vanilla = new Dictionary<string, string>
            {
                { "Potion_health_minor", "MeadHealthMinor" }, { "Potion_stamina_minor", "MeadStaminaMinor" },
                { "Potion_poisonresist", "MeadPoisonResist" }, { "Potion_tasty", "MeadTasty" },
                { "Potion_swimmer", "MeadSwimmer" }, { "Potion_frostresist", "MeadFrostResist" },
                { "Potion_TrollPheromones", "MeadTrollPheromones" }, { "Potion_strength", "MeadStrength" },
                { "Potion_health_medium", "MeadHealthMedium" }, { "Potion_hasty", "MeadHasty" },
                { "Potion_bzerker", "MeadBzerker" }, { "Potion_tamer", "MeadTamer" },
                { "Potion_BugRepellent", "MeadBugRepellent" }, { "Potion_barleywine", "BarleyWine" },
                { "Potion_stamina_medium", "MeadStaminaMedium" }, { "Potion_LightFoot", "MeadLightfoot" },
                { "Potion_stamina_lingering", "MeadStaminaLingering" }, { "Potion_health_major", "MeadHealthMajor" },
                { "Potion_eitr_minor", "MeadEitrMinor" }, { "Potion_eitr_lingering", "MeadEitrLingering" },
                { "Potion_health_lingering", "MeadHealthLingering" },
            };
            foreach (var kv in vanilla)
            {
                var prefab = PrefabManager.Instance.GetPrefab(kv.Value);
                // Evaluates to null if the prefab is missing, has no ItemDrop, or has no item or
                // shared data; the bool tests also catch destroyed Unity objects.
                var eff = prefab && prefab.GetComponent<ItemDrop>() is ItemDrop d && d && d.m_itemData != null && d.m_itemData.m_shared != null
                    ? d.m_itemData.m_shared.m_consumeStatusEffect : null;
                if (!eff)
                {
                    Plugin.Instance.LogInfo("R&R potion prefab " + kv.Value + " missing or without effect");
                    continue;
                }
                // A name mismatch is only logged, and the prefab is still stored under the
                // expected key.
                if (eff.name != kv.Key)
                {
                    Plugin.Instance.LogInfo("R&R potion prefab " + kv.Value + " has effect " + eff.name + " (expected " + kv.Key + ")");
                }
                potions[kv.Key] = prefab!;
            }
            Plugin.Instance.LogInfo("R&R potions: found " + potions.Count + " of " + vanilla.Count + " vanilla potions");
            // give effects without a group their own one
            foreach (var def in Defs)
            {
                if (!potions.TryGetValue(def.Effect, out var baseItem)) continue;
                var se = baseItem.GetComponent<ItemDrop>().m_itemData.m_shared.m_consumeStatusEffect;
                // This changes the vanilla effect object in place and must run before Make, so the
                // instance cloned there inherits the same category as the base mead.
                if (se.m_category.Length == 0) se.m_category = "rnr_" + def.Effect;
            }
            foreach (var def in Defs)
            {
                try
                {
                    if (!potions.TryGetValue(def.Effect, out var baseItem)) { error("Potion not found for effect " + def.Effect); continue; }
                    Make(def, baseItem);
                    Count++;
                }
                catch (Exception e) { error("Potion " + def.Effect + ": " + e); }
            }
            Plugin.Instance.LogInfo("R&R improved potions: " + Count + "/" + Defs.Length);
        }

        private static void Make(Def def, GameObject baseItem)
        {
            // The clone is named "RNR_" plus the base prefab name, and the recipe's Item below
            // must match that name.
            var clone = PrefabManager.Instance.CreateClonedPrefab("RNR_" + baseItem.name, baseItem);
            var drop = clone.GetComponent<ItemDrop>();
            var src = baseItem.GetComponent<ItemDrop>().m_itemData.m_shared;
            // A fresh SharedData with every field copied, so reassigning name, description, effect
            // and icons on the clone leaves the base item's data untouched; reference-typed fields
            // that are not reassigned still point to the same objects.
            var shared = new ItemDrop.ItemData.SharedData();
            foreach (var f in typeof(ItemDrop.ItemData.SharedData).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                f.SetValue(shared, f.GetValue(src));
            drop.m_itemData = new ItemDrop.ItemData { m_shared = shared, m_dropPrefab = clone, m_stack = 1 };

            // own status-effect instance for its balancing, named with the RNR_ prefix
            var orig = src.m_consumeStatusEffect;
            // A separate instance, so changing ttl or cooldown does not alter the vanilla mead's
            // effect.
            var se = UnityEngine.Object.Instantiate(orig);
            se.name = "RNR_" + orig.name;
            // Recorded before the switch, so the tooltip can show the unmodified value.
            BaseTime[se.name] = orig.m_ttl;
            var ttl = orig.m_ttl;
            var cd = orig.m_cooldown;
            // Worked cases: "Cd" with ttl 300 gives round(240) = 240; "Long" with ttl 600 gives
            // 720; "Berserk" with cooldown 120 gives 96 and is not rounded. Any other rule leaves
            // both values unchanged.
            switch (def.Rule)
            {
                case "Cd": se.m_ttl = Mathf.Round(ttl * 0.8f); break;
                case "Long": se.m_ttl = Mathf.Round(ttl * 1.2f); break;
                case "Berserk": se.m_cooldown = cd * 0.8f; break;
            }
            // Any rule other than "Long" gets the cooldown text.
            var changeText = def.Rule == "Long" ? Tr.T("duration and cooldown 20% longer") : Tr.T("cooldown 20% shorter");
            shared.m_name = Tr.F("Improved {0}", Localization.instance.Localize(src.m_name));
            shared.m_description = Localization.instance.Localize(src.m_description)
                + "\n<color=orange>" + Tr.F("Improved with garden herbs: {0}. The effect itself is unchanged.", changeText) + "</color>";
            shared.m_consumeStatusEffect = se;
            // Always a one-element array; if the base item has no icons, Tint receives null and
            // returns null.
            shared.m_icons = new[] { Tint(src.m_icons != null && src.m_icons.Length > 0 ? src.m_icons[0] : null!) };

            // A throw here or below propagates to Register's catch, but the effect and item added
            // before the failing step stay registered.
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(se, false));
            if (!ItemManager.Instance.AddItem(new CustomItem(clone, false))) throw new Exception("Item rejected");
            var reqs = new List<RequirementConfig> { new RequirementConfig { Item = baseItem.name, Amount = 1, Recover = false } };
            // Pairs are consumed two at a time, so Potion_health_minor yields four requirements:
            // the base mead, then Fox, Mug and Head, one of each.
            for (var i = 0; i < def.Extras.Length; i += 2)
                reqs.Add(new RequirementConfig { Item = def.Extras[i], Amount = int.Parse(def.Extras[i + 1]), Recover = false });
            var recipe = new RecipeConfig
            {
                Name = "RNR_Upgrade_" + baseItem.name,
                Item = "RNR_" + baseItem.name,
                Amount = 1,
                CraftingStation = "piece_preptable",
                MinStationLevel = 1,
                Requirements = reqs.ToArray(),
            };
            if (!ItemManager.Instance.AddRecipe(new CustomRecipe(recipe))) throw new Exception("Recipe rejected");
            Plugin.Instance.LogInfo("R&R potion RNR_" + baseItem.name + ": time " + ttl + " -> " + se.m_ttl + ", cooldown " + cd + " -> " + se.m_cooldown + ", group '" + se.m_category + "'");
        }

        // brighter, warmer sprite with a golden "+" mark near the top right
        private static Sprite Tint(Sprite source)
        {
            // A null or destroyed sprite yields null.
            if (!source) return null!;
            // When this flag is set, the original sprite is reused without any GPU work.
            if (IconSizing.NoGpu) return source;
            try
            {
                var rect = source.textureRect;
                var w = (int)rect.width;
                var h = (int)rect.height;
                // The sprite may be a region of a larger texture, so the whole texture is blitted
                // and only textureRect is read back. ReadPixels reads from the active render
                // texture, which is why it is swapped in and then restored.
                var temp = RenderTexture.GetTemporary(source.texture.width, source.texture.height, 0, RenderTextureFormat.ARGB32);
                Graphics.Blit(source.texture, temp);
                var prev = RenderTexture.active;
                RenderTexture.active = temp;
                var small = new Texture2D(w, h, TextureFormat.RGBA32, false);
                small.ReadPixels(new Rect(rect.x, rect.y, w, h), 0, 0);
                small.Apply();
                RenderTexture.active = prev;
                RenderTexture.ReleaseTemporary(temp);
                var pixels = small.GetPixels();
                for (var i = 0; i < pixels.Length; i++)
                {
                    var c = pixels[i];
                    // Nearly transparent pixels keep their colour so the outline does not gain a
                    // tinted fringe.
                    if (c.a < 0.02f) continue;
                    // For example, (0.5, 0.5, 0.5) becomes (0.635, 0.555, 0.35): red and green are
                    // raised and clamped at 1, and blue is reduced.
                    pixels[i] = new Color(Mathf.Min(1f, c.r * 1.15f + 0.06f), Mathf.Min(1f, c.g * 1.05f + 0.03f), c.b * 0.7f, c.a);
                }
                // GetPixels rows start at the bottom, so 80% of the height is near the top. A
                // 64x64 icon gives cx = cy = 51 and r = max(3, 7) = 7.
                var cx = (int)(w * 0.8f);
                var cy = (int)(h * 0.8f);
                var r = Mathf.Max(3, w / 9);
                for (var dy = -r; dy <= r; dy++)
                    for (var dx = -r; dx <= r; dx++)
                    {
                        var px = cx + dx;
                        var py = cy + dy;
                        // Points of the mark that fall outside the icon are clipped.
                        if (px < 0 || py < 0 || px >= w || py >= h) continue;
                        // A diamond of radius r joined with a 3-pixel-wide cross; inside the
                        // loop's square, |d| never exceeds r, so the 1.4r bounds always hold and
                        // the bars span the full square.
                        var plus = (Mathf.Abs(dx) + Mathf.Abs(dy) <= r) || (Mathf.Abs(dx) <= 1 && Mathf.Abs(dy) <= r * 1.4f) || (Mathf.Abs(dy) <= 1 && Mathf.Abs(dx) <= r * 1.4f);
                        if (plus) pixels[py * w + px] = new Color(1f, 0.9f, 0.35f, 1f);
                    }
                small.SetPixels(pixels);
                small.Apply();
                // Centre pivot and the source's pixels-per-unit keep the new sprite the same
                // displayed size.
                return Sprite.Create(small, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), source.pixelsPerUnit);
            }
            catch (Exception e)
            {
                // Any failure falls back to the untinted sprite.
                Plugin.Instance.LogInfo("R&R potion icon tint failed: " + e.Message);
                return source;
            }
        }

        /// <summary>
        /// Matching is by lowercase substring, and the first tier that matches wins: a name
        /// containing both "perch" and "tuna" returns 2. Null or unmatched names return 3.
        /// </summary>
        internal static int BileYield(string englishName)
        {
            var n = (englishName ?? "").ToLowerInvariant();
            if (n.Contains("perch") || n.Contains("troll")) return 2;
            if (n.Contains("pike") || n.Contains("herring") || n.Contains("tetra") || n.Contains("cod")) return 3;
            if (n.Contains("grouper") || n.Contains("puffer")) return 4;
            if (n.Contains("tuna") || n.Contains("angler") || n.Contains("salmon") || n.Contains("magma") || n.Contains("lava")) return 5;
            return 3;
        }
    }

    /// <summary>
    /// Harmony postfix that rewrites the duration line in the tooltip of improved potions.
    /// </summary>
    [HarmonyPatch(typeof(SE_Stats), nameof(SE_Stats.GetTooltipString))]
    internal static class PotionTooltipPatch
    {
        private static void Postfix(SE_Stats __instance, ref string __result)
        {
            if (!__instance || __result == null) return;
            // Only clone effects recorded in BaseTime are affected, and an unchanged duration, as
            // under "Berserk", leaves the tooltip as it is.
            if (!Potions.BaseTime.TryGetValue(__instance.name, out var baseTtl)) return;
            if (Mathf.Approximately(baseTtl, __instance.m_ttl)) return;
            // Rebuilt as an exact substring, so if the tooltip prints the value in another form,
            // nothing is replaced. With base 600 and ttl 720, the orange 720 becomes a yellow
            // struck-through 600 followed by a red 720.
            var normal = "$se_ttl: <color=orange>" + __instance.m_ttl + "</color>";
            if (!__result.Contains(normal)) return;
            __result = __result.Replace(normal,
                "$se_ttl: <color=yellow><s>" + baseTtl + "</s></color> <color=red>" + __instance.m_ttl + "</color>");
        }
    }
}
