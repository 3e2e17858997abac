// Stand-in for the Jotunn library's prefab registry (Jotunn.Managers.PrefabManager and its Cache).
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Managers;

public class PrefabManager
{
    private static PrefabManager instance;
    // Prefabs made or added through this manager, by name.
    private readonly Dictionary<string, GameObject> prefabs = new();
    // The prefabs to put into each world's ZNetScene, in the order they were added.
    private readonly List<GameObject> networked = new();
    private GameObject container;

    public static PrefabManager Instance => instance ??= new PrefabManager();

    public static event Action OnVanillaPrefabsAvailable;

    internal static Action VanillaPrefabsAvailable => OnVanillaPrefabsAvailable;

    // Inactive root: the clones under it never Awake, like the game's own prefabs.
    private Transform Container
    {
        get
        {
            if (!container)
            {
                container = new GameObject("JotunnPrefabs");
                container.SetActive(false);
            }
            return container.transform;
        }
    }

    public GameObject GetPrefab(string name)
    {
        if (string.IsNullOrEmpty(name)) { return null; }
        if (prefabs.TryGetValue(name, out var own) && own) { return own; }
        var scene = ZNetScene.instance ? ZNetScene.instance.GetPrefab(name) : null;
        if (scene) { return scene; }
        var item = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(name) : null;
        // In the main menu there is no ZNetScene: the game's loaded prefabs are asked.
        return item ? item : Loaded().FirstOrDefault(prefab => prefab.name == name);
    }

    // The game's prefabs in memory: the objects right under an inactive root.
    private static IEnumerable<GameObject> Loaded() =>
        Resources.FindObjectsOfTypeAll<GameObject>().Where(go => go.transform.parent && !go.transform.parent.parent && !go.transform.parent.gameObject.activeSelf);

    public GameObject CreateClonedPrefab(string name, string baseName)
    {
        var source = GetPrefab(baseName);
        if (!source) { Main.Log.LogWarning($"Cannot clone {baseName} as {name}: no such prefab"); return null; }
        return CreateClonedPrefab(name, source);
    }

    public GameObject CreateClonedPrefab(string name, GameObject baseObject)
    {
        if (!baseObject) { Main.Log.LogWarning($"Cannot clone a missing object as {name}"); return null; }
        var clone = UnityEngine.Object.Instantiate(baseObject, Container, false);
        clone.name = name;
        prefabs[name] = clone;
        return clone;
    }

    public bool AddPrefab(CustomPrefab customPrefab)
    {
        var prefab = customPrefab?.Prefab;
        if (!prefab) { Main.Log.LogError("AddPrefab: no prefab"); return false; }
        return Register(prefab);
    }

    // Kept for every world's ZNetScene and put into the one there is now; false when another prefab has the name.
    internal bool Register(GameObject prefab)
    {
        if (!networked.Contains(prefab)) { networked.Add(prefab); }
        prefabs[prefab.name] = prefab;
        return !ZNetScene.instance || AddToScene(prefab);
    }

    // The game's ZNetScene woke: the kept prefabs go into it.
    internal void RegisterInScene()
    {
        foreach (var prefab in networked.Where(prefab => prefab)) { AddToScene(prefab); }
    }

    // Into ZNetScene by name hash, so the game can spawn it.
    private bool AddToScene(GameObject prefab)
    {
        var scene = ZNetScene.instance;
        var hash = prefab.name.GetStableHashCode();
        if (scene.m_namedPrefabs.TryGetValue(hash, out var known) && known && known != prefab)
        {
            Main.Log.LogWarning($"{prefab.name} not registered: ZNetScene already has a prefab of that name");
            return false;
        }
        if (!scene.m_prefabs.Contains(prefab)) { scene.m_prefabs.Add(prefab); }
        scene.m_namedPrefabs[hash] = prefab;
        return true;
    }

    internal ItemDrop Drop(string name)
    {
        var prefab = GetPrefab(name);
        return prefab ? prefab.GetComponent<ItemDrop>() : null;
    }

    // An empty name means no station; false when a named station is not found.
    internal bool Station(string name, out CraftingStation station)
    {
        station = null;
        if (string.IsNullOrEmpty(name)) { return true; }
        var prefab = GetPrefab(name);
        station = prefab ? prefab.GetComponent<CraftingStation>() : null;
        return station;
    }

    private IEnumerable<GameObject> Known()
    {
        var scene = ZNetScene.instance ? ZNetScene.instance.m_prefabs : null;
        var items = ObjectDB.instance ? ObjectDB.instance.m_items : null;
        return (scene ?? new List<GameObject>()).Concat(items ?? new List<GameObject>()).Concat(prefabs.Values).Concat(Loaded());
    }

    public static class Cache
    {
        // Every known prefab that carries a component of this type, by prefab name (the first of a name wins).
        public static Dictionary<string, UnityEngine.Object> GetPrefabs(Type type)
        {
            var found = new Dictionary<string, UnityEngine.Object>();
            foreach (var prefab in Instance.Known().ToList())
            {
                if (!prefab || found.ContainsKey(prefab.name)) { continue; }
                var component = prefab.GetComponents<Component>().FirstOrDefault(type.IsInstanceOfType);
                if (component) { found[prefab.name] = component; }
            }
            return found;
        }
    }
}
