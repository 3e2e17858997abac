// Stand-in for the game's world parts the quests use: the items they ask for, pay or name as trophies, the HUD's
// hover name, the map, the text viewer and the creatures' pathfinding.
using UnityEngine;
using UnityEngine.UI;
using static ItemDrop.ItemData;

namespace Host;

public static partial class World
{
    // Where the world's locations that the quests look for stand, in the biome each needs.
    private static readonly (string Name, Heightmap.Biome Biome, float X, float Z)[] Locations =
    {
        ("WoodHouse1", Heightmap.Biome.Meadows, 150, 100), ("StoneHouse3", Heightmap.Biome.BlackForest, 600, 200),
        ("TrollCave02", Heightmap.Biome.BlackForest, -500, 650), ("Crypt2", Heightmap.Biome.BlackForest, 700, -550),
        ("SunkenCrypt4", Heightmap.Biome.Swamp, 1600, 300), ("SwampRuin1", Heightmap.Biome.Swamp, -1500, 700),
        ("SwampHut1", Heightmap.Biome.Swamp, 1400, -900), ("Grave1", Heightmap.Biome.Swamp, -1700, -400),
        ("Bonemass", Heightmap.Biome.Swamp, 2000, 1000),
    };
    // The game's items that the quests ask for or pay, with their stack sizes.
    private static readonly (string Prefab, int Stack)[] Wares =
    {
        ("TrollHide", 50), ("DeerHide", 50), ("Entrails", 50), ("Bloodbag", 50), ("Ooze", 50), ("Guck", 50), ("Amber", 20), ("AmberPearl", 20),
        ("Ruby", 20), ("FishingBait", 100), ("Dandelion", 50), ("AncientSeed", 50), ("Blueberries", 50), ("MaceBronze", 1),
        ("ShieldBronzeBuckler", 1), ("HelmetBronze", 1), ("ArmorBronzeChest", 1), ("ArmorBronzeLegs", 1),
    };

    private static void QuestItems()
    {
        Item("Coins", ItemType.Material, 999);
        Item("LeatherScraps", ItemType.Material, 50);
        Item("TrophySerpent", ItemType.Trophy, 20);
        foreach (var name in new[] { "Mushroom", "Thistle" }) Item(name, ItemType.Material, 50);
        foreach (var (prefab, stack) in Wares) Item(prefab, ItemType.Material, stack);
    }

    private static void QuestParts()
    {
        foreach (var (name, biome, x, z) in Locations)
        {
            var location = new ZoneSystem.ZoneLocation { m_prefabName = name, m_biome = biome };
            ZoneSystem.instance.m_locations.Add(location);
            var position = new Vector3(x, 0, z);
            ZoneSystem.instance.m_locationInstances[ZoneSystem.GetZone(position)] = new ZoneSystem.LocationInstance { m_location = location, m_position = position };
        }
        var hud = new GameObject("Hud", typeof(RectTransform)).AddComponent<Hud>();
        hud.m_hoverName = new GameObject("HoverName", typeof(RectTransform), typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TMP_Text>();
        hud.m_hoverName.transform.SetParent(hud.transform, false);
        new GameObject("Minimap").AddComponent<Minimap>();
        new GameObject("_Pathfinding").AddComponent<Pathfinding>();
        var viewer = new GameObject("TextViewer", typeof(RectTransform)).AddComponent<TextViewer>();
        viewer.m_root = new GameObject("Root", typeof(RectTransform));
        viewer.m_root.transform.SetParent(viewer.transform, false);
        viewer.m_topic = new GameObject("Topic", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        viewer.m_topic.transform.SetParent(viewer.m_root.transform, false);
        viewer.m_text = new GameObject("Text", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        viewer.m_text.transform.SetParent(viewer.m_root.transform, false);
        viewer.m_root.SetActive(false);
    }
}
