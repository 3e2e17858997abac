/*
 * Keeps at most one event-area circle on the minimap for the objective being followed. Set
 * compares the requested centre and diameter with the cached ones and replaces the pin only when
 * they differ. `owner` records which minimap instance created the pin, so a rebuilt map is never
 * asked to remove a pin it does not hold.
 */
using UnityEngine;

namespace RootsAndRemedies.Foods.Quests;

/// <summary>
///     The one marked location the player is following, shown on the map. Re-pinned when it moves and
///     removed when there is no longer anything to follow.
/// </summary>
internal static class QuestMap
{
    private static Minimap.PinData pin;
    private static Minimap owner;
    /// <summary>
    /// Centre and diameter of the current pin, cached so that repeated Set calls with the same
    /// circle change nothing.
    /// </summary>
    private static Vector3 pos;
    private static float size;

    /// <param name="center">Centre of the circle to mark, or null to remove the pin.</param>
    /// <param name="radius">World-space radius of the circle.</param>
    internal static void Set(Vector3? center, float radius)
    {
        var instance = Minimap.instance;
        if (instance == null)
        {
            // With no map there is nothing to pin, and dropping both references lets the next Set
            // on a new map start clean.
            pin = null;
            owner = null;
            return;
        }

        // The map object can be rebuilt (toggling it, its size changing); the old pin goes away with it.
        if (owner != instance)
        {
            pin = null;
            owner = instance;
        }

        if (center == null)
        {
            Remove();
            return;
        }

        // Nothing moved: keep the existing pin.
        if (pin != null && (pos - center.Value).sqrMagnitude < 1f && Mathf.Approximately(size, radius * 2f))
        {
            return;
        }

        Remove();
        // An event-area pin draws a circle of m_worldSize, so the marker is the exact
        // area of the objective rather than a fixed nominal radius.
        pin = instance.AddPin(center.Value, Minimap.PinType.EventArea, "", false, false);
        pin.m_worldSize = radius * 2f;
        pos = center.Value;
        size = radius * 2f;
    }

    internal static void Remove()
    {
        // The pin is removed only through the map that created it; a pin from an older map is just
        // forgotten.
        if (pin != null && Minimap.instance != null && owner == Minimap.instance)
        {
            Minimap.instance.RemovePin(pin);
        }

        pin = null;
    }
}
