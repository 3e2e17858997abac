// Stand-in for the Unity engine's physics components and layer names (rigidbodies, colliders, LayerMask): storage only.
using System.Collections.Generic;

namespace UnityEngine;

public class Rigidbody : Component { }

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
