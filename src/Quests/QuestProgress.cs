/*
 * Stores all quest progress as string entries in the local player's custom data, under keys built
 * from the quest prefix and the quest id. The bare key holds "active" or "done", ".s" holds the
 * step index, and other suffixes hold per-quest variables and "x;y" positions. Accept, Advance,
 * Complete, Abort and CompleteDirect move a quest from Available to Active to Done, keep the
 * comma-joined tracked list in step, and pay rewards through Give. Zone turns one objective's
 * stored variables into a ground-level world position for the map pin and ring. With no local
 * player, reads return defaults and writes are dropped.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace RootsAndRemedies.Foods.Quests;

// Every quest var lives in Player.m_customData. Keys are
// "rnr.q.<id>" = active|done.
internal static class QuestProgress
{
    private const string P = "rnr.q.";
    private const string TrackKey = "rnr.q.tracked";

    /// <summary>
    /// Null when there is no local player, so every accessor below checks it.
    /// </summary>
    private static Dictionary<string, string> Data => Player.m_localPlayer?.m_customData;

    private static string Get(string key)
    {
        var d = Data;
        return d != null && d.TryGetValue(key, out var v) ? v : null;
    }

    private static void Set(string key, string value)
    {
        var d = Data;
        if (d != null) d[key] = value;
    }

    /// <summary>
    /// A stored status always wins over the prerequisite check. A quest with no status is Locked
    /// only while its PreReqId quest is not "done"; for example, a prerequisite stored as "active"
    /// still gives Locked.
    /// </summary>
    internal static QuestState GetState(QuestDef q)
    {
        if (Data == null) return QuestState.Locked;
        var s = Get(P + q.Id);
        if (s == "done") return QuestState.Done;
        if (s == "active") return QuestState.Active;
        if (!string.IsNullOrEmpty(q.PreReqId) && Get(P + q.PreReqId) != "done")
            return QuestState.Locked;
        return QuestState.Available;
    }

    internal static int Step(QuestDef q)
    {
        // Missing or unparsable text leaves s at 0, so a quest that was never started reads as
        // step 0.
        int.TryParse(Get(P + q.Id + ".s"), out int s);
        return s;
    }

    internal static void SetStep(QuestDef q, int step) => Set(P + q.Id + ".s", step.ToString());

    // Per-quest micro state: "rnr.q.<id>.<name>".
    internal static string Var(QuestDef q, string name) => Get(P + q.Id + "." + name);

    internal static void SetVar(QuestDef q, string name, string value)
    {
        var d = Data;
        if (d == null) return;
        if (value == null) d.Remove(P + q.Id + "." + name);
        else d[P + q.Id + "." + name] = value;
    }

    /// <summary>
    /// Returns null unless the text splits on ';' into exactly two invariant-culture floats; "1;2"
    /// gives (1, 2), while "1;2;3" gives null.
    /// </summary>
    internal static Vector2? Vec(QuestDef q, string name)
    {
        var s = Var(q, name);
        if (s == null) return null;
        var p = s.Split(';');
        return p.Length == 2
               && float.TryParse(p[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
               && float.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y)
               ? new Vector2(x, y) : (Vector2?)null;
    }

    /// <summary>
    /// Uses the round-trip "R" format with the invariant culture, so Vec parses back the same
    /// floats whatever the player's locale.
    /// </summary>
    internal static void SetVec(QuestDef q, string name, Vector2 v) =>
        SetVar(q, name, v.x.ToString("R", CultureInfo.InvariantCulture) + ";"
                        + v.y.ToString("R", CultureInfo.InvariantCulture));

    // Tracked quest list (multi-track) in one var: ids comma-joined,
    // oldest first. The map pin & ring follow the last (newest).
    private static List<string> TrackedIds()
    {
        // Empty entries are skipped, so a trailing or doubled comma never yields a blank id.
        string v = Get(TrackKey);
        return string.IsNullOrEmpty(v)
            ? new List<string>()
            : v.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
    }

    /// <summary>
    /// Unknown ids, duplicates and quests that are no longer Active are filtered out on read. The
    /// stored string itself is not pruned here.
    /// </summary>
    internal static List<QuestDef> TrackedList() =>
        TrackedIds().Select(QuestCatalog.Get)
            .Where(q => q != null && GetState(q) == QuestState.Active)
            .Distinct().ToList();

    // Primary = most recently tracked.
    internal static QuestDef Tracked() => TrackedList().LastOrDefault();

    /// <summary>
    /// Checks the raw stored list, so this also returns true for ids that TrackedList drops.
    /// </summary>
    internal static bool IsTracked(QuestDef q) => TrackedIds().Contains(q.Id);

    /// <summary>
    /// Remove then Add moves an id that is already tracked to the end, which makes it primary
    /// without duplicating it. For example, "a,b" after tracking a becomes "b,a".
    /// </summary>
    internal static void Track(QuestDef q)
    {
        var ids = TrackedIds();
        ids.Remove(q.Id);
        ids.Add(q.Id);
        Set(TrackKey, string.Join(",", ids));
    }

    internal static void Untrack(QuestDef q)
    {
        var ids = TrackedIds();
        ids.Remove(q.Id);
        Set(TrackKey, string.Join(",", ids));
    }

    /// <summary>
    /// Only an Available quest is accepted. The status is set before Track so TrackedList sees the
    /// quest as Active. The origin is stored as x;z under "o", which Zone reads for offset
    /// objectives.
    /// </summary>
    internal static bool Accept(QuestDef q, Vector3 origin)
    {
        if (GetState(q) != QuestState.Available) return false;
        Set(P + q.Id, "active");
        Set(P + q.Id + ".s", "0");
        Set(P + q.Id + ".o", origin.x.ToString("R", CultureInfo.InvariantCulture) + ";"
                             + origin.z.ToString("R", CultureInfo.InvariantCulture));
        Track(q);
        Notify("Quest accepted: " + q.Title);
        Give(q.GiveOnAccept);
        QuestWorld.Begin(q, origin);
        return true;
    }

    // One-shot quests: pays GiveOnAccept and completes right away.
    internal static void CompleteDirect(QuestDef q)
    {
        if (GetState(q) != QuestState.Available) return;
        Give(q.GiveOnAccept);
        // Complete keeps the quest's variables, so this marker survives completion.
        SetVar(q, "shortcut", "1");
        Complete(q);
    }

    /// <summary>
    /// Untracks first because Reset leaves the tracked list alone. Reset then wipes the status too,
    /// so the quest reads Available or Locked again and can be re-accepted.
    /// </summary>
    internal static void Abort(QuestDef q)
    {
        if (GetState(q) != QuestState.Active) return;
        if (IsTracked(q)) Untrack(q);
        Reset(q);
        Notify("Quest aborted: " + q.Title);
    }

    internal static void Advance(QuestDef q)
    {
        if (GetState(q) != QuestState.Active) return;
        // With 3 objectives, advancing from step 2 gives 3 and completes the quest; the stored
        // step stays 2.
        int step = Step(q) + 1;
        if (step >= q.Objectives.Count) Complete(q);
        else Set(P + q.Id + ".s", step.ToString());
    }

    /// <summary>
    /// There is no state check here; Advance and CompleteDirect guard the state before calling. The
    /// quests named in the notices are those whose PreReqId is this quest.
    /// </summary>
    internal static void Complete(QuestDef q)
    {
        if (IsTracked(q)) Untrack(q);
        Set(P + q.Id, "done");
        Notify("Quest completed: " + q.Title);
        GiveRewards(q);
        foreach (var next in QuestCatalog.All.Where(n => n.PreReqId == q.Id))
            Notify("New quest available: " + next.Title);
    }

    private static void GiveRewards(QuestDef q) { Give(q.Rewards); }

    internal static void GiveOne(string prefab) => Give(new List<RewardDef> { new RewardDef(prefab, 1, false) });

    /// <summary>
    /// Does nothing without a player or ObjectDB. An unknown prefab is logged and skipped. When
    /// AddItem returns null, the item is spawned instead 1.5 m ahead of and 1.5 m above the player,
    /// with its stack set to Amount.
    /// </summary>
    private static void Give(List<RewardDef> items)
    {
        var p = Player.m_localPlayer;
        if (!p || !ObjectDB.instance) return;
        foreach (var r in items)
        {
            var prefab = ObjectDB.instance.GetItemPrefab(r.Prefab);
            if (!prefab) { Plugin.Instance.LogInfo($"Quest reward prefab not found: {r.Prefab}"); continue; }
            if (p.GetInventory().AddItem(r.Prefab, r.Amount, 1, 0, 0, "", false, false) == null)
            {
                var drop = Object.Instantiate(prefab, p.transform.position + p.transform.forward * 1.5f + Vector3.up * 1.5f, Quaternion.identity)
                           .GetComponent<ItemDrop>();
                if (drop) drop.SetStack(r.Amount);
            }
        }
    }

    // Drops every var of one quest.
    internal static void Reset(QuestDef q)
    {
        var d = Data;
        if (d == null) return;
        // The exact key or the "id." prefix is matched, so resetting quest "a" leaves quest "ab"
        // intact. Keys are copied with ToList before removal because removing while enumerating
        // the dictionary would throw.
        foreach (var k in d.Keys.Where(k => k == P + q.Id || k.StartsWith(P + q.Id + ".")).ToList())
            d.Remove(k);
    }

    internal static void ResetAll()
    {
        var d = Data;
        if (d == null) return;
        // Also clears the tracked list, since its key shares the prefix.
        foreach (var k in d.Keys.Where(k => k.StartsWith(P)).ToList()) d.Remove(k);
    }

    // ---------------------------------------------------------------
    // Objective zone positions (map pin, ring).

    // World position a single objective i is currently pointing at,
    // regardless of whether it is the active step or a parallel one.
    internal static Vector3? Zone(QuestDef q, int i)
    {
        if (i < 0 || i >= q.Objectives.Count) return null;
        var obj = q.Objectives[i];

        Vector2 w;
        if (QuestObjectives.IsSitePhase(obj.Kind))
        {
            // Site-phase objectives read their position from the variable named by SiteKey.
            var site = Vec(q, obj.SiteKey);
            if (site == null && (obj.InDungeon || obj.Kind == ObjectiveKind.NearSite))
                site = Vec(q, "t");   // keyless records point at the dungeon head
            if (site == null) return null;
            w = site.Value;
        }
        else if (obj.Kind == ObjectiveKind.Trail)
        {
            // "ti<i>" counts the checkpoints reached, offset from TrailFrom; TrailFrom 4 with ti 2
            // reads "tp6".
            int.TryParse(Var(q, "ti" + i), out int cp);
            var pt = Vec(q, "tp" + (obj.TrailFrom + cp));
            if (pt == null) return null;
            w = pt.Value;
        }
        else if (obj.Kind == ObjectiveKind.Collect)
        {
            // The held item count, clamped to 0..Count-1, picks the point; with Count 5, holding 2
            // reads "bc2" and holding 9 reads "bc4".
            var barrelCircle = Vec(q, "bc" + Mathf.Clamp(QuestObjectives.ItemCount(obj.Item), 0, obj.Count - 1));
            if (barrelCircle == null) return null;
            w = barrelCircle.Value;
        }
        else
        {
            // The circle is the per-objective ring, else the quest's first one;
            // without a ring the zone is offset from the quest origin.
            Vector2? c = (QuestObjectives.HasCircle(obj) || obj.Kind == ObjectiveKind.PatrolHops
                          || QuestObjectives.IsEncounter(obj.Kind))
                         ? Vec(q, "c" + i) : null;
            if (c == null && QuestObjectives.HasCircle(obj)) c = Vec(q, "c0");
            if      (c != null)                             w = c.Value;
            else if (obj.Kind == ObjectiveKind.PatrolHops || obj.Kind == ObjectiveKind.Encounter)
            {
                var origin = Vec(q, "o");
                if (origin == null) return null;
                // An origin of (100, 200) with offsets (10, -5) gives (110, 195).
                w = new Vector2(origin.Value.x + obj.OffsetX, origin.Value.y + obj.OffsetZ);
            }
            else return null;
        }

        // The stored pair is x and z. Height is the ground height when ZoneSystem exists, and 0
        // otherwise.
        var v = new Vector3(w.x, 0f, w.y);
        if (ZoneSystem.instance) v.y = ZoneSystem.instance.GetGroundHeight(v);
        return v;
    }

    private static void Notify(string text)
    {
        if (Player.m_localPlayer)
            Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, text);
    }
}
