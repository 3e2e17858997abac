using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace RootsAndRemedies.Foods;

// Plant items and the figures for their garden rows.

internal sealed class PlantItem(string id, string name, int model, bool seed)
{
  internal readonly string Id = id;
  internal readonly string Name = name;
  internal readonly int Model = model;
  internal readonly bool Seed = seed;
  /// <summary>
  /// Example: "SunflowerSeeds" gives "RNR_SunflowerSeeds".
  /// </summary>
  internal string Prefab => $"RNR_{Id}";
}

internal static class PlantCatalog
{
  // Time before a picked flower bush grows back.
  internal const float FlowerRespawnMinutes = 300f;
  internal static string Description(string id) => id switch
  {
    "SunflowerHead" => Tr.T("A heavy golden head, full of oily seeds. Press it for sunflower oil."),
    "Mugwort" => Tr.T("Grey-green sprigs of mugwort. Bitter smelling, and loved by dreamers and brewers."),
    "FoxgloveFlowers" => Tr.T("Tall, speckled bells of foxglove. Beautiful, powerful and not to be eaten raw."),
    "LavenderFlowers" => Tr.T("Soft purple lavender, dried until it rustles. Calms the mind and sweetens a brew."),
    _ => Tr.T("A useful plant."),
  };
  internal static readonly PlantItem[] Items =
  [
    new("SunflowerSeeds", Tr.N("Sunflower Seeds"), 7, true),
    new("SunflowerHead", Tr.N("Sunflower Head"), 3, false),
    new("MugwortSeeds", Tr.N("Mugwort Seeds"), 15, true),
    new("Mugwort", Tr.N("Mugwort Sprigs"), 11, false),
    new("FoxgloveFlowers", Tr.N("Foxglove Flowers"), 19, false),
    new("LavenderFlowers", Tr.N("Lavender Flowers"), 27, false),
  ];
  // Rows 0-3 are the crops; rows 4-5 share the Foxglove Bush name, 6-7 the Lavender Bush name.
  internal static readonly string[] PlantNames =
  [
    Tr.N("Sunflower — flower crop"),
    Tr.N("Sunflower — seed crop"), Tr.N("Mugwort — herb crop"),
    Tr.N("Mugwort — seed crop"), Tr.N("Foxglove Bush"),
    Tr.N("Foxglove Bush"), Tr.N("Lavender Bush"), Tr.N("Lavender Bush")
  ];
  /// <summary>
  /// Indexed by row, with eight entries matching PlantNames.
  /// </summary>
  internal static readonly float[] Heights =
    [2.3f, 2.3f, 0.85f, 0.85f, 2f, 2f, 1.2f, 1.2f];
  /// <summary>
  /// Only one row per bush kind is listed (4 and 6); rows 5 and 7 are left out.
  /// </summary>
  internal static readonly int[] Rows = [0, 1, 2, 3, 4, 6];
  internal static bool Bush(int row) => row >= 4;
  // Bush rows map to the foxglove (4) or lavender (5) input.
  internal static int Input(int row) =>
    row >= 4 ? row >= 6 ? 5 : 4 : row;
  /// <summary>
  /// Crop rows swap with their pair (0 and 1, 2 and 3); bushes give back what they take.
  /// </summary>
  internal static int Output(int row) =>
    row >= 4 ? Input(row) : row ^ 1;
  internal static int Cost(int row) => Bush(row) ? 3 : 1;
  // Clearance radius around a standing plant.
  internal static float Radius(int row) => row < 2 ? 0.28f : Bush(row) ? 0.75f : 0.35f;
  // Radius of the collider; bushes use a smaller one than their clearance.
  internal static float ColliderRadius(int row) =>
    Bush(row) ? 0.42f : Radius(row);
  // Crops grow faster than bushes.
  internal static float GrowSeconds(int row) => Bush(row) ? 4500f : 2400f;
  /// <summary>
  /// Odd rows yield 3 and even rows 1.
  /// </summary>
  internal static int Yield(int row) => row % 2 != 0 ? 3 : 1;
  // The mugwort rows have their own prefabs; every other row uses the generic name.
  internal static string CropPrefab(int row) => row switch
  {
    3 => "RNR_MugwortSeedPlant",
    2 => "RNR_MugwortPlant",
    _ => $"RNR_Crop{row}",
  };
}
