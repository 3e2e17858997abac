/*
 * Once the item database holds items and recipes, this scans every item prefab and derives
 * processed variants for foods made by a recipe, a cooking station or a smelter. Each such dish
 * that is not already catalogued gets three registered tiers. Each feast piece gets two things:
 * its first ingredient becomes a material with three tiers, and the feast gets three tier variants
 * paid with those materials. Finally the results become conversions on the smokehouse and the
 * drying rack. Start must run first to hook the item events, and Run scans at most once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace RootsAndRemedies.Foods;

/// <summary>
///     Foods added by other mods are not known until their prefabs exist.
///     <para>
///         Cooked and processed food is found from the recipes and the station conversions
///         of the game and of other mods, not from their names.
///     </para>
/// </summary>
internal static class FoodScan
{
    /// <summary>
    /// Dish definitions whose three tiers all registered, in ordinal prefab-name order.
    /// </summary>
    internal static readonly List<FoodDefinition> Dishes = [];
    /// <summary>
    /// Holds the feast material definitions, not the feast pieces, and only those whose feast tiers
    /// all registered.
    /// </summary>
    internal static readonly List<FoodDefinition> Feasts = [];

    /// <summary>
    /// Set before scanning, so a scan that throws is not retried by the other event.
    /// </summary>
    private static bool done;

    internal static void Start()
    {
        // Both events are hooked because either may come first; the done flag keeps a second call
        // from scanning again.
        ItemManager.OnItemsRegisteredFejd += Run;
        ItemManager.OnItemsRegistered += Run;
    }

    private static void Run()
    {
        if (done) return;
        var db = ObjectDB.instance;
        // Leaving without setting done lets a later event retry once the database is filled.
        if (db == null || db.m_items == null || db.m_items.Count == 0 ||
            db.m_recipes == null || db.m_recipes.Count == 0) return;
        done = true;
        try
        {
            Scan(db);
        }
        catch (Exception e)
        {
            Plugin.Instance.LogProblem("Foods of the game and of other mods failed: " + e);
        }
    }

    /// <summary>
    /// Sorting by name in ordinal order makes registration order independent of database order.
    /// </summary>
    private static string SortKey(GameObject o)
    {
        return o.name;
    }

    private static void Scan(ObjectDB db)
    {
        // The words must be loaded before any FoodWords.Effect call below.
        FoodWords.AddWords(Localization.instance);

        // Every item that a recipe, a cooking station or a smelter produces.
        var converted = new HashSet<string>();
        foreach (var r in db.m_recipes)
            if (r && r.m_item)
                converted.Add(r.m_item.gameObject.name);
        // Prefabs starting with RNR_ are skipped, so conversions on this mod's own machines,
        // including those Take adds, never mark an item as produced.
        foreach (var kind in new[] { typeof(CookingStation), typeof(Smelter) })
            foreach (var pair in PrefabManager.Cache.GetPrefabs(kind))
            {
                // A cache entry may be the GameObject itself or a component on it.
                var prefab = pair.Value as GameObject ?? (pair.Value as Component)?.gameObject;
                if (!prefab || prefab.name.StartsWith("RNR_")) continue;
                var station = prefab.GetComponent<CookingStation>();
                if (station && station.m_conversion != null)
                    foreach (var c in station.m_conversion)
                        if (c.m_to) converted.Add(c.m_to.gameObject.name);
                var smelter = prefab.GetComponent<Smelter>();
                if (smelter && smelter.m_conversion != null)
                    foreach (var c in smelter.m_conversion)
                        if (c.m_to) converted.Add(c.m_to.gameObject.name);
            }

        // Sources that the fixed catalog already covers are not derived a second time.
        var taken = new HashSet<string>(FoodCatalog.All.Select(d => d.Source));
        var items = db.m_items.Where(i => i && i.GetComponent<ItemDrop>()).OrderBy(SortKey, StringComparer.Ordinal)
            .ToList();

        foreach (var prefab in items)
        {
            var data = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            // A dish must be consumable, burn for some time and give some health, stamina or eitr;
            // feasts are handled in the third pass.
            if (data.m_itemType != ItemDrop.ItemData.ItemType.Consumable ||
                data.m_foodBurnTime <= 0 ||
                data.m_food + data.m_foodStamina + data.m_foodEitr <= 0 ||
                prefab.GetComponent<Feast>()) continue;
            if (!converted.Contains(prefab.name) || taken.Contains(prefab.name)) continue;
            if (Plugin.OutputPrefabs.Contains(prefab.name)) continue;
            // Variants made by this mod are never used as sources of further variants.
            if (prefab.name.StartsWith("RNR_X_")) continue;

            FoodWords.Effect(prefab.name, data.m_foodEitr > 0, out var buff, out var description);

            // For a prefab named Stew the id is X_Stew and the new prefab is RNR_X_Stew.
            var def = new FoodDefinition("X_" + prefab.name, prefab.name, prefab.name,
                "RNR_X_" + prefab.name, buff, description,
                Smokes(prefab.name), false, false);
            if (Make(def)) Dishes.Add(def);
        }

        // Distinct piece tables carried by any item, collected so each feast variant can join the
        // tables that list its original.
        var materials = new List<PieceTable>();
        foreach (var prefab in items)
        {
            var data = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            if (data.m_buildPieces != null && data.m_buildPieces.m_pieces != null &&
                !materials.Contains(data.m_buildPieces)) materials.Add(data.m_buildPieces);
        }

        foreach (var prefab in items)
        {
            var feast = prefab.GetComponent<Feast>();
            var piece = prefab.GetComponent<Piece>();
            // The first requirement that names an item becomes the feast's material; a feast
            // without a Piece or without such a requirement is skipped.
            var cost = piece && piece.m_resources != null
                ? piece.m_resources.FirstOrDefault(r => r.m_resItem != null)
                : null;
            if (!feast || cost == null) continue;

            var source = cost.m_resItem.gameObject.name;
            var data = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            // The original feast's health, stamina and eitr are stored under the material's name
            // as x, y and z.
            FoodWindow.FeastValues[source] =
                new Vector3(data.m_food, data.m_foodStamina, data.m_foodEitr);

            var material = new FoodDefinition("X_" + source, source, source,
                "RNR_X_" + source, "", "", true, true, false);
            // Slot tier minus one holds that tier's material item; if any material tier throws,
            // the feast is skipped before any feast tier is made.
            var basePrefabs = new ItemDrop[3];
            try
            {
                for (var tier = 1; tier <= 3; tier++)
                    basePrefabs[tier - 1] = Plugin.RegisterTier(material.WithTier(tier));
            }
            catch (Exception e)
            {
                Plugin.Instance.LogProblem("Feast material " + source + ": " + e.Message);
                continue;
            }

            FoodWords.Effect(prefab.name, data.m_foodEitr > 0, out var buff, out var description);

            var def = new FoodDefinition("X_" + prefab.name, prefab.name, prefab.name,
                "RNR_X_" + prefab.name, buff, description, true, false, true);
            try
            {
                for (var tier = 1; tier <= 3; tier++)
                {
                    var variant = def.WithTier(tier);
                    var feastDrop = Plugin.RegisterTier(variant);
                    var newPiece = feastDrop.GetComponent<Piece>();
                    var newFeast = feastDrop.GetComponent<Feast>();
                    // Points the feast at this tier's own item.
                    if (newFeast) newFeast.m_foodItem = feastDrop;
                    if (newPiece)
                    {
                        newPiece.m_name = variant.Display;
                        // The single requirement is the material of the same tier, in the original
                        // amounts, so a tier 2 feast costs the tier 2 material.
                        newPiece.m_resources = new[]
                        {
                            new Piece.Requirement
                            {
                                m_resItem = basePrefabs[tier - 1],
                                m_amount = cost.m_amount,
                                m_amountPerLevel = cost.m_amountPerLevel,
                                m_extraAmountOnlyOneIngredient = cost.m_extraAmountOnlyOneIngredient,
                                m_upgraderResource = cost.m_upgraderResource,
                                m_recover = cost.m_recover
                            }
                        };
                        // Every build table that offers the original feast offers this one too.
                        foreach (var materialTable in materials)
                            if (materialTable.m_pieces.Contains(prefab.gameObject) &&
                                !materialTable.m_pieces.Contains(feastDrop.gameObject))
                                materialTable.m_pieces.Add(feastDrop.gameObject);
                    }
                }

                // Reached only when all three feast tiers registered; if one throws midway,
                // earlier tiers stay registered but the material is not listed.
                Feasts.Add(material);
            }
            catch (Exception e)
            {
                Plugin.Instance.LogProblem("Feast " + prefab.name + ": " + e.Message);
            }
        }

        // Feast materials always go to the smokehouse, since they were built with the smoked flag
        // set; dishes are split by their own flag.
        Take("RNR_Smokehouse", Dishes.Concat(Feasts).Where(d => d.Smoked));
        Take("RNR_DryingRack", Dishes.Where(d => !d.Smoked));

        Plugin.Instance.LogInfo("Foods for the smokehouse and the drying rack from the game and other mods: " +
                                     Dishes.Count + " dishes and " + Feasts.Count + " feasts. Dishes: " +
                                     string.Join(", ", Dishes.Select(d => d.Source)) +
                                     (Feasts.Count > 0
                                         ? ". Feasts: " + string.Join(", ", Feasts.Select(d => d.Source))
                                         : "") + ".");
    }

    /// <summary>
    ///     Whether a food goes to the smokehouse or to the drying rack, a fixed property of
    ///     its prefab name.
    /// </summary>
    private static bool Smokes(string prefab)
    {
        // Bit 3 of the name's hash picks the machine: zero means the smokehouse.
        return (FoodWords.Hash(prefab) >> 3 & 1) == 0;
    }

    /// <summary>
    /// Registers tiers 1 to 3 and returns false on the first exception, so tiers made before it
    /// stay registered.
    /// </summary>
    private static bool Make(FoodDefinition def)
    {
        try
        {
            for (var tier = 1; tier <= 3; tier++)
                Plugin.RegisterTier(def.WithTier(tier));
            return true;
        }
        catch (Exception e)
        {
            Plugin.Instance.LogProblem("Food " + def.Source + ": " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// Adds one conversion per definition, from its source item to its variant, on the named
    /// machine. A machine without a Smelter is ignored, and a pair is skipped when either prefab is
    /// missing or has no ItemDrop.
    /// </summary>
    internal static void Take(string machine, IEnumerable<FoodDefinition> defs)
    {
        var prefab = PrefabManager.Instance.GetPrefab(machine);
        var smelter = prefab ? prefab.GetComponent<Smelter>() : null;
        if (!smelter) return;
        foreach (var def in defs)
        {
            var fromObject = PrefabManager.Instance.GetPrefab(def.Source);
            var toObject = PrefabManager.Instance.GetPrefab(def.Prefab);
            if (!fromObject || !toObject || !fromObject.GetComponent<ItemDrop>() ||
                !toObject.GetComponent<ItemDrop>()) continue;
            smelter.m_conversion.Add(new Smelter.ItemConversion
            {
                m_from = fromObject.GetComponent<ItemDrop>(),
                m_to = toObject.GetComponent<ItemDrop>()
            });
        }
    }
}
