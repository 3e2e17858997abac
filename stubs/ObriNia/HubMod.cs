// Stand-in for the ObriNia hub mod's registration API (ObriNia.HubMod): it lists what each mod registered.
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using Jotunn.Managers;

namespace ObriNia;

public static class HubMod
{
    // Once the game's items are registered, asks the mod to count its content and prints the table
    // through the mod's own logger: the title, then one "label: have/expected" line per row.
    public static void Register(BaseUnityPlugin plugin, string title, ManualLogSource logger, Action<Table> count)
    {
        Action report = null;
        report = () =>
        {
            ItemManager.OnItemsRegistered -= report;
            var table = new Table();
            count(table);
            logger.LogInfo(title);
            foreach (var row in table.Rows) { logger.LogInfo(row); }
        };
        ItemManager.OnItemsRegistered += report;
    }

    public sealed class Table
    {
        internal readonly List<string> Rows = new();

        public void Count(string label, int have, int expected) => Rows.Add($"{label}: {have}/{expected}");
    }
}
