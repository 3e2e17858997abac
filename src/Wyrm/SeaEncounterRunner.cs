/*
 * Drives each quest's sea encounter from Update. For every active quest whose current step is an
 * encounter, or still comes before one, it keeps an EncounterSite keyed by quest id and moves it
 * through Waiting, Gathering, Boiling, Fight and Done. Tick moves a site along by the player's
 * distance and by timers, creates the Shoal and Boil effects, and calls Spawn for three serpents.
 * AllDead and DespawnMonsters track those serpents both by live Character and by ZDOID, because a
 * distant serpent has no loaded instance. Progress goes back to the quest through
 * QuestProgress.Advance, SetStep and SetVar, while a quest-less "test" site made by StartTest is
 * ticked on its own.
 */
using System.Collections.Generic;
using System.Linq;
using RootsAndRemedies.Foods.Quests;
using UnityEngine;

namespace RootsAndRemedies.Foods.Wyrm;

/// <summary>
/// Ocean encounters: gather around the boil and a shoal of fish circles below the surface.
/// Five seconds in, the site bursts into bubbles and the fish panic; five seconds later the serpents
/// spawn around the site. Kill them all and the encounter objective is done; the drop is left floating in
/// the water.
/// </summary>
internal sealed class SeaEncounterRunner : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. Revealed reads sites through it and returns false while it is unset.
    /// </summary>
    internal static SeaEncounterRunner Instance;
    /// <summary>
    /// Static counter that EncounterDeath increments for every dying character that has a
    /// WyrmBrain.
    /// </summary>
    internal static int Deaths;
    /// <summary>
    /// Sites are keyed by quest id, plus the "test" key. Each site's shoal, boil and monster
    /// references are torn down by Remove.
    /// </summary>
    private readonly Dictionary<string, EncounterSite> sites = new();
    /// <summary>
    /// Horizontal distance within which a site's circling shoal is shown. Beyond it the shoal is
    /// destroyed until the player comes back.
    /// </summary>
    private const float VisibleDistance = 140f;

    private void Awake() => Instance = this;

    /// <summary>
    /// Runs every frame. With no live local player, or when Jotunn reports a headless instance, all
    /// sites and their effects are cleared.
    /// </summary>
    private void Update()
    {
        Player player = Player.m_localPlayer;
        if (!player || player.IsDead() || IsHeadless()) { Clear(); return; }

        // Every active quest keeps its encounter site (so objectives ahead still show), but only the
        // current one reacts.
        var wanted = new HashSet<string>();
        foreach (QuestDef quest in QuestCatalog.All)
        {
            if (QuestProgress.GetState(quest) != QuestState.Active) continue;
            // Quests with no encounter objective anywhere are skipped.
            int encounterIndex = quest.Objectives.FindIndex(o => QuestObjectives.IsEncounter(o.Kind));
            if (encounterIndex < 0) continue;
            int step = QuestProgress.Step(quest);
            // A step outside the objective list, such as that of a finished quest, produces no
            // site.
            if (step < 0 || step >= quest.Objectives.Count) continue;
            bool isEncounter = QuestObjectives.IsEncounter(quest.Objectives[step].Kind);
            // Past the encounter step no site is kept, and before it the site stays as a preview.
            // Example: with the encounter at index 2, step 1 keeps a preview and step 3 is
            // skipped.
            if (!isEncounter && step > encounterIndex) continue;
            // The site center comes from the quest's stored 2D vector "t", used as x and z.
            // Without it no site is made.
            Vector2? target = QuestProgress.Vec(quest, "t");
            if (target == null) continue;

            // Height starts at 0. The water surface is queried later through WaterLevel.
            var center = new Vector3(target.Value.x, 0f, target.Value.y);
            string id = quest.Id;
            wanted.Add(id);
            // A site already past Waiting whose quest has left the encounter step, for example
            // after a flee reset to an earlier step, is torn down and rebuilt as a fresh Waiting
            // preview.
            if (sites.TryGetValue(id, out EncounterSite existing) && !isEncounter && existing.State != EncounterSite.Stage.Waiting)
            {
                Remove(existing);
                sites.Remove(id);
                existing = null;
            }
            EncounterSite site = existing;
            // Center and Quest are set only at creation, so an existing site keeps its first
            // center.
            if (site == null) sites[id] = site = new EncounterSite { Center = center, Quest = quest };
            site.Preview = !isEncounter;
            site.Step = step;
            // Preview sites use a fixed 35 radius. On the encounter step the objective's own
            // Radius applies.
            site.TriggerRadius = isEncounter ? quest.Objectives[step].Radius : 35f;
            Tick(site, player);
        }
        // Sites for finished quests go away too.
        foreach (string id in sites.Keys.Where(k => !wanted.Contains(k) && !k.StartsWith("test")).ToList())
        {
            Remove(sites[id]);
            sites.Remove(id);
        }
        // The test site belongs to no quest, so it is ticked separately here.
        if (sites.TryGetValue("test", out EncounterSite test)) Tick(test, player);
    }

    private static bool IsHeadless() => Jotunn.Managers.GUIManager.IsHeadless();

    /// <summary>True once this quest's encounter has actually exploded — the map only shows it then.</summary>
    internal static bool Revealed(QuestDef q) =>
        Instance && Instance.sites.TryGetValue(q.Id, out var s) && s.State >= EncounterSite.Stage.Boiling;

    private void Clear()
    {
        foreach (EncounterSite site in sites.Values) Remove(site);
        sites.Clear();
    }

    /// <summary>
    /// Destroys a site's shoal and boil and despawns the serpents still alive. Dead ones are left
    /// so their kill stands.
    /// </summary>
    private static void Remove(EncounterSite site)
    {
        if (site.Fish) Destroy(site.Fish.gameObject);
        if (site.Bubbles) Destroy(site.Bubbles.gameObject);
        DespawnMonsters(site);
    }

    /// <summary>
    /// Remove the monsters when the player runs away, so gathering doesn’t mean being chased around the ocean.
    /// Killed ones are left alone; only those still standing get removed here.
    /// </summary>
    private static void DespawnMonsters(EncounterSite site)
    {
        // Spawn fills Monsters and MonsterIds together, so index i names the same serpent in both
        // lists.
        for (int i = 0; i < site.Monsters.Count; i++)
        {
            Character m = site.Monsters[i];
            if (!m)
            {
                // Far away, the instance isn’t reachable any more — but the ZDO still is: without this,
                // fleeing out of range would leave them alive forever.
                if (i < site.MonsterIds.Count && ZDOMan.instance != null)
                {
                    ZDO zdo = ZDOMan.instance.GetZDO(site.MonsterIds[i]);
                    if (zdo != null) ZDOMan.instance.DestroyZDO(zdo);
                }
                continue;
            }
            if (m.IsDead()) continue; // the kill counts
            var nview = m.GetComponent<ZNetView>();
            if (nview != null && nview.IsValid())
            {
                nview.ClaimOwnership();
                nview.Destroy();
            }
        }
        // After emptying, AllDead returns false whenever Expected is above zero, until Spawn runs
        // again.
        site.Monsters.Clear();
        site.MonsterIds.Clear();
    }

    /// <summary>
    /// True only when every expected monster is really gone. A monster that is out of reach but still
    /// has its ZDO does not count as dead.
    /// </summary>
    private static bool AllDead(EncounterSite site)
    {
        // This also covers the empty lists left by DespawnMonsters: with Expected 3 and nothing
        // tracked, the fight does not finish.
        if (site.Monsters.Count < site.Expected) return false;
        for (int i = 0; i < site.Monsters.Count; i++)
        {
            Character m = site.Monsters[i];
            if (m)
            {
                if (!m.IsDead()) return false;
                continue;
            }
            // Far instances are null from here, but they still exist — keep the fight going.
            if (i < site.MonsterIds.Count && ZDOMan.instance != null && ZDOMan.instance.GetZDO(site.MonsterIds[i]) != null)
                return false;
        }
        // Reached when each serpent is either dead, or has neither a loaded instance nor a ZDO.
        return true;
    }

    /// <summary>
    /// Replaces any earlier test site with a fresh Waiting site at the given point, lifted to the
    /// water surface. It has no Quest, so it never touches quest progress or flee checks, and it
    /// keeps the default 15 trigger radius.
    /// </summary>
    internal void StartTest(Vector3 center)
    {
        if (sites.TryGetValue("test", out EncounterSite old)) { Remove(old); sites.Remove("test"); }
        center.y = Floating.GetLiquidLevel(center, 1f, LiquidType.All);
        sites["test"] = new EncounterSite { Center = center };
    }

    /// <summary>
    /// Advances one site by one frame, using the player's horizontal distance from its center.
    /// Timer measures time spent in the current stage and is reset on each transition.
    /// </summary>
    private void Tick(EncounterSite site, Player player)
    {
        Vector3 delta = player.transform.position - site.Center;
        delta.y = 0f;
        float distance = delta.magnitude;

        // Preview: a shoal circling below the surface — always shown when the player is nearby, not
        // just at the site. It is decoration; the boil itself is the trigger.
        bool near = distance <= VisibleDistance;
        // Once boiling starts the shoal is no longer created or hidden by distance. Boiling sets
        // it to panic and Fight destroys it.
        if (site.State < EncounterSite.Stage.Boiling)
        {
            if (near && !site.Fish) site.Fish = Shoal.Create(site.Center, site.WaterLevel());
            if (!near && site.Fish) { Destroy(site.Fish.gameObject); site.Fish = null; }
        }

        // Until the boil quest stage is reached the site is visible but inert.
        if (site.Preview)
        {
            // Timer is held at zero so the stage timings start clean when the site goes live.
            site.Timer = 0f;
            return;
        }
        site.Timer += Time.deltaTime;

        // Walking too far from the site sends the quest back to an earlier step and despawns the monsters.
        ObjectiveDef step = site.Quest != null ? site.Quest.Objectives[site.Step] : null;
        // A negative FleeResetsTo or a zero FleeDistance turns this reset off, and a site still
        // Waiting has nothing to flee from. When it fires the quest step is rewound, and the next
        // Update rebuilds a site that had moved past Waiting.
        if (step != null && step.FleeResetsTo >= 0 && step.FleeDistance > 0f && distance > step.FleeDistance
            && site.State != EncounterSite.Stage.Waiting)
        {
            DespawnMonsters(site);
            QuestProgress.SetStep(site.Quest, step.FleeResetsTo);
            return;
        }

        switch (site.State)
        {
            case EncounterSite.Stage.Waiting:
                if (distance <= site.TriggerRadius)
                {
                    site.State = EncounterSite.Stage.Gathering;
                    site.Timer = 0f;
                }
                break;

            case EncounterSite.Stage.Gathering:
                // The extra 4 units of slack stop a player on the edge from flipping between
                // stages every frame. Leaving returns the site to Waiting, and entering again
                // restarts the five seconds.
                if (distance > site.TriggerRadius + 4f) { site.State = EncounterSite.Stage.Waiting; break; }
                if (site.Timer >= 5f)
                {
                    // After five seconds inside the radius the boil starts and the shoal speeds
                    // up.
                    site.State = EncounterSite.Stage.Boiling;
                    site.Timer = 0f;
                    site.Bubbles = Boil.Create(site.Center, site.WaterLevel());
                    if (site.Fish) site.Fish.Panic = true;
                }
                break;

            case EncounterSite.Stage.Boiling:
                if (site.Timer >= 5f)
                {
                    // Spawn runs only here, five seconds into the boil.
                    Spawn(site);
                    site.State = EncounterSite.Stage.Fight;
                    site.Timer = 0f;
                    if (site.Fish) { Destroy(site.Fish.gameObject); site.Fish = null; }
                    if (site.Bubbles) site.Bubbles.Stop();
                    // An "Investigate" objective is done the moment the boil happens.
                    if (site.Quest != null && site.Quest.Objectives[site.Step].Kind == ObjectiveKind.EncounterWait)
                        QuestProgress.Advance(site.Quest);
                }
                break;

            case EncounterSite.Stage.Fight:
            {
                // Give the spawned monsters two seconds before checking on them.
                if (site.Timer < 2f) break;
                // No quest, or a FleeDistance of 0, turns off the run-away outcome. When
                // FleeResetsTo is set, the reset check above fires first at the same distance, so
                // this outcome only applies to steps without a reset.
                float walkAway = site.Quest != null ? site.Quest.Objectives[site.Step].FleeDistance : 0f;
                if (walkAway > 0f && distance > walkAway && site.Quest.Objectives[site.Step].Kind == ObjectiveKind.Encounter)
                {
                    // Outrun them: the encounter counts as run away, no trophy.
                    site.State = EncounterSite.Stage.Done;
                    QuestProgress.SetVar(site.Quest, "outcome", "fled");
                    DespawnMonsters(site);
                    QuestProgress.Advance(site.Quest);
                    break;
                }
                // While the current step is EncounterWait, kills are not checked.
                if (site.Quest != null && site.Quest.Objectives[site.Step].Kind == ObjectiveKind.EncounterWait) break;
                if (AllDead(site))
                {
                    // Done is handled by no case, so the site idles until the quest moves on and
                    // Update drops it.
                    site.State = EncounterSite.Stage.Done;
                    if (site.Quest != null)
                    {
                        // Dropped on the surface, not at the seabed, so you can fish for it.
                        var at = site.Center; at.y = site.WaterLevel();
                        QuestItems.DropTrophy(at);
                    }
                    if (site.Quest != null) QuestProgress.SetVar(site.Quest, "outcome", "killed");
                    if (site.Quest != null) QuestProgress.Advance(site.Quest);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Places serpents at x/z offsets (-7,0), (0,7) and (7,0) from the center, half a unit below
    /// the water and each with a random yaw. It then records them for AllDead.
    /// </summary>
    private static void Spawn(EncounterSite site)
    {
        site.Monsters.Clear();
        site.MonsterIds.Clear();
        site.Expected = 0;
        float level = site.WaterLevel();
        void Make(GameObject prefab, Vector3 offset)
        {
            // A missing prefab is skipped and not added to Expected.
            if (!prefab) return;
            Vector3 at = site.Center + offset;
            at.y = level - 0.5f;
            GameObject go = Instantiate(prefab, at, Quaternion.Euler(0f, Random.Range(0f, 360f), 0f));
            Character c = go.GetComponent<Character>();
            ZDOID? uid = go.GetComponent<ZNetView>()?.GetZDO()?.m_uid;
            // Only instances that have both a Character and a network id are tracked, which keeps
            // the two lists index-aligned. Expected counts every instantiated prefab.
            if (c && uid.HasValue) { site.Monsters.Add(c); site.MonsterIds.Add(uid.Value); }
            site.Expected++;
        }

        GameObject serpent = ZNetScene.instance.GetPrefab("Serpent");
        Make(serpent, new Vector3(-7f, 0f, 0f));
        Make(serpent, new Vector3(0f, 0f, 7f));
        Make(serpent, new Vector3(7f, 0f, 0f));

        // The boil is for the quest, not a farm: the serpent's own trophy drop is dropped, so
        // defeating one here doesn't pay out as if you'd hunted it properly.
        foreach (Character monster in site.Monsters)
        {
            var drop = monster ? monster.GetComponent<CharacterDrop>() : null;
            if (!drop) continue;
            drop.m_drops.RemoveAll(d => d.m_prefab && d.m_prefab.name == "TrophySerpent");
        }
    }
}
