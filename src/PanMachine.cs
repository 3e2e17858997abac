/*
 * Makes salt pans, recognised by an RnrSaltPan component, burn wood from Processing.PanFuel and
 * turn finished units into salt. Each patch first checks PanMachine.Is and otherwise leaves the
 * vanilla Smelter behaviour in place. Adding fuel, the hover text and the use check all read the
 * fuel level stored in the ZDO. Spawning keeps a remainder counter, "rnr_stones", in the ZDO so
 * partial units carry across calls.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace RootsAndRemedies.Foods
{
    /// <summary>
    /// Recognises a salt pan and the woods it accepts as fuel.
    /// </summary>
    internal static class PanMachine
    {
        /// <summary>
        /// A smelter counts as a pan only when it exists and carries an RnrSaltPan component.
        /// </summary>
        internal static bool Is(Smelter smelter) =>
            smelter && smelter.GetComponent<RnrSaltPan>() != null;

        /// <summary>
        /// Membership is an exact prefab-name match against the PanFuel array.
        /// </summary>
        internal static bool IsFuel(string prefab) =>
            Array.IndexOf(Processing.PanFuel, prefab) >= 0;
    }

    /// <summary>
    /// Salt pans take the woods of Processing.PanFuel; every other smelter keeps its vanilla fuel.
    /// </summary>
    [HarmonyPatch(typeof(Smelter), "OnAddFuel")]
    internal static class PanAddFuelPatch
    {
        /// <summary>
        /// For pans, every path sets __result and returns false, so vanilla OnAddFuel never runs.
        /// </summary>
        private static bool Prefix(Smelter __instance, Humanoid __1, ItemDrop.ItemData __2, ref bool __result)
        {
            if (!PanMachine.Is(__instance)) return true;
            var user = __1;
            var inv = user.GetInventory();
            var nview = __instance.GetComponent<ZNetView>();

            // The pan is full once fuel exceeds max minus one: with m_maxFuel 10, a pan at 9.5 is
            // refused but one at 9 takes one more wood.
            if (nview.GetZDO().GetFloat(ZDOVars.s_fuel) > __instance.m_maxFuel - 1)
            {
                user.Message(MessageHud.MessageType.Center, "$msg_itsfull");
                __result = false;
                return false;
            }

            var fuelItem = __2;
            // A held item that is not pan fuel is rejected outright, with no fallback to searching
            // the inventory.
            if (fuelItem != null && !PanMachine.IsFuel(Processing.PrefabName(fuelItem)))
            {
                user.Message(MessageHud.MessageType.Center, "$msg_wrongitem");
                __result = false;
                return false;
            }
            // With no item given, the first pan fuel in inventory order is used.
            if (fuelItem == null)
                foreach (var it in inv.GetAllItems())
                    if (PanMachine.IsFuel(Processing.PrefabName(it))) { fuelItem = it; break; }
            if (fuelItem == null)
            {
                user.Message(MessageHud.MessageType.Center, "$msg_donthaveany Wood");
                __result = false;
                return false;
            }

            user.Message(MessageHud.MessageType.Center, "$msg_added " + fuelItem.m_shared.m_name);
            // The wood is taken from the inventory here, and the RPC then asks the owner to add
            // one unit of fuel.
            inv.RemoveItem(fuelItem, 1);
            nview.InvokeRPC("RPC_AddFuel");
            __result = true;
            return false;
        }
    }

    /// <summary>
    /// Hover text naming wood as the pan's fuel.
    /// </summary>
    [HarmonyPatch(typeof(Smelter), "OnHoverAddFuel")]
    internal static class PanFuelHoverPatch
    {
        private static bool Prefix(Smelter __instance, ref string __result)
        {
            if (!PanMachine.Is(__instance)) return true;
            var nv = __instance.GetComponent<ZNetView>();
            // Without a valid view the hover shows zero fuel; the count is rounded up, so 2.1
            // shows as 3.
            float fuel = nv && nv.IsValid() ? nv.GetZDO().GetFloat(ZDOVars.s_fuel) : 0f;
            __result = Localization.instance.Localize(
                __instance.m_name + " (Wood " + Mathf.Ceil(fuel).ToString() + "/"
                + __instance.m_maxFuel.ToString() + ")\n[<color=yellow><b>$KEY_Use</b></color>] $piece_smelter_add Wood");
            return false;
        }
    }

    /// <summary>
    /// Every four finished units make one salt; the remainder is kept across spawns
    /// instead of being lost to flooring.
    /// </summary>
    [HarmonyPatch(typeof(Smelter), "Spawn")]
    internal static class PanSpawnPatch
    {
        private static bool Prefix(Smelter __instance, string __0, int __1)
        {
            if (!PanMachine.Is(__instance)) return true;
            var nv = __instance.GetComponent<ZNetView>();
            // Without a valid network view nothing is counted or spawned, and vanilla is still
            // suppressed.
            if (!nv || !nv.IsValid()) return false;
            var zdo = nv.GetZDO();
            // Example: with 3 stored and 6 arriving, stones is 9, whole is 2, and 1 is kept for
            // the next spawn.
            int stones = zdo.GetInt("rnr_stones", 0) + __1;
            int whole = stones / 4;
            zdo.Set("rnr_stones", stones % 4);

            // The remainder is saved before this check, so spawns that make no salt still
            // accumulate. The output is the first conversion's product, whatever __0 names.
            if (whole <= 0 || __instance.m_conversion.Count == 0) return false;
            var outPrefab = __instance.m_conversion[0].m_to;
            __instance.m_produceEffects.Create(__instance.transform.position, __instance.transform.rotation);
            var drop = UnityEngine.Object.Instantiate(outPrefab.gameObject,
                    __instance.m_outputPoint.position
                    + new Vector3(UnityEngine.Random.Range(-0.15f, 0.15f), 0f,
                                  UnityEngine.Random.Range(-0.1f, 0.1f)),
                    __instance.m_outputPoint.rotation)
                .GetComponent<ItemDrop>();
            // All whole salt comes out as one stack, dropped near the output point with a small
            // random offset.
            drop.m_itemData.m_stack = whole;
            ItemDrop.OnCreateNew(drop);
            return false;
        }
    }

    /// <summary>
    /// Adds wood to the add-fuel switch's list. Only for salt pans — every other vanilla smelter
    /// keeps its own fuel.
    /// </summary>
    [HarmonyPatch(typeof(Smelter), "TryGetItems")]
    internal static class PanItemsPatch
    {
        private static void Postfix(Smelter __instance, Switch __1, ref List<string> __2)
        {
            // Wood names are added only for a pan's add-wood switch. Names already listed are
            // skipped, and prefabs missing from ObjectDB are ignored.
            if (!PanMachine.Is(__instance) || __1 != __instance.m_addWoodSwitch || __2 == null) return;
            foreach (var prefab in Processing.PanFuel)
            {
                var obj = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(prefab) : null;
                var item = obj ? obj.GetComponent<ItemDrop>() : null;
                if (item && !__2.Contains(item.m_itemData.m_shared.m_name))
                    __2.Add(item.m_itemData.m_shared.m_name);
            }
        }
    }

    /// <summary>
    /// Any pan fuel in the inventory, with room for one more.
    /// </summary>
    [HarmonyPatch(typeof(Smelter), "CanUseItems")]
    internal static class PanCanUsePatch
    {
        private static bool Prefix(Smelter __instance, Player __0, Switch __1, ref bool __result)
        {
            if (!PanMachine.Is(__instance) || __1 != __instance.m_addWoodSwitch) return true;
            float fuel = __instance.GetComponent<ZNetView>().GetZDO().GetFloat(ZDOVars.s_fuel);
            bool any = false;
            foreach (var it in __0.GetInventory().GetAllItems())
                if (PanMachine.IsFuel(Processing.PrefabName(it))) { any = true; break; }
            // Use is allowed only when fuel is at most max minus one and at least one pan fuel is
            // carried.
            __result = fuel <= __instance.m_maxFuel - 1 & any;
            return false;
        }
    }
}
