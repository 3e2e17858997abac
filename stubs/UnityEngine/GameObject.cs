// Stand-in for the Unity engine's object model (GameObject, Component, Behaviour, MonoBehaviour, scenes).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine;

/// <summary>
/// Unity's Plane (4) is not in this stub.
/// </summary>
public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Quad = 5 }

public sealed class GameObject : Object
{
    /// <summary>Live root objects (no parent), in creation order.</summary>
    internal static readonly List<GameObject> s_roots = new();

    internal readonly List<Component> m_components = new();
    internal Transform m_transform;
    internal bool m_activeSelf = true;

    /// <summary>
    /// Any int is kept here; Unity only accepts layers 0 to 31.
    /// </summary>
    public int layer { get; set; }
    /// <summary>
    /// Any string is kept here, while Unity rejects a tag that is not defined in the project.
    /// </summary>
    public string tag { get; set; } = "Untagged";

    public GameObject(string name) : this(name, Array.Empty<Type>()) { }

    public GameObject(string name, params Type[] components)
    {
        m_name = name ?? "";
        bool rect = Array.Exists(components ?? Array.Empty<Type>(), t => typeof(RectTransform).IsAssignableFrom(t));
        m_transform = rect ? new RectTransform() : new Transform();
        m_transform.m_gameObject = this;
        m_transform.m_awoken = true;
        m_components.Add(m_transform);
        s_roots.Add(this);
        if (components is null) return;
        foreach (var t in components)
            if (!typeof(Transform).IsAssignableFrom(t))
                AddComponent(t);
    }

    /// <summary>A copy made by Instantiate: no components yet, not in any list of roots.</summary>
    internal GameObject(string name, bool rect, bool activeSelf)
    {
        m_name = name ?? "";
        m_activeSelf = activeSelf;
        m_transform = rect ? new RectTransform() : new Transform();
        m_transform.m_gameObject = this;
        m_transform.m_awoken = true;
        m_components.Add(m_transform);
    }

    public GameObject gameObject => this;

    /// <summary>A primitive shape: a mesh renderer and a collider (the mesh itself is not built here).</summary>
    public static GameObject CreatePrimitive(PrimitiveType type)
    {
        var go = new GameObject(type.ToString(), typeof(MeshFilter), typeof(MeshRenderer));
        // A sphere or quad gets a bare Collider here, where Unity adds a SphereCollider or a
        // MeshCollider.
        if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
        else if (type is PrimitiveType.Capsule or PrimitiveType.Cylinder) go.AddComponent<CapsuleCollider>();
        else go.AddComponent<Collider>();
        return go;
    }
    public Transform transform => m_transform;
    public Scene scene => new Scene(!m_destroyed);

    public bool activeSelf => m_activeSelf;

    public bool activeInHierarchy
    {
        get
        {
            for (var t = m_transform; t is not null; t = t.m_parent)
                if (!t.m_gameObject.m_activeSelf) return false;
            return !m_destroyed;
        }
    }

    public void SetActive(bool value)
    {
        if (m_destroyed || m_activeSelf == value) return;
        bool before = activeInHierarchy;
        m_activeSelf = value;
        bool after = activeInHierarchy;
        if (before != after) EngineLoop.HierarchyActivationChanged(this, after);
    }

    // ---- components ----

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    internal Component AddComponent(Type type)
    {
        if (m_destroyed) return null;
        if (typeof(Transform).IsAssignableFrom(type))
        {
            if (typeof(RectTransform).IsAssignableFrom(type)) EnsureRectTransform();
            return m_transform;
        }
        if (EngineLoop.NeedsRectTransform(type)) EnsureRectTransform();
        // RequireComponent attributes are not followed here, so the components they name are not
        // added as Unity adds them.
        var c = (Component)Activator.CreateInstance(type, true);
        c.m_gameObject = this;
        m_components.Add(c);
        if (activeInHierarchy) EngineLoop.Wake(c);
        // A particle system comes with its renderer.
        if (c is ParticleSystem && !GetComponent<ParticleSystemRenderer>()) AddComponent(typeof(ParticleSystemRenderer));
        return c;
    }

    internal void EnsureRectTransform()
    {
        if (m_transform is RectTransform) return;
        var old = m_transform;
        var rt = new RectTransform { m_gameObject = this, m_awoken = true };
        rt.m_localPosition = old.m_localPosition;
        rt.m_localRotation = old.m_localRotation;
        rt.m_localScale = old.m_localScale;
        rt.m_parent = old.m_parent;
        if (old.m_parent is not null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = rt;
        foreach (var child in old.m_children) { child.m_parent = rt; rt.m_children.Add(child); }
        old.m_children.Clear();
        m_components[m_components.IndexOf(old)] = rt;
        m_transform = rt;
        old.m_destroyed = true;
    }

    public T GetComponent<T>()
    {
        foreach (var c in m_components)
            if (c is T t && !c.m_destroyed) return t;
        return default;
    }

    public T[] GetComponents<T>()
    {
        var list = new List<T>();
        foreach (var c in m_components)
            if (c is T t && !c.m_destroyed) list.Add(t);
        return list.ToArray();
    }

    public T GetComponentInChildren<T>(bool includeInactive)
    {
        if (!includeInactive && !activeInHierarchy) return default;
        var own = GetComponent<T>();
        if (own is not null) return own;
        foreach (var child in m_transform.m_children)
        {
            var found = child.m_gameObject.GetComponentInChildren<T>(includeInactive);
            if (found is not null) return found;
        }
        return default;
    }

    public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

    public T[] GetComponentsInChildren<T>(bool includeInactive)
    {
        var list = new List<T>();
        CollectInChildren(list, includeInactive);
        return list.ToArray();
    }

    internal void CollectInChildren<T>(List<T> list, bool includeInactive)
    {
        if (!includeInactive && !activeInHierarchy) return;
        foreach (var c in m_components)
            if (c is T t && !c.m_destroyed) list.Add(t);
        foreach (var child in m_transform.m_children)
            child.m_gameObject.CollectInChildren(list, includeInactive);
    }

    public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

    internal T GetComponentInParent<T>(bool includeInactive)
    {
        for (var t = m_transform; t is not null; t = t.m_parent)
        {
            var go = t.m_gameObject;
            if (!includeInactive && !go.activeInHierarchy) continue;
            var found = go.GetComponent<T>();
            if (found is not null) return found;
        }
        return default;
    }

    /// <summary>Components of live, active-in-hierarchy objects (FindObjectsOfType).</summary>
    internal void CollectLive<T>(List<T> list, bool includeInactive) where T : Object
    {
        if ((!m_activeSelf && !includeInactive) || m_destroyed) return;
        if (this is T self) list.Add(self);
        foreach (var c in m_components)
            if (c is T t && !c.m_destroyed) list.Add(t);
        foreach (var child in m_transform.m_children)
            child.m_gameObject.CollectLive(list, includeInactive);
    }

    internal override void DestroyNow() => EngineLoop.DestroyGameObject(this);
}

public class Component : Object
{
    internal GameObject m_gameObject;
    internal bool m_awoken;

    public GameObject gameObject => m_gameObject;
    public Transform transform => m_gameObject?.m_transform;

    public override string name
    {
        get => m_gameObject is not null ? m_gameObject.name : m_name;
        set { if (m_gameObject is not null) m_gameObject.name = value; else m_name = value ?? ""; }
    }

    public T GetComponent<T>() => m_gameObject.GetComponent<T>();
    public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
    public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>(false);
    public T GetComponentInChildren<T>(bool includeInactive) => m_gameObject.GetComponentInChildren<T>(includeInactive);
    public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>(false);

    internal override void DestroyNow() => EngineLoop.DestroyComponent(this);
}

public class Behaviour : Component
{
    internal bool m_enabled = true;

    public bool enabled
    {
        get => m_enabled;
        set
        {
            if (m_enabled == value) return;
            m_enabled = value;
            if (m_awoken && !m_destroyed && m_gameObject is not null && m_gameObject.activeInHierarchy)
                EngineLoop.Send(this, value ? Message.OnEnable : Message.OnDisable);
        }
    }

    internal bool activeAndEnabled => m_enabled && m_awoken && !m_destroyed && m_gameObject is not null && m_gameObject.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
    internal bool m_started;
    internal bool m_registered;

    /// <summary>
    /// The coroutine starts even when the object is inactive; Unity refuses to start one on an
    /// inactive object and logs an error.
    /// </summary>
    public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);
}
