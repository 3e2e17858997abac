// Stand-in for the game's world as the quest objectives meet it: the prefabs of the locations the quests look for (a
// ruined stone house, dungeons whose entrance leads into rooms far above the world, the sunken crypt's with a runestone,
// swamp ruins, huts and graves, the Bonemass altar with its boss), the creatures the quests spawn or kill (Troll, Ghost,
// the Greydwarfs, Wraith, Blobs, Bonemass) with their drops, and the birds and Greydwarf nests that stand in the world.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static ItemDrop.ItemData;

namespace Host;

public static partial class World
{
    private static readonly Dictionary<string, GameObject> locationPrefabs = new();

    // Birds and nests where the world has them: crows in the meadows and the black forest, seagulls by the coast.
    private static readonly (string Prefab, float X, float Z)[] Wildlife =
    {
        ("Crow", 240, -240), ("Crow", 246, -236), ("Crow", 236, -246), ("Crow", -600, -300), ("Crow", -606, -296), ("Crow", -596, -306),
        ("Seagull", 300, 1090), ("Spawner_GreydwarfNest", -450, -350), ("Spawner_GreydwarfNest", -470, -330), ("Spawner_GreydwarfNest", -430, -370), ("Spawner_GreydwarfNest", -460, -380),
    };

    /// <summary>The quest creatures, items, birds and nests, and the locations' prefabs.</summary>
    private static void QuestWorld()
    {
        foreach (var name in new[] { "Ectoplasm", "Feathers", "TrophyBonemass", "TrophyTroll", "TrophyGreydwarf" })
            Item(name, name.StartsWith("Trophy") ? ItemType.Trophy : ItemType.Material, name.StartsWith("Trophy") ? 20 : 50);
        Creature("Troll", "$enemy_troll", "Troll", 600, Character.Faction.ForestMonsters, "TrophyTroll");
        Creature("Ghost", "$enemy_ghost", "Ghost", 60, Character.Faction.Undead, "Ectoplasm");
        Creature("Greydwarf", "$enemy_greydwarf", "Greydwarf", 40, Character.Faction.ForestMonsters, "TrophyGreydwarf");
        Creature("Greydwarf_Elite", "$enemy_greydwarfbrute", "Greydwarf brute", 300, Character.Faction.ForestMonsters, "TrophyGreydwarf");
        Creature("Greydwarf_Shaman", "$enemy_greydwarfshaman", "Greydwarf shaman", 60, Character.Faction.ForestMonsters, "TrophyGreydwarf");
        Creature("Wraith", "$enemy_wraith", "Wraith", 100, Character.Faction.Undead, null);
        Creature("Blob", "$enemy_blob", "Blob", 50, Character.Faction.Undead, null);
        Creature("BlobElite", "$enemy_blobelite", "Oozer", 150, Character.Faction.Undead, null);
        Creature("Bonemass", "$enemy_bonemass", "Bonemass", 5000, Character.Faction.Boss, "TrophyBonemass").m_boss = true;
        foreach (var name in new[] { "Crow", "Seagull", "Spawner_GreydwarfNest" })
        {
            var go = Prefab(name);
            go.AddComponent<Destructible>().m_health = name.StartsWith("Spawner") ? 100 : 1;
            if (name.StartsWith("Spawner")) continue;
            go.AddComponent<DropOnDestroyed>().m_dropWhenDestroyed.m_drops.Add(new DropTable.DropData { m_item = items.Find(i => i.name == "Feathers") });
        }
        Word("$location_enter", "Enter");
        Word("$location_exit", "Exit");

        var stoneHouse = Location("StoneHouse3");
        foreach (var (x, z) in new[] { (-4, 0), (4, 0), (0, -4), (0, 4) }) Part(stoneHouse, "stone_wall_1x1", x, 0, z);
        foreach (var name in new[] { "TrollCave02", "Crypt2", "SunkenCrypt4" }) Dungeon(Location(name));
        // The sunken crypt's runestone stands in one of its rooms.
        Part(locationPrefabs["SunkenCrypt4"], "Runestone", 12, 5000, 36).AddComponent<RuneStone>();
        Part(Location("SwampRuin1"), "stone_wall_1x1", 3, 0, 0);
        Part(Location("SwampHut1"), "wood_beam", 2, 0, 2);
        Location("Grave1");
        Part(Location("Bonemass"), "Bonemass", 0, 0, 12);
        // The meadows house holds a chest.
        Part(Location("WoodHouse1"), "TreasureChest_meadows", 2, 0, 2);
    }

    /// <summary>A creature of the quests: it drops its item when it dies, if it has one.</summary>
    private static Humanoid Creature(string name, string key, string english, float health, Character.Faction faction, string drop)
    {
        var creature = Creature(name, key, english, health, faction, new[] { "Root" }, new[] { -1 });
        if (drop != null) creature.GetComponent<CharacterDrop>().m_drops.Add(new CharacterDrop.Drop { m_prefab = items.Find(i => i.name == drop), m_amountMin = 1, m_amountMax = 1, m_chance = 1 });
        return creature;
    }

    private static GameObject Location(string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(prefabs.transform, false);
        go.AddComponent<Location>();
        return locationPrefabs[name] = go;
    }

    private static GameObject Part(GameObject parent, string name, float x, float y, float z)
    {
        var part = new GameObject(name);
        part.transform.SetParent(parent.transform, false);
        part.transform.localPosition = new Vector3(x, y, z);
        return part;
    }

    /// <summary>The entrance at the location and, 5000 m above it, three by three rooms of 20 m with floor and ceiling,
    /// the first one the entrance room with the door out.</summary>
    private static void Dungeon(GameObject location)
    {
        Part(location, "dungeon_entrance", 0, 0, 0).AddComponent<Teleport>().m_offset = new Vector3(0, 5000, 0);
        var interior = Part(location, "Interior", 0, 5000, 0);
        interior.AddComponent<DungeonGenerator>();
        var exit = Part(location, "dungeon_exit", 0, 5000, -2).AddComponent<Teleport>();
        exit.m_offset = new Vector3(0, -5000, 0);
        exit.m_hoverText = "$location_exit";
        for (var i = 0; i < 9; i++)
        {
            var room = Part(interior, "Room" + i, (i % 3 - 1) * 20, 0, (i / 3) * 20).AddComponent<Room>();
            room.m_size = new Vector3Int(20, 6, 20);
            room.m_entrance = i == 1;
            foreach (var (part, height) in new[] { ("floor", -0.5f), ("ceiling", 5.5f) })
            {
                var box = Part(room.gameObject, part, 0, height, 0).AddComponent<BoxCollider>();
                box.size = new Vector3(20, 1, 20);
            }
        }
    }

    /// <summary>Gives the quests' locations their prefabs, and puts the birds and nests into the world.</summary>
    private static void QuestWorldParts()
    {
        foreach (var location in ZoneSystem.instance.m_locations.Where(l => locationPrefabs.ContainsKey(l.m_prefabName)))
            location.m_prefab = new SoftReference<GameObject>(locationPrefabs[location.m_prefabName]);
        foreach (var (name, x, z) in Wildlife)
            UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(name), new Vector3(x, name == "Seagull" ? 8 : name == "Crow" ? 6 : 0, z), Quaternion.identity);
    }
}
