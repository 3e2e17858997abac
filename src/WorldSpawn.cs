using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Managers;
using UnityEngine;

namespace RootsAndRemedies.Foods
{
    /// <summary>
    /// The world side of [Items] ItemSource: rare seeds lie in the open world and this mod's items
    /// are found in the chests of houses and ruins. New areas and chests get them through the
    /// game's own vegetation and chest loot; rnr world refresh gives them to those explored before.
    /// </summary>
    internal static class WorldSpawn
    {
        // The items the quests otherwise give: the seeds lie in the open world, the rest in chests.
        internal static readonly string[] Seeds = { "RNR_SunflowerSeeds", "RNR_MugwortSeeds" };
        internal static readonly string[] ChestItems = { "RNR_Clay", "RNR_RosemaryRoot", "RNR_LiveFlytrap", "RNR_OysterMycelium", "RNR_PressCrank", "RNR_FoxgloveFlowers", "RNR_LavenderFlowers" };

        // The loot chests of houses and ruins.
        internal static bool IsChest(GameObject obj) => Utils.GetPrefabName(obj).StartsWith("TreasureChest");

        // The prefabs found at registration, added to each world once its ZoneSystem and ZNetScene exist.
        private static readonly List<ZoneSystem.ZoneVegetation> Vegetation = new();
        private static readonly List<DropTable.DropData> Drops = new();

        internal static void Register(Action<string> error)
        {
            if (!ItemSources.WorldItems) return;
            foreach (var id in Seeds)
            {
                var prefab = PrefabManager.Instance.GetPrefab(id);
                if (!prefab) { error("World items: missing " + id); continue; }
                // The seeds grow where their crops do: seed item i is planted as crop row i.
                var crop = PrefabManager.Instance.GetPrefab(PlantCatalog.CropPrefab(Array.FindIndex(PlantCatalog.Items, item => item.Prefab == id)));
                // At most one stack of each kind in an area, so most areas have none.
                Vegetation.Add(new ZoneSystem.ZoneVegetation { m_name = id, m_prefab = prefab, m_min = 0, m_max = 1, m_groundOffset = .1f, m_biome = crop ? crop.GetComponent<Plant>().m_biome : Heightmap.Biome.Meadows });
            }
            Drops.AddRange(ChestItems.Select(id => PrefabManager.Instance.GetPrefab(id)).Where(prefab => prefab)
                .Select(prefab => new DropTable.DropData { m_item = prefab, m_stackMin = 1, m_stackMax = 1, m_weight = 1 }));
            ZoneManager.OnVanillaLocationsAvailable += AddToWorld;
        }

        // Each world's ZoneSystem gets the vegetation; the chest prefabs get the drops once.
        private static void AddToWorld()
        {
            ZoneSystem.instance.m_vegetation.AddRange(Vegetation);
            foreach (var chest in ZNetScene.instance.m_prefabs.Where(IsChest).Select(prefab => prefab.GetComponent<Container>()).Where(chest => chest))
                chest.m_defaultItems.m_drops.AddRange(Drops.Where(drop => !chest.m_defaultItems.m_drops.Contains(drop)));
        }

        /// <summary>
        /// Gives an explored area once the chance a newly explored area has, at a ground spot of
        /// it; the area is marked, so a later refresh passes it by, loaded or not.
        /// </summary>
        internal static int SeedArea(Vector2i zone)
        {
            var key = "rnr_seeded_" + zone.x + "_" + zone.y;
            if (ZoneSystem.instance.GetGlobalKey(key)) return 0;
            ZoneSystem.instance.SetGlobalKey(key);
            var placed = 0;
            foreach (var vegetation in Vegetation)
            {
                if (UnityEngine.Random.value >= UnityEngine.Random.Range(vegetation.m_min, vegetation.m_max)) continue;
                var position = ZoneSystem.GetZonePos(zone) + new Vector3(UnityEngine.Random.Range(-ZoneSystem.c_ZoneSize / 2, ZoneSystem.c_ZoneSize / 2), 0, UnityEngine.Random.Range(-ZoneSystem.c_ZoneSize / 2, ZoneSystem.c_ZoneSize / 2));
                if ((Heightmap.FindBiome(position) & vegetation.m_biome) == 0) continue;
                position.y = ZoneSystem.instance.GetGroundHeight(position) + vegetation.m_groundOffset;
                UnityEngine.Object.Instantiate(vegetation.m_prefab, position, Quaternion.identity);
                placed++;
            }
            return placed;
        }

        /// <summary>
        /// Gives a chest that holds none of this mod's items one of them, chosen by its place.
        /// </summary>
        internal static bool FillChest(Container chest)
        {
            var inventory = chest.GetInventory();
            if (ChestItems.Any(id => inventory.GetAllItems().Any(item => item.m_dropPrefab && item.m_dropPrefab.name == id))) return false;
            var position = chest.transform.position;
            var prefab = ZNetScene.instance.GetPrefab(ChestItems[Math.Abs(Mathf.RoundToInt(position.x) + Mathf.RoundToInt(position.z)) % ChestItems.Length]);
            return prefab && inventory.AddItem(prefab, 1);
        }
    }

    /// <summary>
    /// rnr world refresh: the world items for areas and chests explored before the setting allowed them.
    /// </summary>
    internal static class WorldRefresh
    {
        internal static bool Command(string[] args, Terminal context)
        {
            if (args.Length != 2 || args[0] != "world" || args[1] != "refresh") return false;
            if (!ItemSources.WorldItems) { context.AddString("World refresh: the items come from quests ([Items] ItemSource), so nothing was placed."); return true; }
            if (!ZNetScene.instance || !ZoneSystem.instance) { context.AddString("Enter a world first."); return true; }
            var seeds = ZoneSystem.instance.m_generatedZones.ToList().Sum(WorldSpawn.SeedArea);
            var chests = UnityEngine.Object.FindObjectsOfType<Container>().Where(chest => WorldSpawn.IsChest(chest.gameObject)).Count(WorldSpawn.FillChest);
            context.AddString("World refresh: placed " + seeds + " seed stacks in " + ZoneSystem.instance.m_generatedZones.Count + " explored areas and " + chests + " items in chests.");
            return true;
        }
    }
}
