// Stand-in for the Unity engine's rendering objects (renderers, meshes, materials, shaders, cameras, lights): storage only.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine;

public class Renderer : Component
{
    Material[] m_materials = Array.Empty<Material>();

    public bool enabled { get; set; } = true;
    public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
    public bool receiveShadows { get; set; } = true;
    public int sortingOrder { get; set; }

    /// <summary>
    /// Returns and sets the shared material itself, unlike Unity, where reading material first
    /// makes a copy for this renderer alone.
    /// </summary>
    public Material material { get => sharedMaterial; set => sharedMaterial = value; }

    public Material sharedMaterial
    {
        get => m_materials.Length > 0 ? m_materials[0] : null;
        set
        {
            if (m_materials.Length == 0) m_materials = new Material[1];
            m_materials[0] = value;
        }
    }

    public Material[] sharedMaterials
    {
        get => (Material[])m_materials.Clone();
        set => m_materials = value is null ? Array.Empty<Material>() : (Material[])value.Clone();
    }

    /// <summary>World box of the mesh on this object (rotation ignored); a point at the object without one.</summary>
    public Bounds bounds
    {
        get
        {
            var mesh = GetComponent<MeshFilter>()?.sharedMesh ?? (this as SkinnedMeshRenderer)?.sharedMesh;
            var t = transform;
            if (mesh is null) return new Bounds(t.position, Vector3.zero);
            var b = mesh.bounds;
            return new Bounds(t.TransformPoint(b.center), Vector3.Scale(t.lossyScale, b.size));
        }
    }
}

public class MeshRenderer : Renderer { }

public class SkinnedMeshRenderer : Renderer
{
    public Mesh sharedMesh { get; set; }
    public Transform[] bones { get; set; } = Array.Empty<Transform>();
    public Transform rootBone { get; set; }
    public bool updateWhenOffscreen { get; set; }

    /// <summary>The mesh as posed now; bones are not applied here, so the shared mesh as it is.</summary>
    public void BakeMesh(Mesh mesh)
    {
        if (sharedMesh is null) return;
        mesh.vertices = sharedMesh.vertices;
        mesh.normals = sharedMesh.normals;
        mesh.uv = sharedMesh.uv;
        mesh.triangles = sharedMesh.triangles;
        mesh.RecalculateBounds();
    }
}

public class MeshFilter : Component
{
    public Mesh sharedMesh { get; set; }
}

public class Mesh : Object
{
    Vector3[] m_vertices = Array.Empty<Vector3>();

    public Mesh() { }

    public IndexFormat indexFormat { get; set; }
    public Vector3[] vertices { get => (Vector3[])m_vertices.Clone(); set => m_vertices = (Vector3[])(value ?? Array.Empty<Vector3>()).Clone(); }
    public Vector3[] normals { get; set; }
    public Vector2[] uv { get; set; }
    public Color[] colors { get; set; }
    public int[] triangles { get; set; } = Array.Empty<int>();
    public Bounds bounds { get; set; }
    public int vertexCount => m_vertices.Length;
    public BoneWeight[] boneWeights { get; set; }
    public Matrix4x4[] bindposes { get; set; }

    public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
    /// <summary>
    /// Only channel 0 is kept; Unity stores the other UV channels too.
    /// </summary>
    public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); }
    /// <summary>
    /// The submesh argument is ignored and the whole triangle list is replaced, while Unity sets
    /// just that submesh.
    /// </summary>
    public void SetTriangles(List<int> triangles, int submesh) => this.triangles = triangles.ToArray();
    /// <summary>
    /// Leaves normals as they are, whereas Unity computes them from the triangles.
    /// </summary>
    public void RecalculateNormals() { }

    public void RecalculateBounds()
    {
        if (m_vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
        var b = new Bounds(m_vertices[0], Vector3.zero);
        foreach (var v in m_vertices) b.Encapsulate(v);
        bounds = b;
    }

    public void MarkDynamic() { }
}

public class Shader : Object
{
    static readonly Dictionary<string, string[]> s_builtin = new()
    {
        ["Standard"] = new[] { "_Color", "_MainTex", "_Cutoff", "_Glossiness", "_Metallic", "_MetallicGlossMap", "_BumpScale",
                               "_BumpMap", "_OcclusionMap", "_EmissionColor", "_EmissionMap" },
        ["Legacy Shaders/Diffuse"] = new[] { "_Color", "_MainTex" },
        ["Sprites/Default"] = new[] { "_MainTex", "_Color" },
        ["Unlit/Texture"] = new[] { "_MainTex" },
        ["Unlit/Color"] = new[] { "_Color" },
    };
    static readonly Dictionary<string, Shader> s_loaded = new();

    internal readonly HashSet<string> m_properties = new();

    /// <summary>A shader by name (built-in ones know their properties; others start with none).</summary>
    public static Shader Find(string n)
    {
        if (string.IsNullOrEmpty(n)) return null;
        if (s_loaded.TryGetValue(n, out var s)) return s;
        // Any non-empty name gives a shader here, unlike Unity, which returns null for a name it
        // cannot find.
        s = new Shader { name = n };
        if (s_builtin.TryGetValue(n, out var props)) s.m_properties.UnionWith(props);
        return s_loaded[n] = s;
    }
}

public class Material : Object
{
    Dictionary<string, object> m_values = new();

    public Material(Shader shader) { this.shader = shader; }

    public Material(Material source)
    {
        shader = source.shader;
        m_name = source.name;
        m_values = new Dictionary<string, object>(source.m_values);
    }

    internal override void AfterClone() => m_values = new Dictionary<string, object>(m_values);

    public Shader shader { get; set; }

    public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
    public Texture mainTexture { get => m_values.TryGetValue("_MainTex", out var v) ? v as Texture : null; set => SetTexture("_MainTex", value); }
    public int renderQueue { get; set; } = 2000;

    public Color GetColor(string n) => m_values.TryGetValue(n, out var v) && v is Color c ? c : Color.white;

    public bool HasProperty(string n) => m_values.ContainsKey(n) || (shader is not null && shader.m_properties.Contains(n));

    public void SetColor(string n, Color value) => m_values[n] = value;
    public void SetFloat(string n, float value) => m_values[n] = value;
    public void SetTexture(string n, Texture value) => m_values[n] = value;
    public void SetTextureOffset(string n, Vector2 value) => m_values[n + "_ST_offset"] = value;
    public void SetTextureScale(string n, Vector2 value) => m_values[n + "_ST_scale"] = value;
    public void DisableKeyword(string keyword) { }
    public void EnableKeyword(string keyword) { }
}

public enum CameraClearFlags { SolidColor = 2 }

public class Camera : Behaviour
{
    public Color backgroundColor { get; set; }
    public CameraClearFlags clearFlags { get; set; }
    public int cullingMask { get; set; } = -1;
    public float farClipPlane { get; set; } = 1000f;
    public float nearClipPlane { get; set; } = 0.3f;
    public bool orthographic { get; set; }
    public float orthographicSize { get; set; } = 5f;
    public RenderTexture targetTexture { get; set; }

    /// <summary>
    /// Draws nothing, so targetTexture stays as it was after a render.
    /// </summary>
    public void Render() { }
}

public enum LightType { Point = 2, Directional = 1 }

public enum LightShadows { None = 0 }

public class Light : Behaviour
{
    public Color color { get; set; } = Color.white;
    public int cullingMask { get; set; } = -1;
    public float intensity { get; set; } = 1f;
    public LightType type { get; set; }
    public float range { get; set; } = 10f;
    public LightShadows shadows { get; set; }
}

public enum AnimatorCullingMode { AlwaysAnimate = 0 }

public class Animator : Behaviour
{
    public AnimatorCullingMode cullingMode { get; set; }
}

public struct BoneWeight
{
    public int boneIndex0 { get; set; }
    public int boneIndex1 { get; set; }
    public int boneIndex2 { get; set; }
    public int boneIndex3 { get; set; }
    public float weight0 { get; set; }
    public float weight1 { get; set; }
    public float weight2 { get; set; }
    public float weight3 { get; set; }
}

public struct LOD
{
    public Renderer[] renderers;
}

public class LODGroup : Component
{
    internal LOD[] m_lods = Array.Empty<LOD>();
    public LOD[] GetLODs() => (LOD[])m_lods.Clone();
}

public static class SystemInfo
{
    public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Null;
}

public static class Screen
{
    /// <summary>
    /// Fixed sizes, unlike Unity, which reports the current window's size.
    /// </summary>
    public static int width => 1920;
    public static int height => 1080;
}

public enum CursorLockMode { None = 0, Locked = 1 }

public static class Cursor
{
    public static bool visible { get; set; } = true;
    public static CursorLockMode lockState { get; set; }
}

public static class Graphics
{
    /// <summary>
    /// Leaves dest unchanged, unlike Unity, which copies source into it.
    /// </summary>
    public static void Blit(Texture source, RenderTexture dest) { }
    public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset) { }
}
