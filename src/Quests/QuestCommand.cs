/*
 * Runs the rnr quest console subcommands for the local player and refuses to run outside a world.
 * Most branches hand off to QuestProgress, QuestWindow or QuestSkin and echo a line to the
 * terminal. The goto and dumpprefabs branches build their output from live world data instead.
 * Commands that take a quest name resolve it through Find, which prints its own error, so callers
 * simply return on null.
 */
using System;
using System.Linq;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace RootsAndRemedies.Foods.Quests
{
    // Debug and playtest hatch: rnr quest list, rnr quest step, rnr quest goto
    // <id>, rnr quest complete <id>, rnr quest reset [id]. Any other input
    // prints the help line.
    internal static class QuestCommand
    {
        internal const string Help = "rnr quest list | open <trader> | step | complete <quest> | reset [quest]" +
            " | goto <quest> | dumpui | dumpprefabs [filter]   (e.g. rnr quest reset midka_q2)";

        /// <summary>
        /// args[0] is read as the subcommand and later entries as its arguments; every message goes
        /// back through context.
        /// </summary>
        internal static void Run(string[] args, Terminal context)
        {
            Player player = Player.m_localPlayer;
            if (!player)
            {
                context.AddString("Enter a world first.");
                return;
            }
            // An empty argument list behaves as list.
            string sub = args.Length > 0 ? args[0] : "list";

            switch (sub)
            {
                case "list":
                    foreach (QuestDef def in QuestCatalog.All)
                    {
                        // Each line shows id, trader and state, and adds the current step number
                        // only while the quest is Active.
                        context.AddString(def.Id + " [" + def.TraderId + "] " + QuestProgress.GetState(def) +
                                          (QuestProgress.GetState(def) == QuestState.Active
                                              ? " step " + QuestProgress.Step(def) : ""));
                    }
                    return;

                case "open":
                    // With no trader given this opens midka's window, passing the same id for both
                    // parameters.
                    string tid = args.Length > 1 ? args[1] : "midka";
                    QuestWindow.Open(tid, tid, null);
                    return;

                case "step":
                    QuestDef tracked = QuestProgress.Tracked();
                    if (tracked == null) { context.AddString("No tracked quest."); return; }
                    QuestProgress.Advance(tracked);
                    return;

                case "complete":
                    QuestDef done = args.Length > 1 ? Find(args[1], context) : null;
                    // The usage hint prints only when the name is missing; an unmatched name was
                    // already reported by Find.
                    if (done == null) { if (args.Length < 2) context.AddString("rnr quest complete <quest>"); return; }
                    QuestProgress.Complete(done);
                    return;

                case "reset":
                    if (args.Length > 1)
                    {
                        QuestDef one = Find(args[1], context);
                        if (one == null) return;
                        QuestProgress.Reset(one);
                        context.AddString("Reset " + one.Id + ".");
                    }
                    else
                    {
                        QuestProgress.ResetAll();
                        context.AddString("All quest progress reset.");
                    }
                    return;

                case "dumpui":
                    QuestSkin.Dump(context);
                    return;

                case "goto":
                {
                    QuestDef quest = args.Length > 1 ? Find(args[1], context) : null;
                    if (quest == null) return;
                    // The stored target is two-dimensional, and its y component is used as the
                    // world z coordinate below.
                    Vector2? target = QuestProgress.Vec(quest, "t");
                    if (target == null)
                    {
                        context.AddString("This quest has no target yet (accept it and wait for the location search).");
                        return;
                    }
                    // The player lands 2 units above the terrain height at the target, or at 60 if
                    // no WorldGenerator exists. The result is then floored at 31, so terrain
                    // giving 10 still teleports to 31.
                    float height = WorldGenerator.instance != null
                        ? WorldGenerator.instance.GetHeight(target.Value.x, target.Value.y) + 2f : 60f;
                    player.TeleportTo(new Vector3(target.Value.x, Mathf.Max(height, 31f), target.Value.y),
                        player.transform.rotation, true);
                    context.AddString("Teleporting to the target of " + quest.Id +
                                      " (" + target.Value.x.ToString("F0") + ", " + target.Value.y.ToString("F0") + ").");
                    return;
                }

                case "dumpprefabs":
                {
                    ZNetScene scene = ZNetScene.instance;
                    if (scene == null) { context.AddString("No world loaded."); return; }
                    string filter = args.Length > 1 ? args[1] : null;
                    var lines = new System.Collections.Generic.List<string>();
                    // Prefabs are written in name order. The optional filter is a case-insensitive
                    // substring, so "bush" keeps "BlueberryBush".
                    foreach (var p in scene.m_prefabs.OrderBy(x => x.name))
                    {
                        if (filter != null && p.name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) < 0) continue;
                        var renderers = p.GetComponentsInChildren<MeshRenderer>(true);
                        var filters = p.GetComponentsInChildren<MeshFilter>(true);
                        string comps = string.Join(",", p.GetComponents<Component>().Where(c => c != null)
                            .Select(c => c.GetType().Name).Where(n => n != "Transform" && n != "ZNetView"));
                        // Renderer bounds are merged with Encapsulate into one box around all
                        // child meshes, including inactive ones. A prefab with no renderers
                        // reports 0x0x0.
                        Vector3 size = renderers.Length == 0 ? Vector3.zero
                            : renderers.Select(r => r.bounds).Aggregate((a, b) => { a.Encapsulate(b); return a; }).size;
                        lines.Add(p.name + " | " + comps + " | meshes=" + filters.Length +
                                  " | size=" + size.x.ToString("F1") + "x" + size.y.ToString("F1") + "x" + size.z.ToString("F1") +
                                  " | " + string.Join(";", filters.Select(m => m.sharedMesh ? m.sharedMesh.name : "").Distinct().Take(6)));
                    }
                    string path = System.IO.Path.Combine(Paths.BepInExRootPath, "rnr_prefabs.txt");
                    // The file is overwritten on each run. Location lines are appended after the
                    // prefabs, or none if ZoneSystem or its list is null. The reported count
                    // covers prefab lines only.
                    System.IO.File.WriteAllLines(path, lines.Concat(
                        ZoneSystem.instance?.m_locations?.Select(l => "LOCATION " + l.m_prefabName + " | " + l.m_biome) ?? new string[0]));
                    context.AddString("Wrote " + lines.Count + " prefabs and locations to " + path);
                    return;
                }

                default:
                    context.AddString(Help);
                    return;
            }
        }

        /// <summary>
        /// An exact, case-sensitive id wins first. Otherwise a case-insensitive prefix must match
        /// exactly one quest: "midka_q" with midka_q1 and midka_q2 prints both as ambiguous and
        /// returns null.
        /// </summary>
        private static QuestDef Find(string key, Terminal context)
        {
            var all = QuestCatalog.All;
            QuestDef exact = all.FirstOrDefault(q => q.Id == key);
            if (exact != null) return exact;
            var near = all.Where(q => q.Id.StartsWith(key, StringComparison.OrdinalIgnoreCase)).ToList();
            if (near.Count == 1) return near[0];
            context.AddString(near.Count == 0 ? "No quest matches '" + key + "'."
                : "'" + key + "' is ambiguous: " + string.Join(", ", near.Select(q => q.Id)));
            return null;
        }
    }
}
