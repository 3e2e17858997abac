/*
 * Reads the local player's inventory, position and surroundings to decide when each quest
 * objective is met, and moves quest progress through QuestProgress. Tick drives one step: it
 * chooses a check by objective kind, then either advances the quest or steps it back to an earlier
 * gather step. It then hands the step, if it is still current, to QuestSites and to Spawn, which
 * places quest items near stored target points. Spawned and tracked entities are remembered as
 * quest variables holding a network id written as "UserID;ID", and MarkSeen, Gone, Alive and
 * Despawn parse that id back. Hand-ins, deliveries and the trophy shortcut take a trader id and
 * consume inventory before advancing or completing a quest, while Maintain re-adds a lost quest
 * item.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RootsAndRemedies.Foods.Quests
{
    /// <summary>
    /// Holds no fields; every piece of progress is read from and written to QuestProgress variables
    /// per quest, so these helpers share state only through that store.
    /// </summary>
    internal static class QuestObjectives
    {
        /// <summary>
        /// Counts by the item's drop prefab name rather than its display name, so renamed or
        /// localised items still match.
        /// </summary>
        internal static int ItemCount(string prefab)
        {
            Player? player = Player.m_localPlayer;
            // No local player or an empty prefab name counts as zero held, so item checks simply
            // read as unmet.
            if (!player || string.IsNullOrEmpty(prefab))
            {
                return 0;
            }
            // Adds up every matching stack, e.g. stacks of 20 and 5 of the same prefab give 25;
            // items without a drop prefab are skipped.
            return player.GetInventory().GetAllItems()
                .Where(i => i.m_dropPrefab && i.m_dropPrefab.name == prefab)
                .Sum(i => i.m_stack);
        }

        /// <summary>
        /// Turns a prefab name into the item's shared name token, which is what inventory removal
        /// matches on; null when ObjectDB is not ready or the prefab is unknown.
        /// </summary>
        private static string? SharedName(string prefab)
        {
            GameObject? item = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(prefab) : null;
            return item ? item.GetComponent<ItemDrop>().m_itemData.m_shared.m_name : null;
        }

        /// <summary>
        /// Horizontal distance only, ignoring height: (0, 50, 0) to (3, 0, 4) gives 5, so standing
        /// on a hill or in a dungeon below a point still counts by map position.
        /// </summary>
        internal static float Flat(Vector3 a, Vector3 b)
        {
            a.y = 0f;
            b.y = 0f;
            return (a - b).magnitude;
        }

        /// <summary>
        /// Counts both steering a ship and merely standing on one.
        /// </summary>
        private static bool OnBoat(Player p)
        {
            return p.GetControlledShip() != null || p.GetStandingOnShip() != null;
        }

        /// <summary>True when the objective is a place the player seeks, so a precise map marker
        /// belongs there: the destination itself, or the route point a boat run must bring them to.</summary>
        internal static bool HasCircle(ObjectiveDef o)
        {
            // The objective's Circle flag must be set as well as the kind matching; tracked kills
            // get a circle only when the target is judged outdoors.
            return o.Circle
                && (o.Kind == ObjectiveKind.Marker || o.Kind == ObjectiveKind.Near
                    || o.Kind == ObjectiveKind.EnterByBoat || o.Kind == ObjectiveKind.Collect
                    || o.Kind == ObjectiveKind.ReachAtNight || o.Kind == ObjectiveKind.Pickup
                    || o.Kind == ObjectiveKind.ReachNear || o.Kind == ObjectiveKind.GoToTrader
                    || o.Kind == ObjectiveKind.EnterDungeon || o.Kind == ObjectiveKind.Trail
                    || o.Kind == ObjectiveKind.KillBoss || IsSitePhase(o.Kind)
                    || (o.Kind == ObjectiveKind.KillTracked && !o.NeedInterior));
        }

        /// <summary>
        /// A Needs list takes priority; otherwise the single Item and Count become one need that is
        /// consumed on hand-in (Keep false); with neither, the result is empty.
        /// </summary>
        internal static IEnumerable<RewardDef> ItemsOf(ObjectiveDef o)
        {
            return o.Needs.Count > 0 ? o.Needs
                : string.IsNullOrEmpty(o.Item) ? new RewardDef[0]
                : new[] { new RewardDef(o.Item, o.Count, false) };
        }

        internal static bool NeedsMet(ObjectiveDef o)
        {
            // An objective with no items yields an empty list, and All on an empty list is true,
            // so such an objective always counts as met.
            return ItemsOf(o).All(n => ItemCount(n.Prefab) >= n.Amount);
        }

        /// <summary>
        /// Removes by shared name, so nothing is taken when the player or the prefab is missing.
        /// </summary>
        internal static void Take(string prefab, int n)
        {
            Player? player = Player.m_localPlayer;
            string? name = SharedName(prefab);
            if (player && name != null)
            {
                player.GetInventory().RemoveItem(name, n);
            }
        }

        private static string DisplayName(string prefab)
        {
            string? name = SharedName(prefab);
            // Falls back to the raw prefab name when the item cannot be resolved, so journal rows
            // still show something.
            return name != null ? Localization.instance.Localize(name) : prefab;
        }

        /// <summary>Objective text for whichever space the world landed in.</summary>
        internal static string TextOf(QuestDef q, int i)
        {
            ObjectiveDef o = q.Objectives[i];
            // A quest variable named "outcome" selects an alternate text for this objective; with
            // no outcome or no entry for it, the default Text is used.
            string? outcome = QuestProgress.Var(q, "outcome");
            return outcome != null && o.TextByOutcome.TryGetValue(outcome, out string t) ? t : o.Text;
        }

        /// <summary>Indented per-ingredient rows under a gather objective.</summary>
        internal static IEnumerable<(string Line, bool Done)> SubLines(QuestDef q, int i)
        {
            ObjectiveDef o = q.Objectives[i];
            if (o.Kind != ObjectiveKind.Gather)
            {
                yield break;
            }
            foreach (RewardDef need in o.Needs)
            {
                // The shown count is clamped to the target, e.g. holding 7 of 5 needed shows "5/5"
                // and marks the row done.
                int has = Mathf.Min(ItemCount(need.Prefab), need.Amount);
                yield return (DisplayName(need.Prefab) + " " + has + "/" + need.Amount, has >= need.Amount);
            }
        }

        /// <summary>Objectives the player has not yet sighted stay hidden in the journal.</summary>
        internal static bool Revealed(QuestDef q, int i)
        {
            // Only Encounter objectives can be hidden; every other kind is always revealed.
            return q.Objectives[i].Kind != ObjectiveKind.Encounter
                || RootsAndRemedies.Foods.Wyrm.SeaEncounterRunner.Revealed(q);
        }

        internal static string Suffix(QuestDef q, int i, Vector3? playerPos)
        {
            ObjectiveDef o = q.Objectives[i];
            // A site suffix wins outright; after that the first matching case below returns, so at
            // most one hint is shown.
            string site = QuestSites.Suffix(q, i);
            if (site.Length > 0)
            {
                return site;
            }
            if (o.Kind == ObjectiveKind.Collect)
            {
                // Shows progress capped at the goal, e.g. 4 held of 3 needed reads " 3/3".
                return " " + Mathf.Min(ItemCount(o.Item), o.Count) + "/" + o.Count;
            }
            if (o.Kind == ObjectiveKind.ReachAtNight && !EnvMan.IsNight())
            {
                Vector2? t = QuestProgress.Vec(q, "t");
                // The nightfall hint appears only in daytime and within 120 units of the stored
                // target; farther away nothing is added.
                if (t.HasValue && playerPos.HasValue
                    && Flat(new Vector3(t.Value.x, 0f, t.Value.y), playerPos.Value) < 120f)
                {
                    return " (wait for nightfall)";
                }
            }
            // Uses InTargetDungeon's default 120 radius, so any interior whose position is farther
            // from the mark is flagged as the wrong dungeon.
            if (o.Kind == ObjectiveKind.EnterDungeon && Player.m_localPlayer
                && Player.m_localPlayer.InInterior() && !InTargetDungeon(Player.m_localPlayer, q))
            {
                return " (this is not the marked dungeon)";
            }
            // The "locating" hint is shown only for the first objective, while its zone has not
            // yet been resolved.
            if (HasCircle(o) && !QuestProgress.Zone(q, i).HasValue && i == 0)
            {
                return " (locating...)";
            }
            return "";
        }

        /// <summary>
        /// Checks whether the current step is met and advances or rewinds the quest; the step index
        /// must be the quest's current step, since Done always advances the quest itself.
        /// </summary>
        internal static void Tick(Player player, QuestDef q, int step)
        {
            ObjectiveDef o = q.Objectives[step];
            Vector3? zone = QuestProgress.Zone(q, step);
            Vector3 pos = player.transform.position;
            switch (o.Kind)
            {
                case ObjectiveKind.GoToZone:
                    // GoToZone and Marker share the same rule: the resolved zone must exist and
                    // the player must be within Radius of it horizontally.
                    if (zone.HasValue && Flat(zone.Value, pos) <= o.Radius)
                    {
                        Done(q);
                    }
                    break;

                case ObjectiveKind.Marker:
                    if (zone.HasValue && Flat(zone.Value, pos) <= o.Radius)
                    {
                        Done(q);
                    }
                    break;

                case ObjectiveKind.Near:
                    // Near gives extra slack, e.g. Radius 20 with NearBuffer 10 completes within
                    // 30 units.
                    if (zone.HasValue && Flat(zone.Value, pos) <= o.Radius + o.NearBuffer)
                    {
                        Done(q);
                    }
                    break;

                case ObjectiveKind.EnterByBoat:
                    Vector2? tgt = QuestProgress.Vec(q, "t");
                    // Prefers the stored target point "t", then the resolved zone, and finally the
                    // player's own position, where the distance is zero.
                    Vector3 boatSpot = tgt.HasValue
                        ? new Vector3(tgt.Value.x, 0f, tgt.Value.y) : zone ?? pos;
                    if (OnBoat(player) && Flat(boatSpot, pos) <= o.Observe)
                    {
                        // Every encounter that follows this run spawns near the boat it began on
                        for (int v = step + 1;
                             v < q.Objectives.Count && IsEncounter(q.Objectives[v].Kind); v++)
                        {
                            QuestProgress.SetVec(q, "c" + v, new Vector2(boatSpot.x, boatSpot.z));
                        }
                        Done(q);
                    }
                    break;

                case ObjectiveKind.Gather:
                    if (NeedsMet(o))
                    {
                        Done(q);
                    }
                    break;

                case ObjectiveKind.TurnIn:
                    // If the gather step before this hand-in is no longer satisfied, for example
                    // because items were dropped or used, the quest moves back to gathering
                    // instead of waiting here.
                    if (step > 0 && q.Objectives[step - 1].Kind == ObjectiveKind.Gather
                        && !NeedsMet(q.Objectives[step - 1]))
                    {
                        QuestProgress.SetStep(q, step - 1);
                    }
                    break;

                case ObjectiveKind.ReachAtNight:
                    Vector2? nightTarget = QuestProgress.Vec(q, "t");
                    // Needs both night and closeness within 30 units of the target point.
                    if (nightTarget.HasValue && EnvMan.IsNight()
                        && Flat(new Vector3(nightTarget.Value.x, 0f, nightTarget.Value.y), pos) <= 30f)
                    {
                        Done(q);
                    }
                    break;

                case ObjectiveKind.Pickup:
                    // Pickup and Collect both complete once enough of the item is held; the spawn
                    // logic for those steps is what puts the item in reach.
                    if (ItemCount(o.Item) >= o.Count)
                    {
                        Done(q);
                    }
                    break;

                case ObjectiveKind.Collect:
                    if (ItemCount(o.Item) >= o.Count)
                    {
                        Done(q);
                    }
                    break;

                case ObjectiveKind.ReachNear:
                    Vector2? reachTarget = QuestProgress.Vec(q, "t");
                    if (reachTarget.HasValue && Flat(new Vector3(reachTarget.Value.x, 0f, reachTarget.Value.y), pos) <= o.Observe)
                    {
                        Done(q);
                    }
                    break;

                case ObjectiveKind.EnterDungeon:
                    // Uses a tighter 45 radius than the 120 default used for the wrong-dungeon
                    // hint, so the player must be well inside the marked dungeon.
                    if (InTargetDungeon(player, q, 45f))
                    {
                        Done(q);
                    }
                    break;

                case ObjectiveKind.KillTracked:
                    // Targets are marked seen, and deaths judged, only while the player stands
                    // where the target can be observed, so an unloaded target is never mistaken
                    // for a dead one.
                    if (KillJudgeable(player, q, o))
                    {
                        foreach (string key in o.TrackKeys)
                        {
                            MarkSeen(q, key);
                        }
                        // With no track keys, All is true, and the step completes as soon as it is
                        // judgeable.
                        if (o.TrackKeys.All(k => Dead(q, k)))
                        {
                            Done(q);
                        }
                    }
                    break;

                case ObjectiveKind.ReadLetter:
                    // Any stored value under "read" counts; what sets it lies outside these
                    // methods.
                    if (QuestProgress.Var(q, "read") != null)
                    {
                        Done(q);
                    }
                    break;

                case ObjectiveKind.GoToTrader:
                    // Same rewind rule as TurnIn; the reach check runs only while the ingredients
                    // are still complete.
                    if (step > 0 && q.Objectives[step - 1].Kind == ObjectiveKind.Gather
                        && !NeedsMet(q.Objectives[step - 1]))
                    {
                        // Another quest spent the ingredients; cook them again
                        QuestProgress.SetStep(q, step - 1);
                    }
                    else if (zone.HasValue && Flat(zone.Value, pos) <= o.Radius)
                    {
                        Done(q);
                    }
                    break;
            }
            // Checked again because an earlier case may have advanced, rewound or ended the quest;
            // site and spawn handling must only touch a step that is still current.
            if (QuestProgress.Step(q) == step && QuestProgress.GetState(q) == QuestState.Active)
            {
                QuestSites.Tick(player, q, step, o);
            }
            // Rechecked after QuestSites.Tick, which runs in between, so Spawn never acts on a
            // step that has just moved on.
            if (QuestProgress.Step(q) == step && QuestProgress.GetState(q) == QuestState.Active)
            {
                Spawn(player, q, step);
            }
        }

        /// <summary>
        /// Funnel for completing the current step; every kind in Tick ends here.
        /// </summary>
        private static void Done(QuestDef q)
        {
            QuestProgress.Advance(q);
        }

        /// <summary>Remembers that the tracked entity has shown itself at least once.</summary>
        internal static void MarkSeen(QuestDef q, string key)
        {
            // Sets the ".seen" flag once: nothing happens if the key has no stored id, the flag
            // already exists or ZDOMan is not running.
            string? stored = QuestProgress.Var(q, key);
            if (stored == null || QuestProgress.Var(q, key + ".seen") != null || ZDOMan.instance == null)
            {
                return;
            }
            // The stored id has the form written by SpawnAt, e.g. "123;45" becomes ZDOID(123, 45);
            // anything else is ignored.
            string[] id = stored.Split(';');
            if (id.Length != 2 || !long.TryParse(id[0], out long a) || !uint.TryParse(id[1], out uint b))
            {
                return;
            }
            ZDO? zdo = ZDOMan.instance.GetZDO(new ZDOID(a, b));
            // Counts as seen only when the entity's data exists and its instance is loaded in the
            // scene, meaning the player has been near it.
            if (zdo != null && ZNetScene.instance
                && ZNetScene.instance.FindInstance(zdo) != null)
            {
                QuestProgress.SetVar(q, key + ".seen", "1");
            }
        }

        /// <summary>Inside the dungeon this quest marked, not some other one.</summary>
        internal static bool InTargetDungeon(Player player, QuestDef q, float radius = 120f)
        {
            // Being indoors is required first; the check then compares the player's position with
            // the stored target on the horizontal plane only.
            if (!player.InInterior())
            {
                return false;
            }
            Vector2? target = QuestProgress.Vec(q, "t");
            return target.HasValue
                && Flat(new Vector3(target.Value.x, 0f, target.Value.y),
                        player.transform.position) <= radius;
        }

        /// <summary>Interior targets are judged from inside; all others from outside, within
        /// reach of the marked spot.</summary>
        private static bool KillJudgeable(Player player, QuestDef q, ObjectiveDef o)
        {
            // Interior targets need the player indoors anywhere; outdoor targets need the player
            // outdoors within 120 units of the stored target.
            if (o.NeedInterior)
            {
                return player.InInterior();
            }
            Vector2? target = QuestProgress.Vec(q, "t");
            return target.HasValue && !player.InInterior()
                && Flat(new Vector3(target.Value.x, 0f, target.Value.y),
                        player.transform.position) <= 120f;
        }

        /// <summary>Seen at least once, and since gone.</summary>
        internal static bool Dead(QuestDef q, string key)
        {
            // Requires an id, the seen flag and a vanished ZDO, so a target that never loaded
            // cannot count as killed.
            return QuestProgress.Var(q, key) != null && QuestProgress.Var(q, key + ".seen") != null
                && Gone(q, key);
        }

        internal static bool Gone(QuestDef q, string key)
        {
            // Unparsable or missing ids return false, so a bad entry is never reported as gone.
            string? stored = QuestProgress.Var(q, key);
            if (stored == null || ZDOMan.instance == null)
            {
                return false;
            }
            string[] id = stored.Split(';');
            if (id.Length != 2 || !long.TryParse(id[0], out long a) || !uint.TryParse(id[1], out uint b))
            {
                return false;
            }
            return ZDOMan.instance.GetZDO(new ZDOID(a, b)) == null;
        }

        /// <summary>Objective kinds that make up the phases of a site.</summary>
        internal static bool IsSitePhase(ObjectiveKind k)
        {
            // Kinds handled as phases of a site; HasCircle and CircleRadius both rely on this set.
            return k == ObjectiveKind.KillGroup || k == ObjectiveKind.Inspect
                || k == ObjectiveKind.PlaceBait || k == ObjectiveKind.HideNear
                || k == ObjectiveKind.NearSite;
        }

        internal static float CircleRadius(QuestDef q, int step)
        {
            ObjectiveDef o = q.Objectives[step];
            ObjectiveDef beacon = q.Objectives[0];
            // For outdoor site phases the radius is the largest among phases sharing this SiteKey,
            // starting from 30 and capped at 60: phase radii 20, 45 and 80 give max 80, so 60.
            if (IsSitePhase(o.Kind) && !o.InDungeon)
            {
                // The circle covers the widest phase at this site, capped at 60
                float r = 30f;
                foreach (ObjectiveDef other in q.Objectives)
                {
                    if (IsSitePhase(other.Kind) && !other.InDungeon && other.SiteKey == o.SiteKey)
                    {
                        r = Mathf.Max(r, other.Radius);
                    }
                }
                return Mathf.Min(r, 60f);
            }
            // When the first objective is a Marker, later steps other than Trail reuse its radius,
            // so the map circle stays the same size across the quest.
            return (beacon.Kind == ObjectiveKind.Marker && o.Kind != ObjectiveKind.Trail)
                ? beacon.Radius : o.Radius;
        }

        // === encounter machinery ===

        internal static bool IsEncounter(ObjectiveKind k)
        {
            // The three encounter kinds that EnterByBoat seeds with a spawn point.
            return k == ObjectiveKind.Encounter
                || k == ObjectiveKind.EncounterWait || k == ObjectiveKind.EncounterKill;
        }

        internal static bool Alive(QuestDef q, string key)
        {
            // True only when the stored id parses and its ZDO still exists; a missing, malformed
            // or destroyed entry reads as not alive.
            string stored = QuestProgress.Var(q, key);
            if (stored == null || ZDOMan.instance == null)
            {
                return false;
            }
            string[] id = stored.Split(';');
            if (id.Length != 2 || !long.TryParse(id[0], out long a) || !uint.TryParse(id[1], out uint b))
            {
                return false;
            }
            return ZDOMan.instance.GetZDO(new ZDOID(a, b)) != null;
        }

        private static void Despawn(QuestDef q, string key)
        {
            string? stored = QuestProgress.Var(q, key);
            if (stored == null)
            {
                return;
            }
            // The variable is cleared before parsing, so even a malformed or stale id is forgotten
            // and a later spawn can record a new one.
            QuestProgress.SetVar(q, key, null);
            string[] id = stored.Split(';');
            if (id.Length != 2 || !long.TryParse(id[0], out long a) || !uint.TryParse(id[1], out uint b))
            {
                return;
            }
            ZDO? zdo = ZDOMan.instance?.GetZDO(new ZDOID(a, b));
            if (zdo == null)
            {
                return;
            }
            ZNetView? view = ZNetScene.instance?.FindInstance(zdo);
            // A loaded instance is destroyed through its network view after claiming ownership; an
            // unloaded one is removed by destroying its ZDO directly.
            if (view)
            {
                if (view.IsValid()) { view.ClaimOwnership(); view.Destroy(); }
            }
            else
            {
                ZDOMan.instance.DestroyZDO(zdo);
            }
        }

        /// <summary>
        /// Prefab names of the two items this class spawns into the world.
        /// </summary>
        private static string Book => "RNR_FishermanBook";
        private static string Barrel => "RNR_KelpBarrel";

        internal static void SpawnAt(QuestDef q, string key, string prefabName, Vector3 pos)
        {
            // Does nothing when ObjectDB is not ready or the prefab is unknown, leaving the key
            // unset so a later tick can try again.
            GameObject? prefab = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(prefabName) : null;
            if (!prefab)
            {
                return;
            }
            GameObject go = Object.Instantiate(prefab, pos, Quaternion.identity);
            ZNetView znv = go.GetComponent<ZNetView>();
            ZDO? zdo = znv ? znv.GetZDO() : null;
            if (zdo != null)
            {
                // Records the new object's network id as "UserID;ID", the format every id reader
                // in this class parses.
                QuestProgress.SetVar(q, key,
                    zdo.m_uid.UserID + ";" + zdo.m_uid.ID);
            }
        }

        private static void Spawn(Player player, QuestDef q, int step)
        {
            ObjectiveDef o = q.Objectives[step];
            Vector3 pos = player.transform.position;
            // The book for this quest appears only at night, near the stored target, while the
            // player neither holds one nor has a live spawned copy.
            if (q.Id == "grimvald_q1_recipe"
                && (o.Kind == ObjectiveKind.ReachAtNight || o.Kind == ObjectiveKind.Pickup))
            {
                Vector2? t = QuestProgress.Vec(q, "t");
                if (!t.HasValue)
                {
                    return;
                }
                Vector3 spot = new Vector3(t.Value.x, 0f, t.Value.y);
                // In daytime any spawned book is removed, so it is placed again the next night.
                if (!EnvMan.IsNight())
                {
                    if (Alive(q, "sid"))
                    {
                        Despawn(q, "sid");
                    }
                    return;
                }
                if (Flat(spot, pos) > 100f || Alive(q, "sid") || ItemCount(Book) > 0)
                {
                    return;
                }
                // Casts down from 12 units above the terrain height over 30 units, hitting solid
                // or small objects and terrain, so the item rests on whatever stands at the spot;
                // if nothing is hit, spawning waits.
                float gy = ZoneSystem.instance.GetGroundHeight(spot);
                if (!Physics.Raycast(new Vector3(spot.x, gy + 12f, spot.z), Vector3.down,
                        out RaycastHit hit, 30f, LayerMask.GetMask("Default", "static_solid",
                        "Default_small", "terrain")))
                {
                    return;
                }
                float ground = hit.point.y;
                // Lifted 0.3 above the hit point so the item does not start inside the surface.
                SpawnAt(q, "sid", Book, new Vector3(spot.x, ground + 0.3f, spot.z));
            }
            else if (q.Id == "midka_q1_supplies"
                     && (o.Kind == ObjectiveKind.ReachNear || o.Kind == ObjectiveKind.Pickup))
            {
                Vector2? t = QuestProgress.Vec(q, "t");
                if (!t.HasValue)
                {
                    return;
                }
                Vector3 spot = new Vector3(t.Value.x, 0f, t.Value.y);
                // Same placement as the book, but at any time of day and within 60 units.
                if (Flat(spot, pos) > 60f || Alive(q, "sid") || ItemCount("RNR_MidkaSupplies") > 0)
                {
                    return;
                }
                float gy = ZoneSystem.instance.GetGroundHeight(spot);
                if (!Physics.Raycast(new Vector3(spot.x, gy + 12f, spot.z), Vector3.down,
                        out RaycastHit hit, 30f, LayerMask.GetMask("Default", "static_solid",
                        "Default_small", "terrain")))
                {
                    return;
                }
                float ground = hit.point.y;
                SpawnAt(q, "sid", "RNR_MidkaSupplies", new Vector3(spot.x, ground + 0.3f, spot.z));
            }
            else if (q.Id == "midka_q2_miki")
            {
                // These two quests hand every step to QuestDungeon.
                QuestDungeon.Troll(player, q, step);
            }
            else if (q.Id == "midka_q5_ectoplasm")
            {
                QuestDungeon.Ghosts(player, q, step);
            }
            else if (q.Id == "grimvald_q2_barrels" && o.Kind == ObjectiveKind.Collect)
            {
                // Barrels are spawned one at a time, indexed by how many are held: holding 1 uses
                // target "bt1" and key "sid1", so picking one up moves the next spawn to the next
                // point.
                int have = ItemCount(o.Item);
                if (have >= o.Count)
                {
                    return;
                }
                Vector2? t = QuestProgress.Vec(q, "bt" + have);
                if (!t.HasValue)
                {
                    return;
                }
                Vector3 spot = new Vector3(t.Value.x, 0f, t.Value.y);
                if (Flat(spot, pos) > 100f || Alive(q, "sid" + have))
                {
                    return;
                }
                // Barrels float just above the water surface
                spot.y = Floating.GetLiquidLevel(spot) + 0.4f;
                SpawnAt(q, "sid" + have, Barrel, spot);
            }
        }

        /// <summary>Completes the first active quest waiting on an offered parcel or bundle.</summary>
        internal static QuestDef? TryTurnIn(string traderId)
        {
            // Only quests belonging to this trader are considered, and only the first active one
            // whose current step is a satisfied TurnIn is completed.
            if (!Player.m_localPlayer)
            {
                return null;
            }
            foreach (QuestDef q in QuestCatalog.ForTrader(traderId))
            {
                if (QuestProgress.GetState(q) != QuestState.Active)
                {
                    continue;
                }
                int s = QuestProgress.Step(q);
                // A step index past the last objective is skipped rather than read.
                if (s >= q.Objectives.Count)
                {
                    continue;
                }
                ObjectiveDef o = q.Objectives[s];
                if (o.Kind == ObjectiveKind.TurnIn && NeedsMet(o))
                {
                    // Items are removed before advancing, so the step is never completed without
                    // payment.
                    Consume(o);
                    QuestProgress.Advance(q);
                    return q;
                }
            }
            return null;
        }

        private static void Consume(ObjectiveDef o)
        {
            Player? player = Player.m_localPlayer;
            if (!player)
            {
                return;
            }
            foreach (RewardDef item in ItemsOf(o))
            {
                // Needs flagged Keep are checked by NeedsMet but stay in the inventory.
                if (item.Keep)
                {
                    continue;
                }
                string? name = SharedName(item.Prefab);
                if (name != null)
                {
                    player.GetInventory().RemoveItem(name, item.Amount);
                }
            }
        }

        /// <summary>
        /// Fulfils the first active quest whose current step delivers to the named trader.
        /// Returns the quest and that step's reaction line.
        /// </summary>
        internal static QuestDef? TryDeliver(string traderId, out string? dialogue)
        {
            dialogue = null;
            // Unlike TryTurnIn, every quest is scanned, since the delivery target can be a trader
            // other than the quest's owner.
            foreach (QuestDef q in QuestCatalog.All)
            {
                if (QuestProgress.GetState(q) != QuestState.Active)
                {
                    continue;
                }
                int s = QuestProgress.Step(q);
                if (s >= q.Objectives.Count)
                {
                    continue;
                }
                ObjectiveDef o = q.Objectives[s];
                // Only the first active quest whose current Deliver step names this trader and
                // whose items are held is fulfilled; dialogue stays null when none matches.
                if (o.Kind == ObjectiveKind.Deliver && o.TargetTrader == traderId && NeedsMet(o))
                {
                    Consume(o);
                    dialogue = o.Dialogue;
                    QuestProgress.Advance(q);
                    return q;
                }
            }
            return null;
        }

        /// <summary>
        /// Re-issues Midka's supplies when a save has lost them while a quest still needs them,
        /// so the trader's quest line cannot stall.
        /// </summary>
        internal static void Maintain(Player player)
        {
            // Both quests must exist in the catalog, or nothing is done.
            QuestDef? supplies = QuestCatalog.Get("midka_q1_supplies");
            QuestDef? rudy = QuestCatalog.Get("midka_q3_rudy");
            if (supplies == null || rudy == null)
            {
                return;
            }
            QuestState qs = QuestProgress.GetState(supplies);
            QuestState rs = QuestProgress.GetState(rudy);
            // The item counts as needed while the first quest is active at step 3 or later, or
            // when it is done and the second is not done and not yet at step 3 or later; for
            // example, first done and second active at step 2 is needed, at step 4 it is not.
            bool needed = (qs == QuestState.Active && QuestProgress.Step(supplies) >= 3)
                || (qs == QuestState.Done && rs != QuestState.Done
                    && (rs != QuestState.Active || QuestProgress.Step(rudy) < 3));
            if (!needed || ItemCount("RNR_MidkaSupplies") > 0)
            {
                return;
            }
            GameObject? item = ObjectDB.instance
                ? ObjectDB.instance.GetItemPrefab("RNR_MidkaSupplies") : null;
            if (item == null)
            {
                // Prefab absent: bail before AddItem
                return;
            }
            // AddItem gives a non-null item on success, so the message appears only when the item
            // actually went into the inventory.
            if (player.GetInventory().AddItem("RNR_MidkaSupplies", 1, 1, 0, 0, "") != null)
            {
                player.Message(MessageHud.MessageType.TopLeft, "Midka's Medical Supplies restored");
            }
        }

        /// <summary>
        /// When the shoal quest ended in a kill and the serpent trophy is in hand, takes the
        /// trophy and completes the brinewyrm quest outright for its trader.
        /// </summary>
        internal static QuestDef? TryShortcut(string traderId)
        {
            // Requires a local player; otherwise no shortcut is offered.
            Player? player = Player.m_localPlayer;
            if (player == null)
            {
                return null;
            }
            QuestDef? brinewyrm = QuestCatalog.Get("grimvald_q4_brinewyrm");
            QuestDef? shoal = QuestCatalog.Get("grimvald_q3_shoal");
            // Applies only when the target quest belongs to this trader and is still Available, so
            // an accepted or finished quest is never completed this way.
            if (brinewyrm == null || shoal == null || brinewyrm.TraderId != traderId
                || QuestProgress.GetState(brinewyrm) != QuestState.Available)
            {
                return null;
            }
            // Needs the earlier quest's outcome recorded as "killed" and at least one
            // TrophySerpent held.
            if (QuestProgress.Var(shoal, "outcome") != "killed" || ItemCount("TrophySerpent") < 1)
            {
                return null;
            }
            // Exactly one trophy is removed by shared name before the quest is completed directly.
            string? trophyName = SharedName("TrophySerpent");
            if (trophyName != null)
            {
                player.GetInventory().RemoveItem(trophyName, 1);
            }
            QuestProgress.CompleteDirect(brinewyrm);
            return brinewyrm;
        }
    }
}
