// Stand-in for the Unity engine's physics components and layer names (rigidbodies, colliders, LayerMask): storage only;
// and its queries, which meet the ground (the plane at height 0 of the game stand-in's flat world) and the enabled
// box colliders (as boxes along the world's axes), whatever their layer.
using System.Collections.Generic;
using System.Linq;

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
    /// <summary>Where the ray first meets the ground or a box within maxDistance.</summary>
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
    {
        var hits = RaycastAll(origin, direction, maxDistance, layerMask);
        hitInfo = default;
        if (hits.Length == 0) return false;
        hitInfo = hits[0];
        foreach (var hit in hits) if (hit.distance < hitInfo.distance) hitInfo = hit;
        return true;
    }

    public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
        Raycast(origin, direction, out _, maxDistance, layerMask);

    public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
    {
        var hits = new List<RaycastHit>();
        var d = direction.normalized;
        if (d.y < 0f && origin.y >= 0f && origin.y / -d.y <= maxDistance)
            hits.Add(new RaycastHit { point = origin + d * (origin.y / -d.y), normal = Vector3.up, distance = origin.y / -d.y });
        foreach (var box in Boxes())
            if (Enter(box.min, box.max, origin, d, maxDistance, out var distance, out var normal))
                hits.Add(new RaycastHit { point = origin + d * distance, normal = normal, distance = distance });
        return hits.ToArray();
    }

    public static bool Linecast(Vector3 start, Vector3 end, int layerMask) =>
        (start.y < 0f) != (end.y < 0f) || Boxes().Any(b => Enter(b.min, b.max, start, (end - start).normalized, (end - start).magnitude, out _, out _));

    /// <summary>Whether the capsule reaches into the ground or a box.</summary>
    public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask)
    {
        if (Mathf.Min(start.y, end.y) - radius < 0f) return true;
        foreach (var (min, max) in Boxes())
            for (var i = 0; i <= 4; i++)
            {
                var p = start + (end - start) * (i / 4f);
                var outside = new Vector3(Mathf.Max(min.x - p.x, 0f, p.x - max.x), Mathf.Max(min.y - p.y, 0f, p.y - max.y), Mathf.Max(min.z - p.z, 0f, p.z - max.z));
                if (outside.magnitude < radius) return true;
            }
        return false;
    }

    private static IEnumerable<(Vector3 min, Vector3 max)> Boxes()
    {
        foreach (var box in Object.FindObjectsOfType<BoxCollider>())
        {
            if (!box.enabled) continue;
            var centre = box.transform.TransformPoint(box.center);
            var half = Vector3.Scale(box.size, box.transform.lossyScale) * 0.5f;
            half = new Vector3(Mathf.Abs(half.x), Mathf.Abs(half.y), Mathf.Abs(half.z));
            yield return (centre - half, centre + half);
        }
    }

    /// <summary>Where a ray from outside enters the box (slabs along the three axes), and the face's normal.</summary>
    private static bool Enter(Vector3 min, Vector3 max, Vector3 origin, Vector3 d, float maxDistance, out float distance, out Vector3 normal)
    {
        float near = 0f, far = maxDistance;
        normal = Vector3.zero;
        distance = 0f;
        for (var axis = 0; axis < 3; axis++)
        {
            if (Mathf.Abs(d[axis]) < 1e-6f)
            {
                if (origin[axis] < min[axis] || origin[axis] > max[axis]) return false;
                continue;
            }
            float t1 = (min[axis] - origin[axis]) / d[axis], t2 = (max[axis] - origin[axis]) / d[axis];
            var face = Vector3.zero;
            face[axis] = d[axis] > 0f ? -1f : 1f;
            if (t1 > t2) (t1, t2) = (t2, t1);
            if (t1 > near) { near = t1; normal = face; }
            far = Mathf.Min(far, t2);
            if (near > far) return false;
        }
        // A ray that starts inside the box does not meet it.
        if (normal == Vector3.zero) return false;
        distance = near;
        return true;
    }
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
