/*
 * Holds the mutable state of one encounter site, which SeaEncounterRunner creates, steps through
 * Stage and tears down. The runner alone writes these fields.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RootsAndRemedies.Foods.Wyrm;

/// <summary>
/// One ocean encounter site: gather around the boil, the water boils for five seconds, the serpents
/// rise around it, kill them to finish. A session-only event, not tied to any fish in the world.
/// </summary>
internal sealed class EncounterSite
{
    /// <summary>
    /// Stages move forward in this order, except that Gathering falls back to Waiting when the
    /// player leaves.
    /// </summary>
    internal enum Stage { Waiting, Gathering, Boiling, Fight, Done }
    internal Stage State = Stage.Waiting;
    internal float Timer;
    internal readonly List<Character> Monsters = new();
    internal readonly List<ZDOID> MonsterIds = new();
    internal Vector3 Center;
    internal float TriggerRadius = 15f;
    internal Quests.QuestDef Quest;
    internal int Step;
    internal bool Preview;
    internal Shoal Fish;
    internal Boil Bubbles;
    internal int Expected;
    internal float WaterLevel() => Floating.GetLiquidLevel(Center, 1f, LiquidType.All);
}
