using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace RootsAndRemedies.Foods
{
    /// <summary>
    /// Smelter patches for the food ovens. The vanilla flow is kept where it fits; what a
    /// food oven must say or do itself (fuel hover text, output spawning, cook time, tier,
    /// rack head, the woods it accepts) is handed to the oven's machine or restated here.
    /// </summary>
    [HarmonyPatch(typeof(Smelter), "OnHoverAddFuel")]
    internal static class OvenFuelHoverPatch
    {
        /// <summary>
        /// Returning false replaces the vanilla hover text for food ovens; every other smelter
        /// falls through to vanilla and to any later prefix.
        /// </summary>
        private static bool Prefix(Smelter __instance, ref string __result)
        {
            var m = OvenMachine.Of(__instance);
            if (!m) return true;
            __result = m.FuelHover();
            return false;
        }
    }

    [HarmonyPatch(typeof(Smelter), "Spawn")]
    internal static class OvenSpawnPatch
    {
        /// <summary>
        /// Both positional arguments go to the oven's machine unchanged, and vanilla Spawn never
        /// runs for a food oven.
        /// </summary>
        private static bool Prefix(Smelter __instance, string __0, int __1)
        {
            var m = OvenMachine.Of(__instance);
            if (!m) return true;
            m.SpawnOutput(__0, __1);
            return false;
        }
    }

    /// <summary>
    /// The cook time per product follows the configured minutes for the smokehouse or the
    /// drying rack and is set before every vanilla tick.
    /// </summary>
    [HarmonyPatch(typeof(Smelter), "UpdateSmelter")]
    internal static class OvenTierResetPatch
    {
        private static void Prefix(Smelter __instance)
        {
            var m = OvenMachine.Of(__instance);
            if (!m) return;
            var cfg = m.Smoke ? Plugin.Instance.SmokehouseMinutes : Plugin.Instance.DryingRackMinutes;
            // With no config entry, the smelter's own m_secPerProduct stays. Otherwise 30 minutes
            // becomes 1800 seconds per product.
            if (cfg != null)
                __instance.m_secPerProduct = cfg.Value * 60f;   // minutes to seconds
        }

        /// <summary>A food oven that reached 0 by the vanilla tick must not keep its tier.</summary>
        private static void Postfix(Smelter __instance)
        {
            if (!OvenMachine.Of(__instance)) return;
            var nv = __instance.GetComponent<ZNetView>();
            // Only the ZDO owner writes, so peers never race on the tier.
            if (nv == null || !nv.IsValid() || !nv.IsOwner()) return;
            var zdo = nv.GetZDO();
            // This follows the rule in ProcessingRules.Advance: once the fuel is gone, the tier
            // returns to 0.
            if (zdo.GetFloat(ZDOVars.s_fuel, 0f) <= 0f && zdo.GetInt("rnr_tier", 0) != 0)
                zdo.Set("rnr_tier", 0);
        }
    }

    /// <summary>
    /// Each time vanilla Smelter.RemoveOneOre takes an item off a food oven, the rack's head
    /// position moves one slot on.
    /// </summary>
    [HarmonyPatch(typeof(Smelter), "RemoveOneOre")]
    internal static class OvenHeadPatch
    {
        private static void Postfix(Smelter __instance)
        {
            if (!OvenMachine.Of(__instance)) return;
            var nv = __instance.GetComponent<ZNetView>();
            if (nv == null || !nv.IsValid() || !nv.IsOwner()) return;
            var zdo = nv.GetZDO();
            // The head wraps at Capacity (12), so head 11 becomes 0. RackIndex relies on the head
            // staying in 0..11.
            zdo.Set("rnr_head", (zdo.GetInt("rnr_head", 0) + 1) % ProcessingRules.Capacity);
        }
    }

    /// <summary>
    /// Every wood of the fuel tiers is listed for the add-wood switch.
    /// </summary>
    [HarmonyPatch(typeof(Smelter), "TryGetItems")]
    internal static class OvenItemsPatch
    {
        private static void Postfix(Smelter __instance, Switch __1, ref List<string> __2)
        {
            if (!OvenMachine.Of(__instance) || __1 != __instance.m_addWoodSwitch || __2 == null) return;
            foreach (var tier in Processing.Fuel)
            foreach (var prefab in tier)
            {
                var obj = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(prefab) : null;
                var item = obj ? obj.GetComponent<ItemDrop>() : null;
                // Vanilla may have listed a name already, so each display name is added at most
                // once.
                if (item && !__2.Contains(item.m_itemData.m_shared.m_name))
                    __2.Add(item.m_itemData.m_shared.m_name);
            }
        }
    }

    /// <summary>
    /// Rule restated: any wood of the three tiers in the inventory, with room for one more.
    /// Other switches keep vanilla CanUseItems.
    /// </summary>
    [HarmonyPatch(typeof(Smelter), "CanUseItems")]
    internal static class OvenCanUsePatch
    {
        private static bool Prefix(Smelter __instance, Player __0, Switch __1, ref bool __result)
        {
            var m = OvenMachine.Of(__instance);
            if (!m || __1 != __instance.m_addWoodSwitch) return true;
            var inv = __0.GetInventory();
            // "Room for one more" means at most m_maxFuel - 1. With a maximum of 10, a fuel of 9.5
            // refuses more wood.
            __result = m.Fuel <= __instance.m_maxFuel - 1
                       && (Processing.CountFuel(inv, 1)
                           + Processing.CountFuel(inv, 2)
                           + Processing.CountFuel(inv, 3)) > 0;
            return false;
        }
    }
}
