/*
 * After a Destructible is destroyed, this checks whether it was a Greydwarf nest hit by the local
 * player. If so, it adds one to the "nests" variable of every active quest whose current objective
 * is DestroyNests; the count is kept as a string, so it is parsed, incremented and written back.
 */
using System;
using HarmonyLib;

namespace RootsAndRemedies.Foods.Quests
{
    /// <summary>
    /// Counts Greydwarf nests destroyed by the local player toward an active
    /// quest objective ("break N Greydwarf nests").
    /// </summary>
    [HarmonyPatch(typeof(Destructible), "Destroy")]
    internal static class QuestNestPatch
    {
        private static void Postfix(Destructible __instance, HitData hit)
        {
            // A destroyed or missing instance gives an empty name, which never contains the nest
            // name, so the method returns before reading hit.
            if (!(__instance
                    ? Utils.GetPrefabName(__instance.gameObject)
                    : string.Empty).Contains("GreydwarfNest")
                || hit == null
                || hit.GetAttacker() != Player.m_localPlayer)
            {
                return;
            }
            foreach (QuestDef def in QuestCatalog.All)
            {
                if (QuestProgress.GetState(def) != QuestState.Active)
                {
                    continue;
                }
                int step = QuestProgress.Step(def);
                if (step >= def.Objectives.Count
                    || def.Objectives[step].Kind
                        != ObjectiveKind.DestroyNests)
                {
                    continue;
                }
                int count = 0;
                // A missing or non-numeric value leaves count at 0, so the first nest stores "1".
                int.TryParse(QuestProgress.Var(def, "nests"), out count);
                QuestProgress.SetVar(def, "nests",
                    (count + 1).ToString());
            }
        }
    }
}
