// Stand-in for the Unity engine's player loop: frames, messages (Awake/Start/Update...), coroutines, deferred Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

internal enum Message { Awake, Start, Update, LateUpdate, OnDestroy, OnEnable, OnDisable }

public class YieldInstruction { }

public sealed class Coroutine : YieldInstruction
{
    internal MonoBehaviour m_owner;
    internal readonly Stack<IEnumerator> m_stack = new();
    internal object m_wait;          // null (next frame), WaitForSeconds, WaitForEndOfFrame, Coroutine
    internal float m_until;
    internal int m_afterFrame;
    internal bool m_done;
}

public sealed class WaitForSeconds : YieldInstruction
{
    internal readonly float m_seconds;
    public WaitForSeconds(float seconds) { m_seconds = seconds; }
}

public sealed class WaitForEndOfFrame : YieldInstruction { }

public static class EngineLoop
{
    sealed class Messages
    {
        public readonly MethodInfo[] Methods = new MethodInfo[7];
        public bool Ticks => Methods[(int)Message.Start] is not null || Methods[(int)Message.Update] is not null
                             || Methods[(int)Message.LateUpdate] is not null;
    }

    static readonly Dictionary<Type, Messages> s_messages = new();
    static readonly List<MonoBehaviour> s_ticking = new();
    static readonly List<Coroutine> s_coroutines = new();
    static readonly List<(Object obj, float at)> s_destroyQueue = new();
    static bool s_inEndOfFrame;
    // The clock is summed in a double: a float sum of many frame steps drifts.
    static double s_clock;

    /// <summary>Runs one frame of the world: Start, Update, coroutines, LateUpdate, end of frame, deferred Destroy.</summary>
    public static void Frame(float deltaTime)
    {
        // Only the messages in Message are sent, so FixedUpdate and physics never run here, unlike
        // Unity, where FixedUpdate runs on its own fixed step.
        Time.deltaTime = deltaTime;
        s_clock += deltaTime;
        Time.time = (float)s_clock;
        Time.frameCount++;
        Input.BeginFrame();

        var snapshot = s_ticking.ToArray();
        foreach (var b in snapshot)
            if (!b.m_started && b.activeAndEnabled)
            {
                b.m_started = true;
                var result = Send(b, Message.Start);
                if (result is IEnumerator routine) StartCoroutine(b, routine);
            }
        foreach (var b in snapshot)
            if (b.m_started && b.activeAndEnabled) Send(b, Message.Update);

        RunCoroutines(endOfFrame: false);

        foreach (var b in snapshot)
            if (b.m_started && b.activeAndEnabled) Send(b, Message.LateUpdate);

        s_inEndOfFrame = true;
        RunCoroutines(endOfFrame: true);
        s_inEndOfFrame = false;

        // Destroy calls of this frame take effect only after the end-of-frame coroutines, so those
        // coroutines still see the objects; Unity destroys them before rendering, ahead of
        // WaitForEndOfFrame.
        ProcessDestroyQueue();
        s_ticking.RemoveAll(b => b.m_destroyed);
        Input.EndFrame();
    }

    // ---- messages ----

    static Messages MessagesOf(Type type)
    {
        if (s_messages.TryGetValue(type, out var m)) return m;
        m = new Messages();
        var names = Enum.GetNames(typeof(Message));
        for (int i = 0; i < names.Length; i++)
        {
            for (var t = type; t is not null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
            {
                var mi = t.GetMethod(names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                                              | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (mi is not null) { m.Methods[i] = mi; break; }
            }
        }
        s_messages[type] = m;
        return m;
    }

    internal static object Send(Component c, Message msg)
    {
        if (c is not MonoBehaviour) return null;
        var mi = MessagesOf(c.GetType()).Methods[(int)msg];
        if (mi is null) return null;
        try
        {
            return mi.Invoke(c, null);
        }
        catch (TargetInvocationException e)
        {
            LogException(e.InnerException ?? e);
            return null;
        }
    }

    /// <summary>Awake/OnEnable of a ScriptableObject made by CreateInstance.</summary>
    internal static void InvokeAssetMessage(Object asset, string name)
    {
        for (var t = asset.GetType(); t is not null && t != typeof(ScriptableObject); t = t.BaseType)
        {
            var mi = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                                       | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            if (mi is null) continue;
            try { mi.Invoke(asset, null); }
            catch (TargetInvocationException e) { LogException(e.InnerException ?? e); }
            return;
        }
    }

    internal static void LogException(Exception e)
    {
        // Only the first line of the stack trace is kept, where Unity logs the whole trace.
        var frame = e.StackTrace?.Split('\n')[0].Trim();
        Debug.LogError($"{e.GetType().Name}: {e.Message}{(string.IsNullOrEmpty(frame) ? "" : " (" + frame + ")")}");
    }

    /// <summary>Awake (once) and OnEnable of a component whose object is active in the hierarchy.</summary>
    internal static void Wake(Component c)
    {
        if (c.m_destroyed) return;
        if (!c.m_awoken)
        {
            c.m_awoken = true;
            if (c is MonoBehaviour mb && !mb.m_registered && MessagesOf(mb.GetType()).Ticks)
            {
                mb.m_registered = true;
                s_ticking.Add(mb);
            }
            Send(c, Message.Awake);
        }
        if (!c.m_destroyed && c is Behaviour b && b.m_enabled && c.m_gameObject.activeInHierarchy)
            Send(c, Message.OnEnable);
    }

    internal static bool NeedsRectTransform(Type type)
        => typeof(EventSystems.UIBehaviour).IsAssignableFrom(type) || typeof(Canvas).IsAssignableFrom(type);

    /// <summary>The object's active-in-hierarchy state flipped: wake or disable it and its active children.</summary>
    internal static void HierarchyActivationChanged(GameObject go, bool active)
    {
        foreach (var c in go.m_components.ToArray())
        {
            if (c.m_destroyed) continue;
            if (active) Wake(c);
            else if (c.m_awoken && c is Behaviour b && b.m_enabled) Send(c, Message.OnDisable);
            if (!active && c is MonoBehaviour mb) StopCoroutines(mb);
        }
        foreach (var child in go.m_transform.m_children.ToArray())
            if (child.m_gameObject.m_activeSelf && !child.m_destroyed)
                HierarchyActivationChanged(child.m_gameObject, active);
    }

    // ---- destruction ----

    internal static void QueueDestroy(Object obj, float at) => s_destroyQueue.Add((obj, at));

    static void ProcessDestroyQueue()
    {
        for (int guard = 0; guard < 100; guard++)
        {
            var due = s_destroyQueue.FindAll(d => d.at <= Time.time);
            if (due.Count == 0) return;
            s_destroyQueue.RemoveAll(d => d.at <= Time.time);
            foreach (var (obj, _) in due)
                if (!obj.m_destroyed) obj.DestroyNow();
        }
    }

    internal static void DestroyGameObject(GameObject go)
    {
        if (go.m_destroyed) return;
        if (go.activeInHierarchy) HierarchyActivationChanged(go, false);
        DestroyTree(go);
        var t = go.m_transform;
        if (t.m_parent is not null) t.m_parent.m_children.Remove(t);
        else GameObject.s_roots.Remove(go);
        t.m_parent = null;
    }

    static void DestroyTree(GameObject go)
    {
        var tree = go.GetComponentsInChildren<Component>(true);
        foreach (var c in tree)
            if (c.m_awoken && !c.m_destroyed) Send(c, Message.OnDestroy);
        foreach (var c in tree)
        {
            c.m_destroyed = true;
            c.m_gameObject.m_destroyed = true;
            if (c is MonoBehaviour mb) StopCoroutines(mb);
        }
    }

    internal static void DestroyComponent(Component c)
    {
        if (c.m_destroyed) return;
        if (c is Transform)
        {
            Debug.LogError("Destroying the transform component is not allowed.");
            return;
        }
        var go = c.m_gameObject;
        if (c.m_awoken && c is Behaviour b && b.m_enabled && go.activeInHierarchy) Send(c, Message.OnDisable);
        if (c.m_awoken) Send(c, Message.OnDestroy);
        c.m_destroyed = true;
        go.m_components.Remove(c);
        if (c is MonoBehaviour mb) StopCoroutines(mb);
    }

    // ---- coroutines ----

    internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
    {
        if (routine is null) return null;
        var co = new Coroutine { m_owner = owner };
        co.m_stack.Push(routine);
        s_coroutines.Add(co);
        Step(co);
        return co;
    }

    internal static void StopCoroutines(MonoBehaviour owner)
    {
        foreach (var co in s_coroutines)
            if (co.m_owner == (object)owner) co.m_done = true;
        s_coroutines.RemoveAll(co => co.m_done);
    }

    static void RunCoroutines(bool endOfFrame)
    {
        foreach (var co in s_coroutines.ToArray())
        {
            if (co.m_done) continue;
            if (co.m_owner.m_destroyed) { co.m_done = true; continue; }
            if (Ready(co, endOfFrame)) Step(co);
        }
        s_coroutines.RemoveAll(co => co.m_done);
    }

    static bool Ready(Coroutine co, bool endOfFrame) => co.m_wait switch
    {
        WaitForEndOfFrame => endOfFrame && Time.frameCount >= co.m_afterFrame,
        WaitForSeconds => !endOfFrame && Time.time >= co.m_until && Time.frameCount >= co.m_afterFrame,
        Coroutine inner => !endOfFrame && inner.m_done,
        _ => !endOfFrame && Time.frameCount >= co.m_afterFrame,
    };

    /// <summary>Runs a coroutine up to its next yield.</summary>
    static void Step(Coroutine co)
    {
        while (co.m_stack.Count > 0)
        {
            var top = co.m_stack.Peek();
            bool more;
            try
            {
                more = top.MoveNext();
            }
            catch (Exception e)
            {
                LogException(e);
                co.m_stack.Clear();
                break;
            }
            if (!more) { co.m_stack.Pop(); continue; }
            var y = top.Current;
            if (y is IEnumerator nested) { co.m_stack.Push(nested); continue; }
            co.m_wait = y;
            co.m_afterFrame = y is WaitForEndOfFrame && !s_inEndOfFrame ? Time.frameCount : Time.frameCount + 1;
            if (y is WaitForSeconds w) co.m_until = Time.time + w.m_seconds;
            return;
        }
        co.m_done = true;
    }
}

public static class Time
{
    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; }
    /// <summary>
    /// frameCount is internal here, so plug-in code cannot read it as it can Unity's public
    /// Time.frameCount.
    /// </summary>
    internal static int frameCount { get; set; }
}

public enum KeyCode { Tab = 9, Escape = 27, RightShift = 303, LeftShift = 304, LeftControl = 306 }

public static class Input
{
    static readonly HashSet<KeyCode> s_pressed = new();
    static readonly HashSet<KeyCode> s_down = new();
    static readonly HashSet<KeyCode> s_held = new();

    /// <summary>Host: the key goes down for the next frame only.</summary>
    public static void Press(KeyCode key) => s_pressed.Add(key);

    /// <summary>Host: the key stays held (GetKey) until released.</summary>
    public static void Hold(KeyCode key, bool held)
    {
        if (held) s_held.Add(key);
        else s_held.Remove(key);
    }

    internal static void BeginFrame()
    {
        s_down.Clear();
        s_down.UnionWith(s_pressed);
        s_pressed.Clear();
    }

    internal static void EndFrame() => s_down.Clear();

    public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);

    public static bool GetKey(KeyCode key) => s_down.Contains(key) || s_held.Contains(key);
}

public static class Debug
{
    /// <summary>
    /// Errors go to standard output with a prefix, not to Unity's log, and this stub has no Log or
    /// LogWarning.
    /// </summary>
    public static void LogError(object message) => Console.Out.WriteLine("[Unity error] " + message);
}
