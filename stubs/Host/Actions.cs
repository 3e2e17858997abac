// The host's actions: what the player or the clock does, each a short call into the game stand-in.
using System;
using System.Linq;
using UnityEngine;

namespace Host;

public static class Actions
{
    private static Player Player => Player.m_localPlayer;

    private static void Say(string text) => System.Console.WriteLine(text);

    private static int Number(string[] words, int index, int fallback) => words.Length > index && int.TryParse(words[index], out var n) ? n : fallback;

    public static void Run(string[] words)
    {
        switch (words.FirstOrDefault())
        {
            case "wait":
                // The world runs frame by frame, ten frames a second.
                var seconds = words.Length > 1 && float.TryParse(words[1], out var s) ? s : 1;
                for (var t = 0f; t < seconds; t += .1f) EngineLoop.Frame(.1f);
                break;
            case "give":
                Give(words.ElementAtOrDefault(1), Number(words, 2, 1));
                break;
            case "inventory":
                foreach (var item in Player.GetInventory().GetAllItems())
                    Say(item.m_dropPrefab.name + " x" + item.m_stack + " (" + Localization.instance.Localize(item.m_shared.m_name) + ")");
                if (Player.GetInventory().GetAllItems().Count == 0) Say("The inventory is empty.");
                break;
            case "near":
                Near(words.Length > 1 && float.TryParse(words[1], out var r) ? r : 10);
                break;
            default:
                Say("Unknown action: /" + string.Join(" ", words));
                break;
        }
    }

    private static void Give(string name, int amount)
    {
        var prefab = name == null ? null : ObjectDB.instance.GetItemPrefab(name);
        if (!prefab) { Say("No such prefab: " + name); return; }
        Player.GetInventory().AddItem(prefab, amount);
        Say("Gave " + amount + " " + name + ".");
    }

    /// <summary>Lists the world's objects within the radius, nearest first.</summary>
    private static void Near(float radius)
    {
        var here = Player.transform.position;
        var found = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects()
            .Where(go => go.activeInHierarchy && go.GetComponent<ZNetView>() && Vector3.Distance(go.transform.position, here) <= radius)
            .OrderBy(go => Vector3.Distance(go.transform.position, here)).ToList();
        foreach (var go in found)
        {
            var drop = go.GetComponent<ItemDrop>();
            var view = go.GetComponent<ZNetView>();
            Say(go.name + (drop ? " x" + drop.m_itemData.m_stack : "") + " at " + Vector3.Distance(go.transform.position, here).ToString("0.0") + " m" + (view.GetZDO() == null ? " (no ZDO)" : ""));
        }
        if (found.Count == 0) Say("Nothing within " + radius + " m.");
    }
}
