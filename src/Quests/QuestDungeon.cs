/*
 * Chooses spots and spawns the creatures and props for a quest's cave and dungeon stage, using
 * physics queries against the Default, static_solid and Default_small layers, plus terrain
 * outdoors. Troll and Ghosts are the entry points. Each takes the player, the quest and its step,
 * returns early until its conditions hold, and keeps its progress in quest variables, so a call
 * that finds no spot simply tries again on a later call. The spot finders only read geometry,
 * apart from the letter wait timer that LetterSpot keeps. Static fields hold session-only state:
 * the remains objects by quest id, timers for the letter wait, the indoor check and ghost
 * replenishing, and one warning throttle shared by several methods.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace RootsAndRemedies.Foods.Quests
{
    /// <summary>
    /// The dungeon part of the quest: room floor spots, ghosts spread over the halls, the troll at the cave entrance,
    /// Miki's remains. All placement is vanilla geometry: Room blueprints, ground raycasts, collider checks. Spawns are
    /// runtime instantiated prefabs (ZNetScene), with the level set via Character.SetLevel.
    /// </summary>
    internal static class QuestDungeon
    {
        // Remains per quest this session, to despawn when the quest is done.
        private static readonly Dictionary<string, GameObject> remains = new Dictionary<string, GameObject>();

        // Miki's letter: a wait for a reachable dungeon floor spot (started by the letter step), logging while waiting.
        private static float letterWait = -1f;

        /// <summary>
        /// Earliest Time.time at which Ghosts will try another replacement ghost; it is pushed 5 s
        /// ahead before each attempt, even one that then finds no spot.
        /// </summary>
        private static float nextReplenish;
        /// <summary>
        /// Shared log throttle: LetterSpot, AroundPlayer and Troll all read it and push it 10 s
        /// ahead, so a warning from one of them also silences the others for that time.
        /// </summary>
        private static float nextWarn;

        /// <summary>
        /// Room floor spots within 120 m of the player, farthest from the player first. The anchor is the room
        /// position; the spot is raycasted down onto the floor.
        /// </summary>
        internal static List<Vector3> RoomSpots(Player player)
        {
            // At most one spot per room. Entrance rooms and rooms whose anchor is more than 120 m
            // away (straight-line, height included) are skipped.
            List<Vector3> list = new List<Vector3>();
            int mask = LayerMask.GetMask("Default", "static_solid", "Default_small");
            foreach (Room room in UnityEngine.Object.FindObjectsByType<Room>(FindObjectsSortMode.None))
            {
                if (room.m_entrance) continue;
                if ((room.transform.position - player.transform.position).magnitude > 120f) continue;
                // The ray starts 3 m above the room anchor and reaches 12 m, so only a floor
                // between 3 m above and 9 m below the anchor counts; a room with no hit adds
                // nothing, and a found spot is lifted 0.2 m.
                if (Physics.Raycast(room.transform.position + Vector3.up * 3f, Vector3.down, out RaycastHit hit,
                    12f, mask))
                    list.Add(hit.point + Vector3.up * 0.2f);
            }
            // Squared distance keeps the same order as distance without a square root; the
            // farthest spot comes first.
            return list.OrderByDescending(p => (p - player.transform.position).sqrMagnitude).ToList();
        }

        /// <summary>
        /// Dungeon spawn spots on floor actually nearby the player: the player's level only, shuffled and kept at
        /// least 8 m apart so the creatures land spread around instead of in a clump - the quest wants you hunting
        /// them, not walking into them.
        /// </summary>
        internal static List<Vector3> LevelSpots(Player player, int count)
        {
            int mask = LayerMask.GetMask("Default", "static_solid", "Default_small");
            Vector3 playerPos = player.transform.position;
            // The player's floor height comes from a ray cast from 0.5 m above the feet down 40 m;
            // with no hit the feet height stands in. Every probe below is judged against it.
            float playerLevel = Physics.Raycast(playerPos + Vector3.up * 0.5f, Vector3.down, out RaycastHit ph, 40f,
                mask) ? ph.point.y : playerPos.y;
            // Skim for spots of floor on the player's level - never a room up or down on another floor.
            List<Vector3> raw = new List<Vector3>();
            // Up to 700 random probes, stopping early once 120 have been accepted; each lies 10-30
            // m out in a random direction.
            for (int i = 0; i < 700 && raw.Count < 120; i++)
            {
                Vector3 dir = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f) * Vector3.forward;
                Vector3 probe = playerPos + dir * UnityEngine.Random.Range(10f, 30f);
                // Probe rays start 3 m above the player's floor and reach 9 m, so hits lie between
                // 3 m above and 6 m below it before the two height filters narrow that to +0.8 /
                // -3.2 m.
                if (!Physics.Raycast(new Vector3(probe.x, playerLevel + 3f, probe.z), Vector3.down, out RaycastHit floor,
                        9f, mask)) continue;
                if (floor.point.y > playerLevel + 0.8f) continue; // too high: an upstairs room
                if (floor.point.y < playerLevel - 3.2f) continue; // too low: downstairs
                // Rejects spots where a 0.6 m radius capsule from 0.8 to 2.2 m above the floor
                // touches geometry, so its lowest point sits 0.2 m above the floor.
                if (Physics.CheckCapsule(floor.point + Vector3.up * 0.8f, floor.point + Vector3.up * 2.2f, 0.6f, mask))
                    continue;
                raw.Add(floor.point);
            }
            List<Vector3> picked = new List<Vector3>();
            // Empty when every probe failed; callers treat a short list as "try again later".
            if (raw.Count == 0) return picked;
            // one floor only: the level snaps to the most common rounded height, so a stray hit can never pull a
            // basement or attic floor into the pool
            float level = raw.GroupBy(p => Mathf.Round(p.y * 2f) / 2f).OrderByDescending(g => g.Count())
                .ThenBy(g => g.Key).First().Key;
            // Heights are bucketed to the nearest 0.5 m (y 0.24 goes to 0, y 0.3 goes to 0.5). The
            // fullest bucket wins, with ties going to the lowest, and only hits within 0.6 m of it
            // survive, shuffled by a random sort key.
            foreach (Vector3 p in raw.Where(p => Mathf.Abs(p.y - level) <= 0.6f).OrderBy(_ => UnityEngine.Random.value))
            {
                if (picked.Count >= count) break;
                // Greedy spacing: a spot is kept only if no earlier pick lies within 8 m (squared
                // 64), and it is raised 0.3 m. On cramped floor fewer than count spots come back.
                if (!picked.Any(r => (r - p).sqrMagnitude < 8f * 8f)) picked.Add(p + Vector3.up * 0.3f);
            }
            return picked;
        }

        /// <summary>
        /// A floor spot in a room of the place the player is at, for Miki's remains and letter, preferring one the
        /// player can walk to and then the farthest from them; false if there's no such spot yet. Logs while waiting.
        /// </summary>
        internal static bool LetterSpot(Player player, out Vector3 spot)
        {
            spot = default;
            int mask = LayerMask.GetMask("Default", "static_solid", "Default_small");
            // For the first 45 s only reachable spots count; after that an unreachable one is accepted too.
            if (letterWait < 0f) letterWait = Time.time;
            // While this is true, unreachable candidates are skipped.
            bool reachableOnly = Time.time - letterWait < 45f;
            // Sample every room within 120 m. For each candidate, raycast ALL floors down and take the highest clean
            // floor that has head room. Keep the farthest-from-the-player candidate, reachable ones first, so across
            // playthroughs the hiding spot wanders around the whole complex.
            Vector3? best = null;
            float bestDist = -1f;
            int tested = 0;
            int onFoot = 0;
            foreach (Room room in UnityEngine.Object.FindObjectsByType<Room>(FindObjectsSortMode.None))
            {
                if (room.m_entrance) continue;
                Vector3 rp = room.transform.position;
                if ((rp - player.transform.position).magnitude > 120f) continue;
                // Half extents of the room's m_size. Samples below stay within 75% of them and
                // follow the room's own rotation.
                Vector3 half = new Vector3(room.m_size.x, room.m_size.y, room.m_size.z) * 0.5f;
                // Sample across the room, so the hiding spot varies playthrough to playthrough.
                for (int attempt = 0; attempt < 30; attempt++)
                {
                    Vector3 local = new Vector3(UnityEngine.Random.Range(-half.x, half.x) * 0.75f, 0f, UnityEngine.Random.Range(-half.z, half.z) * 0.75f);
                    Vector3 world = rp + room.transform.rotation * local;
                    // Rays start 2 m above the room's top (anchor height plus half its height) and
                    // run 8 m past its bottom. Hits are sorted nearest first, so the first floor
                    // that passes the checks is the highest one under the sample.
                    RaycastHit[] hits = Physics.RaycastAll(new Vector3(world.x, rp.y + half.y + 2f, world.z), Vector3.down, half.y * 2f + 8f, mask)
                        .OrderBy(h => h.distance).ToArray();
                    foreach (RaycastHit floor in hits)
                    {
                        // Only near-flat surfaces count: a normal y below 0.92, about 23 degrees
                        // of slope, is skipped.
                        if (floor.normal.y < 0.92f) continue;
                        Vector3 floorPoint = floor.point;
                        // head and body clearance, and at least 2.4 m up to the ceiling, so nothing spawns into geometry
                        if (Physics.CheckCapsule(floorPoint + Vector3.up * 0.5f, floorPoint + Vector3.up * 2.1f, 0.5f, mask)) continue;
                        RaycastHit ceiling;
                        // A spot with no ceiling within 10 m is rejected just like one under 2.4
                        // m, so open sky is never chosen.
                        if (!Physics.Raycast(floorPoint + Vector3.up * 0.3f, Vector3.up, out ceiling, 10f, mask)) continue;
                        if (ceiling.distance < 2.4f) continue;
                        // horizontal clearance too: no wall/beam within ~1 m all around
                        {
                            bool blocked = false;
                            for (int ai = 0; ai < 8 && !blocked; ai++)
                            {
                                // Eight rays at 45 degree steps, each 0.9 m up and 1.1 m long.
                                if (Physics.Raycast(floorPoint + Vector3.up * 0.9f, Quaternion.Euler(0f, ai * 45f, 0f) * Vector3.forward, 1.1f, mask))
                                    blocked = true;
                            }
                            if (blocked) continue;
                        }
                        // Counts floors that pass every geometry check, reachable or not; this
                        // count and onFoot only feed the log lines.
                        tested++;
                        // prefer a spot the player can actually WALK to; keep an unreachable candidate only once the
                        // wait is over
                        bool reachable = Pathfinding.instance != null
                            && Pathfinding.instance.HavePath(player.transform.position, floorPoint, Pathfinding.AgentType.Humanoid);
                        if (reachable) onFoot++;
                        // While waiting, an unreachable floor falls through to the next lower hit
                        // of the same ray instead of ending the sample.
                        if (!reachable && reachableOnly) continue;
                        // Score is distance plus 300 if reachable. A reachable floor at 20 m
                        // scores 320 and beats an unreachable one at 110 m, which scores 110.
                        // Among spots of the same kind, the farther one wins.
                        float dist = (floorPoint - player.transform.position).magnitude + (reachable ? 300f : 0f);
                        if (dist > bestDist)
                        {
                            bestDist = dist;
                            best = floorPoint + Vector3.up * 0.15f;
                        }
                        // At most one floor per sample ray is scored.
                        break;
                    }
                }
            }
            if (!best.HasValue)
            {
                // Nothing is logged during the 45 s wait; after it, a warning appears at most
                // every 10 s through the shared nextWarn.
                if (!reachableOnly && Time.time > nextWarn)
                {
                    nextWarn = Time.time + 10f;
                    Plugin.Instance.LogInfo("Quest: no reachable floor spot found yet (" + tested + " tested, " + onFoot + " on foot).");
                }
                return false;
            }
            Plugin.Instance.LogInfo("Quest: dungeon spot chosen at " + best.Value.ToString("F0") + " (" + tested + " candidates, " + onFoot + " with a known way on foot).");
            // Reset so the next search starts a fresh 45 s wait.
            letterWait = -1f;
            spot = best.Value;
            return true;
        }

        /// <summary>
        /// The floor spot farthest from the player (6 to 24 m, within 3 m of their height) that has room to stand
        /// and is in the player's line of sight, raycasted down. False if there's no such place - the caller then
        /// tries elsewhere, it never puts bones somewhere that reads as stuck in the terrain.
        /// </summary>
        internal static bool FarthestFree(Player player, out Vector3 spot)
        {
            spot = default;
            int mask = LayerMask.GetMask("Default", "static_solid", "Default_small");
            Vector3 playerPos = player.transform.position;
            Vector3 eye = playerPos + Vector3.up * 1.5f;
            float bestDist = 0f;
            // 48 directions at 7.5 degree steps cover the full circle. Each is walked inward from
            // 24 m to 6 m in 2 m steps (24, 22, ... 6).
            for (int i = 0; i < 48; i++)
            {
                Vector3 dir = Quaternion.Euler(0f, i * 7.5f, 0f) * Vector3.forward;
                for (float d = 24f; d >= 6f; d -= 2f)
                {
                    if (d <= bestDist) break; // this direction can't beat what's already found
                    if (!Physics.Raycast(playerPos + dir * d + Vector3.up * 3f, Vector3.down, out RaycastHit floor,
                            8f, mask)) continue;
                    // The floor comes from a ray cast 3 m above the sample down 8 m, and must lie
                    // within 3 m of the player's feet height.
                    if (Mathf.Abs(floor.point.y - playerPos.y) > 3f) continue;
                    // nothing solid inside where the bones rest - no crawling under tables or over stuck scenery
                    if (Physics.CheckCapsule(floor.point + Vector3.up * 1f, floor.point + Vector3.up * 2.5f, 0.6f,
                            mask)) continue;
                    // Line of sight runs from 1.5 m above the player to 1.5 m above the spot; any
                    // hit rejects the spot.
                    if (Physics.Linecast(eye, floor.point + Vector3.up * 1.5f, mask)) continue;
                    // Only a strictly greater distance replaces the best, so among equal distances
                    // the first direction found wins.
                    bestDist = d;
                    spot = floor.point + Vector3.up * 0.2f;
                    break;
                }
            }
            // bestDist stays 0 unless a spot was accepted, and accepted distances are at least 6,
            // so this is true exactly when spot was set.
            return bestDist >= 6f;
        }

        /// <summary>True once the player has been standing continuously indoors for 5 s.</summary>
        internal static bool Settled(Player p)
        {
            // Leaving the interior resets the timer, so the 5 s must be continuous.
            if (!p.InInterior())
            {
                inSince = -1f;
                return false;
            }
            if (inSince < 0f) inSince = Time.time;
            return Time.time - inSince >= 5f;
        }

        /// <summary>
        /// -1 means the player was not indoors on the last call. Every caller of Settled shares it,
        /// so Troll and Ghosts read the same timer.
        /// </summary>
        private static float inSince = -1f;

        /// <summary>
        /// A free floor spot around the player and in their line of sight: a ring around them first, then random
        /// tries, then right in front of them. False (logged at most every 10 s) if none is free.
        /// </summary>
        internal static bool AroundPlayer(Player player, out Vector3 spot)
        {
            spot = default;
            int mask = LayerMask.GetMask("Default", "static_solid", "Default_small");
            Vector3 playerPos = player.transform.position;
            Vector3 eye = playerPos + Vector3.up * 1.5f;
            for (int i = 0; i < 80; i++)
            {
                // The first 16 tries form a ring relative to the player's facing, with angle i
                // times 22.5 degrees and distance shrinking from 12 m toward 4 m (i=0: 12 m
                // straight ahead, i=8: 8 m behind, i=15: 4.5 m). The other 64 tries use a random
                // angle and 4-14 m.
                Vector3 dir = Quaternion.Euler(0f, i < 16 ? i * 22.5f : UnityEngine.Random.Range(0f, 360f), 0f) * player.transform.forward;
                float d = i < 16 ? Mathf.Lerp(12f, 4f, i / 16f) : UnityEngine.Random.Range(4f, 14f);
                if (!Physics.Raycast(playerPos + dir * d + Vector3.up * 3f, Vector3.down, out RaycastHit floor,
                        8f, mask)) continue;
                if (Mathf.Abs(floor.point.y - playerPos.y) > 3f) continue;
                // Clearance is a 0.8 m radius capsule from 0.8 to 2.5 m up, wider than
                // FarthestFree's 0.6 m.
                if (Physics.CheckCapsule(floor.point + Vector3.up * 0.8f, floor.point + Vector3.up * 2.5f, 0.8f,
                        mask)) continue;
                if (Physics.Linecast(eye, floor.point + Vector3.up * 1.5f, mask)) continue;
                spot = floor.point + Vector3.up * 0.2f;
                return true;
            }
            // Last resort, 2.5 m in front. Only the clearance check applies here, with no floor
            // ray and no line-of-sight test, so the spot keeps the player's own height plus 0.2 m.
            Vector3 front = playerPos + player.transform.forward * 2.5f;
            if (!Physics.CheckCapsule(front + Vector3.up * 0.8f, front + Vector3.up * 2.5f, 0.8f, mask))
            {
                spot = front + Vector3.up * 0.2f;
                return true;
            }
            if (Time.time > nextWarn)
            {
                nextWarn = Time.time + 10f;
                Plugin.Instance.LogInfo("Quest: no free floor spot found around the player for the quest creature, retrying.");
            }
            return false;
        }

        /// <summary>The floor below a point, or the point raised half a metre if there's none.</summary>
        private static Vector3 Floor(Vector3 p)
        {
            if (!Physics.Raycast(p + Vector3.up * 3f, Vector3.down, out RaycastHit hit, 12f,
                    LayerMask.GetMask("Default", "static_solid", "Default_small")))
                return p + Vector3.up * 0.5f;
            return hit.point + Vector3.up * 0.2f;
        }

        /// <summary>Stores the spawned object's ZDO id under a quest variable, so it can be found again.</summary>
        internal static void Remember(QuestDef q, string key, GameObject go)
        {
            // If the object has no ZNetView or ZDO, nothing is stored and the key keeps whatever
            // value it had. The id is written as "UserID;ID".
            ZDO zdo = go.GetComponent<ZNetView>()?.GetZDO();
            if (zdo != null) QuestProgress.SetVar(q, key, zdo.m_uid.UserID + ";" + zdo.m_uid.ID);
        }

        /// <summary>
        /// A spot on open ground around a point: 9-18 m out first, then 4-9 m, close to the terrain height and with
        /// room for a big creature. False if none is found.
        /// </summary>
        private static bool OutsideSpot(Vector3 center, out Vector3 spot)
        {
            spot = default;
            // Adds the terrain layer, which the indoor searches leave out.
            int mask = LayerMask.GetMask("Default", "static_solid", "Default_small", "terrain");
            // Two passes of 60 random tries: first 9-18 m from the center, then 4-9 m.
            for (int ring = 0; ring < 2; ring++)
            {
                for (int i = 0; i < 60; i++)
                {
                    Vector3 dir = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f) * Vector3.forward;
                    float d = ring == 0 ? UnityEngine.Random.Range(9f, 18f) : UnityEngine.Random.Range(4f, 9f);
                    // Rays start 40 m up and reach 80 m, so hits from 40 m above to 40 m below the
                    // center height are found.
                    if (!Physics.Raycast(center + dir * d + Vector3.up * 40f, Vector3.down, out RaycastHit ground,
                            80f, mask)) continue;
                    // The hit must lie within 1.5 m of the zone's ground height at that point,
                    // which rejects hits on rocks, roofs or other things standing on the ground.
                    if (Mathf.Abs(ground.point.y - ZoneSystem.instance.GetGroundHeight(ground.point)) > 1.5f) continue;
                    // Room for a big body: a 1.3 m radius capsule from 1.6 to 4.8 m up, whose
                    // lowest point is 0.3 m above the ground.
                    if (Physics.CheckCapsule(ground.point + Vector3.up * 1.6f, ground.point + Vector3.up * 4.8f, 1.3f,
                            mask)) continue;
                    spot = ground.point + Vector3.up * 0.4f;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The quest troll: on steps 1-3, with the player outside and within 60 m of the armed target, it spawns on
        /// free ground near the target, and is spawned again if it vanished before anyone saw it. On steps 3-4, with
        /// the player settled inside the target dungeon, Miki's remains and letter are placed and put back if gone.
        /// </summary>
        internal static void Troll(Player player, QuestDef q, int step)
        {
            // The stored target has only x and z. Its height is taken from the ground height when
            // the troll spawns.
            Vector2? tg = QuestProgress.Vec(q, "t");
            if (!tg.HasValue) return; // not armed yet: nothing to spawn/seek
            Vector3 target = new Vector3(tg.Value.x, 0f, tg.Value.y);
            // Only once the player is actually NEARLY to the cave (60 m of the entrance), not the instant they step outside.
            if (step >= 1 && step <= 3 && !player.InInterior()
                && QuestObjectives.Flat(target, player.transform.position) <= 100f)
            {
                // A null "troll" variable means no troll is tracked, whether it was never spawned
                // or was cleared below for a respawn.
                if (QuestProgress.Var(q, "troll") == null)
                {
                    const float engage = 60f;
                    // Between 60 and 100 m nothing spawns, but a troll that is already tracked is
                    // still checked by the else branch.
                    if (QuestObjectives.Flat(target, player.transform.position) <= engage)
                    {
                        // OUTSIDE spot on the ground near the cave entrance; spawn now.
                        GameObject prefab = ZNetScene.instance.GetPrefab("Troll");
                        // Spawn near the cave MOUTH (the target).
                        Vector3 ground = new Vector3(target.x, ZoneSystem.instance.GetGroundHeight(target), target.z);
                        // If the prefab is missing or no open ground is found, a throttled warning
                        // is logged and a later call tries again. The troll is only remembered
                        // after a real spawn.
                        if (prefab && OutsideSpot(ground, out Vector3 spot))
                        {
                            GameObject go = UnityEngine.Object.Instantiate(prefab, spot, Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f));
                            Character ch = go.GetComponent<Character>();
                            if (ch) ch.SetLevel(3); // level 3 = 2 stars
                            Remember(q, "troll", go);
                            Plugin.Instance.LogInfo("Quest " + q.Id + ": quest troll (2 stars) spawned at the cave entrance " + spot.ToString("F1") + ", target " + tg.Value + ", player " + player.transform.position.ToString("F0") + ".");
                        }
                        else if (Time.time > nextWarn)
                        {
                            nextWarn = Time.time + 10f;
                            Plugin.Instance.LogInfo("Quest " + q.Id + ": no free ground at the cave entrance yet, retrying.");
                        }
                    }
                }
                else
                {
                    // Only a troll that has no "troll.seen" variable after MarkSeen and is also
                    // Gone has its variable cleared; the next call within 60 m then spawns a new
                    // one.
                    QuestObjectives.MarkSeen(q, "troll");
                    if (QuestProgress.Var(q, "troll.seen") == null && QuestObjectives.Gone(q, "troll"))
                    {
                        QuestProgress.SetVar(q, "troll", null);
                        Plugin.Instance.LogInfo("Quest " + q.Id + ": the quest troll vanished right after spawning, spawning it again.");
                    }
                }
            }
            // Miki's remains: INSIDE the target dungeon, placed once and their spot saved; put back only if they're
            // gone, and the letter again while it's neither read nor in hand.
            if (step < 3 || step > 4 || !Settled(player) || !QuestObjectives.InTargetDungeon(player, q, 120f)) return;
            // First visit: pick and save a spot. "rp" keeps x and z, and "rpy" keeps the height in
            // round-trip format and invariant culture, so it parses back the same on any locale.
            if (QuestProgress.Var(q, "rp") == null)
            {
                // hidden in the FURTHEST clean floor spot in sight (FarthestFree goes farthest-first and raycasts
                // the spot down), otherwise any free spot around the player.
                Vector3 remainsSpot;
                // If both finders fail, rp stays unset and the next call searches again.
                if (!FarthestFree(player, out remainsSpot) && !AroundPlayer(player, out remainsSpot)) return; // nothing valid yet; retried
                QuestProgress.SetVec(q, "rp", new Vector2(remainsSpot.x, remainsSpot.z));
                QuestProgress.SetVar(q, "rpy", remainsSpot.y.ToString("R", CultureInfo.InvariantCulture));
                MakeRemains(q.Id, remainsSpot);
                // The letter lands at an offset of 0.8, 0.3 and 0.4 m along the world axes from
                // the remains spot, tracked under "sid".
                QuestObjectives.SpawnAt(q, "sid", "RNR_MikiLetter", remainsSpot + new Vector3(0.8f, 0.3f, 0.4f));
                Plugin.Instance.LogInfo("Quest " + q.Id + ": Miki's remains and letter placed inside at " + remainsSpot.ToString("F1") + ".");
            }
            else
            {
                // Only ever put the bones back on the saved spot.
                Vector2? rp = QuestProgress.Vec(q, "rp");
                // A missing or unparsable height leaves rpY at 0.
                float.TryParse(QuestProgress.Var(q, "rpy"), System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out float rpY);
                if (!rp.HasValue) return;
                Vector3 spot = new Vector3(rp.Value.x, rpY, rp.Value.y);
                // The remains dictionary lives only in memory, so after a reload or a destroyed
                // root this branch rebuilds the remains, but only within 80 m of the saved spot.
                if (!remains.TryGetValue(q.Id, out GameObject existing) || !existing)
                {
                    // only when we're around them anyway
                    if (QuestObjectives.Flat(spot, player.transform.position) < 80f) MakeRemains(q.Id, spot);
                }
                // The letter is placed again only while it is unread, not carried, its spawned
                // copy is not Alive, and the player is within 80 m of the spot.
                if (step >= 3 && QuestProgress.Var(q, "read") == null && QuestObjectives.ItemCount("RNR_MikiLetter") == 0
                    && !QuestObjectives.Alive(q, "sid") && QuestObjectives.Flat(spot, player.transform.position) < 80f)
                    QuestObjectives.SpawnAt(q, "sid", "RNR_MikiLetter", spot + new Vector3(0.8f, 0.3f, 0.4f));
            }
        }

        /// <summary>Copies the remains prefab's meshes into a root at the given spot. Falls back to a hand-built pile
        /// if the prefab isn't available.</summary>
        private static void MakeRemains(string questId, Vector3 pos)
        {
            // One root per quest: a previous one is destroyed before the new one is made.
            if (remains.TryGetValue(questId, out GameObject old) && old) UnityEngine.Object.Destroy(old);
            GameObject root = new GameObject("RNR Miki's remains");
            root.transform.position = pos;
            root.transform.rotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
            GameObject prefab = QuestItems.FindRemainsPrefab();
            // The copied meshes are kept only if CopyMeshes reports success. Otherwise the empty
            // root is filled with the primitive pile below.
            if (prefab && QuestItems.CopyMeshes(prefab, root.transform, 1f)) { remains[questId] = root; return; }
            // fallback: hand-built pile (skull, spine, ribs, limbs)
            Shader sh = Shader.Find("Standard") ?? Shader.Find("Sprites/Default");
            Material mat = new Material(sh) { color = new Color(0.86f, 0.82f, 0.70f) }; // bone
            void Part(PrimitiveType type, Vector3 local, Vector3 scale, Vector3 euler)
            {
                GameObject f = GameObject.CreatePrimitive(type);
                // Primitives come with colliders; removing them leaves the pile with no collision
                // of its own.
                UnityEngine.Object.Destroy(f.GetComponent<Collider>());
                // With worldPositionStays false, the local position, scale and angles are relative
                // to the root's randomly turned transform.
                f.transform.SetParent(root.transform, false);
                f.transform.localPosition = local;
                f.transform.localScale = scale;
                f.transform.localEulerAngles = euler;
                f.GetComponent<Renderer>().sharedMaterial = mat;
            }
            // Parts in root space: the skull sits 0.55 m along z, the spine is laid along z by the
            // 90 degree x turn, three rib pairs sit at z -0.16, 0 and 0.16 tilted by 60 degrees
            // either way, and three loose limb bones follow.
            Part(PrimitiveType.Sphere, new Vector3(0f, 0.12f, 0.55f), new Vector3(0.22f, 0.20f, 0.24f), Vector3.zero); // skull
            Part(PrimitiveType.Capsule, new Vector3(0f, 0.06f, 0f), new Vector3(0.12f, 0.5f, 0.12f), new Vector3(90f, 0f, 0f)); // spine
            for (int i = -1; i <= 1; i++)
            {
                Part(PrimitiveType.Capsule, new Vector3(0.18f, 0.08f, i * 0.16f), new Vector3(0.05f, 0.20f, 0.05f), new Vector3(0f, 0f, 60f));
                Part(PrimitiveType.Capsule, new Vector3(-0.18f, 0.08f, i * 0.16f), new Vector3(0.05f, 0.20f, 0.05f), new Vector3(0f, 0f, -60f));
            }
            Part(PrimitiveType.Capsule, new Vector3(0.35f, 0.05f, -0.35f), new Vector3(0.06f, 0.40f, 0.06f), new Vector3(80f, 20f, 0f));
            Part(PrimitiveType.Capsule, new Vector3(-0.30f, 0.05f, -0.50f), new Vector3(0.06f, 0.40f, 0.06f), new Vector3(85f, -30f, 0f));
            Part(PrimitiveType.Capsule, new Vector3(0.50f, 0.05f, 0.20f), new Vector3(0.05f, 0.30f, 0.05f), new Vector3(75f, 70f, 0f));
            remains[questId] = root;
        }

        /// <summary>
        /// Ghosts IN THE DUNGEON (steps 3-4, the player settled inside the target dungeon): three 1-star ghosts and a
        /// 2-star one on the player's level, all dropping Ectoplasm. If one of the three vanished before anyone saw it,
        /// all are spawned again. A lost ghost is replaced at most every 5 s while fewer than 3 are alive or in hand as
        /// Ectoplasm, so handing the drops in can't skip the fight.
        /// </summary>
        internal static void Ghosts(Player player, QuestDef q, int step)
        {
            if (step < 3 || step > 4 || !Settled(player) || !QuestObjectives.InTargetDungeon(player, q, 120f)) return;
            // Both prefabs are needed; without either one, nothing happens on this call.
            GameObject ect = ZNetScene.instance.GetPrefab("Ectoplasm");
            GameObject ghost = ZNetScene.instance.GetPrefab("Ghost");
            if (!ect || !ghost) { return; }
            // "ghosts" unset means the set has not been spawned, or was cleared for a respawn.
            if (QuestProgress.Var(q, "ghosts") == null)
            {
                // Asks for four spread spots but accepts three; with only three, the 2-star ghost
                // is left out.
                List<Vector3> spots = LevelSpots(player, 4);
                if (spots.Count < 3) return; // no spread of level floor around the player; retried
                for (int i = 0; i < spots.Count; i++)
                {
                    // Level 2 (1 star) for the first three, level 3 (2 stars) for the fourth. Only
                    // the first three are remembered as g0-g2; the fourth is never tracked, so it
                    // counts in neither the vanish check nor the replenish count.
                    GameObject g = SpawnGhost(ghost, spots[i], ect, i < 3 ? 2 : 3);
                    if (i < 3) Remember(q, "g" + i, g);
                    Plugin.Instance.LogInfo("Quest " + q.Id + ": ghost " + i + (i < 3 ? " (1 star, drops Ectoplasm)" : " (2 stars, drops Ectoplasm)") + " spawned at " + spots[i].ToString("F1") + ", player " + player.transform.position.ToString("F0") + ".");
                }
                // Set after the loop, so a call that found too few spots leaves the flag unset and
                // tries again.
                QuestProgress.SetVar(q, "ghosts", "1");
                return;
            }
            // spawned at least once: a ghost that vanished before anyone saw it gets them all respawned, rather than
            // ending the quest without a kill
            string[] ghostKeys = { "g0", "g1", "g2" };
            foreach (string gk in ghostKeys) QuestObjectives.MarkSeen(q, gk);
            if (ghostKeys.Any(gk =>
                QuestProgress.Var(q, gk) != null && QuestProgress.Var(q, gk + ".seen") == null
                && QuestObjectives.Gone(q, gk)))
            {
                // Clearing g0-g2 and "ghosts" makes the next call spawn a whole new set. The
                // replacement keys r0, r1 and so on are left as they are.
                foreach (string gk in ghostKeys) QuestProgress.SetVar(q, gk, null);
                QuestProgress.SetVar(q, "ghosts", null);
                Plugin.Instance.LogInfo("Quest " + q.Id + ": a quest ghost vanished right after spawning, spawning them again.");
                return;
            }
            // Replenishing runs at most every 5 s. The timer is pushed before the count, so a
            // failed spot also waits.
            if (Time.time < nextReplenish) return;
            nextReplenish = Time.time + 5f;
            int alive = 0;
            foreach (string gk in ghostKeys)
                if (QuestProgress.Var(q, gk) != null && !QuestObjectives.Gone(q, gk)) alive++;
            // Replacement keys are numbered from r0 and never cleared in this code, so counting
            // stops at the first unset index.
            for (int i = 0; QuestProgress.Var(q, "r" + i) != null; i++)
                if (!QuestObjectives.Gone(q, "r" + i)) alive++;
            // Example: g0 and g1 are gone, g2 is alive, there are no replacements, and one
            // Ectoplasm is held: 3 - 1 - 1 = 1, so one replacement spawns. Five seconds later g2
            // plus r0 make 2 alive, and 3 - 2 - 1 = 0 stops it.
            if (3 - alive - QuestObjectives.ItemCount("Ectoplasm") <= 0) return; // fight done (or dropped in) or replacements already up
            List<Vector3> rspots = LevelSpots(player, 1);
            if (rspots.Count == 0) return;
            int n = 0;
            while (QuestProgress.Var(q, "r" + n) != null) n++;
            // Replacements are level 2 (1 star), like g0-g2.
            Remember(q, "r" + n, SpawnGhost(ghost, rspots[0], ect, 2));
        }

        /// <summary>A ghost at a level. With a drop prefab, its CharacterDrop is replaced by a guaranteed single drop
        /// of it, so killing this ghost yields the quest item.</summary>
        private static GameObject SpawnGhost(GameObject prefab, Vector3 at, GameObject dropPrefab, int level)
        {
            // Always spawned with identity rotation.
            GameObject go = UnityEngine.Object.Instantiate(prefab, at, Quaternion.identity);
            Character ch = go.GetComponent<Character>();
            if (ch) ch.SetLevel(level);
            // With no drop prefab, the ghost keeps its own drops.
            if (dropPrefab)
            {
                CharacterDrop cd = go.GetComponent<CharacterDrop>() ?? go.AddComponent<CharacterDrop>();
                // Existing drops are cleared, so the single entry added next is the only drop: an
                // amount of exactly 1 at chance 1.
                cd.m_drops.Clear();
                cd.m_drops.Add(new CharacterDrop.Drop { m_prefab = dropPrefab, m_amountMin = 1, m_amountMax = 1, m_chance = 1f, m_levelMultiplier = false });
            }
            return go;
        }
    }
}
