// Stand-in for the Unity engine's Instantiate: deep copy of an object tree with references inside it remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

internal static class Cloner
{
    static readonly Dictionary<Type, FieldInfo[]> s_fields = new();

    /// <summary>Instance fields copied by a clone: all but the engine's own bookkeeping.</summary>
    static FieldInfo[] FieldsOf(Type type)
    {
        if (s_fields.TryGetValue(type, out var cached)) return cached;
        var list = new List<FieldInfo>();
        for (var t = type; t is not null && t != typeof(object); t = t.BaseType)
        {
            if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(Transform)) continue;
            list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
        }
        return s_fields[type] = list.ToArray();
    }

    internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
    {
        if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
        var srcGo = original as GameObject ?? (original as Component)?.gameObject;
        if (srcGo is null) return original.CloneAsset();

        var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        var go = CopyTree(srcGo, map);
        foreach (var pair in map)
            if (pair.Key is Component src)
                CopyFields(src, pair.Value, map);

        go.m_name = srcGo.name + "(Clone)";
        var t = go.m_transform;
        var st = srcGo.m_transform;
        if (parent is not null)
        {
            t.m_parent = parent;
            parent.m_children.Add(t);
            if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
            else if (worldPositionStays) { t.position = st.position; t.rotation = st.rotation; }
        }
        else
        {
            GameObject.s_roots.Add(go);
            t.m_localPosition = position ?? st.position;
            t.m_localRotation = rotation ?? st.rotation;
        }
        if (go.activeInHierarchy) EngineLoop.HierarchyActivationChanged(go, true);
        return original is GameObject ? go : map[original];
    }

    static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
    {
        var st = src.m_transform;
        var go = new GameObject(src.name, st is RectTransform, src.m_activeSelf) { layer = src.layer, tag = src.tag };
        map[src] = go;
        var t = go.m_transform;
        map[st] = t;
        t.m_localPosition = st.m_localPosition;
        t.m_localRotation = st.m_localRotation;
        t.m_localScale = st.m_localScale;
        foreach (var c in src.m_components)
        {
            if (c is Transform || c.m_destroyed) continue;
            var copy = (Component)Activator.CreateInstance(c.GetType(), true);
            copy.m_gameObject = go;
            if (c is Behaviour b) ((Behaviour)copy).m_enabled = b.m_enabled;
            go.m_components.Add(copy);
            map[c] = copy;
        }
        foreach (var child in st.m_children)
        {
            if (child.m_destroyed) continue;
            var childCopy = CopyTree(child.m_gameObject, map).m_transform;
            childCopy.m_parent = t;
            t.m_children.Add(childCopy);
        }
        return go;
    }

    static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
    {
        foreach (var f in FieldsOf(src.GetType()))
            f.SetValue(dst, Remap(f.GetValue(src), map));
    }

    /// <summary>Arrays and lists of an asset copy become its own (same elements).</summary>
    internal static void DetachCollections(Object copy)
    {
        foreach (var f in FieldsOf(copy.GetType()))
        {
            var v = f.GetValue(copy);
            if (v is Array || IsList(v)) f.SetValue(copy, Remap(v, null));
        }
    }

    static bool IsList(object v) => v is not null && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>);

    static object Remap(object value, Dictionary<Object, Object> map)
    {
        switch (value)
        {
            case null:
                return null;
            case Object o:
                return map is not null && map.TryGetValue(o, out var mapped) ? mapped : o;
            case Array arr:
            {
                var copy = (Array)arr.Clone();
                if (map is not null && !arr.GetType().GetElementType().IsValueType)
                    for (int i = 0; i < copy.Length; i++)
                        if (copy.GetValue(i) is Object e && map.TryGetValue(e, out var m)) copy.SetValue(m, i);
                return copy;
            }
        }
        // Plain class objects other than List<T> come back as the same reference, so the clone and
        // the original share them; Unity gives the clone its own copy of a serializable class
        // field.
        if (!IsList(value)) return value;
        var list = (IList)Activator.CreateInstance(value.GetType(), value);
        if (map is not null && !value.GetType().GetGenericArguments()[0].IsValueType)
            for (int i = 0; i < list.Count; i++)
                if (list[i] is Object e && map.TryGetValue(e, out var m)) list[i] = m;
        return list;
    }
}
