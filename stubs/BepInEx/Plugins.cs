// Stand-in for the BepInEx loader's plug-in types (BaseUnityPlugin, plug-in attributes, PluginInfo, Paths).
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin : Attribute
{
    public BepInPlugin(string GUID, string Name, string Version)
    {
        this.GUID = GUID;
        this.Name = Name;
        this.Version = System.Version.TryParse(Version, out var parsed) ? parsed : null;
    }

    public string GUID { get; }
    public string Name { get; }
    public Version Version { get; }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class BepInDependency : Attribute
{
    public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

    public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
    {
        this.DependencyGUID = DependencyGUID;
        this.Flags = Flags;
    }

    public string DependencyGUID { get; }
    public DependencyFlags Flags { get; }
}

public class PluginInfo
{
    public BepInPlugin Metadata { get; set; }
    public BaseUnityPlugin Instance { get; set; }
}

public static class Paths
{
    /// <summary>
    /// The root is under the working directory here, while BepInEx roots it in the game's folder.
    /// </summary>
    public static string BepInExRootPath => Path.Combine(Environment.CurrentDirectory, "BepInEx");
    public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
    public static string PluginPath => Path.Combine(BepInExRootPath, "plugins");
}

public abstract class BaseUnityPlugin : MonoBehaviour
{
    private ConfigFile config;
    private ManualLogSource logger;

    private BepInPlugin PluginAttribute => GetType().GetCustomAttribute<BepInPlugin>();

    /// <summary>
    /// Config and Logger are made on first use here, while BepInEx makes both when the plug-in is
    /// constructed.
    /// </summary>
    public ConfigFile Config => config ??= new ConfigFile(Path.Combine(Paths.ConfigPath, PluginAttribute.GUID + ".cfg"));

    protected ManualLogSource Logger => logger ??= new ManualLogSource(PluginAttribute.Name);
}
