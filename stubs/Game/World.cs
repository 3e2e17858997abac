// Stand-in for the game's world: a ZoneSystem of 64 m zones, flat land with a sea to the north (Sea.cs), locations and
// vegetation placed in the zones the local player enters, biomes and cultivated ground (Heightmap), the day and the weather (EnvMan), and the
// location/dungeon catalogue types (SoftReference<T> is in Utils.cs).
using System.Collections.Generic;
using UnityEngine;

public partial class ZoneSystem : MonoBehaviour
{
    public class ZoneVegetation
    {
        public string m_name = "";
        public GameObject m_prefab;
        public bool m_enable = true;
        public float m_min;
        public float m_max = 1f;
        public float m_groundOffset;
        public Heightmap.Biome m_biome;
    }

    public partial class ZoneLocation
    {
        public string m_prefabName = "";
        public SoftReference<GameObject> m_prefab;
        public Heightmap.Biome m_biome;
    }

    /// <summary>Where the world put a location; it is built when its zone is first generated.</summary>
    public struct LocationInstance
    {
        public ZoneLocation m_location;
        public Vector3 m_position;
        public bool m_placed;
    }

    public const float c_ZoneSize = 64f;

    public static ZoneSystem instance;

    public List<ZoneLocation> m_locations = new List<ZoneLocation>();
    public List<ZoneVegetation> m_vegetation = new List<ZoneVegetation>();
    public HashSet<Vector2i> m_generatedZones = new HashSet<Vector2i>();
    public Dictionary<Vector2i, LocationInstance> m_locationInstances = new Dictionary<Vector2i, LocationInstance>();

    // The world's global keys, saved with the world.
    private readonly HashSet<string> m_globalKeys = new HashSet<string>();

    public void SetGlobalKey(string name) => m_globalKeys.Add(name.ToLowerInvariant());

    public bool GetGlobalKey(string name) => m_globalKeys.Contains(name.ToLowerInvariant());

    private void Awake() => instance = this;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    // The zone the local player stands in is generated the first time it is entered.
    private void Update()
    {
        var player = Player.m_localPlayer;
        if (!player) return;
        var zone = GetZone(player.transform.position);
        if (!m_generatedZones.Add(zone)) return;
        PlaceLocation(zone);
        PlaceVegetation(zone);
    }

    // The location's networked parts are spawned from the scene's prefabs of their names; its other parts (walls, doors,
    // dungeon rooms) are copied as they are.
    private void PlaceLocation(Vector2i zone)
    {
        if (!m_locationInstances.TryGetValue(zone, out var location) || location.m_placed || !location.m_location.m_prefab.IsValid) return;
        foreach (Transform part in location.m_location.m_prefab.Asset.transform)
        {
            var prefab = ZNetScene.instance.GetPrefab(part.name);
            Instantiate(prefab ? prefab : part.gameObject, location.m_position + part.localPosition, part.localRotation);
        }
        location.m_placed = true;
        m_locationInstances[zone] = location;
    }

    private void PlaceVegetation(Vector2i zone)
    {
        var centre = GetZonePos(zone);
        foreach (var vegetation in m_vegetation)
        {
            if (!vegetation.m_enable || !vegetation.m_prefab) continue;
            // A maximum below one is a chance: 0..1 gives one in that share of the zones.
            float n = Random.Range(vegetation.m_min, vegetation.m_max);
            int count = (int)n + (Random.value < n - (int)n ? 1 : 0);
            for (int i = 0; i < count; i++)
            {
                var at = centre + new Vector3(Random.Range(-c_ZoneSize / 2, c_ZoneSize / 2), 0f, Random.Range(-c_ZoneSize / 2, c_ZoneSize / 2));
                if ((Heightmap.FindBiome(at) & vegetation.m_biome) == 0) continue;
                at.y = GetGroundHeight(at) + vegetation.m_groundOffset;
                Instantiate(vegetation.m_prefab, at, Quaternion.identity);
            }
        }
    }

    /// <summary>The ground is flat at height 0 up to the coast (Sea.cs).</summary>
    public float GetGroundHeight(Vector3 p) => LandHeight(p);

    /// <summary>Zone (0, 0) is centred on the origin.</summary>
    public static Vector2i GetZone(Vector3 point) =>
        new Vector2i(Mathf.FloorToInt((point.x + c_ZoneSize / 2) / c_ZoneSize), Mathf.FloorToInt((point.z + c_ZoneSize / 2) / c_ZoneSize));

    public static Vector3 GetZonePos(Vector2i id) => new Vector3(id.x * c_ZoneSize, 0f, id.y * c_ZoneSize);
}

public class DungeonDB : MonoBehaviour
{
    public class RoomData
    {
        public SoftReference<GameObject> m_prefab;
        public Room.Theme m_theme;
    }

    private static readonly List<RoomData> s_rooms = new List<RoomData>();

    public static List<RoomData> GetRooms() => s_rooms;
}

public class DungeonGenerator : MonoBehaviour
{
    public Room.Theme m_themes;
    public int m_minRooms = 3;
    public int m_maxRooms = 20;
}

public class Room : MonoBehaviour
{
    [System.Flags]
    public enum Theme
    {
        None = 0,
    }

    public bool m_entrance;
    public bool m_endCap;
    public bool m_divider;
    public bool m_perimeter;
    public Vector3Int m_size = new Vector3Int(8, 4, 8);
    public float m_weight = 1f;
}

public class Location : MonoBehaviour
{
    public float m_exteriorRadius = 20f;
}

public class LocationProxy : MonoBehaviour
{
}

public class TreeBase : MonoBehaviour
{
}

public class TreeLog : MonoBehaviour
{
}

public partial class Heightmap : MonoBehaviour
{
    [System.Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        Swamp = 2,
        BlackForest = 8,
        Plains = 16,
        Ocean = 256,
    }

    private static readonly List<(Vector3 centre, float radius)> s_cultivated = new List<(Vector3, float)>();

    /// <summary>The biome the world generator gives the point.</summary>
    public static Biome FindBiome(Vector3 point) => WorldGenerator.instance.GetBiome(point);

    /// <summary>Host hook: the ground within radius of the centre becomes cultivated (as the cultivator does).</summary>
    public static void AddCultivated(Vector3 centre, float radius) => s_cultivated.Add((centre, radius));

    public static bool IsCultivated(Vector3 point)
    {
        foreach (var (centre, radius) in s_cultivated)
            if (new Vector2(point.x - centre.x, point.z - centre.z).magnitude <= radius) return true;
        return false;
    }
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;

    /// <summary>Seconds of Time.time in one day; the world starts in the morning.</summary>
    public float m_dayLengthSec = 1800f;
    public float m_startDayFraction = 0.3f;
    /// <summary>Host hook: whether it rains.</summary>
    public bool m_wet;

    private void Awake() => instance = this;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>0 at midnight, 0.5 at noon.</summary>
    private float GetDayFraction() => (m_startDayFraction + Time.time / m_dayLengthSec) % 1f;

    public static bool IsNight()
    {
        if (!instance) return false;
        float f = instance.GetDayFraction();
        return f < 0.25f || f > 0.75f;
    }

    public static bool IsDay() => !IsNight();

    public bool IsWet() => m_wet;

    public Vector3 GetWindForce() => Vector3.zero;
}
