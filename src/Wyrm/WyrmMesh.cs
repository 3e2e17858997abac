/*
 * Loads the wyrm's skinned mesh and bone list from an embedded binary resource. It builds a Unity
 * Mesh once and caches the result for every later call.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;

namespace RootsAndRemedies.Foods.Wyrm;

internal sealed class WyrmMesh
{
    internal Mesh Mesh;
    internal string[] BoneNames;
    internal int[] Parents;
    internal Vector3[] BoneLocal;

    private static WyrmMesh cached;

    internal static WyrmMesh Load()
    {
        // The cache counts only while its Mesh still exists, so a destroyed mesh causes a reload.
        if (cached != null && cached.Mesh)
        {
            return cached;
        }
        cached = Read("RNR.GardenGeometry.B0.skin");
        return cached;
    }

    /// <summary>
    /// Reads a skinned mesh and bone list in this layout from the named resource: the wyrm's, and
    /// the stone beasts' body (StoneKit.MeshData).
    /// </summary>
    internal static WyrmMesh Read(string resource)
    {
        using Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource);
        if (stream is null)
        {
            throw new FileNotFoundException(resource + " is not embedded");
        }
        using BinaryReader reader = new BinaryReader(stream);
        string magic = System.Text.Encoding.ASCII.GetString(reader.ReadBytes(4));
        // The first 4 bytes must match the expected header, and the counts follow as three 32-bit
        // integers.
        if (magic != "RNB1")
        {
            throw new InvalidDataException(resource + " header");
        }
        int vertexCount = reader.ReadInt32();
        int faceCount = reader.ReadInt32();
        int boneCount = reader.ReadInt32();
        WyrmMesh result = new WyrmMesh
        {
            BoneNames = new string[boneCount],
            Parents = new int[boneCount],
            BoneLocal = new Vector3[boneCount],
        };
        // Each bone is stored as a length-prefixed UTF-8 name, a parent index and a local
        // position.
        for (int i = 0; i < boneCount; i++)
        {
            int length = reader.ReadInt32();
            result.BoneNames[i] = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(length));
            result.Parents[i] = reader.ReadInt32();
            result.BoneLocal[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }
        Vector3[] vertices = new Vector3[vertexCount];
        Vector3[] normals = new Vector3[vertexCount];
        Vector2[] uv = new Vector2[vertexCount];
        for (int i = 0; i < vertexCount; i++)
        {
            vertices[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }
        for (int i = 0; i < vertexCount; i++)
        {
            normals[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }
        for (int i = 0; i < vertexCount; i++)
        {
            uv[i] = new Vector2(reader.ReadSingle(), reader.ReadSingle());
        }
        // Every vertex has four bone indices and four weights, packed in order. For example,
        // vertex 2 uses entries 8 to 11.
        int[] boneIndex = new int[vertexCount * 4];
        for (int i = 0; i < boneIndex.Length; i++)
        {
            boneIndex[i] = reader.ReadInt32();
        }
        float[] weights = new float[vertexCount * 4];
        for (int i = 0; i < weights.Length; i++)
        {
            weights[i] = reader.ReadSingle();
        }
        int[] triangles = new int[faceCount * 3];
        for (int i = 0; i < triangles.Length; i++)
        {
            triangles[i] = reader.ReadInt32();
        }
        BoneWeight[] boneWeights = new BoneWeight[vertexCount];
        for (int i = 0; i < vertexCount; i++)
        {
            boneWeights[i] = new BoneWeight
            {
                boneIndex0 = boneIndex[i * 4], boneIndex1 = boneIndex[i * 4 + 1], boneIndex2 = boneIndex[i * 4 + 2], boneIndex3 = boneIndex[i * 4 + 3],
                weight0 = weights[i * 4],
                weight1 = weights[i * 4 + 1],
                weight2 = weights[i * 4 + 2],
                weight3 = weights[i * 4 + 3],
            };
        }
        // Swaps the second and third index of each triangle, reversing its winding. For example,
        // (0, 1, 2) becomes (0, 2, 1).
        for (int i = 0; i < triangles.Length; i += 3)
        {
            int temp = triangles[i + 1];
            triangles[i + 1] = triangles[i + 2];
            triangles[i + 2] = temp;
        }
        // Uses 32-bit indices above 65000 vertices, since 16-bit indices cannot exceed 65535.
        Mesh mesh = new Mesh { name = "Brinewyrm", indexFormat = vertexCount > 65000 ? IndexFormat.UInt32 : IndexFormat.UInt16 };
        mesh.vertices = vertices;
        mesh.normals = normals;
        mesh.uv = uv;
        mesh.triangles = triangles;
        mesh.boneWeights = boneWeights;
        result.Mesh = mesh;
        return result;
    }
}
