// Stand-in for ImmersiveTrader's traders and its quest hook: the six traders it places in the world,
// their positions by id, and the quest panel request that Shift+E at one of them raises.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ImmersiveTrader;

public class TraderInfo
{
    public string Id;
    public string Name;
}

public class TraderQuestContext
{
    public TraderInfo Trader;
    public Transform Transform;
}

public static class TraderQuestApi
{
    /// <summary>Raised when the player presses Shift+E at a trader.</summary>
    public static event Action<TraderQuestContext> QuestPanelRequested;

    internal static readonly Dictionary<string, Trader> Traders = new();

    public static bool TryGetTraderPosition(string id, out Vector3 position)
    {
        position = default;
        if (id == null || !Traders.TryGetValue(id, out var trader) || !trader) return false;
        position = trader.transform.position;
        return true;
    }

    internal static void Request(Trader trader) =>
        QuestPanelRequested?.Invoke(new TraderQuestContext { Trader = trader.Info, Transform = trader.transform });
}

/// <summary>A trader standing in the world; Shift+E asks for quests (its trade is not part of this stand-in).</summary>
public class Trader : MonoBehaviour, Hoverable, Interactable
{
    public TraderInfo Info;

    // Where the mod places its traders.
    internal static readonly (string Id, string Name, Vector3 Place)[] Places =
    {
        ("midka", "Midka", new Vector3(0, 0, 4)), ("troldad", "Troldad", new Vector3(40, 0, -30)),
        ("rudy_warg", "Rudy Warg", new Vector3(-60, 0, 50)), ("encek", "Encek", new Vector3(90, 0, 80)),
        ("mokra_dzika", "Mokra Dzika", new Vector3(-120, 0, -90)), ("grimvald", "Grimvald", new Vector3(150, 0, 1060)),
    };

    internal static void PlaceAll()
    {
        foreach (var (id, name, place) in Places)
        {
            var go = new GameObject(id);
            go.transform.position = place;
            var trader = go.AddComponent<Trader>();
            trader.Info = new TraderInfo { Id = id, Name = name };
            TraderQuestApi.Traders[id] = trader;
        }
    }

    public string GetHoverName() => Info.Name;

    public string GetHoverText() => Info.Name + "\n[Shift+E] Quests";

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || !(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))) return false;
        TraderQuestApi.Request(this);
        return true;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
}
