// Stand-in for the Unity engine's physics components and layer names (rigidbodies, colliders, LayerMask): storage only;
// and its queries, which meet only the ground: the plane at height 0 (the game stand-in's flat world).
using System.Collections.Generic;

namespace UnityEngine;

public class Rigidbody : Component
{
    public bool isKinematic { get; set; }
    public Vector3 velocity { get; set; }
}

public struct RaycastHit
{
    public Vector3 point { get; internal set; }
    public Vector3 normal { get; internal set; }
    public float distance { get; internal set; }
}

public static class Physics
{
    /// <summary>Where the ray meets the ground within maxDistance.</summary>
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
    {
        hitInfo = default;
        var d = direction.normalized;
        if (d.y >= 0f || origin.y < 0f) return false;
        var distance = origin.y / -d.y;
        if (distance > maxDistance) return false;
        hitInfo = new RaycastHit { point = origin + d * distance, normal = Vector3.up, distance = distance };
        return true;
    }

    public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
        Raycast(origin, direction, out _, maxDistance, layerMask);

    public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
        Raycast(origin, direction, out var hit, maxDistance, layerMask) ? new[] { hit } : new RaycastHit[0];

    public static bool Linecast(Vector3 start, Vector3 end, int layerMask) => (start.y < 0f) != (end.y < 0f);

    /// <summary>Whether the capsule reaches into the ground.</summary>
    public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask) => Mathf.Min(start.y, end.y) - radius < 0f;
}

public class Collider : Component
{
    public bool enabled { get; set; } = true;
}

public class BoxCollider : Collider
{
    public Vector3 center { get; set; }
    public Vector3 size { get; set; } = Vector3.one;
}

public class CapsuleCollider : Collider
{
    public Vector3 center { get; set; }
    public float radius { get; set; } = 0.5f;
    public float height { get; set; } = 2f;
    public int direction { get; set; } = 1;
}

public struct LayerMask
{
    static readonly List<string> s_layers = new() { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

    /// <summary>The mask of the named layers.</summary>
    public static int GetMask(params string[] layerNames)
    {
        int mask = 0;
        foreach (var n in layerNames) { int layer = NameToLayer(n); if (layer >= 0) mask |= 1 << layer; }
        return mask;
    }

    /// <summary>Layer index of a name; names not seen before get the next free layer.</summary>
    public static int NameToLayer(string layerName)
    {
        if (string.IsNullOrEmpty(layerName)) return -1;
        int i = s_layers.IndexOf(layerName);
        if (i >= 0) return i;
        if (s_layers.Count >= 32) return -1;
        s_layers.Add(layerName);
        return s_layers.Count - 1;
    }
}
