/*
 * What the stone beasts are built with. Each time a scene's ZNetScene wakes, Start makes a fresh
 * inactive storage object and has StoneGreyling and StoneStag build their copies into it; the
 * body meshes made for the last scene are freed first. The kit copies a
 * creature's material with the stone textures swapped in, binds the stone body (an RNB1 body, read
 * the way the wyrm's is) to a creature's bones, builds the stone ragdoll and the death effects
 * that leave it, and registers the copies in the scene and their weapons in the ObjectDB.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using RootsAndRemedies.Foods.Wyrm;
using Object = UnityEngine.Object;

namespace RootsAndRemedies.Foods.StoneBeasts;

internal static class StoneKit
{
    private static readonly AccessTools.FieldRef<ZNetScene, Dictionary<int, GameObject>> Named =
        AccessTools.FieldRefAccess<ZNetScene, Dictionary<int, GameObject>>("m_namedPrefabs");

    /// <summary>
    /// The plug-in's log, handed over in its Awake.
    /// </summary>
    internal static ManualLogSource Log;

    /// <summary>
    /// Inactive holder of the copies built for the current scene, so that they never wake.
    /// </summary>
    internal static GameObject storage;

    /// <summary>
    /// The bodies' meshes made for the copies; freed when the next scene builds its own.
    /// </summary>
    internal static readonly List<Object> owned = new();

    /// <summary>
    /// The beasts' weapons, for the ObjectDB; it wakes after the ZNetScene, and takes them then.
    /// </summary>
    internal static readonly List<GameObject> itemPrefabs = new();

    /// <summary>
    /// A skinned body with its bones in the RNB1 layout, read the way the wyrm's is.
    /// </summary>
    internal static class MeshData
    {
        internal static WyrmMesh Read(string resource) => WyrmMesh.Read(resource);
    }

    internal static void Start(ZNetScene scene)
    {
        foreach (Object asset in owned) Object.Destroy(asset);
        owned.Clear();
        itemPrefabs.Clear();
        // The storage belongs to the scene and goes with it.
        storage = new GameObject("RNR_StoneBeasts");
        storage.SetActive(false);
        // One beast that cannot be built leaves the other.
        try { StoneGreyling.Register(scene); }
        catch (Exception e) { Log.LogError("Stone Greyling: " + e.Message); }
        try { StoneStag.Register(scene); }
        catch (Exception e) { Log.LogError("Stone Stag: " + e.Message); }
    }

    internal static GameObject Need(ZNetScene scene, string name) =>
        scene.GetPrefab(name) ?? throw new InvalidOperationException(name + " prefab missing.");

    /// <summary>
    /// The faction of the Fenring cultists.
    /// </summary>
    internal static Character.Faction CultistFaction(ZNetScene scene) => Need(scene, "Fenring_Cultist").GetComponent<Character>().m_faction;

    /// <summary>
    /// What the damages do to a character: their total.
    /// </summary>
    internal static float CharacterDamage(HitData.DamageTypes damages) => damages.GetTotalDamage();

    /// <summary>
    /// A copy of the Stone Golem's skinned material (the Jotun warrior's if the golem has none) with the
    /// embedded albedo and normal map swapped in; without a normal map, the copy has none. Its other maps
    /// and tints go, so the embedded textures alone give its colour.
    /// </summary>
    internal static Material CreateMaterial(GameObject golem, GameObject warrior, string albedo, string normal, bool mipChain)
    {
        SkinnedMeshRenderer source = new[] { golem, warrior }.Where(p => p)
            .Select(p => p.GetComponentInChildren<SkinnedMeshRenderer>(true)).FirstOrDefault(r => r && r.sharedMaterial)
            ?? throw new InvalidOperationException("No creature material to copy.");
        var material = new Material(source.sharedMaterial) { name = "RNR " + Path.GetFileNameWithoutExtension(albedo) };
        material.SetTexture("_MainTex", Texture(albedo, mipChain));
        material.SetTextureScale("_MainTex", Vector2.one);
        material.SetTextureOffset("_MainTex", Vector2.zero);
        WyrmCreatures.OnlyTexture(material);
        if (normal != null)
        {
            material.SetTexture("_BumpMap", Texture(normal, mipChain));
            material.EnableKeyword("_NORMALMAP");
        }
        return material;
    }

    private static Texture2D Texture(string resource, bool mipChain)
    {
        using Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource)
            ?? throw new FileNotFoundException(resource + " is not embedded");
        var bytes = new byte[stream.Length];
        stream.ReadExactly(bytes);
        // LoadImage resizes the 2×2 texture to the embedded image.
        var texture = new Texture2D(2, 2, TextureFormat.RGBA32, mipChain) { name = resource, wrapMode = TextureWrapMode.Clamp, anisoLevel = 4 };
        texture.LoadImage(bytes);
        return texture;
    }

    /// <summary>
    /// The death effects without the creature's own ragdoll, and with the given one (if any) instead.
    /// </summary>
    internal static EffectList BuildDeathEffects(EffectList effects, GameObject ragdoll)
    {
        var kept = effects.m_effectPrefabs.Where(e => !e.m_prefab || !e.m_prefab.GetComponent<Ragdoll>()).ToList();
        if (ragdoll) kept.Add(new EffectList.EffectData { m_prefab = ragdoll, m_enabled = true, m_variant = -1 });
        return new EffectList { m_effectPrefabs = kept.ToArray() };
    }

    /// <summary>
    /// Binds the body to the bones of that name under <paramref name="visual"/> (the whole creature when
    /// null), in the creature's first skinned renderer and the skin; its other skinned renderers are hidden.
    /// </summary>
    internal static void ApplySkin(GameObject creature, WyrmMesh body, Material skin, List<Object> pool, Transform visual)
    {
        Dictionary<string, Transform> map = Bones(visual ? visual : creature.transform);
        Transform[] bones = body.BoneNames
            .Select(n => map.TryGetValue(n, out Transform bone) ? bone : throw new InvalidOperationException(creature.name + " has no bone " + n))
            .ToArray();
        SkinnedMeshRenderer[] renderers = creature.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        if (renderers.Length == 0) throw new InvalidOperationException(creature.name + " has no skinned body.");
        foreach (SkinnedMeshRenderer other in renderers.Skip(1)) other.enabled = false;
        SkinnedMeshRenderer renderer = renderers[0];
        // Bound to each bone as it stands now, on a copy, so the loaded body stays as read.
        Mesh mesh = Object.Instantiate(body.Mesh);
        mesh.bindposes = bones.Select(b => b.worldToLocalMatrix * renderer.transform.localToWorldMatrix).ToArray();
        pool.Add(mesh);
        renderer.sharedMesh = mesh;
        renderer.bones = bones;
        renderer.rootBone = bones[0];
        renderer.sharedMaterial = skin;
        renderer.updateWhenOffscreen = true;
    }

    /// <summary>
    /// Transforms by name; of several with one name, the first found.
    /// </summary>
    internal static Dictionary<string, Transform> Bones(Transform root)
    {
        var map = new Dictionary<string, Transform>();
        foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
        {
            if (!map.ContainsKey(t.name)) map[t.name] = t;
        }
        return map;
    }

    /// <summary>
    /// A copy of the source's ragdoll (the death effect that has one) with the creature's rig: its visual
    /// scaled by the rig scale, its bones stretched by their lengths, the stone body and skin on it, and the
    /// creature's size; registered in the scene.
    /// </summary>
    internal static GameObject BuildRagdoll(ZNetScene scene, GameObject source, GameObject creature, string name, WyrmMesh body,
        Material skin, string visualName, float rigScale, IEnumerable<KeyValuePair<string, float>> lengths)
    {
        GameObject original = source.GetComponent<Character>().m_deathEffects.m_effectPrefabs.Select(e => e.m_prefab)
            .FirstOrDefault(p => p && p.GetComponent<Ragdoll>()) ?? throw new InvalidOperationException(source.name + " has no ragdoll.");
        GameObject ragdoll = Object.Instantiate(original, storage.transform, false);
        ragdoll.name = name;
        ragdoll.transform.localScale = creature.transform.localScale;
        Transform visual = Bones(ragdoll.transform).TryGetValue(visualName, out Transform found) ? found
            : throw new InvalidOperationException(original.name + " has no " + visualName);
        visual.localScale *= rigScale;
        Dictionary<string, Transform> map = Bones(visual);
        foreach (KeyValuePair<string, float> length in lengths)
        {
            if (!map.TryGetValue(length.Key, out Transform bone)) throw new InvalidOperationException(original.name + " has no bone " + length.Key);
            bone.localPosition *= length.Value;
        }
        ApplySkin(ragdoll, body, skin, owned, visual);
        RegisterScene(scene, ragdoll);
        return ragdoll;
    }

    internal static void RegisterScene(ZNetScene scene, GameObject prefab)
    {
        scene.m_prefabs.Add(prefab);
        Named(scene)[prefab.name.GetStableHashCode()] = prefab;
    }

    /// <summary>
    /// Puts the weapons into the ObjectDB; before it wakes there is none, and its Awake calls this again.
    /// </summary>
    internal static void RegisterItems(ObjectDB db)
    {
        if (!db) return;
        foreach (GameObject item in itemPrefabs)
        {
            if (!db.m_items.Contains(item)) db.m_items.Add(item);
        }
        db.UpdateRegisters();
    }
}

/// <summary>
/// Each scene as it loads gets the stone beasts.
/// </summary>
[HarmonyPatch(typeof(ZNetScene), "Awake")]
internal static class StoneSceneStart
{
    private static void Postfix(ZNetScene __instance) => StoneKit.Start(__instance);
}

[HarmonyPatch(typeof(ObjectDB), "Awake")]
internal static class StoneItemsStart
{
    private static void Postfix(ObjectDB __instance) => StoneKit.RegisterItems(__instance);
}
