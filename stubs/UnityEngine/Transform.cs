// Stand-in for the Unity engine's transforms (Transform hierarchy and local/world maths, RectTransform storage).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component, IEnumerable
{
    internal Transform m_parent;
    internal readonly List<Transform> m_children = new();
    internal Vector3 m_localPosition = Vector3.zero;
    internal Quaternion m_localRotation = Quaternion.identity;
    internal Vector3 m_localScale = Vector3.one;

    internal Transform() { }

    public Transform parent => m_parent;

    public int childCount => m_children.Count;

    public Transform GetChild(int index) => m_children[index];

    public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();

    public Transform Find(string n)
    {
        var current = this;
        foreach (var part in n.Split('/'))
        {
            Transform next = null;
            foreach (var c in current.m_children)
                if (c.m_gameObject.name == part) { next = c; break; }
            if (next is null) return null;
            current = next;
        }
        return current;
    }

    internal bool IsChildOf(Transform p)
    {
        for (var t = this; t is not null; t = t.m_parent)
            if (ReferenceEquals(t, p)) return true;
        return false;
    }

    public void SetAsLastSibling()
    {
        if (m_parent is null) return;
        m_parent.m_children.Remove(this);
        m_parent.m_children.Add(this);
    }

    public void SetParent(Transform p, bool worldPositionStays)
    {
        if (ReferenceEquals(p, m_parent) || m_destroyed) return;
        if (p is not null && p.IsChildOf(this)) return;
        var go = m_gameObject;
        bool before = go.activeInHierarchy;
        Vector3 pos = position, scale = lossyScale;
        Quaternion rot = rotation;
        if (m_parent is not null) m_parent.m_children.Remove(this);
        else GameObject.s_roots.Remove(go);
        m_parent = p;
        if (p is not null) p.m_children.Add(this);
        else GameObject.s_roots.Add(go);
        if (worldPositionStays)
        {
            position = pos;
            rotation = rot;
            var ps = p is null ? Vector3.one : p.lossyScale;
            m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
        }
        bool after = go.activeInHierarchy;
        if (before != after) EngineLoop.HierarchyActivationChanged(go, after);
    }

    static float Div(float a, float b) => b == 0f ? 0f : a / b;

    // ---- local space ----

    public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
    public Quaternion localRotation { get => m_localRotation; set => m_localRotation = value; }
    public Vector3 localScale { get => m_localScale; set => m_localScale = value; }

    // ---- world space ----

    public Vector3 position
    {
        get => m_parent is null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
        set => m_localPosition = m_parent is null ? value : m_parent.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get => m_parent is null ? m_localRotation : m_parent.rotation * m_localRotation;
        set => m_localRotation = m_parent is null ? value : Quaternion.Inverse(m_parent.rotation) * value;
    }

    public Vector3 eulerAngles => rotation.eulerAngles;

    public Vector3 lossyScale => m_parent is null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

    public Vector3 forward => rotation * Vector3.forward;

    public Vector3 localEulerAngles { get => m_localRotation.eulerAngles; set => m_localRotation = Quaternion.Euler(value); }

    /// <summary>
    /// Built from world position, rotation and lossyScale, so shear from a rotated child under
    /// non-uniform parent scale is lost, which Unity's matrix, composed through the parents, keeps.
    /// </summary>
    public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);

    public Matrix4x4 worldToLocalMatrix => Matrix4x4.InverseTRS(position, rotation, lossyScale);

    public Vector3 right => rotation * Vector3.right;

    public Vector3 TransformPoint(Vector3 p)
    {
        var local = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, p);
        return m_parent is null ? local : m_parent.TransformPoint(local);
    }

    public Vector3 InverseTransformPoint(Vector3 p)
    {
        var local = m_parent is null ? p : m_parent.InverseTransformPoint(p);
        var v = Quaternion.Inverse(m_localRotation) * (local - m_localPosition);
        return new Vector3(Div(v.x, m_localScale.x), Div(v.y, m_localScale.y), Div(v.z, m_localScale.z));
    }

    public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

    public void LookAt(Vector3 worldPosition)
    {
        var dir = worldPosition - position;
        if (dir.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(dir);
    }
}

public class RectTransform : Transform
{
    internal RectTransform() { }

    public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 anchoredPosition { get; set; }
    public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
    public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
    /// <summary>
    /// Stored on their own here, while in Unity offsetMin, offsetMax, sizeDelta and
    /// anchoredPosition are linked, so setting one changes the others.
    /// </summary>
    public Vector2 offsetMin { get; set; }
    public Vector2 offsetMax { get; set; }

    /// <summary>
    /// Uses sizeDelta alone, whereas Unity adds the parent's size times the anchor span.
    /// </summary>
    public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
}
