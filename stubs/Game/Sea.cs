// Stand-in for the game's sea: north of the coast the ground slopes down under the water level to the sea bed,
// and that open water is the ocean biome; the boats on it.
using UnityEngine;

public partial class ZoneSystem
{
    /// <summary>Where the flat land ends and the ground starts sloping down to the sea bed.</summary>
    public const float CoastZ = 1100f;
    public const float SeaBed = -60f;

    private static float LandHeight(Vector3 p) => p.z <= CoastZ ? 0f : Mathf.Max(CoastZ - p.z, SeaBed);
}

public partial class Heightmap
{
    private static bool UnderWater(Vector3 point) =>
        ZoneSystem.instance && ZoneSystem.instance.GetGroundHeight(point) < ZoneSystem.instance.m_waterLevel;
}

/// <summary>A boat floating on the water; who stands on its deck is on board.</summary>
public class Ship : MonoBehaviour
{
    public float m_deckRadius = 2f;
}
