using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Managers;
using UnityEngine;

namespace RootsAndRemedies.Foods
{
    /// <summary>
    /// Sets up the three machines cloned from the oven (smokehouse, drying rack, salt pan) and
    /// holds the woods they burn.
    /// </summary>
    internal static class Processing
    {
        /// <summary>
        /// Wood prefab names per fuel tier 1..3, in the order the axes reach them: plain wood,
        /// then the woods of the bronze axe, then those of the iron axe and later.
        /// </summary>
        internal static readonly string[][] Fuel =
        {
            new[] { "Wood" },
            new[] { "FineWood", "RoundLog" },
            new[] { "ElderBark", "YggdrasilWood" }
        };

        /// <summary>The salt pan burns any wood, whatever its tier.</summary>
        internal static readonly string[] PanFuel = { "Wood", "FineWood", "RoundLog", "ElderBark", "YggdrasilWood" };

        /// <summary>
        /// The clone keeps the oven's model and switches; name, load, fuel and conversions are
        /// its own. The salt pan turns Stone into Kaolin; the smokehouse gets the smoked foods of
        /// the catalog and the drying rack the dried ones (FoodScan adds the other dishes later).
        /// </summary>
        internal static void Configure(GameObject piece, bool smokehouse, string name, bool saltPan)
        {
            var smelter = piece.GetComponent<Smelter>();
            smelter.m_name = name;
            smelter.m_maxOre = ProcessingRules.Capacity;
            smelter.m_maxFuel = ProcessingRules.FuelMax;
            // Plain wood is the fuel the game itself offers; the patches accept the others.
            smelter.m_fuelItem = PrefabManager.Instance.GetPrefab(Fuel[0][0]).GetComponent<ItemDrop>();
            // The oven's own conversions are dropped, not kept.
            smelter.m_conversion = new List<Smelter.ItemConversion>();
            if (saltPan)
            {
                smelter.m_conversion.Add(new Smelter.ItemConversion
                {
                    m_from = PrefabManager.Instance.GetPrefab("Stone").GetComponent<ItemDrop>(),
                    m_to = GardenObjects.Items["Kaolin"].GetComponent<ItemDrop>()
                });
                piece.AddComponent<RnrSaltPan>();
                return;
            }
            // One food uses 4 wood, as the piece description says, however long it takes.
            smelter.m_fuelPerProduct = 4;
            FoodScan.Take(piece.name, FoodCatalog.All.Where(food => food.Smoked == smokehouse));
            piece.AddComponent<OvenMachine>().Smoke = smokehouse;
        }

        internal static string PrefabName(ItemDrop.ItemData item) =>
            item.m_dropPrefab ? item.m_dropPrefab.name : "";

        /// <summary>How many woods of the given tier (1..3) the inventory holds.</summary>
        internal static int CountFuel(Inventory inventory, int tier)
        {
            var count = 0;
            foreach (var item in inventory.GetAllItems())
                if (Array.IndexOf(Fuel[tier - 1], PrefabName(item)) >= 0) count += item.m_stack;
            return count;
        }
    }

    /// <summary>Marks the salt pan's smelter (see PanMachine.Is).</summary>
    internal sealed class RnrSaltPan : MonoBehaviour
    {
    }
}
