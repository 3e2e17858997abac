// Stand-in for the Runeheim QOL mod, another mod, not the plug-in's: a loadable plug-in whose alternate
// interact (or interact with Shift held) at a machine opens its own small machine window.
using System.Runtime.CompilerServices;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace RuneheimQOL;

[BepInPlugin("welnelix.runeheimqol", "RuneheimQOL", "1.0.0")]
public class Plugin : BaseUnityPlugin
{
    private void Awake() => new Harmony("welnelix.runeheimqol").PatchAll(typeof(Plugin).Assembly);
}

[HarmonyPatch(typeof(Player), nameof(Player.Interact))]
internal static class MachineInteract
{
    private static bool Prefix(GameObject go, bool hold, bool alt)
    {
        if (hold || !go || (!alt && !Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift))) return true;
        var smelter = go.GetComponentInParent<Smelter>();
        if (!smelter) return true;
        MachineWindow.Open(smelter, alt);
        return false;
    }
}

public static class MachineWindow
{
    private static GameObject window;

    /// <summary>Shows the machine's window: its title only. The second argument's meaning is not known here.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Open(Smelter smelter, bool option)
    {
        if (window) Object.Destroy(window);
        window = new GameObject("RuneheimQOL_MachineWindow", typeof(RectTransform), typeof(Canvas));
        var title = new GameObject("Title", typeof(RectTransform));
        title.transform.SetParent(window.transform, false);
        title.AddComponent<Text>().text = "Runeheim QOL: " + Localization.instance.Localize(smelter.m_name);
    }
}
