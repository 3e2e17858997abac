/*
 * Counts birds that are destructibles rather than characters toward bird-kill quest objectives, as
 * a postfix on Destructible.Destroy. A bird is recognized by its prefab name or by a drop table
 * that contains Feathers. Any such bird within 120 units of the local player counts, whoever
 * destroyed it. QuestBirdCount then finds the biome at the bird's position and increments the
 * matching per-biome counter of each active quest.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace RootsAndRemedies.Foods.Quests
{
    /// <summary>
    /// Crows/seagulls are Destructible (no Character), so character patches
    /// miss them — this patch covers destructible birds.
    /// </summary>
    [HarmonyPatch(typeof(Destructible), "Destroy")]
    internal static class QuestBirdDestroyPatch
    {
        /// <summary>
        /// Falls back to the drop table, so other birds that drop Feathers also qualify; a missing
        /// component or table returns false.
        /// </summary>
        private static bool IsBird(Destructible d)
        {
            string n = Utils.GetPrefabName(d.gameObject);
            if (n == "Crow" || n == "Seagull")
            {
                return true;
            }
            DropOnDestroyed drop = d.GetComponent<DropOnDestroyed>();
            return drop != null
                && drop.m_dropWhenDestroyed != null
                && drop.m_dropWhenDestroyed.m_drops.Any(x =>
                    x.m_item && x.m_item.name == "Feathers");
        }

        private static void Postfix(Destructible __instance)
        {
            if (!__instance || !Player.m_localPlayer
                || WorldGenerator.instance == null || !IsBird(__instance))
            {
                return;
            }
            // Squared distance is compared against 120² = 14400, so no square root is needed: a
            // bird 100 units away gives 10000 and counts, while one 130 away gives 16900 and is
            // ignored.
            if ((__instance.transform.position
                     - Player.m_localPlayer.transform.position).sqrMagnitude
                > 120f * 120f)
            {
                return;
            }
            QuestBirdCount.Count(__instance.transform.position);
        }
    }

    /// <summary>
    /// Reads WorldGenerator.instance without a null check, so callers must check it first, as the
    /// postfix does.
    /// </summary>
    internal static class QuestBirdCount
    {
        internal static void Count(Vector3 where)
        {
            string biome = WorldGenerator.instance.GetBiome(where).ToString();
            foreach (QuestDef def in QuestCatalog.All)
            {
                if (QuestProgress.GetState(def) != QuestState.Active)
                {
                    continue;
                }
                int step = QuestProgress.Step(def);
                if (step >= def.Objectives.Count)
                {
                    continue;
                }
                ObjectiveDef o = def.Objectives[step];
                // Only the current step's objective counts, and only when its biome matches; the
                // variable key includes the biome, so each biome keeps its own tally.
                if (o.Kind != ObjectiveKind.BirdKill || o.Biome != biome)
                {
                    continue;
                }
                int count = 0;
                int.TryParse(QuestProgress.Var(def, "birds." + biome), out count);
                QuestProgress.SetVar(def, "birds." + biome,
                    (count + 1).ToString());
                // For example, a stored 2 against o.Count 5 logs "(3/5)".
                Plugin.Instance.LogInfo(
                    "Quest " + def.Id + ": bird killed in " + biome + " ("
                    + (count + 1) + "/" + o.Count + ").");
            }
        }
    }
}
