// Stand-in for the Unity engine's scene access (UnityEngine.SceneManagement).
using System;

namespace UnityEngine.SceneManagement;

public struct Scene
{
    readonly bool m_valid;
    internal Scene(bool valid) { m_valid = valid; }
    public bool IsValid() => m_valid;
    /// <summary>
    /// Any valid Scene gives all live roots, not only its own.
    /// </summary>
    public GameObject[] GetRootGameObjects() => m_valid ? SceneManager.LiveRoots() : Array.Empty<GameObject>();
}

public static class SceneManager
{
    public static Scene GetActiveScene() => new Scene(true);

    internal static GameObject[] LiveRoots() => GameObject.s_roots.FindAll(g => !g.m_destroyed).ToArray();
}
