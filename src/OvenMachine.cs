using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace RootsAndRemedies.Foods
{
    /// <summary>
    /// Marks our food machines for the food window. The oven's machine is the only one, so
    /// the marker is its base class and GetComponent finds either name.
    /// </summary>
    internal abstract class RnrFoodMachine : MonoBehaviour
    {
    }

    /// <summary>
    /// The machine of the smokehouse and the drying rack, added by Processing.Configure. The
    /// vanilla Smelter keeps the queue, the fuel and the tick; this keeps the wood tier (ZDO
    /// rnr_tier), the stamps of the queued foods (ZDO rnr_stamps) and the foods shown on the
    /// rack, and makes the tiered output.
    /// </summary>
    internal sealed class OvenMachine : RnrFoodMachine
    {
        /// <summary>
        /// True for the smokehouse, false for the drying rack. Public so that it is copied from
        /// the prefab to every placed machine.
        /// </summary>
        public bool Smoke;

        private Smelter smelter;
        private ZNetView nview;
        // The stamp of the stack being added, and that of the food that just came off the queue.
        private string incoming;
        private string finished;
        private readonly string[] shown = new string[ProcessingRules.Capacity];
        private readonly GameObject[] shownFoods = new GameObject[ProcessingRules.Capacity];

        internal static OvenMachine Of(Smelter smelter) => smelter.GetComponent<OvenMachine>();

        private void Awake()
        {
            smelter = GetComponent<Smelter>();
            nview = GetComponent<ZNetView>();
            if (Valid) nview.Register<int>("RnR_SetTier", RPC_SetTier);
        }

        // Only the ZDO owner writes the tier, as it does the fuel.
        private void RPC_SetTier(long sender, int tier)
        {
            if (nview.IsOwner()) nview.GetZDO().Set("rnr_tier", tier);
        }

        private bool Valid => nview && nview.IsValid();

        internal float Fuel => Valid ? nview.GetZDO().GetFloat(ZDOVars.s_fuel) : 0f;

        /// <summary>The tier of the wood burning now, 0 when none is.</summary>
        private int Tier => Valid ? nview.GetZDO().GetInt("rnr_tier", 0) : 0;

        internal string FuelHover()
        {
            var tier = Tier;
            return Localization.instance.Localize(
                smelter.m_name + " (Wood " + Mathf.Ceil(Fuel).ToString() + "/" + smelter.m_maxFuel.ToString()
                + (tier > 0 ? ", " + FoodRules.TierLabel(tier) : "")
                + ")\n[<color=yellow><b>$KEY_Use</b></color>] $piece_smelter_add Wood");
        }

        /// <summary>
        /// One wood goes in: the offered one, or with none offered one of the tier
        /// ProcessingRules.ChooseFuelTier picks from what the user carries. The tier it burns
        /// at is kept in rnr_tier.
        /// </summary>
        internal bool AddFuel(Humanoid user, ItemDrop.ItemData offered)
        {
            var inv = user.GetInventory();
            // Fuel counts whole woods, so one wood is one unit here.
            if (ProcessingRules.FuelSpace(Fuel, 1f) < 1)
            {
                user.Message(MessageHud.MessageType.Center, "$msg_itsfull");
                return false;
            }
            var have = new int[3];
            for (var t = 1; t <= 3; t++)
                have[t - 1] = offered == null ? Processing.CountFuel(inv, t)
                    : Array.IndexOf(Processing.Fuel[t - 1], Processing.PrefabName(offered)) >= 0 ? 1 : 0;
            // The tier only counts while wood burns; the tick resets it once the fuel is gone.
            var tier = ProcessingRules.ChooseFuelTier(Fuel > 0f ? Tier : 0, have, false, out var blocked);
            if (tier == 0)
            {
                user.Message(MessageHud.MessageType.Center,
                    offered != null || blocked ? "$msg_wrongitem" : "$msg_donthaveany Wood");
                return false;
            }
            var wood = offered ?? inv.GetAllItems()
                .First(i => Array.IndexOf(Processing.Fuel[tier - 1], Processing.PrefabName(i)) >= 0);
            user.Message(MessageHud.MessageType.Center, "$msg_added " + wood.m_shared.m_name);
            inv.RemoveItem(wood, 1);
            nview.InvokeRPC("RPC_AddFuel");
            nview.InvokeRPC("RnR_SetTier", tier);
            return true;
        }

        /// <summary>
        /// The output of the queued food at the tier of the burning wood (prefab suffix _T2 or
        /// _T3), carrying the stamp of the food that came off the queue.
        /// </summary>
        internal void SpawnOutput(string ore, int stack)
        {
            var conversion = smelter.m_conversion.FirstOrDefault(c => c.m_from && c.m_from.name == ore);
            var stamp = finished;
            finished = null;
            if (conversion == null) return;
            var tier = Tier;
            // A tier that failed to register gives the tier-1 food rather than none.
            var prefab = (tier > 1 ? ObjectDB.instance.GetItemPrefab(conversion.m_to.name + "_T" + tier) : null)
                         ?? conversion.m_to.gameObject;
            smelter.m_produceEffects.Create(transform.position, transform.rotation);
            var drop = Instantiate(prefab, smelter.m_outputPoint.position, smelter.m_outputPoint.rotation)
                .GetComponent<ItemDrop>();
            drop.m_itemData.m_stack = stack;
            OvenStamp.Write(drop.m_itemData, stamp);
            ItemDrop.OnCreateNew(drop);
        }

        internal void SetIncoming(string stamp) => incoming = stamp;

        internal void ClearIncoming() => incoming = null;

        internal int QueueLength() => smelter.GetQueueSize();

        /// <summary>
        /// After an add: when the queue grew, its new last entry gets the incoming stamp
        /// (empty for a plain food). Either way the incoming stamp is used up.
        /// </summary>
        internal void StampQueued(int countBefore)
        {
            var stamp = incoming ?? "";
            incoming = null;
            if (QueueLength() <= countBefore) return;
            var stamps = Stamps();
            // Entries queued without a known stamp count as plain.
            while (stamps.Count < countBefore) stamps.Add("");
            stamps.RemoveRange(countBefore, stamps.Count - countBefore);
            stamps.Add(stamp);
            nview.GetZDO().Set("rnr_stamps", string.Join("\n", stamps));
        }

        /// <summary>The head of the queue leaves: its stamp waits for SpawnOutput.</summary>
        internal void StampFinished()
        {
            var stamps = Stamps();
            finished = stamps.Count > 0 ? stamps[0] : "";
            if (stamps.Count == 0) return;
            stamps.RemoveAt(0);
            nview.GetZDO().Set("rnr_stamps", string.Join("\n", stamps));
        }

        private List<string> Stamps()
        {
            var text = nview.GetZDO().GetString("rnr_stamps", "");
            return text.Length == 0 ? new List<string>() : text.Split('\n').ToList();
        }

        /// <summary>
        /// Shows the queued foods: the drying rack keeps each food on its slot while the head
        /// (ZDO rnr_head) moves on; the smokehouse fills its three shelves of four from the
        /// front of the queue.
        /// </summary>
        private void Update()
        {
            if (!Valid) return;
            var zdo = nview.GetZDO();
            var count = QueueLength();
            var head = zdo.GetInt("rnr_head", 0);
            for (var slot = 0; slot < ProcessingRules.Capacity; slot++)
            {
                int index;
                if (Smoke)
                {
                    var first = ProcessingRules.ShelfIndex(slot / 4, count);
                    index = first < 0 || first + slot % 4 >= count ? -1 : first + slot % 4;
                }
                else index = ProcessingRules.RackIndex(slot, head, count);
                Show(slot, index < 0 ? "" : zdo.GetString("item" + index, ""));
            }
        }

        private void Show(int slot, string prefab)
        {
            if (shown[slot] == prefab) return;
            shown[slot] = prefab;
            if (shownFoods[slot]) Destroy(shownFoods[slot]);
            var item = prefab.Length > 0 ? ObjectDB.instance.GetItemPrefab(prefab) : null;
            var filter = item ? item.GetComponentInChildren<MeshFilter>(true) : null;
            var look = filter ? filter.GetComponent<MeshRenderer>() : null;
            if (!look) return;
            var food = new GameObject("rnr_food" + slot);
            food.transform.SetParent(transform, false);
            // Three rows of four, 25 cm apart, the lowest half a metre up.
            food.transform.localPosition = new Vector3((slot % 4 - 1.5f) * 0.25f, 0.5f + slot / 4 * 0.35f, 0f);
            food.AddComponent<MeshFilter>().sharedMesh = filter.sharedMesh;
            food.AddComponent<MeshRenderer>().sharedMaterials = look.sharedMaterials;
            shownFoods[slot] = food;
        }
    }

    /// <summary>
    /// The game's OnAddFuel takes its one fuel item only; food ovens take every wood of
    /// Processing.Fuel through their machine.
    /// </summary>
    [HarmonyPatch(typeof(Smelter), "OnAddFuel")]
    internal static class OvenAddFuelPatch
    {
        private static bool Prefix(Smelter __instance, Humanoid __1, ItemDrop.ItemData __2, ref bool __result)
        {
            var m = OvenMachine.Of(__instance);
            if (!m) return true;
            __result = m.AddFuel(__1, __2);
            return false;
        }
    }
}
