// Stand-in for the Jotunn library's GUI helper (Jotunn.Managers.GUIManager).
using TMPro;
using UnityEngine;

namespace Jotunn.Managers;

public class GUIManager
{
    private static GUIManager instance;

    public static GUIManager Instance => instance ??= new GUIManager();

    // The root the mods' windows hang under; made when the game starts (Main.RaiseGameEvents).
    public static GameObject CustomGUIFront { get; private set; }

    public Font AveriaSerif { get; }
    public Font AveriaSerifBold { get; }
    public Font NorseBold { get; }
    public TMP_FontAsset TMP_AveriaSansLibre { get; }

    // The host plays a client with a player and a screen, so windows open.
    public static bool IsHeadless() => false;

    public static void BlockInput(bool block) { }

    internal static void CreateFront()
    {
        if (!CustomGUIFront) { CustomGUIFront = new GameObject("CustomGUIFront", typeof(RectTransform), typeof(Canvas)); }
    }
}
