/*
 * Builds client-side quest scenery, quest titles and item icons out of plain GameObjects. Build
 * switches on a look id, makes a root at a world position and fills it through helpers. FromPrefab
 * copies meshes from the game's prefabs, and callers place a primitive fallback when it fails.
 * Part, Blood, Sack, Cloth, Banner, Glow and Beacon add primitives, procedural meshes, lights and
 * textures. Procedural textures, meshes and materials are built on first use and cached in static
 * fields, so later calls share them. RenderIcon, TintIcon and WarmIcon make icons on the GPU, and
 * without one they return null or the source sprite unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RootsAndRemedies.Foods.Quests;

/// <summary>
/// Scenery, item and icon objects for the discovery quests.
/// QuestScenery rebuilds everything here from a networked look id whenever a player loads
/// the area, so meshes are ordinary GameObjects; no component is a Valheim object the
/// server must track.
/// </summary>
internal static class QuestVisuals
{
    // ---- quest log titles -------------------------------------------------
    private static readonly Dictionary<string, string> Titles = new()
    {
        { "deer", "Fallen stag" },          { "satchel", "Buried satchel" },
        { "sign", "Clan sign" },            { "hide", "Torn hide" },
        { "toy", "Something chewed" },      { "home", "Remains of a home" },
        { "figurine", "Old clan grounds" }, { "bait spot", "Rudy's hunting stake" },
        { "tombstone", "Encek's death totem" },
        { "banner", "Encek's war banner" }, { "tablet", "Stone tablet" },
        { "note", "Old letter" },
        { "stash", "Hidden stash" },
        { "refuse", "Pile of refuse" },
        { "diarystone", "Old stone" }
    };
    /// <summary>
    /// Null and unknown ids get the bait spot's title, so the quest log always has a title. For
    /// example "camp", which has no entry, gets that fallback.
    /// </summary>
    internal static string TitleOf(string? look) => look != null && Titles.TryGetValue(look, out var t)
        ? t : "Rudy's hunting stake";

    /// <summary>
    /// Splat texture and its material for Blood. Both are built together on the first call and then
    /// shared by every blood quad in every scenery root.
    /// </summary>
    private static Texture2D? bloodTexture;
    private static Material? bloodMaterial;

    // ---- procedural burlap sack (for the buried satchel) -------------------
    private static Mesh? sackMesh, ropeMesh;
    /// <summary>
    /// Sack and rope meshes and materials are built once by Sack, keyed on sackMesh being null, and
    /// shared by every sack after that.
    /// </summary>
    private static Material? sackMat, ropeMat;
    private static Mesh? clothMesh;
    /// <summary>
    /// Banner cloth material, made on the first Cloth call. Each cloth still gets its own mesh from
    /// BuildClothMesh.
    /// </summary>
    private static Material? clothMat;
    /// <summary>
    /// Beacon's radial halo and vertical beam textures. Both are created in the same block the
    /// first time Beacon runs, keyed on haloTex.
    /// </summary>
    private static Texture2D? haloTex, beamTex;

    /// <summary>
    /// Makes a new material on every call, so each Part owns its colour. It prefers the Standard
    /// shader and drops to Sprites/Default when Standard is not found. Glossiness 0.1 keeps
    /// primitives matte and is set only when the shader has that property.
    /// </summary>
    private static Material Mat(Color c)
    {
        var m = new Material(Shader.Find("Standard") ?? Shader.Find("Sprites/Default")) { color = c };
        if (m.HasProperty("_Glossiness")) m.SetFloat("_Glossiness", 0.1f);
        return m;
    }

    /// <summary>
    /// Creates a collider-free primitive under root with the given local position, scale and Euler
    /// rotation, plus a fresh flat-coloured material. Sizes are multiples of Unity's unit
    /// primitives, so a cylinder with y scale 1.15 stands 2.3 tall.
    /// </summary>
    private static GameObject Part(GameObject root, PrimitiveType type, Vector3 local, Vector3 scale,
        Vector3 euler, Color color)
    {
        var go = GameObject.CreatePrimitive(type);
        // The collider is removed so props never block or catch the player. Destroy is deferred to
        // the end of the frame, so the collider still exists until then.
        Object.Destroy(go.GetComponent<Collider>());
        // Passing false keeps the values set below as offsets from root, so every part follows the
        // root's world position.
        go.transform.SetParent(root.transform, false);
        go.transform.localPosition = local;
        go.transform.localScale = scale;
        go.transform.localEulerAngles = euler;
        go.GetComponent<Renderer>().sharedMaterial = Mat(color);
        return go;
    }

    /// <summary>
    /// Drops a few of Valheim's own blood-decal particle systems on the ground. The decal prefab is
    /// a particle system that paints blood marks, not a mesh, so CopyMeshes cannot take it;
    /// each instance is a fresh copy so its lifetime and loop can be tuned without touching the
    /// shared ZNetScene prefab. Does nothing if the prefab is not loaded yet.
    /// </summary>
    private static void RealBlood(GameObject root, float radius, int count)
    {
        // Both spellings of the decal prefab name are tried. When ZNetScene has no instance yet,
        // regular stays null.
        var regular = ZNetScene.instance ? ZNetScene.instance.GetPrefab("blood_decal")
                                         ?? ZNetScene.instance.GetPrefab("blood_Decal") : null;
        if (!regular) return;

        for (var i = 0; i < count; i++)
        {
            // Each decal lands at a random point inside a circle of the given radius, 0.05 above
            // the root, so it sits just over the ground.
            var offset = UnityEngine.Random.insideUnitCircle * radius;
            var go = Object.Instantiate(regular, root.transform);
            go.transform.localPosition = new Vector3(offset.x, 0.05f, offset.y);
            // Passing true also reaches inactive child systems. A 3600-second lifetime with
            // looping off paints each mark once and keeps it for about an hour. Clear drops
            // particles already emitted with the prefab's own settings before Play emits again.
            foreach (var ps in go.GetComponentsInChildren<ParticleSystem>(true))
            {
                var main = ps.main;
                main.startLifetime = 3600f;
                main.loop = false;
                ps.Clear();
                ps.Play();
            }
        }
    }

    /// <summary>Flattened mulch mound (mudpile model, squashed) used wherever "something buried
    /// lives" is the look — satchel, dug spot. Returns false if the model is not available.</summary>
    private static bool Mound(GameObject root, Vector3 at, float scale, float flat)
    {
        // FromPrefab names its child "model " plus the prefab name, which is how the Find below
        // locates it. Replacing that holder's local scale with (1, flat, 1) squashes the mound
        // vertically only. The satchel's 0.45, for example, leaves it 45% as tall at full width.
        if (!FromPrefab(root, "mudpile", scale, at)) return false;
        // Find searches only direct children of root and returns the first match.
        var model = root.transform.Find("model mudpile");
        if (model) model.localScale = new Vector3(1f, flat, 1f);
        return true;
    }

    /// <summary>Small dust puff for the client-side dig rumble.</summary>
    internal static void Dust(Vector3 at)
    {
        // The puff is spawned in world space, not under any scenery root, 0.1 above the point at
        // half size. Nothing happens while the footstep effect prefab is unavailable.
        var puff = ZNetScene.instance ? ZNetScene.instance.GetPrefab("fx_footstep_grass_land") : null;
        if (!puff) return;
        var go = Object.Instantiate(puff, at + Vector3.up * 0.1f, Quaternion.identity);
        go.transform.localScale = Vector3.one * 0.5f;
    }

    /// <summary>Blood on the ground: a few of the game's own decals plus dark-red splotches
    /// painted as flat quads.</summary>
    private static void Blood(GameObject root, float radius, int count)
    {
        // Both parts use half the count, with at least two each. The deer's count of 9 gives 4
        // game decals and 4 painted quads. The stag's 4 gives 2 and 2.
        RealBlood(root, radius, Mathf.Max(2, count / 2));
        count = Mathf.Max(2, count / 2);
        // One soft, mottled splat texture with ragged irregular edges; each instance reuses it
        // so the circles look like one poured mark instead of tinted discs.
        if (bloodTexture == null)
        {
            bloodTexture = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            for (var ty = 0; ty < 64; ty++)
                for (var tx = 0; tx < 64; tx++)
                {
                    // d is the distance from the texture centre in radii, 0 in the middle and 1 at
                    // the inscribed edge. Perlin noise sampled at 0.17 per pixel perturbs the
                    // falloff so the rim is uneven.
                    var d = Vector2.Distance(new Vector2(tx, ty), new Vector2(31.5f, 31.5f)) / 31.5f;
                    var noise = Mathf.PerlinNoise(tx * 0.17f, ty * 0.17f);
                    // Alpha under 0.2 is cut to zero, which gives the hard ragged outline, and the
                    // rest is capped at 0.9. At d 0.8 with noise 0.5, a is 0.32 and the pixel
                    // shows. With noise 0.3, a is 0.16 and it is cut. At the centre a clamps to 1
                    // and alpha becomes 0.9.
                    var a = Mathf.Clamp01((1f - d) * 1.6f + (noise - 0.5f) * 0.8f);
                    bloodTexture.SetPixel(tx, ty, new Color(0.35f, 0.02f, 0.02f,
                        a > 0.2f ? Mathf.Min(0.9f, a) : 0f));
                }
            bloodTexture.Apply();
            // Sprites/Default blends by alpha, so the transparent texels around the splat let the
            // ground show through the quad.
            bloodMaterial = new Material(Shader.Find("Sprites/Default")) { mainTexture = bloodTexture };
        }
        for (var i = 0; i < count; i++)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Quad);
            Object.Destroy(go.GetComponent<Collider>());
            go.transform.SetParent(root.transform, false);
            var offset = UnityEngine.Random.insideUnitCircle * radius;
            // Each quad is raised 0.003 above the one before, so overlapping splats never share a
            // depth and fight over which draws on top.
            go.transform.localPosition = new Vector3(offset.x, 0.04f + i * 0.003f, offset.y);
            // The 90° pitch lays the quad flat facing up. A random yaw and a size of 0.8 to 1.9
            // units vary the splats.
            go.transform.localRotation = Quaternion.Euler(90f, UnityEngine.Random.Range(0f, 360f), 0f);
            go.transform.localScale = Vector3.one * UnityEngine.Random.Range(0.8f, 1.9f);
            go.GetComponent<Renderer>().sharedMaterial = bloodMaterial;
        }
    }

    /// <summary>Rolls the stag's own body out of the Deer prefab: its skinned mesh is baked to a
    /// mesh and reused with the deer's materials. Returns false if the prefab is not loaded
    /// yet (client); caller falls back to a capsule.</summary>
    private static bool DeerCorpse(GameObject root)
    {
        // Only the registered prefab is read here; nothing is spawned from it, and only its mesh
        // and materials are taken.
        var deer = ZNetScene.instance ? ZNetScene.instance.GetPrefab("Deer") : null;
        // The first SkinnedMeshRenderer found, inactive children included, is used as the body.
        var body = deer ? deer.GetComponentInChildren<SkinnedMeshRenderer>(true) : null;
        if (!body) return false;

        var baked = new Mesh();
        // BakeMesh snapshots the skinned mesh in its current pose into a static mesh. A fresh mesh
        // is baked for every corpse.
        body.BakeMesh(baked);

        var holder = new GameObject("deer body");
        holder.transform.SetParent(root.transform, false);
        // A roll of 90° about z lays the body on its side, a random yaw turns it, and 0.55 lifts
        // it off the ground. The deer's own material array is reused as is, so submesh indices
        // keep matching.
        holder.transform.localRotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 90f);
        holder.transform.localPosition = new Vector3(0f, 0.55f, 0f);
        holder.AddComponent<MeshFilter>().sharedMesh = baked;
        holder.AddComponent<MeshRenderer>().sharedMaterials = body.sharedMaterials;
        return true;
    }

    /// <summary>Instantiates a prefab model under a child object, lifted slightly. False if the
    /// prefab is not loaded yet (client) — caller falls back to primitives.</summary>
    internal static bool FromPrefab(GameObject root, string prefabName, float scale, Vector3 lift)
    {
        // Jotunn's prefab manager is asked first, then ZNetScene. If neither has the prefab, false
        // is returned before any object is created.
        var prefab = Jotunn.Managers.PrefabManager.Instance.GetPrefab(prefabName)
                     ?? ZNetScene.instance?.GetPrefab(prefabName);
        if (!prefab) return false;
        var holder = new GameObject("model " + prefabName);
        holder.transform.SetParent(root.transform, false);
        holder.transform.localPosition = lift;
        // When CopyMeshes reports false, the empty holder is destroyed. This lets callers place
        // their primitive fallback without a stray child left behind.
        if (QuestItems.CopyMeshes(prefab, holder.transform, scale)) return true;
        Object.Destroy(holder);
        return false;
    }

    /// <summary>
    /// Adds a shadowless point light under root at a local position. Defaults are range 3.2 and
    /// intensity 0.55, and most looks in Build pass their own values.
    /// </summary>
    internal static void Glow(GameObject root, Color color, Vector3 at, float range = 3.2f, float intensity = 0.55f)
    {
        var go = new GameObject("glow");
        go.transform.SetParent(root.transform, false);
        go.transform.localPosition = at;
        var l = go.AddComponent<Light>();
        l.type = LightType.Point;
        l.color = color;
        l.range = range;
        l.intensity = intensity;
        l.shadows = LightShadows.None;
    }

    /// <summary>
    /// Warms every material under the object: colours are pulled toward amber and a warm emission
    /// is set. Materials are copied, so shared materials stay untouched.
    /// </summary>
    internal static void Warm(GameObject root)
    {
        // Passing true also recolours inactive children. Every renderer gets a new material array,
        // so the materials it used before are left as they were.
        foreach (var rend in root.GetComponentsInChildren<Renderer>(true))
        {
            var mats = rend.sharedMaterials.Select<Material, Material>(m =>
            {
                // Empty slots stay null, so the array keeps one entry per submesh.
                if (m == null) return m;
                var mm = new Material(m);
                // Colour moves 65% of the way to amber, so white (1, 1, 1) becomes about (0.97,
                // 0.84, 0.61). Emission is replaced outright where the shader has it.
                if (mm.HasProperty("_Color"))
                    mm.SetColor("_Color", Color.Lerp(mm.GetColor("_Color"), new Color(0.95f, 0.75f, 0.40f), 0.65f));
                if (mm.HasProperty("_EmissionColor"))
                    mm.SetColor("_EmissionColor", new Color(0.55f, 0.38f, 0.14f));
                return mm;
            }).ToArray();
            // The renderer only takes the copies once the whole array is assigned back; editing
            // the array read from sharedMaterials would change nothing.
            rend.sharedMaterials = mats;
        }
    }

    /// <summary>
    /// Re-tints a prefab copy toward the given colour and sets its emission. Particle renderers
    /// are skipped (fire flame, smoke stay as authored) and lights are tinted too. Materials are
    /// copied, so the shared prefab materials are unaffected.
    /// </summary>
    internal static void Tint(GameObject root, Color tint, Color emission)
    {
        foreach (var rend in root.GetComponentsInChildren<Renderer>(true))
        {
            // Particle renderers keep their own materials. The others get copies, with colour
            // lerped 70% toward tint and emission replaced outright.
            if (rend is ParticleSystemRenderer) continue;
            var mats = rend.sharedMaterials.Select<Material, Material>(m =>
            {
                if (m == null) return m;
                var mm = new Material(m);
                if (mm.HasProperty("_Color")) mm.SetColor("_Color", Color.Lerp(mm.GetColor("_Color"), tint, 0.7f));
                if (mm.HasProperty("_EmissionColor")) mm.SetColor("_EmissionColor", emission);
                return mm;
            }).ToArray();
            rend.sharedMaterials = mats;
        }
        // Lights move 60% toward the tint, so their glow matches the re-tinted model.
        foreach (var l in root.GetComponentsInChildren<Light>(true))
            l.color = Color.Lerp(l.color, tint, 0.6f);
    }

    /// <summary>
    /// Recolours an existing item icon: luminance graded by the tint with small lifts, alpha kept
    /// so the icon keeps its shape. A new texture and sprite are made, so the source is not
    /// modified. Returned unchanged without a GPU or on failure.
    /// </summary>
    internal static Sprite TintIcon(Sprite source, Color tint)
    {
        // The GPU check comes first because the path below needs Graphics.Blit and ReadPixels.
        if (IconSizing.NoGpu) return source;
        try
        {
            // Read only the sprite's own pixels: the game packs icon sprites into shared atlas
            // sheets, and tinting the whole sheet tinted every other item sharing it.
            var rect = source.textureRect;
            // w and h are the sprite's own size within its texture. rect.x and rect.y locate it on
            // the sheet.
            int w = (int)rect.width, h = (int)rect.height;
            // ReadPixels reads only from the active render target, so the whole source texture is
            // first copied into a temporary target of the same size. Only the sprite's rectangle
            // is read back from it.
            var rt = RenderTexture.GetTemporary(source.texture.width, source.texture.height, 0,
                RenderTextureFormat.ARGB32);
            Graphics.Blit(source.texture, rt);
            var prev = RenderTexture.active;
            RenderTexture.active = rt;
            var readable = new Texture2D(w, h, TextureFormat.RGBA32, false);
            // The rectangle is copied from rt, now the active target, into readable starting at
            // its corner 0,0.
            readable.ReadPixels(new Rect(rect.x, rect.y, w, h), 0, 0);
            // The previous active target is restored and the temporary released before the pixel
            // loop, so the render state is back to normal for the CPU work.
            RenderTexture.active = prev;
            RenderTexture.ReleaseTemporary(rt);
            var pixels = readable.GetPixels();
            for (var i = 0; i < pixels.Length; i++)
            {
                var p = pixels[i];
                // Nearly transparent pixels keep the values read. The rest become a luminance from
                // 0.3/0.59/0.11 weights, scaled by 1.25 and the tint per channel, plus lifts of
                // 0.04, 0.04 and 0.02, capped at 1. A mid grey 0.5 with tint (1, 0.5, 0.2) becomes
                // (0.665, 0.353, 0.145), alpha unchanged.
                if (p.a < 0.02f) continue;
                var l = p.r * 0.3f + p.g * 0.59f + p.b * 0.11f;
                pixels[i] = new Color(
                    Mathf.Min(1f, l * 1.25f * tint.r + 0.04f),
                    Mathf.Min(1f, l * 1.25f * tint.g + 0.04f),
                    Mathf.Min(1f, l * 1.25f * tint.b + 0.02f),
                    p.a);
            }
            readable.SetPixels(pixels);
            readable.Apply();
            // The new sprite spans the whole new texture, with a centre pivot and the source's
            // pixels per unit, so it draws at the source's size.
            return Sprite.Create(readable, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f),
                source.pixelsPerUnit);
        }
        catch (System.Exception ex)
        {
            // Any failure on this path is logged and the original sprite is returned, so callers
            // always get a usable sprite.
            Plugin.Instance.LogInfo("Quest icon tint failed: " + ex.Message);
            return source;
        }
    }

    /// <summary>
    /// Warms an icon: luminance r*1.15, g*0.9, b*0.5 with +0.05/+0.03 lifts, alpha preserved.
    /// Same GPU ReadPixels path as TintIcon; returned unchanged without a GPU.
    /// </summary>
    internal static Sprite WarmIcon(Sprite source)
    {
        // Uses the same capture steps as TintIcon, with a fixed warm grading in place of a tint
        // colour.
        if (IconSizing.NoGpu) return source;
        try
        {
            var rect = source.textureRect;
            int w = (int)rect.width, h = (int)rect.height;
            var rt = RenderTexture.GetTemporary(source.texture.width, source.texture.height, 0,
                RenderTextureFormat.ARGB32);
            Graphics.Blit(source.texture, rt);
            var prev = RenderTexture.active;
            RenderTexture.active = rt;
            var readable = new Texture2D(w, h, TextureFormat.RGBA32, false);
            readable.ReadPixels(new Rect(rect.x, rect.y, w, h), 0, 0);
            RenderTexture.active = prev;
            RenderTexture.ReleaseTemporary(rt);
            var pixels = readable.GetPixels();
            for (var i = 0; i < pixels.Length; i++)
            {
                var p = pixels[i];
                if (p.a < 0.02f) continue;
                var l = p.r * 0.3f + p.g * 0.59f + p.b * 0.11f;
                // Blue is half the luminance with no lift and no cap, because it cannot exceed
                // 0.5. A mid grey 0.5 becomes (0.625, 0.48, 0.25).
                pixels[i] = new Color(
                    Mathf.Min(1f, l * 1.15f + 0.05f),
                    Mathf.Min(1f, l * 0.9f + 0.03f),
                    l * 0.5f,
                    p.a);
            }
            readable.SetPixels(pixels);
            readable.Apply();
            return Sprite.Create(readable, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f),
                source.pixelsPerUnit);
        }
        catch (System.Exception ex)
        {
            // A failure is logged and the source sprite handed back, as in TintIcon.
            Plugin.Instance.LogInfo("Quest icon tint failed: " + ex.Message);
            return source;
        }
    }

    /// <summary>
    /// Draws burlap as two-tone weave squares with warp lines, pixel noise, and darker flecks:
    /// a tied sack has to read as cloth, not sandpaper.
    /// </summary>
    private static Texture2D BurlapTexture()
    {
        // The texture is 128 pixels square with mipmaps, repeat wrap and bilinear filtering. The
        // sack's UVs run from 0 to 2, so the weave tiles twice in each direction.
        var tex = new Texture2D(128, 128, TextureFormat.RGBA32, true);
        tex.wrapMode = TextureWrapMode.Repeat;
        tex.filterMode = FilterMode.Bilinear;
        for (var y = 0; y < 128; y++)
        {
            for (var x = 0; x < 128; x++)
            {
                var dark = ((x / 3 + y / 3) % 2 == 0) ? 1f : 0.86f; // 3px weave squares
                var warp = (x % 3 == 0 || y % 3 == 0) ? 0.92f : 1f; // warp (threads the other way)
                // The two Perlin octaves keep this factor between 0.88 and 1.2. The flecks below
                // drop brightness to 0.78 wherever a third, slower noise passes 0.72.
                var noise = 0.88f + 0.22f * Mathf.PerlinNoise(x * 0.045f, y * 0.045f)
                          + 0.10f * Mathf.PerlinNoise(x * 0.2f, y * 0.2f);                  // fiber grain
                var fleck = Mathf.PerlinNoise(x * 0.03f + 40, y * 0.03f + 40) > 0.72f ? 0.78f : 1f;
                // All factors multiply into m over a tan base. Even the brightest case, 1.2, gives
                // red 0.96, so no channel clips.
                var m = dark * warp * noise * fleck;
                tex.SetPixel(x, y, new Color(0.80f * m, 0.64f * m, 0.40f * m, 1f));
            }
        }
        tex.Apply();
        return tex;
    }

    /// <summary>
    /// Lathed burlap sack: rounded belly, cinched neck and a bunched cap, closed by a
    /// fan of triangles at the top.
    /// </summary>
    private static Mesh BuildSackMesh()
    {
        // The lathe has 35 rings of 45 vertices each, the last column repeating the first angle
        // for the UV seam, plus one cap centre: 1576 vertices. Height v runs 0 to 1 and is used
        // directly as y.
        var verts = new List<Vector3>();
        var uvs = new List<Vector2>();
        var tris = new List<int>();
        int rings = 34, segs = 44;
        // Lathe profile in sack-local units (belly bulging up to v≈0.62, cinch at v≈0.8).
        float Radius(float v)
        {
            // The belly radius rises from 0 at the bottom ring, which closes the base to a point,
            // to 0.5 at v 0.62. The 0.75 power rounds the lower curve: v 0.31 gives sin(45°)^0.75
            // ≈ 0.77, a radius of about 0.39.
            if (v <= 0.62f) return 0.50f * Mathf.Pow(Mathf.Sin(Mathf.Clamp01(v / 0.62f) * Mathf.PI * 0.5f), 0.75f);
            // Between v 0.62 and 0.80 a cosine ease pulls the radius from 0.5 down to 0.105, so
            // the neck narrows with no kink at either end.
            if (v <= 0.80f)
            {
                var t = (v - 0.62f) / 0.18f;
                return Mathf.Lerp(0.50f, 0.105f, 0.5f - 0.5f * Mathf.Cos(t * Mathf.PI)); // tuck cinch
            }
            // Above 0.8 the radius grows quadratically from 0.105 to 0.23 at the top ring.
            var s = (v - 0.80f) / 0.20f;
            return Mathf.Lerp(0.105f, 0.23f, s * s); // bunched cap flare
        }
        for (var i = 0; i <= rings; i++)
        {
            float v = i / (float)rings;
            float baseR = Radius(v);
            for (var j = 0; j <= segs; j++)
            {
                // The seam vertex j = segs takes the angle of j = 0, so both get the same radius.
                float a = j % segs / (float)segs * Mathf.PI * 2f;
                // Two sine ripples and a Perlin term move each radius by a few percent, so the
                // surface reads as slack cloth rather than a turned solid.
                float noise = 1f + 0.05f * Mathf.Sin(a * 5f + v * 6f) + 0.035f * Mathf.Sin(a * 9f - v * 11f)
                    + 0.06f * (Mathf.PerlinNoise(v * 5f, a * 1.4f) - 0.5f);
                float ecc = v < 0.62f ? 1f + 0.05f * Mathf.Sin(a + 0.5f) : 1f; // slightly squashed belly
                // Above the cinch an extra sevenfold ±15% ripple frills the cap. Below v 0.62 a
                // single-lobe ±5% stretch pushes the belly slightly off round.
                float r = baseR * noise * ecc * (v > 0.8f ? 1f + 0.15f * Mathf.Sin(a * 7f + v * 30f) : 1f);
                verts.Add(new Vector3(Mathf.Cos(a) * r, v, Mathf.Sin(a) * r));
                // UVs wrap twice around and twice up, which relies on the burlap texture's repeat
                // wrap.
                uvs.Add(new Vector2((j / (float)segs) * 2f, v * 2f));
            }
        }
        for (var i = 0; i < rings; i++)
            for (var j = 0; j < segs; j++)
            {
                // q is a vertex and s the one directly above it on the next ring. The stride is
                // segs+1 because every ring carries the duplicate seam vertex, and each quad
                // becomes two triangles.
                int q = i * (segs + 1) + j, s = q + segs + 1;
                tris.Add(q); tris.Add(s); tris.Add(q + 1);
                tris.Add(q + 1); tris.Add(s); tris.Add(s + 1);
            }
        int center = verts.Count;
        // A single centre vertex at y 0.96, just under the top ring at y 1, closes the top with a
        // fan, so the mouth dips inward.
        verts.Add(new Vector3(0f, 0.96f, 0f)); uvs.Add(new Vector2(0.5f, 1.9f)); // cap tuck center
        int lastRing = rings * (segs + 1);
        for (var j = 0; j < segs; j++) { tris.Add(center); tris.Add(lastRing + j + 1); tris.Add(lastRing + j); }
        var m = new Mesh { name = "RNR sack" };
        m.SetVertices(verts);
        m.SetUVs(0, uvs);
        m.SetTriangles(tris, 0);
        // Normals are computed from the triangles, so the noise ripples shade. Bounds are
        // recomputed so the mesh culls correctly.
        m.RecalculateNormals();
        m.RecalculateBounds();
        return m;
    }

    /// <summary>Tapered tube along a path: neck strands, knot, drawstrings.</summary>
    private static void Tube(List<Vector3> v, List<int> t, List<Vector2> uv, List<Vector3> path, float radius, int sides)
    {
        // Appends to the caller's shared lists and offsets indices from start, so several tubes
        // can form one mesh. The path needs at least two points, because the last point takes its
        // direction from the one before it.
        int start = v.Count;
        for (var i = 0; i < path.Count; i++)
        {
            // Each ring faces along the path. Its side axis is the cross product with up. When a
            // segment runs almost vertically that product nears zero, so right is used instead to
            // keep the frame defined.
            var fwd = (i < path.Count - 1 ? path[i + 1] - path[i] : path[i] - path[i - 1]).normalized;
            var side = Vector3.Cross(fwd, Vector3.up);
            if (side.sqrMagnitude < 0.01f) side = Vector3.Cross(fwd, Vector3.right);
            side.Normalize();
            var up = Vector3.Cross(side, fwd);
            // Only the last ring shrinks, to 55% of the radius.
            float taper = i == path.Count - 1 ? 0.55f : 1f; // blunt cap at the tie
            for (var j = 0; j <= sides; j++)
            {
                float a = j / (float)sides * Mathf.PI * 2f;
                v.Add(path[i] + (side * Mathf.Cos(a) + up * Mathf.Sin(a)) * radius * taper);
                // u runs around the tube, and v advances 0.3 per path point.
                uv.Add(new Vector2(j / (float)sides, i * 0.3f));
            }
        }
        for (var i = 0; i < path.Count - 1; i++)
            for (var j = 0; j < sides; j++)
            {
                // Uses the same two-triangle quad split as the sack, with sides+1 vertices per
                // ring.
                int q = start + i * (sides + 1) + j, s = q + sides + 1;
                t.Add(q); t.Add(s); t.Add(q + 1);
                t.Add(q + 1); t.Add(s); t.Add(s + 1);
            }
    }

    private static Mesh BuildRopeMesh()
    {
        var v = new List<Vector3>();
        var t = new List<int>();
        var uv = new List<Vector2>();
        // Two closed rings of rope circle the neck. Each has 25 points, the first and last
        // coinciding. The second strand is 0.035 higher and 0.004 narrower, and each ripples
        // ±0.006 in height twice per turn.
        for (var strand = 0; strand < 2; strand++)
        {
            var path = new List<Vector3>();
            float baseY = 0.745f + strand * 0.035f, ringRadius = 0.142f - strand * 0.004f;
            for (var k = 0; k <= 24; k++)
            {
                float a = k / 24f * Mathf.PI * 2f;
                path.Add(new Vector3(Mathf.Cos(a) * ringRadius, baseY + 0.006f * Mathf.Sin(a * 2f), Mathf.Sin(a) * ringRadius));
            }
            // Radius and path are in sack-local units, so the rope scales together with the sack.
            Tube(v, t, uv, path, 0.022f, 6);
        }
        var knot = new Vector3(0f, 0.76f, 0.15f); // tie sits on the sack's front
        // The knot is a short three-point tube of radius 0.035 around the tie point. The two
        // five-point tubes below start at the knot and fall to either side as drawstrings, radius
        // 0.017 with five sides.
        Tube(v, t, uv, new List<Vector3> { knot + new Vector3(-0.03f, 0.02f, 0f), knot + new Vector3(0.03f, -0.02f, 0.015f), knot + new Vector3(0f, 0.03f, 0.02f) }, 0.035f, 6);
        Tube(v, t, uv, new List<Vector3>
        {
            knot,
            knot + new Vector3(0.04f, -0.10f, 0.06f),
            knot + new Vector3(0.12f, -0.20f, 0.13f),
            knot + new Vector3(0.14f, -0.30f, 0.20f),
            knot + new Vector3(0.20f, -0.36f, 0.24f)
        }, 0.017f, 5);
        Tube(v, t, uv, new List<Vector3>
        {
            knot,
            knot + new Vector3(-0.05f, -0.09f, 0.07f),
            knot + new Vector3(-0.10f, -0.20f, 0.10f),
            knot + new Vector3(-0.20f, -0.27f, 0.16f),
            knot + new Vector3(-0.22f, -0.37f, 0.19f)
        }, 0.017f, 5);
        // All tubes share one vertex list, so the whole rope is one mesh drawn with one material.
        var m = new Mesh { name = "RNR sack rope" };
        m.SetVertices(v);
        m.SetUVs(0, uv);
        m.SetTriangles(t, 0);
        m.RecalculateNormals();
        m.RecalculateBounds();
        return m;
    }

    internal static void Sack(GameObject root, Vector3 at, float scale)
    {
        // The first call builds both meshes, the texture and both materials. Later calls only
        // place instances, so every sack and rope shares the same data.
        if (sackMesh == null)
        {
            sackMesh = BuildSackMesh();
            ropeMesh = BuildRopeMesh();
            // Standard is preferred, with Sprites/Default when it is not found. Glossiness and
            // metallic are set only where the shader has them, keeping the burlap matte.
            var shader = Shader.Find("Standard") ?? Shader.Find("Sprites/Default");
            sackMat = new Material(shader)
            {
                mainTexture = BurlapTexture(),
                color = Color.white
            };
            if (sackMat.HasProperty("_Glossiness")) sackMat.SetFloat("_Glossiness", 0.04f);
            if (sackMat.HasProperty("_Metallic")) sackMat.SetFloat("_Metallic", 0f);
            ropeMat = new Material(shader)
            {
                color = new Color(0.42f, 0.29f, 0.15f)
            };
            if (ropeMat.HasProperty("_Glossiness")) ropeMat.SetFloat("_Glossiness", 0.1f);
        }
        var sack = new GameObject("sack");
        sack.transform.SetParent(root.transform, false);
        sack.transform.localPosition = at;
        // Uniform scale applies to the whole lathe. At 0.85 the sack stands 0.85 tall, and its 0.5
        // belly radius becomes 0.425.
        sack.transform.localScale = Vector3.one * scale;
        // A random yaw plus a tilt of up to 4° keeps repeated sacks from looking identical.
        sack.transform.localRotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f),
            UnityEngine.Random.Range(-4f, 4f));
        sack.AddComponent<MeshFilter>().sharedMesh = sackMesh;
        sack.AddComponent<MeshRenderer>().sharedMaterial = sackMat;
        var rope = new GameObject("rope");
        // The rope is parented under the sack, so it takes the sack's scale and rotation. Both
        // meshes are built in the same sack-local space.
        rope.transform.SetParent(sack.transform, false);
        rope.AddComponent<MeshFilter>().sharedMesh = ropeMesh;
        rope.AddComponent<MeshRenderer>().sharedMaterial = ropeMat;
    }

    /// <summary>
    /// Renders an object (built at the origin, standalone, NOT under QuestScenery's cull root)
    /// into a small transparent texture with an offscreen orthographic camera and two lights.
    /// Returns null if nothing rendered or too little of the image was covered.
    /// </summary>
    /// <param name="yaw">compass heading of the camera, in degrees</param>
    /// <param name="pitch">camera elevation, in degrees</param>
    internal static Texture2D? RenderIcon(System.Action<GameObject> build, float yaw, float pitch,
        int size = 128)
    {
        // Camera/RenderTexture icons need a GPU; headless, none is rendered.
        if (IconSizing.NoGpu) return null;
        // These are declared before the try so the finally block can release and destroy whatever
        // was made before a failure.
        GameObject? holder = null, camGo = null, lightGo = null, fillGo = null;
        RenderTexture? rt = null;
        try
        {
            holder = new GameObject("RNR icon model");
            build(holder);
            // Everything moves to layer 30, the only layer the camera and both lights below are
            // set to. The camera therefore draws only this model, and these lights reach it.
            foreach (var tr in holder.GetComponentsInChildren<Transform>(true)) tr.gameObject.layer = 30;
            var renderers = holder.GetComponentsInChildren<Renderer>();
            // An empty build returns null here. The finally block still destroys the holder.
            if (renderers.Length == 0) return null;
            var bounds = renderers[0].bounds;
            // The combined world bounds set both where the camera aims and how much it sees.
            foreach (var rend in renderers) bounds.Encapsulate(rend.bounds);

            camGo = new GameObject("RNR icon camera");
            var cam = camGo.AddComponent<Camera>();
            // The camera is disabled so it never renders by itself; its one frame comes from the
            // Render call below. The clear colour has zero alpha, so pixels the model does not
            // cover stay transparent.
            cam.enabled = false;
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.backgroundColor = new Color(0f, 0f, 0f, 0f);
            cam.cullingMask = 1 << 30;
            cam.orthographic = true;
            // Half the view height is the largest extent plus a 12% margin. A model 1 by 2 by 0.5
            // has extents 0.5, 1 and 0.25, giving 1.12. Its 2-unit height then fills about 89% of
            // the frame.
            cam.orthographicSize = Mathf.Max(bounds.extents.x, bounds.extents.y, bounds.extents.z) * 1.12f;
            // The camera sits 8 units from the centre, along the direction set by pitch and yaw,
            // and looks back at it. With the 0.1 to 30 clip range it keeps geometry from 7.9 in
            // front of the centre to 22 behind it.
            cam.transform.position = bounds.center + Quaternion.Euler(pitch, yaw, 0f) * Vector3.back * 8f;
            cam.transform.LookAt(bounds.center);
            cam.nearClipPlane = 0.1f;
            cam.farClipPlane = 30f;

            lightGo = new GameObject("RNR icon key");
            var key = lightGo.AddComponent<Light>();
            key.type = LightType.Directional;
            key.cullingMask = 1 << 30;
            key.color = new Color(1f, 0.93f, 0.82f); // warm key light
            key.intensity = 1.15f;
            // The warm key light comes from 40° above and 35° to one side of the view heading. The
            // cool fill, set below, comes from 15° above and 140° around, close to behind, at
            // about half the strength.
            lightGo.transform.rotation = Quaternion.Euler(40f, yaw - 35f, 0f);

            fillGo = new GameObject("RNR icon fill");
            var fill = fillGo.AddComponent<Light>();
            fill.type = LightType.Directional;
            fill.cullingMask = 1 << 30;
            fill.color = new Color(0.65f, 0.72f, 0.85f);
            fill.intensity = 0.55f;
            fillGo.transform.rotation = Quaternion.Euler(15f, yaw + 140f, 0f);

            // The temporary target has a 24-bit depth buffer, so the model's faces sort correctly.
            rt = RenderTexture.GetTemporary(size, size, 24, RenderTextureFormat.ARGB32);
            cam.targetTexture = rt;
            // Render draws the single frame into rt. Reading it back needs rt to be the active
            // target, and the earlier one is restored afterwards.
            cam.Render();
            var prev = RenderTexture.active;
            RenderTexture.active = rt;
            var readable = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Bilinear
            };
            readable.ReadPixels(new Rect(0, 0, size, size), 0, 0);
            readable.Apply();
            RenderTexture.active = prev;

            // Pixels with alpha over 40 of 255 count as covered. More than 8% must be covered,
            // which at the default size of 128 means 1311 pixels; otherwise the texture is
            // destroyed and null is returned.
            var opaque = readable.GetPixels32().Count(p => p.a > 40);
            if (opaque > size * size * 0.08f) return readable;
            Object.DestroyImmediate(readable);
            return null;
        }
        catch (System.Exception ex)
        {
            Plugin.Instance.LogInfo("Quest icon render failed: " + ex.Message);
            return null;
        }
        finally
        {
            // Runs on every exit path. DestroyImmediate removes the model, camera and lights at
            // once, so none of them appears in a later frame. The returned texture is not among
            // them and belongs to the caller.
            if (rt != null) RenderTexture.ReleaseTemporary(rt);
            foreach (var g in new[] { holder, camGo, lightGo, fillGo })
                if (g) Object.DestroyImmediate(g);
        }
    }

    /// <summary>
    /// Red field with a gold border, dark inner trim lines and a pale ring-and-cross medallion,
    /// drawn as flat pixels over a coarse weave.
    /// </summary>
    private static Texture2D BannerTexture()
    {
        // The texture is 128 by 192 with mipmaps, and its edges are clamped so wrapping cannot
        // smear the border. Its 2:3 shape matches the banner cloth's proportions.
        var tex = new Texture2D(128, 192, TextureFormat.RGBA32, true);
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.filterMode = FilterMode.Bilinear;
        for (var y = 0; y < 192; y++)
        {
            for (var x = 0; x < 128; x++)
            {
                // u runs 0 to 1 across the columns and v runs 1 to 0 over the rows. Every test
                // below is made in these coordinates.
                float u = x / 127f, v = 1f - y / 191f; // v: 1 at top
                // A 2-pixel checker dims alternate squares to 0.9. Two Perlin octaves vary
                // brightness between 0.82 and 1.24, and flecks drop it to 0.72. topShade darkens
                // toward v 0 by up to 35% along a cubic curve.
                float weave = ((x / 2 + y / 2) % 2 == 0) ? 1f : 0.9f;
                var noise = 0.82f + 0.30f * Mathf.PerlinNoise(x * 0.05f, y * 0.05f)
                    + 0.12f * Mathf.PerlinNoise(x * 0.22f, y * 0.22f);                  // coarse bunching
                var fleck = Mathf.PerlinNoise(x * 0.035f + 9, y * 0.035f + 9) > 0.68f ? 0.72f : 1f;
                float topShade = 1f - 0.35f * Mathf.Pow(1f - v, 3f) * Mathf.PerlinNoise(x * 0.12f, y * 0.12f);
                var m = weave * noise * fleck * topShade;
                var bg = new Color(0.66f * m, 0.07f * m, 0.06f * m, 1f);
                // The outer 7.5% on each side and thin strips at v above 0.965 and below 0.03 are
                // gold. A dark trim line sits just inside each side and one runs across near v
                // 0.94. Edge is tested first, so gold wins where they meet.
                bool edge = u < 0.075f || u > 0.925f || v > 0.965f || v < 0.03f;
                bool trim = ((u > 0.105f && u < 0.12f) || (u > 0.88f && u < 0.895f) || (v > 0.935f && v < 0.95f));
                if (edge) bg = new Color(0.82f * m, 0.62f * m, 0.2f * m, 1f);
                else if (trim) bg = new Color(0.20f * m, 0.03f * m, 0.03f * m, 1f);
                // cx and cy are offsets from the centre in pixels, up to 64 across and 96 up.
                // Using pixels keeps circles round on the non-square texture.
                float cx = (u - 0.5f) * 128f, cy = (v - 0.5f) * 192f;
                float radius = Mathf.Sqrt(cx * cx + cy * cy);
                bool ring = Mathf.Abs(radius - 30f) < 2.6f;
                // d1 and d2 are the distances to the two diagonals through the centre. Dividing by
                // 1.414 turns the coordinate difference into a perpendicular distance.
                float d1 = Mathf.Abs(cx - cy) / 1.414f, d2 = Mathf.Abs(cx + cy) / 1.414f;
                // && binds tighter than ||, so this is a diagonal cross inside radius 27, or else
                // a solid disc of radius 6 at the centre. Together with the ring at radius 30 ±2.6
                // it is drawn in pale over whatever colour came before.
                bool cross = (d1 < 2.2f || d2 < 2.2f) && radius < 27f || radius < 6f;
                bool diagonalTick = Mathf.Abs(cx - cy) < 1.5f && radius > 15f && radius < 17f;
                if (ring || cross) bg = new Color(0.90f * m, 0.84f * m, 0.70f * m, 1f);
                if (diagonalTick) bg = new Color(0.90f * m, 0.84f * m, 0.70f * m, 1f);
                tex.SetPixel(x, y, bg);
            }
        }
        tex.Apply();
        return tex;
    }

    /// <summary>
    /// Double-sided cloth grid, w wide and h long, hanging down from its top edge, with a
    /// pointed bottom, a ragged lower lip and gentle sine folds.
    /// </summary>
    private static Mesh BuildClothMesh(float w, float h)
    {
        // The grid has 15 by 27 vertices, 405 in all. Row ry runs from the top edge at v 0 to the
        // hem at v 1.
        var verts = new List<Vector3>();
        var uvs = new List<Vector2>();
        int cols = 14, rows = 26;
        for (var ry = 0; ry <= rows; ry++)
            for (var cx = 0; cx <= cols; cx++)
            {
                float s = cx / (float)cols, v = ry / (float)rows;
                // notch is largest at the middle column, 0.3 h, and zero at both sides. Scaled by
                // v, it shortens the centre more the nearer the hem. With h 1.45 the bottom
                // corners reach y -1.45 and the bottom centre -1.015, before the lip.
                float notch = 0.3f * h * (1f - Mathf.Abs(2f * s - 1f));
                // Only the lowest 15% of rows get a lip. It is the column's Perlin noise minus
                // 0.4, times 0.07, ramping from nothing at v 0.85 to full at the hem, then
                // multiplied by h.
                float lip = v > 0.85f ? (Mathf.PerlinNoise(s * 9f, 3f) - 0.4f) * 0.07f * ((v - 0.85f) / 0.15f) : 0f;
                float y = -v * (h - notch * v) + lip * h;
                // Width narrows by up to 4% toward the hem.
                float x = (s - 0.5f) * w * (1f - 0.04f * v);
                // Folds along z come from two sines. Their size grows from 0.3 times at the top to
                // 1.3 times at the hem, so the cloth hangs flatter where it is held.
                float z = (0.035f * Mathf.Sin(v * 7f + s * 4f) + 0.025f * Mathf.Sin(s * 11f + v * 3f)) * (0.3f + v);
                verts.Add(new Vector3(x, y, z));
                // uv y is 1 on the top row and 0 at the hem.
                uvs.Add(new Vector2(s, 1f - v));
            }
        // Vertices and UVs are listed twice, and the second copy carries the back face. The two
        // sides therefore get separate normals from RecalculateNormals.
        var twoSidedVerts = new List<Vector3>(verts);
        twoSidedVerts.AddRange(verts);
        var twoSidedUvs = new List<Vector2>(uvs);
        twoSidedUvs.AddRange(uvs);
        var tris = new List<int>();
        int stride = cols + 1, half = verts.Count;
        for (var ry = 0; ry < rows; ry++)
            for (var cx = 0; cx < cols; cx++)
            {
                int a = ry * stride + cx, b = a + 1, c = a + stride, d = c + 1;
                tris.Add(a); tris.Add(b); tris.Add(c);
                tris.Add(b); tris.Add(d); tris.Add(c);
                // Back triangles use the same corners in the opposite order, so they face the
                // other way and the cloth shows from both sides without a two-sided shader.
                tris.Add(half + a); tris.Add(half + c); tris.Add(half + b);
                tris.Add(half + b); tris.Add(half + c); tris.Add(half + d);
            }
        var m = new Mesh { name = "RNR cloth" };
        m.SetVertices(twoSidedVerts);
        m.SetUVs(0, twoSidedUvs);
        m.SetTriangles(tris, 0);
        m.RecalculateNormals();
        m.RecalculateBounds();
        return m;
    }

    internal static GameObject Cloth(GameObject root, Vector3 at, float w, float h)
    {
        if (clothMat == null)
        {
            clothMat = new Material(Shader.Find("Standard") ?? Shader.Find("Sprites/Default"))
            {
                mainTexture = BannerTexture(),
                color = Color.white // texture supplies the colours; white leaves them untinted
            };
            if (clothMat.HasProperty("_Glossiness")) clothMat.SetFloat("_Glossiness", 0.03f);
            if (clothMat.HasProperty("_Metallic")) clothMat.SetFloat("_Metallic", 0f);
        }
        var go = new GameObject("cloth");
        go.transform.SetParent(root.transform, false);
        go.transform.localPosition = at;
        // A new mesh is built for every call, since its shape depends on w and h. Only the
        // material is shared.
        go.AddComponent<MeshFilter>().sharedMesh = BuildClothMesh(w, h);
        go.AddComponent<MeshRenderer>().sharedMaterial = clothMat;
        return go;
    }

    internal static void Banner(GameObject root, Vector3 at, float scale)
    {
        // All parts are placed in holder space and the holder is scaled uniformly, so the whole
        // banner, cloth included, grows with scale; Build uses 1.1.
        var holder = new GameObject("war banner");
        holder.transform.SetParent(root.transform, false);
        holder.transform.localPosition = at;
        holder.transform.localScale = Vector3.one * scale;
        // Dark wooden T-post with iron rings and spear point, gold collar and tassels,
        // and the red banner cloth hanging from the crossbar.
        var wood = new Color(0.20f, 0.13f, 0.08f);   // dark weathered wood
        var steel = new Color(0.16f, 0.16f, 0.17f);  // iron / blackened spear-point steel
        var gold = new Color(0.70f, 0.55f, 0.20f);
        // Unity's cylinder is 2 units tall, so a y scale of 1.15 centred at 1.15 runs the upright
        // from the ground to 2.3.
        Part(holder, PrimitiveType.Cylinder, new Vector3(0f, 1.15f, 0f), new Vector3(0.07f, 1.15f, 0.07f),
            Vector3.zero, wood);                                                 // upright
        // Rolled 90° about z, the crossbar lies along x and spans ±0.56 at height 2.02. The end
        // rings at ±0.58 sit just beyond its ends.
        Part(holder, PrimitiveType.Cylinder, new Vector3(0f, 2.02f, 0f), new Vector3(0.05f, 0.56f, 0.05f),
            new Vector3(0f, 0f, 90f), wood);                                    // crossbar
        Part(holder, PrimitiveType.Sphere, new Vector3(-0.58f, 2.02f, 0f), new Vector3(0.09f, 0.09f, 0.09f),
            Vector3.zero, steel);                                                 // left crossbar end ring
        Part(holder, PrimitiveType.Sphere, new Vector3(0.58f, 2.02f, 0f), new Vector3(0.09f, 0.09f, 0.09f),
            Vector3.zero, steel);                                                 // right
        Part(holder, PrimitiveType.Sphere, new Vector3(0f, 2.34f, 0f), new Vector3(0.11f, 0.11f, 0.11f),
            Vector3.zero, steel);                                                 // knob below the point
        // The point spans 2.36 to 2.64, rising out of the knob at 2.34.
        Part(holder, PrimitiveType.Cylinder, new Vector3(0f, 2.5f, 0f), new Vector3(0.025f, 0.14f, 0.025f),
            Vector3.zero, steel);                                                 // spear point
        Part(holder, PrimitiveType.Cylinder, new Vector3(0f, 2.2f, 0f), new Vector3(0.09f, 0.025f, 0.09f),
            Vector3.zero, gold);                                                 // gold collar
        // side takes -1 and then 1, mirroring a tassel cord and end under each half of the
        // crossbar at x ±0.5.
        for (var side = -1; side <= 1; side += 2)
        {
            Part(holder, PrimitiveType.Cylinder, new Vector3(side * 0.5f, 1.93f, 0f),
                new Vector3(0.015f, 0.09f, 0.015f), Vector3.zero, gold);       // tassel cord, both sides
            Part(holder, PrimitiveType.Sphere, new Vector3(side * 0.5f, 1.82f, 0f),
                new Vector3(0.045f, 0.06f, 0.045f), Vector3.zero, gold);  // tassel end
        }
        // The cloth's top edge sits at y 2.0, just under the crossbar, and 0.045 in front of the
        // post. It falls about 1.45 units before the holder's scale.
        Cloth(holder, new Vector3(0f, 2.0f, 0.045f), 0.95f, 1.45f);
    }

    /// <summary>
    /// A pulsing beacon over a quest spot: two crossing vertical light shafts, a halo disc plus
    /// two upright halo cards, and a point light. The pulse is a MonoBehaviour on the root, so
    /// it is destroyed with the scenery when the player leaves.
    /// </summary>
    internal static void Beacon(GameObject root, Color color, float height, float range)
    {
        // Both textures are built once and then shared by the materials of every beacon.
        if (haloTex == null)
        {
            haloTex = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            haloTex.wrapMode = TextureWrapMode.Clamp;
            for (var ty = 0; ty < 64; ty++)
                for (var tx = 0; tx < 64; tx++)
                {
                    float r = Vector2.Distance(new Vector2(tx, ty), new Vector2(31.5f, 31.5f)) / 31.5f;
                    // Halo alpha is (1 - r)² for the normalised distance r from the centre, fading
                    // softly to zero at the rim and corners. Colour is white so the material
                    // colour tints it.
                    haloTex.SetPixel(tx, ty, new Color(1f, 1f, 1f, Mathf.Pow(Mathf.Clamp01(1f - r), 2f)));
                }
            haloTex.Apply();
            beamTex = new Texture2D(16, 128, TextureFormat.RGBA32, false);
            beamTex.wrapMode = TextureWrapMode.Clamp;
            for (var ty = 0; ty < 128; ty++)
                for (var tx = 0; tx < 16; tx++)
                {
                    float across = Mathf.Abs(tx / 15f * 2f - 1f), up = ty / 127f;
                    // Beam alpha peaks on the centre column and falls toward both sides with power
                    // 1.6. It fades upward with power 1.2 to zero at the top, and ramps in over
                    // the lowest 4% so the shaft has no hard base.
                    beamTex.SetPixel(tx, ty, new Color(1f, 1f, 1f,
                        Mathf.Pow(Mathf.Clamp01(1f - across), 1.6f) * Mathf.Pow(1f - up, 1.2f)
                        * (up < 0.04f ? up / 0.04f : 1f)));
                }
            beamTex.Apply();
        }
        // Sprites/Default takes the material colour, alpha included, which is how each quad gets
        // both its tint and its opacity.
        var shader = Shader.Find("Sprites/Default");
        // The component is added before any quad because each Quad call registers its material
        // with it.
        var pulse = root.AddComponent<QuestBeacon>(); // destroyed with the scenery on zone exit
        GameObject Quad(Texture2D tex, Vector3 at, Vector3 euler, Vector3 scale, float alpha)
        {
            var q = GameObject.CreatePrimitive(PrimitiveType.Quad);
            Object.Destroy(q.GetComponent<Collider>());
            q.transform.SetParent(root.transform, false);
            q.transform.localPosition = at;
            q.transform.localEulerAngles = euler;
            q.transform.localScale = scale;
            // Each quad gets its own material, so one quad's colour can change without touching
            // the others.
            var mat = new Material(shader) { mainTexture = tex, color = new Color(color.r, color.g, color.b, alpha) };
            q.GetComponent<Renderer>().sharedMaterial = mat;
            // The material is registered together with its starting colour, which is the caller's
            // colour at this quad's alpha.
            pulse.Add(mat, mat.color);
            return q;
        }
        // Phase gets a random value between 0 and 6 for each beacon, so separate beacons start
        // from different values.
        pulse.Phase = UnityEngine.Random.value * 6f;
        // A unit quad is centred on its origin. Placing each beam at half height with a y scale of
        // height runs it from the ground to the top; the note's height 5 gives a shaft from 0 to
        // 5, 1.1 wide.
        for (var side = 0; side < 2; side++)
            Quad(beamTex, new Vector3(0f, height * 0.5f, 0f), new Vector3(0f, side * 90f, 0f),
                new Vector3(1.1f, height, 1f), 0.55f); // two crossing vertical cards: a shaft seen from any angle
        // flat 0 keeps the card upright, flat 1 turns it 90° in yaw, and flat 2 pitches it 90° to
        // lie level. All three sit at height 0.55 and are 2.4 units across.
        for (var flat = 0; flat < 3; flat++)
            Quad(haloTex, new Vector3(0f, 0.55f, 0f), new Vector3(flat == 2 ? 90f : 0f, flat == 1 ? 90f : 0f, 0f),
                new Vector3(2.4f, 2.4f, 1f), 0.7f); // floor disc plus two upright cards, so the halo survives any viewing angle
        // The point light sits at 0.9 with intensity 2.2 and no shadows, and its range comes from
        // the caller, 14 for the note. It is handed to the pulse component as Lamp.
        var go = new GameObject("beacon light");
        go.transform.SetParent(root.transform, false);
        go.transform.localPosition = new Vector3(0f, 0.9f, 0f);
        var p = go.AddComponent<Light>();
        p.type = LightType.Point;
        p.color = color;
        p.range = range;
        p.intensity = 2.2f;
        p.shadows = LightShadows.None;
        pulse.Lamp = p;
    }

    /// <summary>Builds the scenery for a quest look at a world position.</summary>
    internal static GameObject Build(string look, Vector3 pos)
    {
        // The root is a plain unparented GameObject at the given world position. Every part below
        // is placed by local offsets from it.
        var root = new GameObject("RNR quest scenery " + look);
        root.transform.position = pos;
        var pale = new Color(0.86f, 0.82f, 0.7f);
        var dark = new Color(0.35f, 0.22f, 0.1f);
        var stone = new Color(0.45f, 0.45f, 0.45f);
        var rot = new Color(0.25f, 0.17f, 0.1f);
        // Each case fills the root with its own props. Ids not listed, including any unknown look,
        // get the totem pole in default.
        switch (look)
        {
            case "note":
                // Two thin parchment-coloured cubes with random yaw make the letter. The beacon
                // then adds a shaft 5 high and a light of range 14, so the small prop can be
                // found.
                Part(root, PrimitiveType.Cube, new Vector3(0f, 0.03f, 0f), new Vector3(0.4f, 0.012f, 0.28f),
                    new Vector3(0f, UnityEngine.Random.Range(0f, 360f), 0f), new Color(0.78f, 0.72f, 0.5f));
                Part(root, PrimitiveType.Cube, new Vector3(0.08f, 0.045f, 0.03f), new Vector3(0.26f, 0.01f, 0.18f),
                    new Vector3(0f, UnityEngine.Random.Range(0f, 360f), 0f), new Color(0.7f, 0.62f, 0.42f));
                Beacon(root, new Color(1f, 0.9f, 0.55f), 5f, 14f);
                break;
            case "stash":
                // The mound sits 0.1 below the root at scale 0.6, flattened to 40%, so the chest
                // above it looks half sunk.
                Mound(root, new Vector3(0f, -0.1f, 0f), 0.6f, 0.4f); // buried chest
                // The game's own wooden chest model; a small plank chest is the fallback
                // only if that prefab is not loaded.
                if (!FromPrefab(root, "piece_chest_wood", 1f, new Vector3(0.2f, 0f, 0.1f)))
                {
                    Part(root, PrimitiveType.Cube, new Vector3(0.2f, 0.3f, 0.1f), new Vector3(0.9f, 0.55f, 0.6f),
                        new Vector3(0f, 20f, 0f), new Color(0.4f, 0.27f, 0.14f));
                    Part(root, PrimitiveType.Cube, new Vector3(0.2f, 0.62f, 0.1f), new Vector3(0.95f, 0.12f, 0.65f),
                        new Vector3(0f, 20f, 0f), new Color(0.3f, 0.2f, 0.1f));
                }
                Glow(root, new Color(0.6f, 0.9f, 0.4f), new Vector3(0.2f, 0.9f, 0.1f), 4f, 0.5f); // player beacon at the stash
                break;
            case "refuse":
                // Mound returns false when the mudpile model is unavailable. A squat sphere 2.4
                // across then stands in.
                if (!Mound(root, new Vector3(0f, -0.1f, 0f), 1.1f, 0.55f))
                    Part(root, PrimitiveType.Sphere, new Vector3(0f, 0.2f, 0f), new Vector3(2.4f, 0.9f, 2.4f),
                        Vector3.zero, rot);
                // These three props have no primitive fallback, so each is simply absent when its
                // prefab is unavailable.
                FromPrefab(root, "skeleton_ribcage", 0.9f, new Vector3(0.6f, 0.35f, -0.2f));
                FromPrefab(root, "BigBranch", 1.2f, new Vector3(-0.5f, 0.4f, 0.3f));
                FromPrefab(root, "Charred_Skull", 1f, new Vector3(-0.2f, 0.55f, -0.5f));
                Part(root, PrimitiveType.Sphere, new Vector3(0.3f, 0.5f, 0.4f), new Vector3(0.5f, 0.3f, 0.45f),
                    Vector3.zero, new Color(0.28f, 0.38f, 0.14f)); // hunters' canvas wrap
                Glow(root, new Color(0.55f, 0.9f, 0.3f), new Vector3(0f, 1.1f, 0f), 5f, 0.8f);
                break;
            case "diarystone":
                // The game's Stone model at scale 3.2, or a flattened sphere, with a small flat
                // cube placed beside it.
                if (!FromPrefab(root, "Stone", 3.2f, new Vector3(0f, 0f, 0f)))
                    Part(root, PrimitiveType.Sphere, new Vector3(0f, 0.3f, 0f), new Vector3(1.2f, 0.6f, 1f),
                        Vector3.zero, stone);
                Part(root, PrimitiveType.Cube, new Vector3(0.75f, 0.06f, 0.2f), new Vector3(0.3f, 0.07f, 0.22f),
                    new Vector3(0f, 25f, 0f), new Color(0.4f, 0.28f, 0.16f));
                Glow(root, new Color(0.95f, 0.85f, 0.55f), new Vector3(0.6f, 0.7f, 0.2f), 4f, 0.6f);
                break;
            case "tombstone":
                // The game's own Player_tombstone model; a slab-and-mound fallback otherwise.
                if (!FromPrefab(root, "Player_tombstone", 1f, Vector3.zero))
                {
                    Part(root, PrimitiveType.Cube, new Vector3(0f, 0.5f, 0f), new Vector3(0.8f, 1f, 0.2f),
                        Vector3.zero, stone);
                    Part(root, PrimitiveType.Cube, new Vector3(0f, 0.05f, 0.2f), new Vector3(1.2f, 0.1f, 1.2f),
                        Vector3.zero, rot);
                }
                Glow(root, new Color(0.6f, 0.8f, 0.7f), new Vector3(0f, 1f, 0.3f), 4f, 0.5f);
                break;
            case "banner":
                // The banner case adds no glow or beacon of its own.
                Banner(root, Vector3.zero, 1.1f);
                break;
            case "tablet":
                // A rune stone model when available, otherwise a slab 2 units tall tilted 3°.
                if (!FromPrefab(root, "RuneStone_Bonemass", 1f, Vector3.zero))
                    Part(root, PrimitiveType.Cube, new Vector3(0f, 1f, 0f), new Vector3(1.1f, 2f, 0.3f),
                        new Vector3(0f, 0f, 3f), stone);
                Glow(root, new Color(0.55f, 0.95f, 0.6f), new Vector3(0f, 1.6f, 0.5f), 5f, 0.8f);
                break;
            case "deer":
                // The stag's own body baked from the Deer prefab, lying in a blood pool;
                // a capsule stands in if the prefab is not loaded.
                if (!DeerCorpse(root))
                    Part(root, PrimitiveType.Capsule, new Vector3(0f, 0.5f, 0f), new Vector3(0.7f, 1.1f, 0.7f),
                        new Vector3(0f, 0f, 90f), new Color(0.4f, 0.28f, 0.16f));
                // Radius 3.2 and count 9 give four game decals and four painted splats spread over
                // that circle around the body.
                Blood(root, 3.2f, 9);
                break;
            case "satchel":
                // The mound is flattened to 45% and sits 0.1 low. The sack is placed 0.12 up so it
                // rises out of the mound.
                if (!Mound(root, new Vector3(0f, -0.1f, 0f), 0.8f, 0.45f))
                    Part(root, PrimitiveType.Sphere, new Vector3(0f, 0f, 0f), new Vector3(2.2f, 0.6f, 2.2f),
                        Vector3.zero, rot);
                // A flat dark disc 0.9 across lies beside the mound.
                Part(root, PrimitiveType.Cylinder, new Vector3(0.9f, 0.15f, 0.3f), new Vector3(0.9f, 0.05f, 0.9f),
                    Vector3.zero, new Color(0.18f, 0.12f, 0.07f));
                Sack(root, new Vector3(0f, 0.12f, 0f), 0.85f);
                break;
            case "sign":
                // The game's own sign prefab whenever it is loaded; post-and-plank fallback
                // otherwise.
                if (!FromPrefab(root, "sign", 1.25f, Vector3.zero))
                {
                    Part(root, PrimitiveType.Cylinder, new Vector3(0f, 0.9f, 0f), new Vector3(0.12f, 0.9f, 0.12f),
                        new Vector3(0f, 0f, 8f), dark);
                    Part(root, PrimitiveType.Cube, new Vector3(0f, 1.5f, 0f), new Vector3(0.8f, 0.5f, 0.06f),
                        new Vector3(0f, 0f, 8f), new Color(0.4f, 0.27f, 0.15f));
                }
                Glow(root, new Color(0.95f, 0.86f, 0.62f), new Vector3(0f, 1.1f, 0.2f), 4f, 0.6f);
                break;
            case "hide":
                // TrollHide at scale 2.4, lifted 0.08, or two thin crossed cubes when the prefab
                // is unavailable.
                if (!FromPrefab(root, "TrollHide", 2.4f, new Vector3(0f, 0.08f, 0f)))
                {
                    Part(root, PrimitiveType.Cube, new Vector3(0f, 0.05f, 0f), new Vector3(1.1f, 0.05f, 0.8f),
                        new Vector3(0f, 25f, 0f), new Color(0.5f, 0.38f, 0.25f));
                    Part(root, PrimitiveType.Cube, new Vector3(0.3f, 0.1f, 0.2f), new Vector3(0.5f, 0.06f, 0.4f),
                        new Vector3(0f, -30f, 5f), new Color(0.45f, 0.33f, 0.2f));
                }
                Glow(root, new Color(0.45f, 0.7f, 1f), new Vector3(0f, 0.6f, 0f), 4f, 0.6f);
                break;
            case "toy":
                // The game's own GoblinTotem model as the chewed toy; a two-blob fallback
                // covers first frames.
                if (!FromPrefab(root, "GoblinTotem", 1.4f, new Vector3(0f, 0.2f, 0f)))
                {
                    Part(root, PrimitiveType.Sphere, new Vector3(0f, 0.12f, 0f), new Vector3(0.3f, 0.22f, 0.3f),
                        Vector3.zero, new Color(0.55f, 0.3f, 0.3f));
                    Part(root, PrimitiveType.Sphere, new Vector3(0.12f, 0.2f, 0.05f), new Vector3(0.15f, 0.15f, 0.15f),
                        Vector3.zero, new Color(0.5f, 0.28f, 0.28f));
                }
                Glow(root, new Color(1f, 0.82f, 0.45f), new Vector3(0f, 0.7f, 0f), 5f, 0.8f);
                break;
            case "home":
                // Each successful FromPrefab appends its holder as the root's last child, so the
                // last child is the branch just placed and gets a random yaw. On failure nothing
                // is added and that branch is skipped.
                for (var i = 0; i < 3; i++)
                {
                    if (FromPrefab(root, "BigBranch", 1.4f,
                        new Vector3(UnityEngine.Random.Range(-1.2f, 1.2f), 0.05f, UnityEngine.Random.Range(-1.2f, 1.2f))))
                        root.transform.GetChild(root.transform.childCount - 1).localRotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
                }
                // Six dark boards at random positions within ±1.4, with yaw up to 180° and a small
                // roll.
                for (var i = 0; i < 6; i++) // half-buried boards
                    Part(root, PrimitiveType.Cube, new Vector3(UnityEngine.Random.Range(-1.4f, 1.4f), 0.1f,
                        UnityEngine.Random.Range(-1.4f, 1.4f)), new Vector3(1.4f, 0.12f, 0.16f),
                        new Vector3(0f, UnityEngine.Random.Range(0f, 180f), UnityEngine.Random.Range(-8f, 8f)),
                        new Color(0.12f, 0.1f, 0.08f));
                // A wide flat grey disc, 2.4 across, lies under the boards and branches.
                Part(root, PrimitiveType.Cylinder, new Vector3(0f, 0.02f, 0f), new Vector3(2.4f, 0.01f, 2.4f),
                    Vector3.zero, new Color(0.2f, 0.2f, 0.2f));
                break;
            case "figurine":
                Part(root, PrimitiveType.Cylinder, new Vector3(0f, 0.2f, 0f), new Vector3(0.2f, 0.2f, 0.2f),
                    Vector3.zero, stone);
                Part(root, PrimitiveType.Sphere, new Vector3(0f, 0.5f, 0f), new Vector3(0.22f, 0.22f, 0.22f),
                    Vector3.zero, stone);
                Part(root, PrimitiveType.Cube, new Vector3(0f, 0.02f, 0f), new Vector3(0.5f, 0.04f, 0.5f),
                    Vector3.zero, new Color(0.35f, 0.35f, 0.35f));
                break;
            case "dug":
                // A small mound, 0.4 scale and flattened to 40%, or a squat sphere, with a dark
                // disc set off to one side.
                if (!Mound(root, new Vector3(0f, -0.05f, 0f), 0.4f, 0.4f))
                    Part(root, PrimitiveType.Sphere, new Vector3(0f, 0f, 0f), new Vector3(1.1f, 0.3f, 1.1f),
                        Vector3.zero, rot);
                Part(root, PrimitiveType.Cylinder, new Vector3(0.3f, 0.12f, 0f), new Vector3(0.4f, 0.01f, 0.4f),
                    Vector3.zero, new Color(0.1f, 0.07f, 0.04f));
                break;
            case "bones":
                // One ribcage model; four loose bones if the prefab is not loaded.
                if (FromPrefab(root, "skeleton_ribcage", 0.8f, Vector3.zero)) break;
                // Runs only when the ribcage model was unavailable, because the case breaks early
                // on success.
                for (var i = 0; i < 4; i++)
                    Part(root, PrimitiveType.Capsule, new Vector3(UnityEngine.Random.Range(-0.8f, 0.8f), 0.06f,
                        UnityEngine.Random.Range(-0.8f, 0.8f)), new Vector3(0.07f, 0.35f, 0.07f),
                        new Vector3(90f, UnityEngine.Random.Range(0f, 180f), 0f), pale);
                break;
            case "stag":
                // Blood pool, scattered branches and an antler (real models when the prefabs
                // are loaded).
                Blood(root, 1.6f, 4);
                // m 0 uses BigBranch and m 1 and 2 the smaller branch. A loaded prefab is turned
                // at random through the last-child lookup; otherwise a thin cylinder lies nearly
                // flat at the same spot.
                for (var m = 0; m < 3; m++)
                {
                    var at = new Vector3(UnityEngine.Random.Range(-1f, 1f), 0.12f, UnityEngine.Random.Range(-1f, 1f));
                    if (!FromPrefab(root, m == 0 ? "BigBranch" : "branch", 1f, at))
                        Part(root, PrimitiveType.Cylinder, at, new Vector3(0.06f, 0.6f, 0.06f), new Vector3(80f, UnityEngine.Random.Range(0f, 180f), 0f), dark);
                    else root.transform.GetChild(root.transform.childCount - 1).localRotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
                }
                if (!FromPrefab(root, "Antlers", 1f, new Vector3(1.1f, 0.1f, 0.4f)))
                    Part(root, PrimitiveType.Capsule, new Vector3(1.1f, 0.12f, 0.4f), new Vector3(0.05f, 0.5f, 0.05f),
                        new Vector3(85f, 30f, 20f), pale);
                break;
            case "carcass":
                Blood(root, 1.8f, 5);
                // Carcass body, plus a ribcage model or loose bones.
                Part(root, PrimitiveType.Capsule, new Vector3(0f, 0.25f, 0f), new Vector3(0.5f, 0.7f, 0.5f),
                    new Vector3(90f, 20f, 0f), new Color(0.35f, 0.25f, 0.18f));
                // The body capsule is always added. A loaded ribcage ends the case early, so the
                // three loose bones are only the fallback.
                if (FromPrefab(root, "skeleton_ribcage", 0.7f, new Vector3(0.7f, 0f, 0.3f))) break;
                for (var i = 0; i < 3; i++)
                    Part(root, PrimitiveType.Capsule, new Vector3(UnityEngine.Random.Range(-1f, 1f), 0.06f,
                        UnityEngine.Random.Range(-1f, 1f)), new Vector3(0.06f, 0.3f, 0.06f),
                        new Vector3(90f, UnityEngine.Random.Range(0f, 180f), 0f), pale);
                break;
            case "camp":
                for (var i = 0; i < 7; i++) // campfire ring
                {
                    // Seven stones are spaced evenly, 2π/7 apart, on a ring of radius 0.9.
                    float a = i * Mathf.PI * 2f / 7f;
                    Part(root, PrimitiveType.Sphere, new Vector3(Mathf.Cos(a) * 0.9f, 0.12f, Mathf.Sin(a) * 0.9f),
                        new Vector3(0.3f, 0.22f, 0.3f), Vector3.zero, stone);
                }
                if (!FromPrefab(root, "BigBranch", 1f, new Vector3(0f, 0.08f, 0f)))
                    Part(root, PrimitiveType.Cylinder, new Vector3(0f, 0.1f, 0f), new Vector3(0.25f, 0.5f, 0.25f),
                        new Vector3(90f, 30f, 0f), new Color(0.1f, 0.08f, 0.06f)); // burnt stub
                break;
            // Only a small dark lump, with no light or beacon.
            case "bait":
                Part(root, PrimitiveType.Sphere, new Vector3(0f, 0.08f, 0f), new Vector3(0.18f, 0.12f, 0.18f), // buried bait
                    Vector3.zero, new Color(0.12f, 0.1f, 0.08f));
                break;
            // This is also what any look not matched above gets.
            default: // totem pole
            {
                Part(root, PrimitiveType.Cylinder, new Vector3(0f, 1.6f, 0f), new Vector3(0.14f, 1.6f, 0.14f),
                    Vector3.zero, dark);
                // The pole's top cross-piece with a hanging cloth, and a lower peg:
                Part(root, PrimitiveType.Cylinder, new Vector3(0.45f, 3.1f, 0f),
                    new Vector3(0.03f, 0.45f, 0.03f), new Vector3(0f, 0f, 90f), dark);
                // The cloth hangs from the arm just under its centre at 3.1, and shares the banner
                // texture and material.
                Cloth(root, new Vector3(0.45f, 3.08f, 0.04f), 0.8f, 1.1f);
                Part(root, PrimitiveType.Cylinder, new Vector3(0.2f, 1.3f, 0f),
                    new Vector3(0.03f, 0.25f, 0.03f), new Vector3(0f, 0f, 90f), dark);
                Part(root, PrimitiveType.Sphere, new Vector3(0f, 0.18f, 0.5f), new Vector3(0.55f, 0.32f, 0.5f),
                    Vector3.zero, stone);
                Part(root, PrimitiveType.Sphere, new Vector3(0.1f, 0.42f, 0.5f), new Vector3(0.38f, 0.26f, 0.36f),
                    Vector3.zero, stone);
                // The light is built inline rather than through Glow, orange with range 9 and
                // intensity 1.6, at 2.4 on the pole.
                var lightGo = new GameObject("glow");
                lightGo.transform.SetParent(root.transform, false);
                lightGo.transform.localPosition = new Vector3(0.2f, 2.4f, 0f);
                var l = lightGo.AddComponent<Light>();
                l.type = LightType.Point;
                l.color = new Color(1f, 0.5f, 0.2f);
                l.range = 9f;
                l.intensity = 1.6f;
                l.shadows = LightShadows.None;
                break;
            }
        }
        // The root is returned for the caller to keep or destroy; nothing in this class keeps a
        // reference to it.
        return root;
    }
}
