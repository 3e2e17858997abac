/*
 * Wires the quest system up at startup and drives it every frame. Init binds the HUD config, adds
 * the quest and sea-encounter runners to the plugin object, and registers quest items once vanilla
 * prefabs exist. It also hooks trader quest panel requests, but only when the trader plugin is
 * loaded. ItBridge answers a panel request with a delivery line, or else opens the quest window.
 * QuestRunner closes that window on leaving or dying, ticks active quests four times a second, and
 * feeds the HUD, map pin and ground ring from the tracked list. A Harmony postfix blanks the hover
 * name while the window is open.
 */
using BepInEx.Bootstrap;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using ImmersiveTrader;
using Jotunn.Managers;
using UnityEngine;

namespace RootsAndRemedies.Foods.Quests;

internal static class QuestModule
{
    internal static void Init(Plugin plugin)
    {
        QuestHud.Bind(plugin.Config);
        plugin.gameObject.AddComponent<QuestRunner>();
        plugin.gameObject.AddComponent<RootsAndRemedies.Foods.Wyrm.SeaEncounterRunner>();
        PrefabManager.OnVanillaPrefabsAvailable += QuestItems.Register;
        QuestFind.Init();
        // Without the trader plugin no handler is attached, so the panel never opens and only this
        // log line reports it.
        if (Chainloader.PluginInfos.ContainsKey(ItBridge.Guid)) ItBridge.Connect();
        else plugin.LogInfo("ImmersiveTrader not found: trader quest panel (Shift+E) is unavailable.");
    }
}

internal static class ItBridge
{
    internal const string Guid = "welbevik.immersivetrader";

    internal static void Connect() =>
        TraderQuestApi.QuestPanelRequested += OnRequested;

    // Trader positions come only from the ImmersiveTrader registry.
    internal static bool TryTraderPosition(string id, out Vector3 position)
    {
        // The plugin check runs first, so Lookup is only reached when the plugin is loaded;
        // otherwise position stays at its default and the result is false.
        position = default;
        return Chainloader.PluginInfos.ContainsKey(Guid) && Lookup(id, out position);
    }

    private static bool Lookup(string id, out Vector3 position) =>
        TraderQuestApi.TryGetTraderPosition(id, out position);

    // Shows the trader's line in the text viewer, else as a center message.
    private static void ShowDialogue(string who, string text)
    {
        var p = Player.m_localPlayer;
        if (p == null) return;
        // Falls back to a center message when there is no text viewer or the text is empty; null
        // text shows as "". The inventory is closed before the viewer opens.
        if (TextViewer.instance == null || string.IsNullOrEmpty(text))
        { p.Message(MessageHud.MessageType.Center, text ?? ""); return; }
        if (InventoryGui.instance != null && InventoryGui.IsVisible()) InventoryGui.instance.Hide();
        TextViewer.instance.ShowText(TextViewer.Style.Rune, who, text, false);
    }

    private static void OnRequested(TraderQuestContext c)
    {
        // While the [Items] ItemSource setting in force gives no quests, the panel gets no answer.
        if (!Plugin.QuestRewardsEnabled()) return;
        // A delivery at this trader takes precedence: its line is shown and the quest window stays
        // closed. Otherwise a turn-in is tried before a shortcut, and the id of whichever quest
        // results (or null) is passed to the window.
        if (QuestObjectives.TryDeliver(c.Trader.Id, out var line) != null)
        { ShowDialogue(c.Trader.Name, line); return; }
        var q = QuestObjectives.TryTurnIn(c.Trader.Id) ?? QuestObjectives.TryShortcut(c.Trader.Id);
        QuestWindow.Open(c.Trader.Id, c.Trader.Name, c.Transform, q != null ? q.Id : null);
    }
}

// Hop ring + watchdogs.
internal sealed class QuestRunner : MonoBehaviour
{
    /// <summary>
    /// Compared against squared distance, so the window closes beyond 8 m, or 64 squared.
    /// </summary>
    private const float CloseDistance = 8f;
    private float nextTick;
    private LineRenderer ring;
    private QuestDef ringQuest;
    private int ringStep = -1;
    private float ringBuilt;

    private void Update()
    {
        var player = Player.m_localPlayer;
        // The dialogue closes like the trader stall: walking away / dying.
        if (QuestWindow.IsOpen)
        {
            // Runs every frame, before the throttle, so the window closes as soon as the player
            // leaves, dies, or presses Escape or Tab.
            if (!player || player.IsDead()
                || Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Tab)
                || (QuestWindow.Anchor
                    && (QuestWindow.Anchor.position - player.transform.position).sqrMagnitude > CloseDistance * CloseDistance))
                QuestWindow.Close();
        }
        if (Time.time < nextTick) return;
        // Everything below runs at most once every 0.25 s.
        nextTick = Time.time + 0.25f;
        Tick(player);
    }

    private void Tick(Player player)
    {
        if (player && !GUIManager.IsHeadless())
        {
            QuestObjectives.Maintain(player);
            QuestSites.Maintain(player);
        }
        if (!player || GUIManager.IsHeadless())
        {
            // No local player or headless: nothing to show.
            QuestHud.Hide(); SetRing(null, -1); QuestMap.Set(null, 0f);
            return;
        }
        bool advanced = false;
        foreach (var q in QuestCatalog.All)
            if (QuestProgress.GetState(q) == QuestState.Active)
            {
                int stepBefore = QuestProgress.Step(q);
                // Skips steps outside the objective range, so QuestObjectives.Tick never gets an
                // invalid index.
                if (stepBefore < 0 || stepBefore >= q.Objectives.Count) continue;
                QuestObjectives.Tick(player, q, stepBefore);
                // A quest counts as advanced when its step changed or it left Active. Only one
                // sound plays per tick, however many quests advanced.
                if (QuestProgress.Step(q) != stepBefore
                    || QuestProgress.GetState(q) != QuestState.Active) advanced = true;
            }
        if (advanced) QuestUiSound();

        // Multi-track: the HUD lists every tracked quest; map pin and ring
        // follow the most recently tracked (last).
        var tracked = QuestProgress.TrackedList()
            .Where(t => QuestProgress.Step(t) < t.Objectives.Count).ToList();
        if (tracked.Count == 0)
        {
            QuestHud.Hide(); SetRing(null, -1); QuestMap.Set(null, 0f);
            return;
        }
        // The last tracked quest is the primary one. The filter above guarantees that its step
        // indexes a real objective.
        QuestDef primary = tracked[tracked.Count - 1];
        int step = QuestProgress.Step(primary);
        var obj = primary.Objectives[step];
        float r = QuestObjectives.CircleRadius(primary, step);
        // The pin shows only for objectives that have a circle, and is cleared while the player is
        // indoors.
        QuestMap.Set((QuestObjectives.HasCircle(obj) && !player.InInterior())
                     ? QuestProgress.Zone(primary, step) : null, r);
        // The HUD hides whenever another interface is showing.
        if (!GUIManager.CustomGUIFront || InventoryGui.IsVisible() || Menu.IsVisible()
            || StoreGui.IsVisible() || TextInput.IsVisible() || QuestWindow.IsOpen
            || (Minimap.instance && Minimap.IsOpen())) QuestHud.Hide();
        else QuestHud.Show(tracked, player.transform.position);
        SetRing(primary, step);
    }

    private static void QuestUiSound()
    {
        var sfx = ZNetScene.instance ? ZNetScene.instance.GetPrefab("sfx_gui_mouse_over") : null;
        if (sfx && Utils.GetMainCamera())
            Object.Instantiate(sfx, Utils.GetMainCamera().transform.position, Quaternion.identity);
    }

    // World ring at the hop objective's zone (cleared when the objective
    // moves on).
    private void SetRing(QuestDef q, int step)
    {
        // Only PatrolHops objectives get a ring. Clearing ringQuest when hiding forces a full
        // rebuild the next time a ring is shown.
        var center = q != null && q.Objectives[step].Kind == ObjectiveKind.PatrolHops
            ? QuestProgress.Zone(q, step) : null;
        if (center == null)
        {
            if (ring) ring.gameObject.SetActive(false);
            ringQuest = null;
            return;
        }
        // Created lazily, parented to the runner. If neither shader is found, no ring is made and
        // the call is retried on later ticks.
        if (!ring)
        {
            var shader = Shader.Find("Sprites/Default") ?? Shader.Find("Hidden/Internal-Colored");
            if (shader == null) return;
            var go = new GameObject("RnR_QuestRing");
            go.transform.SetParent(transform, false);
            ring = go.AddComponent<LineRenderer>();
            ring.loop = true;
            ring.useWorldSpace = true;
            ring.positionCount = 64;
            ring.widthMultiplier = 0.5f;
            ring.material = new Material(shader);
            ring.startColor = ring.endColor = new Color(1f, 0.82f, 0.25f, 0.9f);
        }
        ring.gameObject.SetActive(true);
        // For the same quest and step, points are recomputed at most every 2 s; a new quest or
        // step rebuilds at once.
        if (ringQuest == q && ringStep == step && Time.time - ringBuilt < 2f) return;
        ringQuest = q;
        ringStep = step;
        ringBuilt = Time.time;
        var ro = center.Value;
        // Uses the objective's Radius. The 64 points are 2π/64 ≈ 0.098 rad apart, and each sits
        // 0.6 m above the ground.
        float radius = q.Objectives[step].Radius;
        for (var i = 0; i < 64; i++)
        {
            float a = i * Mathf.PI * 2f / 64f;
            var p = ro + new Vector3(Mathf.Cos(a) * radius, 0f, Mathf.Sin(a) * radius);
            p.y = (ZoneSystem.instance ? ZoneSystem.instance.GetGroundHeight(p) : ro.y) + 0.6f;
            ring.SetPosition(i, p);
        }
    }

    /// <summary>
    /// Closes the window and removes the map pin so nothing is left behind when the runner goes
    /// away.
    /// </summary>
    private void OnDestroy()
    {
        if (QuestWindow.IsOpen) QuestWindow.Close();
        QuestMap.Remove();
    }
}

// No hover name while the quest dialogue is open (like during a trade stall).
[HarmonyPatch(typeof(Hud), "UpdateCrosshair")]
internal static class HideHoverWhileQuestWindow
{
    private static void Postfix(Hud __instance)
    {
        // Runs after Hud.UpdateCrosshair sets the hover text, so blanking it here overrides that
        // frame's value.
        if (QuestWindow.IsOpen && __instance.m_hoverName)
            __instance.m_hoverName.text = "";
    }
}
