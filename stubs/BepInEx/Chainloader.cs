// Stand-in for the BepInEx loader's plug-in table and loading (BepInEx.Bootstrap.Chainloader).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap;

public static class Chainloader
{
    private static readonly ManualLogSource Log = new("BepInEx");

    public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();

    // Lists every plug-in first (so each Awake sees the whole table), then gives each its own active
    // GameObject; AddComponent runs Awake, the first frame runs Start.
    public static void Load(IEnumerable<(Type type, Version versionOverride)> plugins)
    {
        var loading = new List<(Type type, PluginInfo info)>();
        foreach (var (type, versionOverride) in plugins)
        {
            var attribute = type.GetCustomAttribute<BepInPlugin>();
            if (attribute == null) { Log.LogError($"{type.FullName} has no BepInPlugin attribute"); continue; }
            var version = versionOverride ?? attribute.Version;
            var info = new PluginInfo { Metadata = new BepInPlugin(attribute.GUID, attribute.Name, version?.ToString()) };
            PluginInfos[attribute.GUID] = info;
            loading.Add((type, info));
        }
        var addComponent = typeof(GameObject).GetMethods()
            .First(m => m.Name == "AddComponent" && m.IsGenericMethodDefinition && m.GetParameters().Length == 0);
        foreach (var (type, info) in loading)
        {
            try
            {
                // Each plug-in gets its own GameObject here, while BepInEx 5 puts every plug-in on
                // one shared manager object after ordering them by dependency.
                var owner = new GameObject(info.Metadata.Name);
                info.Instance = (BaseUnityPlugin)addComponent.MakeGenericMethod(type).Invoke(owner, null);
            }
            catch (Exception exception)
            {
                Log.LogError($"Error loading [{info.Metadata.Name} {info.Metadata.Version}]: {(exception as TargetInvocationException)?.InnerException ?? exception}");
            }
        }
    }
}
