// Stand-in for the one HarmonyX call that Lib.Harmony lacks (Harmony.UnpatchSelf).
namespace HarmonyLib;

public static class HarmonyXCompat
{
    public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
}
