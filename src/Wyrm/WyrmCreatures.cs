/*
 * Builds every prefab the brinewyrm needs and provides the console commands that spawn it.
 * Register runs once and builds, in order, a poison status effect, a green-tinted projectile, two
 * attack items and two creature forms. Each creature is cloned from a stock creature, stripped of
 * drops, taming, breeding and level visuals, and given the shared body material. The water form is
 * cloned from Serpent and the air form from Hatchling. Both store their results in WaterPrefab and
 * AirPrefab, which the spawn command and the AI read later.
 */
using System;
using System.IO;
using System.Reflection;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace RootsAndRemedies.Foods.Wyrm;

internal static class WyrmCreatures
{
    internal const string WaterId   = "RNR_Brinewyrm";
    internal const string AirId     = "RNR_BrinewyrmAir";
    internal const string PoisonId  = "RNR_BrinePoison";

    internal static GameObject WaterPrefab;
    internal static GameObject AirPrefab;
    /// <summary>
    /// Counts the prefabs added during Register: the projectile, the two attack items and the two
    /// creatures. A full run therefore reaches 5, and the poison status effect is not counted.
    /// </summary>
    internal static int Registered;

    /// <summary>
    /// These defaults apply only until Register reads the configured scales.
    /// </summary>
    private static float waterScale = 0.6f;
    private static float airScale = 2.2f;
    /// <summary>
    /// Built once by BodyMaterial and then shared by both creature forms.
    /// </summary>
    private static Material material;

    /// <summary>
    /// Any exception is caught and passed to error. This covers a missing source prefab, a rejected
    /// item and a resource that is not embedded. Every step after the failure is skipped, so later
    /// prefab fields stay null, and Command reports that case.
    /// </summary>
    internal static void Register(Action<string> error)
    {
        try
        {
            waterScale = Plugin.Instance.WyrmWaterScale.Value;
            airScale = Plugin.Instance.WyrmAirScale.Value;
            // The order matters. The spit item's edit stores the projectile clone, and both items
            // must exist before Water and Air list them as default items.
            Poison();
            GameObject projectile = Projectile();
            // Both attacks reset m_damagesPerLevel, so the damage set here does not grow with
            // creature level.
            GameObject bite = Item("Serpent_attack", "RNR_Brinewyrm_bite",
                s => { s.m_damages = new HitData.DamageTypes { m_slash = 90f }; s.m_damagesPerLevel = default; });
            GameObject spit = Item("hatchling_spit_cold", "RNR_Brinewyrm_spit",
                s => { s.m_damages = new HitData.DamageTypes { m_blunt = 25f }; s.m_damagesPerLevel = default; s.m_aiAttackInterval = Plugin.Instance.WyrmSpitInterval.Value; s.m_attack.m_attackProjectile = projectile; });
            WaterPrefab = Water(bite);
            AirPrefab = Air(spit);
            Plugin.Instance.LogInfo($"R&R Brinewyrm: registered ({Registered} prefabs)");
        }
        catch (Exception e) { error("Brinewyrm: " + e); }
    }

    private static void Poison()
    {
        // Registered under PoisonId so the projectile can refer to it by name.
        RnrBrinePoison se = ScriptableObject.CreateInstance<RnrBrinePoison>();
        se.name = PoisonId;
        se.m_name = "$se_poison_name";
        se.m_tooltip = "Poison";
        se.m_damageInterval = 1f;
        se.m_baseTTL = 10f;
        se.m_TTLPerDamagePlayer = 0f;
        se.m_TTLPerDamage = 0f;
        se.m_TTLPower = 1f;
        ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(se, false));
    }

    private static GameObject Projectile()
    {
        GameObject cold = PrefabManager.Instance.GetPrefab("hatchling_cold_projectile");
        if (!cold)
        {
            throw new Exception("hatchling_cold_projectile missing");
        }
        GameObject go = PrefabManager.Instance.CreateClonedPrefab("RNR_brine_projectile", cold);
        Projectile projectile = go.GetComponent<Projectile>();
        // The projectile applies the poison by name when it hits.
        projectile.m_statusEffect = PoisonId;
        GameObject burst = PrefabManager.Instance.GetPrefab("fx_BonemawSerpent_Spit_Hit");
        // The stock hit effects are replaced only when the burst prefab exists. Otherwise the
        // cloned effects stay.
        if (burst)
        {
            projectile.m_hitEffects = new EffectList
            {
                m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = burst, m_enabled = true, m_variant = -1 } }
            };
        }

        // Recolours every particle start colour green. Colour over lifetime is recoloured only
        // where that module is enabled, and inactive children are included.
        foreach (ParticleSystem particle in go.GetComponentsInChildren<ParticleSystem>(true))
        {
            ParticleSystem.MainModule main = particle.main;
            main.startColor = Green(main.startColor);
            ParticleSystem.ColorOverLifetimeModule over = particle.colorOverLifetime;
            if (over.enabled)
            {
                over.color = Green(over.color);
            }
        }
        foreach (Light light in go.GetComponentsInChildren<Light>(true))
        {
            light.color = new Color(0.35f, 1f, 0.25f);
        }
        foreach (TrailRenderer trail in go.GetComponentsInChildren<TrailRenderer>(true))
        {
            trail.colorGradient = Green(trail.colorGradient);
        }
        foreach (ParticleSystemRenderer renderer in go.GetComponentsInChildren<ParticleSystemRenderer>(true))
        {
            // The renderer gets a new copy built from the shared material, so the stock
            // projectile's material is left as it was.
            renderer.material = Greened(renderer.sharedMaterial);
        }

        PrefabManager.Instance.AddPrefab(new CustomPrefab(go, false));
        Registered++;
        return go;
    }

    // Keep the colour's lightness, move the hue to green.
    private static Material Greened(Material source)
    {
        if (!source)
        {
            return source;
        }
        Material material = new Material(source);
        foreach (string property in new[] { "_Color", "_TintColor", "_BaseColor", "_EmissionColor" })
        {
            if (material.HasProperty(property))
            {
                Color color = material.GetColor(property);
                // The 0.4 floor keeps dark colours visible. For example, (0.2, 0.1, 0.1) gives
                // lightness 0.4 and becomes (0.14, 0.4, 0.1).
                float lightness = Mathf.Max(color.r, color.g, color.b, 0.4f);
                material.SetColor(property, new Color(lightness * 0.35f, lightness, lightness * 0.25f, color.a));
            }
        }
        return material;
    }

    private static Color Tint(Color c)
    {
        // This uses the same mapping as Greened but with a 0.45 floor. For example, (0.9, 0.3,
        // 0.1, 0.5) becomes (0.315, 0.9, 0.225, 0.5), and alpha is kept.
        float lightness = Mathf.Max(c.r, c.g, c.b, 0.45f);
        return new Color(lightness * 0.35f, lightness, lightness * 0.25f, c.a);
    }

    private static ParticleSystem.MinMaxGradient Green(ParticleSystem.MinMaxGradient g)
    {
        // Each gradient mode keeps its shape with green colours. Any other mode, such as random
        // colour, falls back to one flat green.
        return g.mode switch
        {
            ParticleSystemGradientMode.Color => new ParticleSystem.MinMaxGradient(Tint(g.color)),
            ParticleSystemGradientMode.TwoColors => new ParticleSystem.MinMaxGradient(Tint(g.colorMin), Tint(g.colorMax)),
            ParticleSystemGradientMode.Gradient => new ParticleSystem.MinMaxGradient(Green(g.gradient)),
            ParticleSystemGradientMode.TwoGradients => new ParticleSystem.MinMaxGradient(Green(g.gradientMin), Green(g.gradientMax)),
            _ => new ParticleSystem.MinMaxGradient(new Color(0.35f, 1f, 0.25f)),
        };
    }

    private static Gradient Green(Gradient g)
    {
        // Builds a new Gradient from the copied key array and keeps the alpha keys and blend mode,
        // so the source gradient is not changed.
        Gradient result = new Gradient();
        GradientColorKey[] colors = g.colorKeys;
        for (int i = 0; i < colors.Length; i++)
        {
            colors[i].color = Tint(colors[i].color);
        }
        result.SetKeys(colors, g.alphaKeys);
        result.mode = g.mode;
        return result;
    }

    /// <summary>
    /// Clones an item prefab and gives it its own SharedData, so that edit changes only the clone
    /// and not the source item.
    /// </summary>
    private static GameObject Item(string source, string name, Action<ItemDrop.ItemData.SharedData> edit)
    {
        GameObject original = PrefabManager.Instance.GetPrefab(source);
        if (!original)
        {
            throw new Exception("Missing " + source);
        }
        GameObject go = PrefabManager.Instance.CreateClonedPrefab(name, original);
        ItemDrop.ItemData.SharedData baseShared = original.GetComponent<ItemDrop>().m_itemData.m_shared;
        ItemDrop.ItemData.SharedData shared = new ItemDrop.ItemData.SharedData();
        // Copies every instance field one by one, including private ones. The copy is shallow, so
        // reference-typed fields still point at the source's objects.
        foreach (FieldInfo field in typeof(ItemDrop.ItemData.SharedData).GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
        {
            field.SetValue(shared, field.GetValue(baseShared));
        }
        // m_attack is replaced with the result of Clone before edit runs, because the spit edit
        // writes m_attackProjectile into it.
        shared.m_attack = baseShared.m_attack.Clone();
        go.GetComponent<ItemDrop>().m_itemData = new ItemDrop.ItemData { m_shared = shared, m_dropPrefab = go, m_stack = 1 };
        // edit runs after the new ItemData holds shared, so its changes land in the registered
        // item.
        edit(shared);
        if (!ItemManager.Instance.AddItem(new CustomItem(go, false)))
        {
            throw new Exception("Item rejected: " + name);
        }
        Registered++;
        return go;
    }

    /// <summary>
    /// Only the first call builds the material, which is then cached and returned to both creature
    /// forms.
    /// </summary>
    private static Material BodyMaterial(GameObject creature)
    {
        if (material)
        {
            return material;
        }
        SkinnedMeshRenderer vanilla = creature.GetComponentInChildren<SkinnedMeshRenderer>(true);
        if (!vanilla || !vanilla.sharedMaterial)
        {
            throw new Exception("No creature material to copy");
        }
        // The copy starts from the given creature's skinned material, which keeps its shader.
        material = new Material(vanilla.sharedMaterial) { name = "RNR Brinewyrm" };

        using Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("RNR.GardenGeometry.tex_wyrm.png");
        if (stream is null)
        {
            throw new Exception("tex_wyrm.png is not embedded");
        }
        byte[] bytes = new byte[stream.Length];
        stream.Read(bytes, 0, bytes.Length);
        // The 2×2 size is only a starting size, because LoadImage resizes the texture to the
        // embedded PNG.
        Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, true) { name = "RNR Brinewyrm", wrapMode = TextureWrapMode.Clamp, anisoLevel = 4 };
        ImageConversion.LoadImage(texture, bytes);
        material.SetTexture("_MainTex", texture);
        material.SetTextureScale("_MainTex", Vector2.one);
        material.SetTextureOffset("_MainTex", Vector2.zero);
        OnlyTexture(material);
        return material;
    }

    /// <summary>
    /// The Brinewyrm's material and the stone beasts' (StoneKit.CreateMaterial) are finished alike.
    /// </summary>
    internal static void OnlyTexture(Material material)
    {
        // Clears the stock detail maps and their keywords, and sets the colours to white. This
        // leaves the embedded texture as the only source of colour.
        foreach (string map in new[] { "_SkinBumpMap", "_BumpMap", "_MetallicGlossMap", "_EmissionMap", "_ChestTex", "_LegsTex" })
        {
            if (material.HasProperty(map))
            {
                material.SetTexture(map, null);
            }
        }
        foreach (string keyword in new[] { "_NORMALMAP", "_METALLICGLOSSMAP", "_EMISSION" })
        {
            material.DisableKeyword(keyword);
        }
        foreach (string color in new[] { "_Color", "_BaseColor", "_SkinColor" })
        {
            if (material.HasProperty(color))
            {
                material.SetColor(color, Color.white);
            }
        }
    }

    /// <summary>
    /// Clones source into a creature with the given id. The clone gets the configured health, the
    /// Serpent's faction and the given attacks as its only default items, with no random gear. It
    /// throws if source has no Humanoid.
    /// </summary>
    private static GameObject Creature(string id, string source, GameObject[] attacks, float scale, bool air)
    {
        GameObject go = PrefabManager.Instance.CreateClonedPrefab(id, source);
        Humanoid humanoid = go.GetComponent<Humanoid>();
        if (!humanoid)
        {
            throw new Exception(source + " is not a Humanoid");
        }
        Humanoid serpent = PrefabManager.Instance.GetPrefab("Serpent").GetComponent<Humanoid>();
        humanoid.m_name = "Brinewyrm";
        humanoid.m_health = Plugin.Instance.WyrmHealth.Value;
        humanoid.m_boss = false;
        humanoid.m_faction = serpent.m_faction;
        humanoid.m_defaultItems = attacks;
        humanoid.m_randomWeapon = new GameObject[0];
        humanoid.m_randomArmor = new GameObject[0];
        humanoid.m_randomShield = new GameObject[0];

        // Removes loot, level visuals, LOD switching, taming and breeding inherited from the stock
        // creature.
        CharacterDrop drop = go.GetComponent<CharacterDrop>();
        if (drop)
        {
            drop.m_drops.Clear();
        }
        foreach (LevelEffects level in go.GetComponentsInChildren<LevelEffects>(true))
        {
            UnityEngine.Object.DestroyImmediate(level);
        }
        foreach (LODGroup lod in go.GetComponentsInChildren<LODGroup>(true))
        {
            UnityEngine.Object.DestroyImmediate(lod);
        }
        foreach (Tameable tame in go.GetComponentsInChildren<Tameable>(true))
        {
            UnityEngine.Object.DestroyImmediate(tame);
        }
        foreach (Procreation breed in go.GetComponentsInChildren<Procreation>(true))
        {
            UnityEngine.Object.DestroyImmediate(breed);
        }
        // Hides only the stock mesh renderers. Other renderers, such as particles, keep drawing.
        foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>(true))
        {
            if (renderer is SkinnedMeshRenderer or MeshRenderer)
            {
                renderer.enabled = false;
            }
        }
        foreach (Animator animator in go.GetComponentsInChildren<Animator>(true))
        {
            // Animators keep running even when the creature is off screen.
            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        }

        if (air)
        {
            // With these values the air form takes off with certainty and never lands.
            BaseAI ai = go.GetComponent<MonsterAI>();
            ai.m_chanceToLand = 0f;
            ai.m_groundDuration = 0f;
            ai.m_airDuration = 99999f;
            ai.m_chanceToTakeoff = 1f;
        }
        go.transform.localScale = Vector3.one * scale;
        // The rig receives the inverse of the scale. For example, 2.2 gives about 0.4545 and 0.6
        // gives about 1.667.
        WyrmRig.Build(go, BodyMaterial(PrefabManager.Instance.GetPrefab("Serpent")), 1f / scale);
        go.AddComponent<WyrmBrain>().Air = air;
        PrefabManager.Instance.AddPrefab(new CustomPrefab(go, false));
        Registered++;
        return go;
    }

    private static GameObject Water(GameObject bite)
    {
        GameObject taunt = PrefabManager.Instance.GetPrefab("Serpent_taunt");
        // The taunt is added as a second attack only when the Serpent_taunt prefab exists.
        return Creature(WaterId, "Serpent", taunt ? new[] { bite, taunt } : new[] { bite }, waterScale, false);
    }

    private static GameObject Air(GameObject spit)
    {
        return Creature(AirId, "Hatchling", new[] { spit }, airScale, true);
    }

    /// <summary>
    /// Returns false for anything other than "encounter" or "spawn wyrm [air]". Once the command
    /// matches, it returns true even when it only prints an error message.
    /// </summary>
    internal static bool Command(string[] args, Terminal context)
    {
        if (args.Length >= 1 && args[0] == "encounter")
        {
            Player source = Player.m_localPlayer;
            if (!source || !SeaEncounterRunner.Instance)
            {
                context.AddString("Enter a world first.");
                return true;
            }
            // The test encounter starts 40 m in front of the player.
            SeaEncounterRunner.Instance.StartTest(source.transform.position + source.transform.forward * 40f);
            context.AddString("Test encounter 40 m ahead of you: shoal now, then stay within 15 m for 5 s.");
            return true;
        }
        if (args.Length < 2 || args[0] != "spawn" || args[1] != "wyrm")
        {
            return false;
        }
        Player player = Player.m_localPlayer;
        if (!player || !ZNetScene.instance)
        {
            context.AddString("Enter a world first.");
            return true;
        }
        // Only the exact third argument "air" selects the air form.
        bool air = args.Length > 2 && args[2] == "air";
        GameObject prefab = air ? AirPrefab : WaterPrefab;
        if (!prefab)
        {
            context.AddString("Brinewyrm is not registered; see the log.");
            return true;
        }
        Vector3 at = player.transform.position + player.transform.forward * 22f;
        // The creature is placed on whichever is higher, the ground or the water surface. For
        // example, ground at -30 and water at 30 give y 30, and the air form adds 8 for a y of 38.
        at.y = Mathf.Max(ZoneSystem.instance.GetGroundHeight(at), Floating.GetLiquidLevel(at, 1f, LiquidType.All)) + (air ? 8f : 0f);
        // The creature turns to face the player.
        UnityEngine.Object.Instantiate(prefab, at, Quaternion.LookRotation(-player.transform.forward));
        context.AddString("Spawned Brinewyrm (" + (air ? "air" : "water") + ").");
        return true;
    }
}
