// Stand-in for the Unity engine's events (UnityEngine.Events): listeners kept and invoked in order.
using System.Collections.Generic;

namespace UnityEngine.Events;

public delegate void UnityAction();

public delegate void UnityAction<T0>(T0 arg0);

/// <summary>
/// Unity's RemoveListener and RemoveAllListeners are not here; added listeners stay.
/// </summary>
public class UnityEvent
{
    readonly List<UnityAction> m_listeners = new();

    public void AddListener(UnityAction call) => m_listeners.Add(call);

    public void Invoke()
    {
        foreach (var call in m_listeners.ToArray()) call();
    }
}

public class UnityEvent<T0>
{
    readonly List<UnityAction<T0>> m_listeners = new();

    public void AddListener(UnityAction<T0> call) => m_listeners.Add(call);

    public void Invoke(T0 arg0)
    {
        foreach (var call in m_listeners.ToArray()) call(arg0);
    }
}
