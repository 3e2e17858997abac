/*
 * Harmony postfix on Character.OnDeath that adds one to SeaEncounterRunner.Deaths for each dying
 * character that has a WyrmBrain.
 */
using HarmonyLib;

namespace RootsAndRemedies.Foods.Wyrm;

/// <summary>
/// Counts the deaths of characters driven by a <see cref="WyrmBrain"/>.
/// </summary>
[HarmonyPatch(typeof(Character), "OnDeath")]
internal static class EncounterDeath
{
    private static void Postfix(Character __instance)
    {
        if (!__instance || !__instance.GetComponent<WyrmBrain>()) return;
        SeaEncounterRunner.Deaths++;
    }
}
