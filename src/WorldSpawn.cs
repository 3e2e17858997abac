using System;
using System.Linq;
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

        internal static void Register(Action<string> error)
        {
            if (!ItemSources.WorldItems) return;
            foreach (var id in Seeds)
            {
                var prefab = ZNetScene.instance.GetPrefab(id);
                if (!prefab) { error("World items: missing " + id); continue; }
                // At most one stack of each kind in an area, so most areas have none.
                ZoneSystem.instance.m_vegetation.Add(new ZoneSystem.ZoneVegetation { m_name = id, m_prefab = prefab, m_min = 0, m_max = 1, m_groundOffset = .1f });
            }
            var drops = ChestItems.Select(id => ZNetScene.instance.GetPrefab(id)).Where(prefab => prefab)
                .Select(prefab => new DropTable.DropData { m_item = prefab, m_stackMin = 1, m_stackMax = 1, m_weight = 1 }).ToList();
            foreach (var chest in ZNetScene.instance.m_prefabs.Where(IsChest).Select(prefab => prefab.GetComponent<Container>()).Where(chest => chest))
                chest.m_defaultItems.m_drops.AddRange(drops);
        }

        /// <summary>
        /// Places one seed stack in an explored area that has none of them lying in it yet; the
        /// kind alternates from area to area.
        /// </summary>
        internal static bool SeedArea(Vector2i zone)
        {
            var centre = ZoneSystem.GetZonePos(zone);
            if (UnityEngine.Object.FindObjectsOfType<ItemDrop>().Any(drop => Seeds.Contains(Utils.GetPrefabName(drop.gameObject)) && ZoneSystem.GetZone(drop.transform.position).Equals(zone))) return false;
            var prefab = ZNetScene.instance.GetPrefab(Seeds[Math.Abs(zone.x + zone.y) % Seeds.Length]);
            if (!prefab) return false;
            var position = centre + new Vector3(10, 0, 10);
            position.y = ZoneSystem.instance.GetGroundHeight(position) + .1f;
            UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity);
            return true;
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
            var seeds = ZoneSystem.instance.m_generatedZones.ToList().Count(WorldSpawn.SeedArea);
            var chests = UnityEngine.Object.FindObjectsOfType<Container>().Where(chest => WorldSpawn.IsChest(chest.gameObject)).Count(WorldSpawn.FillChest);
            context.AddString("World refresh: placed " + seeds + " seed stacks in " + ZoneSystem.instance.m_generatedZones.Count + " explored areas and " + chests + " items in chests.");
            return true;
        }
    }
}
