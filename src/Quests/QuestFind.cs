/*
 * Finds world positions for quest targets and hands them to quest progress. Building searches use
 * FindBuilding, which filters the location instances by a per-quest Spec. A client sends the quest
 * id and origin through the RPC registered in Init, the server replies with a found flag and
 * coordinates, and both paths end in Deliver. Deliver stores the main target and shared circle
 * centres, or stores an extra result under the tag after '#'. Open-water points come from
 * FindWater, which samples random points locally and checks depth, biome and shore distance.
 */
using System.Collections;
using System.Linq;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace RootsAndRemedies.Foods.Quests;

/// <summary>
///     Locations, quest by quest. Building searches run where `ZoneSystem.m_locationInstances` is complete:
///     directly on the server or host, otherwise through an RPC to the server, which sends the result back.
///     Open-water searches use the world generator and run locally.
/// </summary>
internal static class QuestFind
{
    private static CustomRPC rpc;
    /// <summary>
    /// Water level from the zone system, with a fixed fallback when there is no zone system; the
    /// land and depth tests compare terrain heights against this value.
    /// </summary>
    private static float Sea => ZoneSystem.instance != null ? ZoneSystem.instance.m_waterLevel : 30f;

    private static bool IsServer => ZNet.instance != null && ZNet.instance.IsServer();

    private static float Height(Vector2 p)
    {
        return WorldGenerator.instance.GetHeight(p.x, p.y);
    }

    private static Vector2 Dir(float a)
    {
        return new Vector2(Mathf.Cos(a), Mathf.Sin(a));
    }

    internal static void Init()
    {
        // This must run before any client request, because RequestBuilding and RequestExtra send
        // through this field. OnServer handles a request on the server, and OnClient handles the
        // reply on the requester.
        rpc = NetworkManager.Instance.AddRPC("RnR_FindBuilding", OnServer, OnClient);
    }

    internal static void RequestBuilding(QuestDef q, Vector3 origin)
    {
        // On the server or host the location table is local, so the search and delivery happen at
        // once with no network round trip.
        if (IsServer)
        {
            Deliver(q.Id, FindBuilding(q.Id, new Vector2(origin.x, origin.z)));
            return;
        }

        // Request layout is the quest id, then origin x and z, which OnServer reads back in the
        // same order.
        var pkg = new ZPackage();
        pkg.Write(q.Id);
        pkg.Write(origin.x);
        pkg.Write(origin.z);
        // Height is dropped; searches work in the horizontal plane, with Vector2.y holding world
        // z.
        rpc.SendPackage(ZNet.instance.GetServerPeer().m_uid, pkg);
    }

    private static IEnumerator OnServer(long sender, ZPackage pkg)
    {
        var id = pkg.ReadString();
        var ox = pkg.ReadSingle();
        var oz = pkg.ReadSingle();
        var target = FindBuilding(id, new Vector2(ox, oz));
        var reply = new ZPackage();
        reply.Write(id);
        // Reply layout is the id, a found flag, then x and z. Zeros are written when nothing was
        // found, so OnClient can always read two floats.
        reply.Write(target != null);
        reply.Write(target != null ? target.Value.x : 0f);
        reply.Write(target != null ? target.Value.y : 0f);
        rpc.SendPackage(sender, reply);
        yield return null;
    }

    private static IEnumerator OnClient(long sender, ZPackage pkg)
    {
        var id = pkg.ReadString();
        var ok = pkg.ReadBool();
        var x = pkg.ReadSingle();
        var z = pkg.ReadSingle();
        // The flag, not the zero coordinates, decides whether a target was found.
        Vector2? target = ok ? new Vector2(x, z) : (Vector2?)null;
        Deliver(id, target);
        yield return null;
    }

    /// <summary>
    ///     A second location for the same quest. The result is stored under `tag` instead of "t",
    ///     so it does not overwrite the quest's main target or its circles.
    /// </summary>
    internal static void RequestExtra(QuestDef q, Vector3 origin, string tag)
    {
        // The '#' joins id and tag, so "encek_04_name_on_stone" with tag "boss" becomes
        // "encek_04_name_on_stone#boss". SpecOf matches that combined id to its own case, and
        // Deliver splits it again.
        var sub = q.Id + "#" + tag;
        if (IsServer)
        {
            Deliver(sub, FindBuilding(sub, new Vector2(origin.x, origin.z)));
            return;
        }

        var pkg = new ZPackage();
        pkg.Write(sub);
        pkg.Write(origin.x);
        pkg.Write(origin.z);
        rpc.SendPackage(ZNet.instance.GetServerPeer().m_uid, pkg);
    }

    private static void Deliver(string questId, Vector2? target)
    {
        var sep = questId.IndexOf('#');
        // sep > 0 marks an extra result; an id without '#', or one starting with it, is handled as
        // a main target.
        if (sep > 0)
        {
            var pq = QuestCatalog.Get(questId.Substring(0, sep));
            // Extra results are dropped when the quest is not active or nothing was found, and no
            // message is shown for them.
            if (pq != null && QuestProgress.GetState(pq) == QuestState.Active && target != null)
            {
                QuestProgress.SetVec(pq, questId.Substring(sep + 1), target.Value);
            }

            return;
        }

        var q = QuestCatalog.Get(questId);
        // A quest that already has a target keeps it, so a repeated or late reply cannot move it;
        // replies for unknown or inactive quests are ignored.
        if (q == null || QuestProgress.GetState(q) != QuestState.Active || QuestProgress.Var(q, "t") != null)
        {
            return;
        }

        if (target == null)
        {
            Plugin.Instance.LogInfo("Quest " + questId + ": no suitable location found.");
            if (Player.m_localPlayer)
            {
                Player.m_localPlayer.Message(MessageHud.MessageType.Center, "The place could not be located.");
            }

            return;
        }

        QuestProgress.SetVec(q, "t", target.Value);
        // Every circled objective gets the same centre, offset from the target using the first
        // objective's radius, so the circle contains the target without being centred on it.
        var o = Offset(target.Value, q.Objectives[0].Radius);
        for (var i = 0; i < q.Objectives.Count; i++)
        {
            if (QuestObjectives.HasCircle(q.Objectives[i]))
            {
                QuestProgress.SetVec(q, "c" + i, o);
            }
        }

        QuestSites.AfterTarget(q, target.Value);
    }

    internal static Vector2 Offset(Vector2 target, float radius)
    {
        // The offset is 30% to 75% of the radius in a random direction, so radius 100 gives a
        // centre 30 to 75 units from the target, which always stays inside the circle.
        var r = radius * Random.Range(0.3f, 0.75f);
        return target + Dir(Random.value * Mathf.PI * 2f) * r;
    }

    private static bool LandPath(Vector2 a, Vector2 b)
    {
        // Samples the straight line about every 20 units, with at least 4 segments. For 1000
        // units, n is 50 and 51 points are tested, of which at least 46 (0.9 × 51 = 45.9) must lie
        // more than half a unit above sea level.
        var n = Mathf.Max(4, Mathf.CeilToInt(Vector2.Distance(a, b) / 20f));
        var land = 0;
        for (var i = 0; i <= n; i++)
        {
            if (Height(Vector2.Lerp(a, b, i / (float)n)) > Sea + 0.5f)
            {
                land++;
            }
        }

        // Up to 10% of the samples may be water before the path is rejected.
        return land >= (n + 1) * 0.9f;
    }

    private static Spec SpecOf(string questId)
    {
        // Ids not listed here fall back to the default spec: any biome, a land path required, and
        // at least 500 units away.
        switch (questId)
        {
            case "midka_q1_supplies":
                return new Spec { Names = new[] { "StoneHouse" }, Biome = Heightmap.Biome.BlackForest, Land = false, MinDist = 350f };
            case "midka_q2_miki":
                return new Spec { Names = new[] { "TrollCave" }, Biome = Heightmap.Biome.BlackForest, Land = false, MinDist = 350f };
            case "midka_q5_ectoplasm":
                return new Spec { Names = new[] { "Crypt" }, Biome = Heightmap.Biome.BlackForest, Land = false, MinDist = 350f };
            case "encek_01_man_who_came_back":
                return new Spec { Names = new[] { "SunkenCrypt" }, Biome = Heightmap.Biome.Swamp, Land = false, MinDist = 250f, MaxDist = 3000f, Pick = 4 };
            case "encek_04_name_on_stone":
                return new Spec { Names = new[] { "SunkenCrypt" }, Biome = Heightmap.Biome.Swamp, Land = false, MinDist = 250f, MaxDist = 3000f, Pick = 4 };
            case "encek_04_name_on_stone#boss":
            case "encek_05_proof_of_worth":
                // Biome None skips the biome check, and MinDist 0 with the default Pick of 1
                // selects the nearest match.
                return new Spec { Names = new[] { "Bonemass" }, Biome = Heightmap.Biome.None, Land = false, MinDist = 0f };
            case "encek_02_stolen_standard":
                return new Spec { Names = new[] { "SwampRuin" }, Biome = Heightmap.Biome.Swamp, Land = false, MinDist = 300f, MaxDist = 2000f, Pick = 5 };
            case "mokra_02_juicy_rumor":
                return new Spec { Names = new[] { "SwampHut" }, Biome = Heightmap.Biome.Swamp, Land = false, MinDist = 300f, MaxDist = 2500f, Pick = 5 };
            case "mokra_03_who_slept":
                return new Spec { Names = new[] { "SunkenCrypt" }, Biome = Heightmap.Biome.Swamp, Land = false, MinDist = 250f, MaxDist = 3000f, Pick = 4 };
            case "mokra_04_beautiful_smell":
                return new Spec { Names = new[] { "SwampHut", "SwampRuin" }, Biome = Heightmap.Biome.Swamp, Land = false, MinDist = 300f, MaxDist = 2500f, Pick = 6 };
            case "mokra_05_gossip_of_the_dead":
                return new Spec { Names = new[] { "Grave1" }, Biome = Heightmap.Biome.Swamp, Land = false, MinDist = 300f, MaxDist = 3000f, Pick = 4 };
            case "rudy_05_hunted":
                return new Spec { Names = new[] { "Crypt" }, Biome = Heightmap.Biome.BlackForest, Land = true, MinDist = 350f, Pick = 3 };
            case "troldad_03_clan_remains":
                return new Spec { Names = new[] { "StoneHouse" }, Biome = Heightmap.Biome.BlackForest, Land = true, MinDist = 450f };
            case "troldad_04_lost_toy":
                return new Spec { Names = new[] { "WoodHouse", "Ruin" }, Biome = Heightmap.Biome.Meadows, Land = true, MinDist = 120f, Pick = 4 };
            default:
                return new Spec { Names = new[] { "StoneHouse" }, Biome = Heightmap.Biome.None, Land = true, MinDist = 500f };
        }
    }

    /// <summary>
    ///     Location search for one quest, on its own.
    /// </summary>
    private static Vector2? FindBuilding(string questId, Vector2 origin)
    {
        // Returns null when the world systems are absent, which Deliver reports as no location
        // found.
        if (!ZoneSystem.instance || WorldGenerator.instance == null)
        {
            return null;
        }

        var spec = SpecOf(questId);
        var found = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<float, Vector2>>();
        var matches = 0;
        foreach (var loc in ZoneSystem.instance.m_locationInstances.Values)
        {
            var name = loc.m_location?.m_prefabName;
            // Name parts match as case-insensitive substrings of the prefab name, so one part can
            // cover several prefab variants.
            if (name == null || !spec.Names.Any(n => name.IndexOf(n, System.StringComparison.OrdinalIgnoreCase) >= 0))
            {
                continue;
            }

            // Counts name hits before the biome and land filters, for the log line below.
            matches++;
            var p = new Vector2(loc.m_position.x, loc.m_position.z);
            if (spec.Biome != Heightmap.Biome.None &&
                WorldGenerator.instance.GetBiome(p.x, p.y, 0.02f, false) != spec.Biome)
            {
                continue;
            }

            if (spec.Land && !LandPath(origin, p))
            {
                continue;
            }

            found.Add(new System.Collections.Generic.KeyValuePair<float, Vector2>(Vector2.Distance(origin, p), p));
        }

        Plugin.Instance.LogInfo("Quest " + questId + ": " + matches + " matching locations in the world (" + string.Join("/", spec.Names) + "), " + found.Count + " usable.");
        // Keeps the locations within MinDist..MaxDist, takes the Pick nearest, and picks one of
        // those at random. For example, Pick 4 with six locations in range chooses among the four
        // closest.
        var slice = found.Where(v => v.Key >= spec.MinDist && v.Key <= spec.MaxDist).OrderBy(v => v.Key)
            .Take(spec.Pick).ToList();
        if (slice.Count > 0)
        {
            return slice[Random.Range(0, slice.Count)].Value;
        }

        // No location in the distance slice: the one nearest to it, the farthest when all lie too
        // close (outer edge of the map), the nearest when all lie too far.
        return found.OrderBy(v => Mathf.Max(spec.MinDist - v.Key, v.Key - spec.MaxDist)).Select(v => (Vector2?)v.Value).FirstOrDefault();
    }

    /// <summary>
    ///     The nearest distance to land over 16 directions; `cap` is returned if no shore lies
    ///     within it.
    /// </summary>
    private static float ShoreDistance(Vector2 p, float cap)
    {
        // best shrinks whenever a direction finds land, so later directions stop searching at the
        // nearest shore found so far.
        var best = cap;
        for (var a = 0; a < 16; a++)
        {
            var d = Dir(a * Mathf.PI / 8f);
            // Steps of 25 units make the result a multiple of 25; land first reached at the third
            // step gives 75.
            for (var r = 25f; r < best; r += 25f)
            {
                // Land here means a height at or above sea level.
                if (Height(p + d * r) >= Sea)
                {
                    best = r;
                    break;
                }
            }
        }

        return best;
    }

    /// <summary>
    ///     A deep ocean point in a ring of minR..maxR around `from`, whose nearest shore lies within shoreMin..shoreMax.
    /// </summary>
    internal static Vector2? FindWater(Vector2 from, float minR, float maxR, float shoreMin, float shoreMax)
    {
        if (WorldGenerator.instance == null)
        {
            return null;
        }

        // Up to 900 random tries; the first point that passes every test is returned, not the best
        // one.
        for (var t = 0; t < 900; t++)
        {
            // Random angle, and a distance drawn uniformly between minR and maxR.
            var p = from + Dir(Random.value * Mathf.PI * 2f) * Random.Range(minR, maxR);
            // Rejects points more than 9000 units from the map origin, and water less than 3 units
            // below sea level.
            if (p.magnitude > 9000f || Height(p) > Sea - 3f)
            {
                continue;
            }

            if (WorldGenerator.instance.GetBiome(p.x, p.y, 0.02f, false) != Heightmap.Biome.Ocean)
            {
                continue;
            }

            // The cap is 50 above shoreMax, so a shore just beyond the range still reads as too
            // far. A result equal to the cap means no shore was found, and it is rejected because
            // it exceeds shoreMax.
            var s = ShoreDistance(p, shoreMax + 50f);
            if (s < shoreMin || s > shoreMax)
            {
                continue;
            }

            return p;
        }

        return null;
    }

    /// <summary>
    ///     What one search asks for: location name parts, biome (None for any), whether the way there must be
    ///     over land, the distance range, and how many of the nearest matches to pick from.
    /// </summary>
    private sealed class Spec
    {
        internal string[] Names;
        internal Heightmap.Biome Biome;
        internal bool Land;
        internal float MinDist;
        /// <summary>
        /// Defaults: MaxDist is large enough to leave the upper bound open, and Pick 1 takes only
        /// the nearest location in range.
        /// </summary>
        internal float MaxDist = 100000f;
        internal int Pick = 1;
    }
}
