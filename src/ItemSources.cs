namespace RootsAndRemedies.Foods
{
    /// <summary>
    /// Where the items of this mod come from; the names are the ones the [Items] ItemSource
    /// setting's text uses.
    /// </summary>
    internal enum ItemSource { Auto, Quests, World, Both }

    internal static class ItemSources
    {
        /// <summary>
        /// Auto follows ImmersiveTrader's presence: with a trader older than 1.1.0, Plugin.Start
        /// tells the user to set World.
        /// </summary>
        private static bool TraderQuests =>
            BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue("welbevik.immersivetrader", out var other) && other?.Metadata != null;

        // The setting is null when the mod stayed off, and then nothing comes from anywhere.
        private static ItemSource? Setting => Plugin.Instance ? Plugin.Instance.ItemSourceSetting?.Value : null;

        internal static bool QuestRewards => Setting is ItemSource.Quests or ItemSource.Both || Setting == ItemSource.Auto && TraderQuests;

        internal static bool WorldItems => Setting is ItemSource.World or ItemSource.Both || Setting == ItemSource.Auto && !TraderQuests;
    }
}
