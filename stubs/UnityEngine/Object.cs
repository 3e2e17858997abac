// Stand-in for the Unity engine's base object (UnityEngine.Object: null semantics, Destroy, Instantiate, Find).
using System;
using System.Collections.Generic;

namespace UnityEngine;

public enum HideFlags { None = 0 }

public enum FindObjectsSortMode { None = 0 }

public class Object
{
    static int s_nextId;
    internal int m_instanceId = ++s_nextId;
    internal bool m_destroyed;
    internal string m_name = "";

    public virtual string name
    {
        get => m_name;
        set => m_name = value ?? "";
    }

    public int GetInstanceID() => m_instanceId;

    public override string ToString() => IsNull(this) ? "null" : $"{name} ({GetType().FullName})";

    public override bool Equals(object other) => other is Object o ? this == o : other is null && IsNull(this);

    public override int GetHashCode() => m_instanceId;

    internal static bool IsNull(Object o) => o is null || o.m_destroyed;

    public static bool operator ==(Object a, Object b)
    {
        if (a is null || b is null) return IsNull(a) && IsNull(b);
        return ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) => !(a == b);

    public static implicit operator bool(Object o) => !IsNull(o);

    // ---- destruction ----

    public static void Destroy(Object obj) => Destroy(obj, 0f);

    public static void Destroy(Object obj, float t)
    {
        if (IsNull(obj)) return;
        EngineLoop.QueueDestroy(obj, Time.time + Math.Max(0f, t));
    }

    public static void DestroyImmediate(Object obj)
    {
        if (IsNull(obj)) return;
        obj.DestroyNow();
    }

    internal virtual void DestroyNow() => m_destroyed = true;

    // ---- finding ----

    public static T[] FindObjectsOfType<T>() where T : Object => FindLive<T>();

    public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindLive<T>();

    /// <summary>There is one scene here, never unloaded.</summary>
    public static void DontDestroyOnLoad(Object target) { }

    public HideFlags hideFlags { get; set; }

    internal static T[] FindLive<T>(bool includeInactive = false) where T : Object
    {
        var found = new List<T>();
        foreach (var root in GameObject.s_roots.ToArray())
            root.CollectLive(found, includeInactive);
        return found.ToArray();
    }

    // ---- cloning ----

    public static T Instantiate<T>(T original) where T : Object
        => (T)Cloner.Instantiate(original, null, false, null, null);

    public static T Instantiate<T>(T original, Transform parent) where T : Object
        => (T)Cloner.Instantiate(original, parent, false, null, null);

    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        => (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null);

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        => (T)Cloner.Instantiate(original, null, false, position, rotation);

    /// <summary>Field-for-field copy of a plain asset (ScriptableObject, Mesh, Material, Texture2D ...).</summary>
    internal Object CloneAsset()
    {
        // MemberwiseClone copies every field, private and non-serialized ones included, whereas
        // Unity's Instantiate of an asset copies only its serialized fields.
        var copy = (Object)MemberwiseClone();
        copy.m_instanceId = ++s_nextId;
        copy.m_destroyed = false;
        Cloner.DetachCollections(copy);
        copy.m_name = m_name + "(Clone)";
        copy.AfterClone();
        return copy;
    }

    internal virtual void AfterClone() { }
}

public static class Resources
{
    /// <summary>Objects of every live tree, inactive ones (prefabs) included; loose assets are not tracked.</summary>
    public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindLive<T>(true);
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject
    {
        var so = (T)Activator.CreateInstance(typeof(T), true);
        EngineLoop.InvokeAssetMessage(so, "Awake");
        EngineLoop.InvokeAssetMessage(so, "OnEnable");
        return so;
    }
}
