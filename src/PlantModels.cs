/*
 * Loads the plant meshes, atlas and icons embedded in the assembly and assembles plant visuals
 * from them. Meshes are decoded once per index and cached, and the foliage and tinted materials
 * are built lazily on first use and then shared by every visual. Visual needs a material before it
 * loads meshes: it uses a copy of a vanilla vegetation material with its texture swapped for the
 * plant atlas, or a plain shader material when no such material is found. Icon and HideOriginal
 * stand apart, fitting an embedded picture to a sprite and silencing an existing object's
 * renderers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using Jotunn.Managers;
using UnityEngine;

namespace RootsAndRemedies.Foods;

internal static class PlantModels
{
  /// <summary>
  /// Keyed by model index, with flower meshes stored at index + 100. Nothing is ever removed, and
  /// every visual shares these mesh instances.
  /// </summary>
  private static readonly Dictionary<int, Mesh> Meshes = new();
  private static Material material;
  private static Material unhealthyMaterial;
  /// <summary>
  /// Static, so the fallback message appears only once for the process.
  /// </summary>
  private static bool loggedFallback;

  internal static byte[] Resource(string name)
  {
    // Resource names carry the "RNR.Plants." prefix; a missing resource throws instead of
    // returning null.
    using var stream = Assembly.GetExecutingAssembly()
      .GetManifestResourceStream("RNR.Plants." + name)
      ?? throw new Exception($"Missing plant resource {name}");
    using var memory = new MemoryStream();
    stream.CopyTo(memory);
    return memory.ToArray();
  }

  private static Mesh Model(int index)
  {
    if (Meshes.TryGetValue(index, out var cached)) return cached;
    // Indices from 100 up select the flower file: 103 reads "F03.mesh.gz" and 3 reads
    // "P03.mesh.gz".
    using var file = new GZipStream(
      new MemoryStream(Resource(
        (index >= 100 ? "F" : "P") + (index % 100).ToString("00") + ".mesh.gz")),
      CompressionMode.Decompress);
    using var reader = new BinaryReader(file);
    // The layout is two int32 counts, then positions, normals and UVs as floats, then int32
    // indices, and the reads must keep this order.
    var vertexCount = reader.ReadInt32();
    var indexCount = reader.ReadInt32();
    var position = new Vector3[vertexCount];
    var normal = new Vector3[vertexCount];
    var uv = new Vector2[vertexCount];
    var indices = new int[indexCount];
    for (var i = 0; i < vertexCount; i++)
      position[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
    for (var i = 0; i < vertexCount; i++)
      normal[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
    // The V coordinate is flipped on load (1 - v).
    for (var i = 0; i < vertexCount; i++)
      uv[i] = new Vector2(reader.ReadSingle(), 1f - reader.ReadSingle());
    for (var i = 0; i < indexCount; i++) indices[i] = reader.ReadInt32();

    // White vertex colour on every vertex.
    var colour = new Color[vertexCount];
    for (var i = 0; i < vertexCount; i++) colour[i] = Color.white;

    var mesh = new Mesh
    {
      name = $"RNR plant model {index}",
      indexFormat = UnityEngine.Rendering.IndexFormat.UInt32,
      vertices = position, normals = normal, colors = colour, uv = uv, triangles = indices
    };
    // Visual scales the model from these bounds.
    mesh.RecalculateBounds();
    Meshes[index] = mesh;
    return mesh;
  }

  /// <summary>
  /// Builds the plant's visual as a child of the parent, scaled to the given height, with
  /// the flower mesh added where one is embedded.
  /// </summary>
  internal static GameObject Visual(GameObject parent, int index, float height,
    bool unhealthy = false, float depth = 1f)
  {
    // When creation yields null, it is retried on every call and each visual stays empty.
    if (!material) material = CreateMaterial(parent);
    var visual = new GameObject($"RNR Visual {index}");
    visual.layer = parent.layer;
    visual.transform.SetParent(parent.transform, false);
    // Without a material the holder is returned with no renderers.
    if (!material) return visual;

    var mesh = Model(index);
    // The foliage comes from P, the flowers from F when that resource exists.
    Mesh flowerMesh = null;
    // The existence check comes first because Model throws on a missing resource.
    var floret = "F" + index.ToString("00") + ".mesh.gz";
    if (Assembly.GetExecutingAssembly()
      .GetManifestResourceInfo("RNR.Plants." + floret) != null)
      flowerMesh = Model(100 + index);
    var size = mesh.bounds.size;
    // Scales so the largest side of the bounds equals height: bounds 0.5×2×0.4 with height 2.3
    // give a factor of 1.15. A height of zero or less keeps scale 1, and the 0.001 floor avoids
    // dividing by zero.
    var scale = height > 0f
      ? height / Math.Max(0.001f, Math.Max(size.x, Math.Max(size.y, size.z)))
      : 1f;
    visual.transform.localScale = new Vector3(scale, scale, scale);

    var selected = material;
    if (unhealthy)
    {
      // One copy, shared by every unhealthy visual, is tinted, so the shared material stays
      // untinted.
      if (!unhealthyMaterial)
      {
        // The copy is tinted only when the shader has a _Color property.
        unhealthyMaterial = new Material(material);
        if (unhealthyMaterial.HasProperty("_Color"))
          unhealthyMaterial.SetColor("_Color", new Color(0.5f, 0.35f, 0.2f));
      }
      selected = unhealthyMaterial;
    }
    Attach(visual, mesh, selected, "Foliage");
    if (flowerMesh) Attach(visual, flowerMesh, selected, "Flowers");
    // Models at index % 4 == 3 hold still; all others get the wind sway.
    if (index % 4 != 3) visual.AddComponent<RnrPlantWind>();
    return visual;
  }

  /// <summary>
  /// The children take the root's layer so that layer masks treat the whole visual alike, and
  /// shared mesh and material avoid per-renderer copies.
  /// </summary>
  private static void Attach(GameObject root, Mesh mesh, Material selected, string name)
  {
    var child = new GameObject(name) { layer = root.layer };
    child.transform.SetParent(root.transform, false);
    child.AddComponent<MeshFilter>().sharedMesh = mesh;
    child.AddComponent<MeshRenderer>().sharedMaterial = selected;
  }

  /// <summary>The game's own crop material, texture swapped to the plant atlas.</summary>
  private static Material CreateMaterial(GameObject parent)
  {
    Material vegetation = null;
    string textureProperty = null;
    var probed = new StringBuilder();
    // Prefabs are probed in order until a usable material is found, and every miss and shader name
    // is recorded for the fallback log.
    foreach (var name in new[] { "Pickable_Carrot", "sapling_carrot", "BlueberryBush", "wood_floor" })
    {
      if (vegetation) break;
      var prefab = PrefabManager.Instance.GetPrefab(name);
      if (!prefab) { probed.Append(name).Append(": no prefab; "); continue; }
      probed.Append(name).Append(": ");
      foreach (var renderer in prefab.GetComponentsInChildren<Renderer>(true))
      {
        foreach (var candidate in renderer.sharedMaterials)
        {
          if (!candidate || !candidate.shader)
          {
            probed.Append(candidate ? "material without shader " : "empty slot ");
            continue;
          }
          probed.Append(candidate.shader.name).Append(' ');
          // Only the vegetation shader is taken; wood_floor is the last resort and any
          // of its materials will do.
          if (name != "wood_floor" && candidate.shader.name != "Custom/Vegetation") continue;
          // The first texture property found is the one to replace.
          foreach (var candidateTexture in new[] { "_MainTex", "_BaseMap", "_BaseColorMap" })
            if (candidate.HasProperty(candidateTexture))
            {
              // This break leaves only the texture loop; the checks below and at the top of the
              // prefab loop end the outer loops.
              vegetation = candidate; textureProperty = candidateTexture; break;
            }
          if (vegetation) break;
        }
        if (vegetation) break;
      }
    }
    if (!vegetation)
    {
      // Logged once; the plants go ahead with the plain material below.
      if (!loggedFallback)
      {
        loggedFallback = true;
        Plugin.Instance.LogInfo($"No vanilla crop material found ({probed.ToString().Trim()}): plain material used for the plants.");
      }
      // The first shader found wins. If none exists, null is returned and Visual builds empty
      // holders.
      var plain = Shader.Find("Standard")
        ?? Shader.Find("Legacy Shaders/Diffuse")
        ?? Shader.Find("Sprites/Default")
        ?? Shader.Find("Unlit/Texture")
        ?? Shader.Find("Hidden/InternalErrorShader");
      if (!plain) return null;
      var plainAtlas = new Texture2D(2, 2, TextureFormat.RGBA32, false);
      // LoadImage replaces the 2×2 placeholder with the PNG's own size; a failed decode throws.
      if (!ImageConversion.LoadImage(plainAtlas, Resource("atlas.png")))
        throw new Exception("Plant atlas failed");
      plainAtlas.filterMode = FilterMode.Point;
      plainAtlas.wrapMode = TextureWrapMode.Clamp;
      var fallback = new Material(plain) { name = "RNR plants (plain)" };
      if (fallback.HasProperty("_MainTex"))
        fallback.SetTexture("_MainTex", plainAtlas);
      return fallback;
    }

    var atlas = new Texture2D(2, 2, TextureFormat.RGBA32, false);
    if (!ImageConversion.LoadImage(atlas, Resource("atlas.png")))
      throw new Exception("Plant atlas failed");
    // Point sampling, and clamped so a UV can't wrap onto a neighbouring model's pixels.
    atlas.filterMode = FilterMode.Point;
    atlas.wrapMode = TextureWrapMode.Clamp;

    // Working on a copy leaves the vanilla crop material unchanged.
    var selected = new Material(vegetation) { name = "RNR plants" };
    selected.SetTexture(textureProperty, atlas);
    // The reset scale and offset make UVs address the whole atlas, whatever tiling the source had.
    selected.SetTextureScale(textureProperty, Vector2.one);
    selected.SetTextureOffset(textureProperty, Vector2.zero);
    // White tint, so the atlas shows as painted.
    foreach (var tint in new[] { "_Color", "_BaseColor" })
      if (selected.HasProperty(tint)) selected.SetColor(tint, Color.white);
    // Inherited maps and surface settings must not bleed onto the plants.
    foreach (var prop in new[] { "_BumpMap", "_MetallicGlossMap", "_OcclusionMap",
               "_EmissionMap", "_SkinBumpMap", "_MossTex" })
      if (selected.HasProperty(prop)) selected.SetTexture(prop, null);
    if (selected.HasProperty("_EmissionColor")) selected.SetColor("_EmissionColor", Color.black);
    foreach (var kw in new[] { "_NORMALMAP", "_METALLICGLOSSMAP", "_EMISSION" })
      selected.DisableKeyword(kw);
    foreach (var prop in new[] { "_Metallic", "_Glossiness", "_Smoothness", "_BumpScale" })
      if (selected.HasProperty(prop)) selected.SetFloat(prop, 0f);
    // A _Cull value of 0 is Unity's CullMode.Off, so both faces of the leaves render.
    foreach (var prop in new[] { "_SwayDistance", "_RippleDistance", "_Cull" })
      if (selected.HasProperty(prop)) selected.SetFloat(prop, 0f);
    // Atlas pixels with alpha below 0.5 are cut out.
    if (selected.HasProperty("_Cutoff")) selected.SetFloat("_Cutoff", 0.5f);
    if (selected.HasProperty("_TwoSidedNormals")) selected.SetFloat("_TwoSidedNormals", 1f);
    return selected;
  }

  /// <summary>The embedded plant icon, fitted to the original sprite.</summary>
  internal static Sprite Icon(int index, Sprite original)
  {
    // The icon is fitted into a centred box 94% of the original sprite's size.
    var source = new Texture2D(2, 2, TextureFormat.RGBA32, false);
    ImageConversion.LoadImage(source, Resource($"P{index:00}.png"));
    var icon = IconSizing.Fit(source, original, 0.94f);
    // When Fit wraps the source itself (no original or no GPU), the source must survive; otherwise
    // it is freed.
    if (icon.texture != source) UnityEngine.Object.Destroy(source);
    return icon;
  }

  internal static void HideOriginal(GameObject obj)
  {
    // Removes LOD groups and disables every renderer, including those on inactive children, so the
    // object's own meshes draw nothing.
    foreach (var group in obj.GetComponentsInChildren<LODGroup>(true))
      UnityEngine.Object.DestroyImmediate(group);
    foreach (var renderer in obj.GetComponentsInChildren<Renderer>(true))
      renderer.enabled = false;
  }
}
