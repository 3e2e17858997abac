// Stand-in for the game's world generator and the world's fixed parts that quests look for: the location
// instances the zone system placed, the sea level, runestones and vegvisirs, pathfinding, and the peers of the
// network (none: the host is a server alone).
using System.Collections.Generic;
using UnityEngine;

/// <summary>The terrain the world is generated from: the flat ground, and biomes in rings around the centre as in
/// the game (meadows in the middle, then black forest, then swamps, then plains), the ocean where the ground lies
/// under the water.</summary>
public class WorldGenerator
{
    public static WorldGenerator instance = new WorldGenerator();

    public float GetHeight(float wx, float wy) => ZoneSystem.instance ? ZoneSystem.instance.GetGroundHeight(new Vector3(wx, 0f, wy)) : 0f;

    public Heightmap.Biome GetBiome(Vector3 point) => GetBiome(point.x, point.z);

    public Heightmap.Biome GetBiome(float wx, float wy, float oceanLevel = 0.02f, bool waterAlwaysOcean = false)
    {
        if (ZoneSystem.instance && GetHeight(wx, wy) < ZoneSystem.instance.m_waterLevel) return Heightmap.Biome.Ocean;
        float distance = new Vector2(wx, wy).magnitude;
        return distance < 400f ? Heightmap.Biome.Meadows : distance < 1200f ? Heightmap.Biome.BlackForest
            : distance < 2500f ? Heightmap.Biome.Swamp : Heightmap.Biome.Plains;
    }
}

public partial class ZoneSystem
{
    /// <summary>The sea's surface, below the flat land (the coast is in Sea.cs).</summary>
    public float m_waterLevel = -30f;
}

public class RuneStone : MonoBehaviour { }

public class Vegvisir : MonoBehaviour { }

/// <summary>The navigation of creatures: the flat ground has a path between any two points on it.</summary>
public class Pathfinding : MonoBehaviour
{
    public enum AgentType
    {
        Humanoid = 1,
    }

    public static Pathfinding instance;

    private void Awake() => instance = this;

    public bool HavePath(Vector3 from, Vector3 to, AgentType agentType) => from.y >= 0f && to.y >= 0f;
}

public class ZNetPeer
{
    public long m_uid;
    public ZDOID m_characterID;
}

public partial class ZNet
{
    private readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();

    public List<ZNetPeer> GetPeers() => m_peers;

    public ZNetPeer GetPeer(long uid) => m_peers.Find(p => p.m_uid == uid);

    /// <summary>The server has no server peer.</summary>
    public ZNetPeer GetServerPeer() => IsServer() ? null : m_peers.Count > 0 ? m_peers[0] : null;
}
