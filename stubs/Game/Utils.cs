// Stand-in for the game's small helpers: Utils, the stable string hash, Vector2i, SoftReference<T>.
using System;
using UnityEngine;

public static class Utils
{
    /// <summary>The camera the game renders with; the host has none.</summary>
    public static Camera GetMainCamera() => null;

    /// <summary>The object's name up to its first "(Clone)".</summary>
    public static string GetPrefabName(GameObject gameObject) => GetPrefabName(gameObject.name);

    public static string GetPrefabName(string name)
    {
        var cut = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return cut >= 0 ? name.Substring(0, cut) : name;
    }

    /// <summary>Depth-first search of the whole subtree (inactive objects included).</summary>
    public static Transform FindChild(Transform aParent, string aName)
    {
        for (int i = 0; i < aParent.childCount; i++)
        {
            var child = aParent.GetChild(i);
            if (child.name == aName) return child;
            var found = FindChild(child, aName);
            if (found != null) return found;
        }
        return null;
    }
}

public static class StringExtensionMethods
{
    /// <summary>A hash that stays the same across runs and machines.</summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            int hash = 5381;
            foreach (char c in str) hash = (hash * 33) ^ c;
            return hash;
        }
    }
}

public struct Vector2i : IEquatable<Vector2i>
{
    public int x;
    public int y;

    public Vector2i(int x, int y) { this.x = x; this.y = y; }

    public bool Equals(Vector2i other) => x == other.x && y == other.y;
    public override bool Equals(object obj) => obj is Vector2i other && Equals(other);
    public override int GetHashCode() => unchecked(x * 397 ^ y);
    public static bool operator ==(Vector2i a, Vector2i b) => a.Equals(b);
    public static bool operator !=(Vector2i a, Vector2i b) => !a.Equals(b);
    public override string ToString() => "(" + x + ", " + y + ")";
}

/// <summary>A reference to an asset that the game may load later; here it holds the asset itself.</summary>
public struct SoftReference<T> where T : UnityEngine.Object
{
    private readonly T m_asset;

    public SoftReference(T asset) { m_asset = asset; }

    public bool IsValid => m_asset != null;
    public T Asset => m_asset;
    public string name => m_asset != null ? m_asset.name : "";

    public void Load() { }
}
