/*
 * Counts bird deaths toward active BirdKill quest objectives for the biome where the bird died, as
 * a postfix on Character.OnDeath. It uses the same name test, 120-unit range and per-biome
 * "birds." counter as the Destructible bird patch. It finds birds through CharacterDrop entries,
 * and it does its counting inline instead of calling QuestBirdCount.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace RootsAndRemedies.Foods.Quests
{
    /// <summary>
    /// Counts bird kills toward an active quest objective by biome. Birds are
    /// identified by prefab name or the feather-drop table, so bird type is not
    /// restricted (any bird in the objective's biome counts).
    /// </summary>
    [HarmonyPatch(typeof(Character), "OnDeath")]
    internal static class QuestBirdPatch
    {
        private static bool IsBird(Character c)
        {
            string n = Utils.GetPrefabName(c.gameObject);
            if (n == "Crow" || n == "Seagull")
            {
                return true;
            }
            CharacterDrop drop = c.GetComponent<CharacterDrop>();
            // The Unity null check on d.m_prefab skips drop entries whose prefab is missing or
            // destroyed before the name is read.
            return drop != null && drop.m_drops.Any(d =>
                d.m_prefab && d.m_prefab.name == "Feathers");
        }

        private static void Postfix(Character __instance)
        {
            // WorldGenerator.instance is checked here because the biome lookup below reads it.
            if (!__instance || !Player.m_localPlayer
                || WorldGenerator.instance == null || !IsBird(__instance))
            {
                return;
            }
            // Deaths farther than 120 units (squared, 14400) from the local player are ignored;
            // the killer is never checked.
            if ((__instance.transform.position
                     - Player.m_localPlayer.transform.position).sqrMagnitude
                > 120f * 120f)
            {
                return;
            }
            string biome = WorldGenerator.instance
                .GetBiome(__instance.transform.position).ToString();
            foreach (QuestDef def in QuestCatalog.All)
            {
                if (QuestProgress.GetState(def) != QuestState.Active)
                {
                    continue;
                }
                // Quests whose step is past their last objective are skipped, which keeps the
                // index below in range.
                int step = QuestProgress.Step(def);
                if (step >= def.Objectives.Count)
                {
                    continue;
                }
                ObjectiveDef o = def.Objectives[step];
                if (o.Kind != ObjectiveKind.BirdKill || o.Biome != biome)
                {
                    continue;
                }
                int count = 0;
                // TryParse leaves count at 0 for a missing or non-numeric value, so the first bird
                // logs "(1/N)".
                int.TryParse(QuestProgress.Var(def, "birds." + biome), out count);
                QuestProgress.SetVar(def, "birds." + biome,
                    (count + 1).ToString());
                Plugin.Instance.LogInfo(
                    "Quest " + def.Id + ": bird killed in " + biome + " ("
                    + (count + 1) + "/" + o.Count + ").");
            }
        }
    }
}
