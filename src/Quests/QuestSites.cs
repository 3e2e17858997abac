/*
 * Picks world positions for quest objectives when a quest starts or when its target becomes known.
 * The positions are stored as 2D vectors and string variables through QuestProgress, so they
 * survive reloads. On each Tick for the current objective, the code rebuilds the matching props,
 * notes and creature groups near the player, and it advances the quest once the objective's
 * condition is met. Every built GameObject is kept in the shared `things` map under a prefixed
 * key, and Maintain destroys those whose quest or step is no longer active. Terrain height is read
 * only when something is built, never when a spot is chosen, and dungeon spots are chosen only
 * once the player is inside a settled dungeon.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace RootsAndRemedies.Foods.Quests;

/// <summary>Places quest objectives in the world. Positions are found once from the world and
/// remembered, then the things are rebuilt near the player until the objective completes.</summary>
internal static class QuestSites
{
    /// <summary>
    /// Timers such as WaitInside and HideNear add this amount on every call instead of measuring
    /// elapsed time, so their seconds are only true if Tick is called at this interval. For
    /// example, a 30 second wait needs 120 calls.
    /// </summary>
    private const float Dt = 0.25f; // seconds between checks

    /// <summary>
    /// Keys use a prefix. "D:" plus the quest id and a key marks decor and kept objects. "I:" plus
    /// the quest id, "#" and the step (with "." and a note index for bundles) marks interactables.
    /// "P:" plus a look marks things restored from the player's save. An entry whose object was
    /// destroyed counts as absent and gets rebuilt.
    /// </summary>
    private static readonly Dictionary<string, GameObject> things = new();

    /// <summary>
    /// Falls back to 30 when there is no ZoneSystem, so land tests still have a threshold.
    /// </summary>
    private static float Sea => ZoneSystem.instance ? ZoneSystem.instance.m_waterLevel : 30f;

    /// <summary>
    /// A missing or unparsable variable reads as 0, because TryParse leaves n at 0 on failure, so
    /// counters start at zero without being set first.
    /// </summary>
    private static int Int(QuestDef q, string key)
    {
        int.TryParse(QuestProgress.Var(q, key), out int n);
        return n;
    }

    /// <summary>
    /// Parsed with invariant culture to match the "R" invariant formatting used when timers are
    /// saved, so the value round-trips under any locale.
    /// </summary>
    private static float Float(QuestDef q, string key)
    {
        float.TryParse(QuestProgress.Var(q, key), NumberStyles.Float, CultureInfo.InvariantCulture, out float f);
        return f;
    }

    // Positions are found by scanning the world at startup, before the terrain around a spot
    // has been built. GetGroundHeight asks the physics colliders, which are not there yet and
    // answer "no ground", so the spot would be recorded UNDER the terrain: buried objectives and
    // an unreachable bonemass site. Spots are kept as 2d coordinates and the height is read here,
    // after the world exists. This also heals sites already saved under the ground.
    private static Vector3 Ground(Vector2 p) =>
        new(p.x, ZoneSystem.instance ? ZoneSystem.instance.GetGroundHeight(new Vector3(p.x, 0f, p.y)) : 0f, p.y);
    /// <summary>
    /// Keeps x and z and replaces y with the terrain height at that point.
    /// </summary>
    private static Vector3 Ground(Vector3 p) =>
        new(p.x, ZoneSystem.instance.GetGroundHeight(p), p.z);

    /// <summary>
    /// Empty or null maps to Biome.None, which IsLand treats as any biome. Any other name must
    /// match an enum member exactly, or Enum.Parse throws.
    /// </summary>
    private static Heightmap.Biome ParseBiome(string name) =>
        string.IsNullOrEmpty(name) ? Heightmap.Biome.None : (Heightmap.Biome)System.Enum.Parse(typeof(Heightmap.Biome), name);

    /// <summary>
    /// Uses the world generator's height and biome rather than physics, so it works for terrain
    /// that is not built yet. A point is land when it is at least 1.5m above sea level and, unless
    /// the biome is None, lies in that biome; without a generator nothing is land.
    /// </summary>
    private static bool IsLand(Vector2 p, Heightmap.Biome biome)
    {
        WorldGenerator wg = WorldGenerator.instance;
        if (wg == null) return false;
        if (wg.GetHeight(p.x, p.y) < Sea + 1.5f) return false;
        return biome == Heightmap.Biome.None || wg.GetBiome(p.x, p.y, 0.02f, false) == biome;
    }

    // True when the straight walk from a to b stays above the water: the ground is sampled
    // every 8m, so a spot is never picked across a strait the player would have to swim.
    internal static bool PathDry(Vector2 a, Vector2 b)
    {
        WorldGenerator wg = WorldGenerator.instance;
        if (wg == null) return false;
        // Uses at least 2 segments, so even a short walk checks its midpoint as well as both ends.
        // For example, 100m gives ceil(12.5) = 13 segments and 14 samples. The 0.6m margin is
        // lower than IsLand's 1.5m, so the walk may pass lower ground than its endpoints may stand
        // on.
        int n = Mathf.Max(2, Mathf.CeilToInt(Vector2.Distance(a, b) / 8f));
        for (int i = 0; i <= n; i++)
        {
            Vector2 s = Vector2.Lerp(a, b, (float)i / n);
            if (wg.GetHeight(s.x, s.y) < Sea + 0.6f) return false;
        }
        return true;
    }

    /// <summary>
    /// Tries up to 900 random points at a random angle and a uniform distance between minR and maxR
    /// from `from`. A point is skipped if it is 9000m or more from the world origin, if it is not
    /// land of the biome, or (when dry is set) if the walk from `from` crosses water. Returns the
    /// first point that passes, or null.
    /// </summary>
    private static Vector2? FindLand(Vector2 from, float minR, float maxR, Heightmap.Biome biome, bool dry = true)
    {
        for (int i = 0; i < 900; i++)
        {
            float a = Random.value * Mathf.PI * 2f;
            Vector2 p = from + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * Random.Range(minR, maxR);
            if (p.magnitude >= 9000f) continue;
            if (!IsLand(p, biome)) continue;
            if (dry && !PathDry(from, p)) continue;
            return p;
        }
        return null;
    }

    /// <summary>Lays out a trail of tracks from the start, each about a spacing apart on dry land
    /// of the biome; the last track becomes the site.</summary>
    private static void BuildTrail(QuestDef q, Vector2 start, int count, float spacing, Heightmap.Biome biome)
    {
        Vector2 p = start;
        // The first track heads in a random direction; later tracks mostly follow the heading of
        // the last successful step.
        float heading = Random.value * 360f;
        // The start is track 0, so count tracks are stored as tp0 to tp(count-1) and the trail
        // spans about (count-1)*spacing metres.
        QuestProgress.SetVec(q, "tp0", start);
        for (int i = 1; i < count; i++)
        {
            Vector2? next = null;
            // Allows 40 tries per track: the first 25 stay within 45 degrees of the current
            // heading, and the last 15 accept any direction.
            for (int tries = 0; tries < 40 && next == null; tries++)
            {
                // Mostly carry on the way we came, so the track does not just wander around.
                float a = (tries < 25 ? heading + Random.Range(-45f, 45f) : Random.Range(0f, 360f)) * Mathf.Deg2Rad;
                // Each step is 85% to 115% of the spacing, for example 42.5m to 57.5m for a
                // spacing of 50.
                Vector2 t = p + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * spacing * Random.Range(0.85f, 1.15f);
                if (!IsLand(t, biome)) continue;
                if (!PathDry(p, t)) continue;
                next = t;
                heading = a * Mathf.Rad2Deg;
            }
            // When no try succeeds, the track is placed spacing metres due east without any land
            // or water test, so the trail always ends up with count points.
            p = next ?? p + new Vector2(spacing, 0f);
            QuestProgress.SetVec(q, "tp" + i, p);
        }
        // The last track, not the start, is stored as the site.
        QuestProgress.SetVec(q, "site", p);
    }

    /// <summary>Like BuildTrail but ends at a point that is already fixed: the tracks run in one
    /// line toward it and stop a little before it; the end point becomes the site.</summary>
    private static void BuildTrailTo(QuestDef q, Vector2 end, int count, float spacing)
    {
        // Pick a direction that the whole trail then runs along, preferring one where every
        // track lies on dry land.
        Vector2 dir = Vector2.right;
        // Tests up to 60 random directions. A direction passes only if every track is on land and
        // each hop from the previous point (starting at the end) stays dry. If none passes, the
        // direction from the last try is used anyway.
        for (int tries = 0; tries < 60; tries++)
        {
            float a = Random.value * Mathf.PI * 2f;
            Vector2 d = new(Mathf.Cos(a), Mathf.Sin(a));
            bool ok = true;
            Vector2 prev = end;
            for (int i = 0; i < count && ok; i++)
            {
                // Track i lies (i+0.8)*spacing from the end, so with spacing 50 and 4 tracks they
                // sit at 40m, 90m, 140m and 190m.
                Vector2 p = end + d * (spacing * (i + 0.8f));
                ok = IsLand(p, Heightmap.Biome.None) && PathDry(prev, p);
                prev = p;
            }
            if (ok) { dir = d; break; }
            if (tries == 59) dir = d;
        }
        // Stored in reverse, so tp0 is the farthest track and the highest index is the one nearest
        // the end. Walking from tp0 upward, as TickTrail does, therefore leads toward the site.
        // With count 4, k=3 goes to tp0 at 190m.
        for (int k = 0; k < count; k++)
            QuestProgress.SetVec(q, "tp" + (count - 1 - k), end + dir * (spacing * (k + 0.8f)));
        QuestProgress.SetVec(q, "site", end);
    }

    /// <summary>Everything that is decided when a quest starts, from where the player stands.</summary>
    internal static void Begin(QuestDef q, Vector3 origin)
    {
        // Spots are world x and z packed into a Vector2. The cases store "t" for the target,
        // "site" for where the trail or objective ends, "tp"+n for trail points, and "c0" from
        // QuestFind.Offset of a point and the first objective's radius. Any quest id not listed
        // stores nothing.
        Vector2 o = new(origin.x, origin.z);
        switch (q.Id)
        {
            // A short trail of tracks in the black forest, starting some way off from the player.
            case "rudy_02_broken_trail":
                {
                    Vector2? eve = FindLand(o, 150, 400, Heightmap.Biome.BlackForest);
                    // On failure the quest keeps no spots for this case, and Warn tells the player
                    // why.
                    if (eve == null) { Warn("No forest found for the trail."); return; }
                    BuildTrail(q, eve.Value, 5, 50, Heightmap.Biome.BlackForest);
                    // Here the target is the trail's start, while BuildTrail has already stored
                    // the last track as "site".
                    QuestProgress.SetVec(q, "t", eve.Value);
                    QuestProgress.SetVec(q, "c0", QuestFind.Offset(eve.Value, q.Objectives[0].Radius));
                    break;
                }

            case "rudy_03_bait":
                {
                    Vector2? sp = FindLand(o, 200, 450, Heightmap.Biome.BlackForest);
                    if (sp == null) { Warn("No hunting ground found."); return; }
                    QuestProgress.SetVec(q, "t", sp.Value);
                    QuestProgress.SetVec(q, "site", sp.Value);
                    QuestProgress.SetVec(q, "c0", QuestFind.Offset(sp.Value, q.Objectives[0].Radius));
                    break;
                }

            // A trail that starts in a meadow close to the player.
            case "troldad_02_dog_knows":
                {
                    Vector2? meadow = FindLand(o, 35, 70, Heightmap.Biome.Meadows);
                    if (meadow == null) { Warn("No meadow found for the trail."); return; }
                    BuildTrail(q, meadow.Value, 6, 50, Heightmap.Biome.Meadows);
                    break;
                }

            case "troldad_05_former_home":
                {
                    // The old clan grounds from the earlier quest, or a fresh spot if there are none;
                    // the target lies on dry land 60m from them and a short trail starts there.
                    QuestDef clans = QuestCatalog.Get("troldad_03_clan_remains");
                    // Reuses the earlier quest's "t" when that quest exists and has one saved;
                    // otherwise it searches 300 to 500m from the player in the black forest.
                    Vector2? clanGrounds = clans != null ? QuestProgress.Vec(clans, "t") : null;
                    clanGrounds ??= FindLand(o, 300, 500, Heightmap.Biome.BlackForest);
                    if (clanGrounds == null) { Warn("The old clan grounds could not be located."); return; }
                    // This point is used when none of the 40 random points 60m away is on land and
                    // reachable over dry ground.
                    Vector2 target = clanGrounds.Value + new Vector2(60f, 0f);
                    for (int i = 0; i < 40; i++)
                    {
                        float a = Random.value * Mathf.PI * 2f;
                        Vector2 c = clanGrounds.Value + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * 60f;
                        if (IsLand(c, Heightmap.Biome.None) && PathDry(clanGrounds.Value, c)) { target = c; break; }
                    }
                    QuestProgress.SetVec(q, "t", target);
                    QuestProgress.SetVec(q, "c0", QuestFind.Offset(target, q.Objectives[0].Radius));
                    // The trail starts at the target with 25m spacing in any biome, so its last
                    // track, which becomes "site", lies at most about 57.5m away.
                    BuildTrail(q, target, 3, 25, Heightmap.Biome.None);
                    break;
                }
        }
    }

    /// <summary>A spot on dry land at the given distance from a point.</summary>
    private static Vector2 LandNear(Vector2 centre, float r)
    {
        // Tries 40 random points exactly r from the centre. If all fail, it returns the point r
        // due east, without any land test.
        for (int i = 0; i < 40; i++)
        {
            float a = Random.value * Mathf.PI * 2f;
            Vector2 c = centre + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r;
            if (IsLand(c, Heightmap.Biome.None) && PathDry(centre, c)) return c;
        }
        return centre + new Vector2(r, 0f);
    }

    /// <summary>
    /// Maps a boss creature name to the trophy CreditBoss hands over. A name that is not in the map
    /// still advances quests but gives no trophy.
    /// </summary>
    private static readonly Dictionary<string, string> BossTrophies = new()
    {
        { "Eikthyr", "TrophyEikthyr" },
        { "gd_king", "TrophyTheElder" },
        { "Bonemass", "TrophyBonemass" },
        { "Dragon", "TrophyDragonQueen" },
        { "GoblinKing", "TrophyGoblinKing" },
        { "SeekerQueen", "TrophySeekerQueen" },
        { "Fader", "TrophyFader" },
    };

    /// <summary>Spots that are placed around a target once it is known.</summary>
    internal static void AfterTarget(QuestDef q, Vector2 target)
    {
        // Called once the target is known; quests not listed here store nothing.
        switch (q.Id)
        {
            // For this quest the trail is built backwards from the target. "c0" is then placed
            // from tp0, the farthest track, which is where the player starts following it.
            case "rudy_05_hunted":
                // A trail of tracks leading up to the target.
                BuildTrailTo(q, target, 4, 50f);
                { Vector2? f = QuestProgress.Vec(q, "tp0"); if (f != null) QuestProgress.SetVec(q, "c0", QuestFind.Offset(f.Value, q.Objectives[0].Radius)); }
                break;

            case "troldad_03_clan_remains":
                // The target itself, with two more spots beside it.
                QuestProgress.SetVec(q, "site", target);
                // The two extra spots sit about 8.6m and 9.2m from the target, on either side of
                // it.
                QuestProgress.SetVec(q, "site2", target + new Vector2(7f, 5f));
                QuestProgress.SetVec(q, "site3", target + new Vector2(-7f, 6f));
                break;

            case "troldad_04_lost_toy":
                QuestProgress.SetVec(q, "site", target);
                break;

            case "mokra_02_juicy_rumor":
                // A few meters off the mark.
                QuestProgress.SetVec(q, "site", LandNear(target, 14f));
                break;

            case "mokra_04_beautiful_smell":
                QuestProgress.SetVec(q, "site", LandNear(target, 28f));
                break;

            case "mokra_05_gossip_of_the_dead":
                QuestProgress.SetVec(q, "site", LandNear(target, 8f));
                break;
        }
    }

    /// <summary>
    /// Used when a spot search fails. It logs the text and, when a local player exists, shows it in
    /// the middle of the screen.
    /// </summary>
    private static void Warn(string text)
    {
        Plugin.Instance.LogInfo("Quest: " + text);
        if (Player.m_localPlayer)
            Player.m_localPlayer.Message(MessageHud.MessageType.Center, text);
    }

    /// <summary>Progress shown in the journal for the current objective.</summary>
    internal static string Suffix(QuestDef q, int i)
    {
        // Returns the text shown after objective i in the journal, or "" when there is nothing to
        // show. Counts are clamped to the objective's Count, so a counter that has gone past it
        // reads " 3/3" rather than " 4/3".
        ObjectiveDef o = q.Objectives[i];
        switch (o.Kind)
        {
            case ObjectiveKind.Trail:
                return " " + Mathf.Min(Int(q, "ti" + i), o.Count) + "/" + o.Count;
            case ObjectiveKind.Inspect when o.Count > 1:
                return " " + Mathf.Min(Int(q, "nfound" + i), o.Count) + "/" + o.Count;
            case ObjectiveKind.DestroyNests:
                return " " + Mathf.Min(Int(q, "nests"), o.Count) + "/" + o.Count;
            case ObjectiveKind.BirdKill:
                return " " + Mathf.Min(Int(q, "birds." + o.Biome), o.Count) + "/" + o.Count;
            case ObjectiveKind.KillGroup:
                {
                    // The group key follows the same rule TickGroup uses, so the journal reads the
                    // counters TickGroup writes. Before the group spawns, ".n" reads as 0 and
                    // nothing is shown.
                    string g = string.IsNullOrEmpty(o.Group) ? "kg" + i : o.Group;
                    int n = Int(q, g + ".n");
                    return n <= 0 ? "" : " " + Mathf.Min(Int(q, g + ".dead"), n) + "/" + n;
                }

            case ObjectiveKind.HideNear:
                {
                    Vector2? s = QuestProgress.Vec(q, o.SiteKey);
                    Player p = Player.m_localPlayer;
                    // The hint is hidden when there is no site, no player, the player is farther
                    // than Radius on the flat, or the player is already crouching.
                    if (s == null || !p || QuestObjectives.Flat(Ground(s.Value), p.transform.position) > o.Radius || p.IsCrouching()) return "";
                    // A short hint beside the objective while the player stands at the spot
                    // without crouching.
                    return " (hold Ctrl)";
                }
        }
        return "";
    }

    /// <summary>How far from the quest's entrance the player still counts as in its dungeon.</summary>
    private static float Gate(QuestDef q) => q.Id.StartsWith("mokra") ? 130f : 45f;

    /// <summary>How far from the entrance a saved dungeon prop may lie before it is placed again.</summary>
    private static float Reach(QuestDef q) => q.Id.StartsWith("mokra") ? 150f : 80f;

    /// <summary>Interior spot for a quest's dungeon prop, remembered per quest.</summary>
    internal static Vector3? InteriorSite(Player player, QuestDef q, bool create)
    {
        // The spot is saved under "isite" as "x;y;z". A malformed value is ignored and a new spot
        // is searched for below.
        string saved = QuestProgress.Var(q, "isite");
        if (saved != null)
        {
            string[] parts = saved.Split(';');
            if (parts.Length == 3 &&
                float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float sx) &&
                float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float sy) &&
                float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float sz))
            {
                Vector2? entrance = QuestProgress.Vec(q, "t");
                // The saved spot is accepted when no entrance is known, or when it lies within
                // Reach of the entrance on the flat (150m for mokra quests, 80m otherwise).
                // Heights are ignored because both points are flattened.
                if (entrance == null || QuestObjectives.Flat(new(sx, 0f, sz), new(entrance.Value.x, 0f, entrance.Value.y)) <= Reach(q))
                    return new Vector3(sx, sy, sz);
                // The saved spot is not in this quest's dungeon: forget it and place the prop again.
                QuestProgress.SetVar(q, "isite", null);
                // "native" is cleared too, so the new spot gets its decor.
                QuestProgress.SetVar(q, "native", null);
                Plugin.Instance.LogInfo($"Quest {q.Id}: the saved dungeon prop was not in the quest dungeon, placing it again.");
            }
        }
        // Nothing new is chosen unless create is set, the player is indoors within Gate of the
        // quest's dungeon, and QuestDungeon reports the dungeon settled. Until then callers get
        // null and try again on a later tick.
        if (!create || !player.InInterior() || !QuestObjectives.InTargetDungeon(player, q, Gate(q)) || !QuestDungeon.Settled(player)) return null;
        // This quest uses the runestone already in the dungeon, if there is one.
        Vector3? native = q.Id == "encek_04_name_on_stone" ? NativeStone(QuestProgress.Vec(q, "t")) : null;
        Vector3 site;
        if (native != null)
        {
            site = native.Value;
            // "native" marks the prop as the dungeon's own stone, and TickNearSite then builds no
            // decor on it.
            QuestProgress.SetVar(q, "native", "1");
            Plugin.Instance.LogInfo($"Quest {q.Id}: using the runestone that is already in the dungeon.");
        }
        else if (q.Id.StartsWith("mokra"))
        {
            if (!QuestDungeon.LetterSpot(player, out site)) return null;
        }
        else if (!QuestDungeon.FarthestFree(player, out site)) return null;
        // Saved with the "R" round-trip format and invariant culture, so the exact position
        // reloads.
        QuestProgress.SetVar(q, "isite", string.Concat(site.x.ToString("R", CultureInfo.InvariantCulture), ";", site.y.ToString("R", CultureInfo.InvariantCulture), ";", site.z.ToString("R", CultureInfo.InvariantCulture)));
        Plugin.Instance.LogInfo($"Quest {q.Id}: dungeon prop placed at {site:F0}.");
        return site;
    }

    /// <summary>A runestone, or failing that a vegvisir, inside the dungeon (high above the
    /// world) within 60m of the quest's entrance.</summary>
    private static Vector3? NativeStone(Vector2? entrance)
    {
        if (entrance == null) return null;
        Vector3 pos = new(entrance.Value.x, 0f, entrance.Value.y);
        // The height test above 3000m keeps only objects inside dungeon interiors, and the 60m
        // flat distance ties them to this quest's entrance. The first match in scan order wins,
        // with runestones checked before vegvisirs.
        foreach (RuneStone r in Object.FindObjectsOfType<RuneStone>())
            if (r && r.transform.position.y > 3000f && QuestObjectives.Flat(r.transform.position, pos) <= 60f)
                return r.transform.position;
        foreach (Vegvisir v in Object.FindObjectsOfType<Vegvisir>())
            if (v && v.transform.position.y > 3000f && QuestObjectives.Flat(v.transform.position, pos) <= 60f)
                return v.transform.position;
        return null;
    }

    /// <summary>A near-site objective: the site's look is shown once the player is close, and the
    /// objective is reached when the player comes within observe range of it.</summary>
    private static void TickNearSite(Player player, QuestDef q, int step, ObjectiveDef o)
    {
        Vector3? at = null;
        if (o.InDungeon)
        {
            // Inside dungeons the spot comes from InteriorSite, which may choose and save it
            // during this call.
            at = InteriorSite(player, q, true);
        }
        else
        {
            Vector2? s = QuestProgress.Vec(q, o.SiteKey);
            if (s != null) at = Ground(s.Value);
        }
        if (at == null) return;
        Vector3 p = player.transform.position;
        // More than 12m above or below the spot counts as another level, so neither decor nor
        // completion happens from there.
        if (Mathf.Abs(p.y - at.Value.y) > 12f) return;
        if (QuestProgress.Var(q, "native") == null) Decor(q, "ns" + step, at.Value, o.Look, p);
        // Completion uses the flat distance against Observe rather than Radius; with an Observe of
        // 5, the player must come within 5m.
        if (QuestObjectives.Flat(at.Value, p) <= o.Observe)
            QuestProgress.Advance(q);
    }

    /// <summary>A boss was killed: hand over its trophy and advance every active quest that
    /// is waiting for it.</summary>
    internal static void CreditBoss(string name)
    {
        Player player = Player.m_localPlayer;
        if (player == null || string.IsNullOrEmpty(name)) return;
        // The trophy stays null for names that are not in BossTrophies.
        BossTrophies.TryGetValue(name, out string? trophy);
        foreach (QuestDef q in QuestCatalog.All)
        {
            // Every active quest whose current objective is KillBoss for this creature advances.
            // Names are compared case-insensitively, and each matching quest gives its own trophy
            // and message.
            if (QuestProgress.GetState(q) != QuestState.Active) continue;
            int s = QuestProgress.Step(q);
            // A step at or past the objective count has no current objective and is skipped.
            if (s >= q.Objectives.Count) continue;
            ObjectiveDef o = q.Objectives[s];
            if (o.Kind != ObjectiveKind.KillBoss || !string.Equals(o.Creature, name, System.StringComparison.OrdinalIgnoreCase)) continue;
            if (trophy != null) QuestProgress.GiveOne(trophy);
            QuestProgress.Advance(q);
            player.Message(MessageHud.MessageType.Center, "The " + name + " falls.");
        }
    }

    /// <summary>A boss objective also completes when the boss's trophy is in the inventory.</summary>
    private static void TickBoss(Player player, QuestDef q, int step, ObjectiveDef o)
    {
        // The item name is the creature's trophy in BossTrophies, or "Trophy" followed by the
        // objective's creature name for a creature not listed there.
        if (QuestObjectives.ItemCount(BossTrophies.TryGetValue(o.Creature, out string? trophy) ? trophy : "Trophy" + o.Creature) > 0)
            QuestProgress.Advance(q);
    }

    /// <summary>
    /// Dispatches the quest's current objective to its handler. Kinds that are not listed do
    /// nothing here.
    /// </summary>
    internal static void Tick(Player player, QuestDef q, int step, ObjectiveDef o)
    {
        switch (o.Kind)
        {
            case ObjectiveKind.Trail:
                TickTrail(player, q, step, o);
                break;

            case ObjectiveKind.NearSite:
                TickNearSite(player, q, step, o);
                break;

            case ObjectiveKind.DestroyNests:
                if (Int(q, "nests") >= o.Count) QuestProgress.Advance(q);
                break;

            case ObjectiveKind.BirdKill:
                if (Int(q, "birds." + o.Biome) >= o.Count) QuestProgress.Advance(q);
                break;

            case ObjectiveKind.HideNear:
                TickHide(player, q, step, o);
                break;

            case ObjectiveKind.KillGroup:
                TickGroup(player, q, step, o);
                break;

            // Something to read or a spot to leave an item at: both are an interact.
            case ObjectiveKind.Inspect:
            case ObjectiveKind.PlaceBait:
                EnsureInteract(player, q, step, o);
                break;

            case ObjectiveKind.KillBoss:
                TickBoss(player, q, step, o);
                break;

            case ObjectiveKind.WaitInside:
                if (player.InInterior())
                {
                    // Time builds up only while the player is indoors. Stepping outside keeps the
                    // total so far rather than resetting it.
                    float t = Float(q, "wait" + step) + Dt;
                    QuestProgress.SetVar(q, "wait" + step, t.ToString("R", CultureInfo.InvariantCulture));
                    if (t >= o.Seconds)
                    {
                        player.Message(MessageHud.MessageType.Center, "You hear strange noises outside...");
                        QuestProgress.Advance(q);
                    }
                }
                break;

            case ObjectiveKind.LeaveDungeon:
                if (!player.InInterior())
                {
                    // The point where the player came out becomes "site" for the next objective.
                    QuestProgress.SetVec(q, "site", new Vector2(player.transform.position.x, player.transform.position.z));
                    QuestProgress.Advance(q);
                }
                break;
        }
    }

    /// <summary>"Follow the tracks": the next unvisited trail point is shown; reaching it
    /// advances the count and reveals the one after.</summary>
    private static void TickTrail(Player player, QuestDef q, int step, ObjectiveDef o)
    {
        // "ti"+step counts tracks reached so far. The current track is TrailFrom plus that count,
        // so an objective can start partway along the stored trail.
        int got = Int(q, "ti" + step);
        int idx = o.TrailFrom + got;
        Vector2? s = QuestProgress.Vec(q, "tp" + idx);
        // If the trail has no point at this index, the call returns without effect.
        if (s == null) return;
        Vector3 pos = Ground(s.Value);
        Vector3 p = player.transform.position;
        // Decor is keyed per track, so a passed track's look stays until Maintain removes it.
        Decor(q, "tp" + idx, pos, o.Look, p);
        if (QuestObjectives.Flat(pos, p) > o.Radius) return;
        got++;
        QuestProgress.SetVar(q, "ti" + step, got.ToString());
        QuestVisuals.Dust(pos);
        // With TrailFrom 0 and Count 5, reaching tp0 to tp4 in order completes the objective and
        // saves tp4 as the site.
        if (got >= o.Count)
        {
            QuestProgress.SetVec(q, "site", s.Value);   // the last track for later objectives
            QuestProgress.Advance(q);
        }
    }

    /// <summary>Spawn the group once the player reaches the site, then count its dead until all
    /// of it has fallen.</summary>
    private static void TickGroup(Player player, QuestDef q, int step, ObjectiveDef o)
    {
        Vector2? s = QuestProgress.Vec(q, o.SiteKey);
        if (s == null) return;
        Vector3 pos = Ground(s.Value);
        Vector3 p = player.transform.position;
        string g = string.IsNullOrEmpty(o.Group) ? "kg" + step : o.Group;
        if (!string.IsNullOrEmpty(o.Look)) Decor(q, "grp" + step, pos, o.Look, p);
        // ".n" is absent until the group has spawned. Spawning waits until the player is within
        // Radius and happens only if the objective lists spawns.
        if (QuestProgress.Var(q, g + ".n") == null)
        {
            if (o.Spawns.Count == 0 || QuestObjectives.Flat(pos, p) > o.Radius) return;
            // Creatures are placed in a ring 8 to 18m from the site.
            SpawnGroup(q, g, pos, o.Spawns, 8, 18);
            return;
        }
        // Counting pauses while the player is more than 150m away on the flat or indoors, and the
        // saved dead count is left as it was.
        if (QuestObjectives.Flat(pos, p) > 150f || player.InInterior()) return;
        int n = Int(q, g + ".n");
        int dead = 0;
        for (int i = 0; i < n; i++)
        {
            string key = g + "." + i;
            // Members are keyed g.0 to g.(n-1), the same keys SpawnGroup used when it remembered
            // them.
            QuestObjectives.MarkSeen(q, key);
            // A member that was never seen and is already gone: the whole group is spawned again.
            if (QuestProgress.Var(q, key + ".seen") == null && QuestObjectives.Gone(q, key))
            {
                // Clearing ".n" makes a later tick spawn the whole group again once the player is
                // within Radius.
                QuestProgress.SetVar(q, g + ".n", null);
                Plugin.Instance.LogInfo($"Quest {q.Id}: a creature of group {g} vanished right after spawning, spawning the group again.");
                return;
            }
            if (QuestObjectives.Dead(q, key)) dead++;
        }
        // The dead count is saved for Suffix before the completion test.
        QuestProgress.SetVar(q, g + ".dead", dead.ToString());
        if (dead >= n)
            QuestProgress.Advance(q);
    }

    /// <summary>Crouch at the site for the objective's time, then the group is spawned around
    /// the spot.</summary>
    private static void TickHide(Player player, QuestDef q, int step, ObjectiveDef o)
    {
        Vector2? s = QuestProgress.Vec(q, o.SiteKey);
        if (s == null) return;
        Vector3 pos = Ground(s.Value);
        Decor(q, "bait", pos, "bait", player.transform.position);
        // The timer runs only while the player is within Radius and crouching, and the time so far
        // is kept when the player stands up or leaves.
        if (QuestObjectives.Flat(pos, player.transform.position) > o.Radius || !player.IsCrouching()) return;
        float t = Float(q, "hide" + step) + Dt;
        QuestProgress.SetVar(q, "hide" + step, t.ToString("R", CultureInfo.InvariantCulture));
        if (t < o.Seconds) return;
        // Creatures are placed 24 to 32m away. They are keyed by o.Group exactly as given, so a
        // later KillGroup objective with the same Group finds ".n" set and only counts the dead.
        SpawnGroup(q, o.Group, pos, o.Spawns, 24, 32);
        QuestProgress.Advance(q);
    }

    private static GameObject? ResolveCreature(string name)
    {
        // Requires a ZNetScene; the two quest names are used only when no prefab of that name
        // exists.
        ZNetScene scene = ZNetScene.instance;
        GameObject? p = scene.GetPrefab(name);
        if (p) return p;
        // Quest aliases fall back to a game creature.
        if (name == "RNR_StoneStag") return scene.GetPrefab("Deer");
        if (name == "RNR_StoneGreyling") return scene.GetPrefab("Greyling");
        return null;
    }

    /// <summary>Spawns the group's creatures on free ground in a ring around the center, alerted,
    /// and remembers each one under the group's key.</summary>
    private static void SpawnGroup(QuestDef q, string g, Vector3 center, List<SpawnDef> spawns, float minR, float maxR)
    {
        int spawned = 0;
        foreach (SpawnDef def in spawns)
        {
            // A missing prefab is logged and skipped without being counted, so ".n" holds only the
            // creatures actually created.
            for (int k = 0; k < def.Count; k++)
            {
                GameObject? prefab = ResolveCreature(def.Prefab);
                if (!prefab) { Plugin.Instance.LogInfo($"Quest {q.Id}: creature prefab '{def.Prefab}' not found."); continue; }
                if (!GroundSpot(center, minR, maxR, 0.7f, out Vector3 at))
                    at = center + Vector3.up * 0.5f;
                GameObject go = Object.Instantiate(prefab, at, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f));
                Character c = go.GetComponent<Character>();
                if (c) c.SetLevel(def.Level);
                BaseAI ai = go.GetComponent<BaseAI>();
                if (ai) ai.Alert();
                // Keys use the running `spawned` index rather than k, so they stay contiguous
                // across all spawn definitions, which is what TickGroup's loop expects.
                QuestDungeon.Remember(q, g + "." + spawned, go);
                spawned++;
            }
        }
        QuestProgress.SetVar(q, g + ".n", spawned.ToString());
        // Resets the dead count, including on a respawn after TickGroup cleared ".n".
        QuestProgress.SetVar(q, g + ".dead", "0");
        Plugin.Instance.LogInfo($"Quest {q.Id}: group {g} spawned ({spawned} creatures) around {center:F0}.");
    }

    /// <summary>A free spot on the ground in the ring around <paramref name="center"/>: found by a
    /// ray down, within 1.5m of the terrain height, with room for a body of the given radius.</summary>
    private static bool GroundSpot(Vector3 center, float minR, float maxR, float radius, out Vector3 spot)
    {
        spot = default;
        // Terrain and solid layers, used both for the ground ray and for the room check.
        int mask = LayerMask.GetMask("Default", "static_solid", "Default_small", "terrain");
        for (int i = 0; i < 60; i++)
        {
            Vector3 dir = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f) * Vector3.forward;
            // Casts a ray 80m down from 40m above a random ring point. A hit is accepted only if
            // it lies within 1.5m of the terrain height, which rejects roofs and rock tops, and if
            // a capsule from radius+0.4m to 2.4m above it hits nothing. The spot returned is 0.3m
            // above the hit.
            if (Physics.Raycast(center + dir * Random.Range(minR, maxR) + Vector3.up * 40f, Vector3.down, out RaycastHit h, 80f, mask) &&
                Mathf.Abs(h.point.y - ZoneSystem.instance.GetGroundHeight(h.point)) <= 1.5f &&
                !Physics.CheckCapsule(h.point + Vector3.up * (radius + 0.4f), h.point + Vector3.up * 2.4f, radius, mask))
            { spot = h.point + Vector3.up * 0.3f; return true; }
        }
        return false;
    }

    // When the scan first found too few room spots; after 40 seconds level spots fill up the rest.
    private static float notesWait = -1f;

    /// <summary>Where this quest's notes lie in the dungeon, saved with the quest so a reload
    /// finds every note at the same place.</summary>
    private static List<Vector3>? NoteSpots(Player player, QuestDef q, int step, int count)
    {
        // The spot list is saved under "nspots"+step as "x;y;z" entries joined with "|".
        System.Globalization.CultureInfo inv = System.Globalization.CultureInfo.InvariantCulture;
        string? saved = QuestProgress.Var(q, "nspots" + step);
        if (saved != null)
        {
            List<Vector3> o = new();
            foreach (string g in saved.Split('|'))
            {
                string[] p = g.Split(';');
                if (p.Length == 3 && float.TryParse(p[0], System.Globalization.NumberStyles.Float, inv, out float x) &&
                    float.TryParse(p[1], System.Globalization.NumberStyles.Float, inv, out float y) &&
                    float.TryParse(p[2], System.Globalization.NumberStyles.Float, inv, out float z)) o.Add(new Vector3(x, y, z));
            }
            // A saved list is used only if it parses to exactly count points; otherwise new spots
            // are searched for.
            if (o.Count == count) return o;
        }
        if (!QuestObjectives.InTargetDungeon(player, q, 45f) || !QuestDungeon.Settled(player))
        {
            return null;
        }
        // notesWait is static and shared by all quests, so it marks when any note search first
        // came up short.
        if (notesWait < 0f) notesWait = Time.time;
        // Room spots first, in random order, at least 12m apart.
        List<Vector3> spots = new();
        foreach (Vector3 s in QuestDungeon.RoomSpots(player).OrderBy(v => Random.value))
            if (spots.Count < count && !spots.Any(v => (v - s).magnitude < 12f)) spots.Add(s);
        // Too few rooms are known yet: wait up to 40 seconds for more, then fill up with level
        // spots at least 8m apart.
        if (spots.Count < count && Time.time - notesWait < 40f)
            return null;
        if (spots.Count < count)
            foreach (Vector3 s in QuestDungeon.LevelSpots(player, count * 2))
                if (spots.Count < count && !spots.Any(v => (v - s).magnitude < 8f)) spots.Add(s);
        if (spots.Count < count) return null;
        // Reset so the next search that comes up short starts its own 40 second wait.
        notesWait = -1f;
        QuestProgress.SetVar(q, "nspots" + step, string.Join("|", spots.Select(v => v.x.ToString("R", inv) + ";" + v.y.ToString("R", inv) + ";" + v.z.ToString("R", inv))));
        Plugin.Instance.LogInfo($"Quest {q.Id}: {count} letters placed in the dungeon.");
        return spots;
    }

    /// <summary>A bundle of notes: one on each spot, each with its own page.</summary>
    private static void EnsureMulti(Player player, QuestDef q, int step, ObjectiveDef o)
    {
        // Notes exist only while the player is indoors and their spots are known.
        if (!player.InInterior()) return;
        List<Vector3>? spots = NoteSpots(player, q, step, o.Count);
        if (spots == null) return;
        for (int k = 0; k < o.Count; k++)
        {
            // "nf"+step+"."+k marks note k as picked, and picked notes are never rebuilt.
            if (QuestProgress.Var(q, "nf" + step + "." + k) != null) continue;
            string key = "I:" + q.Id + "#" + step + "." + k;
            if (things.TryGetValue(key, out GameObject? ex) && ex) continue;
            Vector3 p = spots[k];
            // only built near the player, on the player's level
            if (QuestObjectives.Flat(p, player.transform.position) > 40f ||
                Mathf.Abs(p.y - player.transform.position.y) > 10f) continue;
            GameObject go = QuestVisuals.Build(o.Look ?? "note", p);
            // Placed on a non-solid layer so the note can be interacted with without blocking
            // movement.
            go.layer = LayerMask.NameToLayer("piece_nonsolid");
            BoxCollider bx = go.AddComponent<BoxCollider>();
            bx.size = new Vector3(1.4f, 1f, 1.4f); bx.center = new Vector3(0f, 0.4f, 0f);
            // k is copied because the lambda would otherwise capture the loop variable and see its
            // final value.
            int k2 = k;
            QuestInteract nq = go.AddComponent<QuestInteract>();
            nq.Title = o.ReadTitle ?? QuestVisuals.TitleOf(o.Look);
            nq.Prompt = o.Prompt;
            nq.Action = _ => NotePicked(q, step, o, k2, go, key);
            things[key] = go;
        }
    }

    private static bool NotePicked(QuestDef q, int step, ObjectiveDef o, int k, GameObject go, string key)
    {
        // Skips stale or repeated clicks: the quest must be active, on this step, with this note
        // not yet picked. Returns true in every case.
        if (QuestProgress.GetState(q) != QuestState.Active || QuestProgress.Step(q) != step ||
            QuestProgress.Var(q, "nf" + step + "." + k) != null) return true;
        QuestProgress.SetVar(q, "nf" + step + "." + k, "1");
        int found = Int(q, "nfound" + step) + 1;
        QuestProgress.SetVar(q, "nfound" + step, found.ToString());
        things.Remove(key);
        UnityEngine.Object.Destroy(go);
        // Shows page k if there is one; otherwise the empty text makes ShowText do nothing.
        ShowText(o.ReadTitle, (o.Pages != null && k < o.Pages.Length) ? o.Pages[k] : "");
        if (found >= o.Count) QuestProgress.Advance(q);
        return true;
    }

    /// <summary>Shows a text in the game's text viewer, closing the inventory first.</summary>
    private static void ShowText(string title, string text)
    {
        // Does nothing for empty text or when the viewer is missing.
        if (string.IsNullOrEmpty(text) || TextViewer.instance == null)
            return;
        if (InventoryGui.instance != null && InventoryGui.IsVisible())
            InventoryGui.instance.Hide();
        TextViewer.instance.ShowText(TextViewer.Style.Rune, title ?? "Inscription", text, false);
    }

    /// <summary>Keeps the objective's interactable object in place while the player is near.</summary>
    private static void EnsureInteract(Player player, QuestDef q, int step, ObjectiveDef o)
    {
        // Dungeon objectives with several items go through the note bundle instead.
        if (o.Count > 1 && o.InDungeon) { EnsureMulti(player, q, step, o); return; }
        Vector3 pos; string key = "I:" + q.Id + "#" + step;
        if (o.InDungeon)
        {
            if (!player.InInterior()) return;
            Vector3? site = InteriorSite(player, q, true);
            if (site == null) return;
            pos = site.Value;
            // Notes are not built while the player is on another level.
            if (Mathf.Abs(player.transform.position.y - pos.y) > 12f) return;   // a note on another level is no use here
        }
        else
        {
            Vector2? s = QuestProgress.Vec(q, o.SiteKey);
            if (s == null) return;
            pos = Ground(s.Value);
        }
        if (things.TryGetValue(key, out GameObject? existing) && existing) return;
        // The build range is 160m for bait spots and 70m for everything else.
        if (QuestObjectives.Flat(pos, player.transform.position) > (o.Kind == ObjectiveKind.PlaceBait ? 160f : 70f)) return;
        // NoModel builds a bare object with only the collider and the interaction on it.
        GameObject go = o.NoModel ? new GameObject("RNR quest spot") : QuestVisuals.Build(o.Look ?? "bait spot", pos);
        if (o.NoModel) go.transform.position = pos;
        go.layer = LayerMask.NameToLayer("piece_nonsolid");
        BoxCollider c = go.AddComponent<BoxCollider>();
        c.size = new Vector3(2.2f, 1.4f, 2.2f); c.center = new Vector3(0f, 0.7f, 0f);
        QuestInteract qi = go.AddComponent<QuestInteract>();
        qi.Title = o.NoModel ? (o.ReadTitle ?? "Inscription") : QuestVisuals.TitleOf(o.Look);
        qi.Prompt = o.Prompt;
        qi.Action = p => Interacted(q, step, o, p, go);
        things[key] = go;
    }

    private static bool Interacted(QuestDef q, int step, ObjectiveDef o, Player player, GameObject go)
    {
        // A click from an earlier or inactive step is accepted but does nothing.
        if (QuestProgress.GetState(q) != QuestState.Active || QuestProgress.Step(q) != step) return true;
        if (!string.IsNullOrEmpty(o.NeedItem))
        {
            if (QuestObjectives.ItemCount(o.NeedItem) < 1)
            {
                player.Message(MessageHud.MessageType.Center, "You have nothing to leave here.");
                return true;
            }
            // Takes one required item before any reward or text.
            QuestObjectives.Take(o.NeedItem, 1);
        }
        if (!string.IsNullOrEmpty(o.GiveItem)) QuestProgress.GiveOne(o.GiveItem);
        // The text is read here; a known boss spot is pinned on the map with it.
        if (!string.IsNullOrEmpty(o.ReadText) && TextViewer.instance != null)
        {
            ShowText(o.ReadTitle, o.ReadText);
            Vector2? boss = QuestProgress.Vec(q, "boss");
            if (boss != null && Minimap.instance != null)
                Minimap.instance.AddPin(new Vector3(boss.Value.x, 0f, boss.Value.y), Minimap.PinType.Boss, "Bonemass", true, false, 0L, default);
        }
        if (o.Persist)
            Persist(o.Look, go.transform.position);
        // The position is captured before the object may be destroyed, because the bait decor
        // needs it.
        Vector3 gone = go.transform.position;
        things.Remove("I:" + q.Id + "#" + step);
        // A kept object stays where it is without its interaction; anything else goes.
        if (o.KeepObject)
        {
            QuestInteract keep = go.GetComponent<QuestInteract>();
            if (keep) UnityEngine.Object.Destroy(keep);
            BoxCollider box = go.GetComponent<BoxCollider>();
            if (box) UnityEngine.Object.Destroy(box);
            // The kept object is moved to a "D:" key, so Maintain destroys it once the quest stops
            // being active.
            things["D:" + q.Id + "keep" + step] = go;
        }
        else
            UnityEngine.Object.Destroy(go);
        if (o.Kind == ObjectiveKind.PlaceBait)
            Decor(q, "bait", gone, "bait", player.transform.position);
        QuestProgress.Advance(q);
        return true;
    }

    /// <summary>A look built at a spot once the player is within 90m, kept until the quest ends.</summary>
    private static void Decor(QuestDef q, string key, Vector3 pos, string look, Vector3 player)
    {
        // Builds nothing when the look is empty, and builds nothing again while an existing object
        // is still alive.
        if (string.IsNullOrEmpty(look)) return;
        string k = "D:" + q.Id + key;
        if (things.TryGetValue(k, out GameObject? ex) && ex) return;
        // Built only within 90m on the flat; farther spots are built on a later tick as the player
        // approaches.
        if (QuestObjectives.Flat(pos, player) > 90f) return;
        things[k] = QuestVisuals.Build(look, pos);
    }

    /// <summary>Remembers where a placed thing stands, in the player's save.</summary>
    private static void Persist(string look, Vector3 pos)
    {
        Dictionary<string, string>? data = Player.m_localPlayer?.m_customData;
        if (data == null) return;
        // Stored in the player's custom data under "rnr.placed." plus the look, which Maintain
        // reads to rebuild it.
        data["rnr.placed." + look] = pos.x.ToString("R", CultureInfo.InvariantCulture) + ";" + pos.y.ToString("R", CultureInfo.InvariantCulture) + ";" + pos.z.ToString("R", CultureInfo.InvariantCulture);
    }

    /// <summary>Removes the objects of quests or steps that are no longer active, and rebuilds
    /// the placed things the player's save remembers when the player is near them.</summary>
    internal static void Maintain(Player player)
    {
        // Iterates a copy of the keys, so entries can be removed during the loop.
        foreach (string key in things.Keys.ToList())
        {
            GameObject go = things[key];
            if (!go) { things.Remove(key); continue; }
            // "P:" entries are dropped only when their object is gone.
            if (key.StartsWith("P:")) continue;
            string rest = key.Substring(2);
            // For "I:" keys the quest id is the text before "#". "D:" keys join the id straight to
            // a key, so the first catalog id the rest starts with is taken; for example,
            // "rudy_05_huntedtp3" gives "rudy_05_hunted".
            string id = rest.Contains("#")
                ? rest.Substring(0, rest.IndexOf('#'))
                : QuestCatalog.All.Select(x => x.Id).FirstOrDefault(i => rest.StartsWith(i)) ?? rest;
            QuestDef q = QuestCatalog.Get(id);
            bool live = q != null && QuestProgress.GetState(q) == QuestState.Active;
            // The text after "#" must parse as a whole number for the step test. Bundle keys such
            // as "2.1" fail to parse, so they stay while their quest is active.
            if (live && key.StartsWith("I:") && int.TryParse(rest.Substring(rest.IndexOf('#') + 1), out int step) && step != QuestProgress.Step(q))
                live = false;
            if (!live)
            {
                UnityEngine.Object.Destroy(go);
                things.Remove(key);
            }
        }
        Dictionary<string, string> data = player.m_customData;
        if (data == null) return;
        // Only the figurine look is restored from the save.
        foreach (string look in new[] { "figurine" })
        {
            if (!data.TryGetValue("rnr.placed." + look, out string? saved)) continue;
            string key = "P:" + look;
            if (things.TryGetValue(key, out GameObject? ex) && ex) continue;
            string[] parts = saved.Split(';');
            if (parts.Length == 3 &&
                float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x) &&
                float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y) &&
                float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float z))
            {
                Vector3 at = new(x, y, z);
                // Rebuilt only when the player is within 90m on the flat.
                if (QuestObjectives.Flat(at, player.transform.position) <= 90f)
                    things[key] = QuestVisuals.Build(look, at);
            }
        }
    }
}
