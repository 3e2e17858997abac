// Stand-in for the Jotunn library's entry point, attributes and config types (Jotunn.Main, Jotunn.Utils, Jotunn.Configs).
using System;
using BepInEx.Logging;
using Jotunn.Managers;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";

        internal static readonly ManualLogSource Log = new("Jotunn");

        // Host hook: the main menu is up (its ObjectDB, no ZNetScene or ZoneSystem yet).
        public static void RaiseMenuEvents()
        {
            GUIManager.CreateFront();
            SafeInvoke(PrefabManager.VanillaPrefabsAvailable, nameof(PrefabManager.OnVanillaPrefabsAvailable));
            SafeInvoke(ItemManager.ItemsRegisteredFejd, nameof(ItemManager.OnItemsRegisteredFejd));
        }

        // Host hook: a world's ZNetScene, ObjectDB and ZoneSystem woke, in that order.
        public static void RaiseGameEvents()
        {
            PrefabManager.Instance.RegisterInScene();
            ItemManager.Instance.RegisterInObjectDB();
            SafeInvoke(ItemManager.ItemsRegistered, nameof(ItemManager.OnItemsRegistered));
            SafeInvoke(ZoneManager.VanillaLocationsAvailable, nameof(ZoneManager.OnVanillaLocationsAvailable));
        }

        // Each handler runs on its own: one that throws is logged and the others still run.
        private static void SafeInvoke(Action handlers, string name)
        {
            if (handlers == null) { return; }
            foreach (Action handler in handlers.GetInvocationList())
            {
                try { handler(); }
                catch (Exception exception) { Log.LogError($"{name} handler {handler.Method.DeclaringType?.Name}.{handler.Method.Name} failed: {exception}"); }
            }
        }
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { EveryoneMustHaveMod = 2 }

    public enum VersionStrictness { Minor = 2 }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        // Only one world and one player here: nothing is checked.
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceMod, VersionStrictness enforceVersion) { }
    }
}

namespace Jotunn.Extensions
{
    // The plug-in imports this namespace and takes nothing from it.
    internal static class NamespaceMarker { }
}

namespace Jotunn.Configs
{
    public class RequirementConfig
    {
        public string Item { get; set; }
        public int Amount { get; set; }
        public bool Recover { get; set; }
    }

    public class PieceConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public UnityEngine.Sprite Icon { get; set; }
        public string PieceTable { get; set; }
        public string Category { get; set; }
        public string CraftingStation { get; set; }
        public RequirementConfig[] Requirements { get; set; }
    }

    public class RecipeConfig
    {
        public string Name { get; set; }
        public string Item { get; set; }
        public int Amount { get; set; }
        public string CraftingStation { get; set; }
        public int MinStationLevel { get; set; }
        public bool RequireOnlyOneIngredient { get; set; }
        public RequirementConfig[] Requirements { get; set; }
    }
}

// Global: the configuration manager reads these tags from a setting's description.
public class ConfigurationManagerAttributes
{
    public bool IsAdminOnly { get; set; }
}
