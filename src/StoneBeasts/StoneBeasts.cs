/*
 * Spawns and registers stone creatures. StoneCommand parses `rnr spawn stag|greyling [n]` and
 * places up to ten copies of an already registered prefab in front of the local player. StagPose
 * and GreylingPose are fixed tables of bone names with sculpted rotations, plus scale, length and
 * twist factors. StoneGreyling.Register copies the Greyling prefab into StoneKit's storage object.
 * It gives the copy Seeker-based health and three new blunt weapons, stretches the bones, fills
 * RnrGreylingBehaviour's pose arrays, and reskins it. It then scales the collider, builds a
 * ragdoll and registers everything. Register must have run in the current scene before the command
 * can find RNR_StoneGreyling; otherwise the command reports that the prefab is not registered.
 * StoneStag.Register copies the Deer the same way, in StagPose's pose and the stone skin.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;
using RootsAndRemedies.Foods.Wyrm;

namespace RootsAndRemedies.Foods.StoneBeasts;

/// <summary>
/// Terminal spawner for the stone beasts: `rnr spawn stag|greyling [1-10]`.
/// </summary>
internal static class StoneCommand
{
    /// <summary>
    /// Returns false only when the arguments are not a spawn of stag or greyling, so the caller can
    /// try other handlers; every other path prints a message and returns true.
    /// </summary>
    internal static bool Run(string[] args, Terminal context)
    {
        // && binds tighter than ||, so the last test rejects any second word other than "stag" or
        // "greyling".
        if (args.Length < 2 || args[0] != "spawn" || args[1] != "stag" && args[1] != "greyling") return false;
        Player player = Player.m_localPlayer;
        if (!player || !ZNetScene.instance) { context.AddString("Enter a world first."); return true; }
        int count = 1;
        // With no count argument, count stays 1; a failed parse leaves count at 0, which also
        // prints the usage line.
        if (args.Length > 2 && (!int.TryParse(args[2], out count) || count < 1 || count > 10))
        {
            context.AddString("rnr spawn " + args[1] + " [1-10]"); return true;
        }
        string which = args[1] == "stag" ? "RNR_StoneStag" : "RNR_StoneGreyling";
        GameObject prefab = ZNetScene.instance.GetPrefab(which);
        if (!prefab) { context.AddString(which + " is not registered; see the log."); return true; }
        for (int i = 0; i < count; i++)
        {
            // Copies form rows of three: i / 3 picks the row at 6, 9, 12 or 15 m ahead, and i % 3
            // - 1 picks a column 2.5 m left, centre or right; i = 4 lands 9 m ahead in the centre.
            Vector3 pos = player.transform.position + player.transform.forward * (6f + i / 3 * 3f)
                        + player.transform.right * ((i % 3 - 1) * 2.5f);
            // Each copy sits 0.2 m above the terrain height at its own spot.
            pos.y = ZoneSystem.instance.GetGroundHeight(pos) + 0.2f;
            // Every copy is turned to face the player.
            UnityEngine.Object.Instantiate(prefab, pos, Quaternion.LookRotation(-player.transform.forward));
        }
        context.AddString("Spawned " + count + " x " + which + ".");
        return true;
    }
}

/// <summary>
/// Sculpted rest rotations for the Stone Stag's spine, neck and head.
/// </summary>
internal static class StagPose
{
    internal const float RigScale = 0.57f;
    internal struct Bone
    {
        public string Name;
        public Quaternion Sculpt;
        public float Untwist;   // how much of the bind twist to pass through
        public Bone(string name, Quaternion sculpt, float untwist) { Name = name; Sculpt = sculpt; Untwist = untwist; }
    }

    internal const float HeadYaw = -77.005f;

    /// <summary>
    /// Each entry pairs a bone name with a sculpted rotation; the Untwist share of the bind twist
    /// rises from 0.2 at the spine bone to 1 at the head.
    /// </summary>
    internal static readonly Bone[] Bones =
    {
        new Bone("DEF-spine.006", new Quaternion(-0.29344f, -0.033587f, 0.008712f, 0.955348f), 0.2f),
        new Bone("DEF-neck.001",  new Quaternion(-0.110128f, -0.053173f, 0.050211f, 0.991223f), 0.5f),
        new Bone("DEF-neck.004",  new Quaternion(-0.271901f, -0.106039f, 0.070342f, 0.953875f), 0.75f),
        new Bone("DEF-head",      new Quaternion(-0.100869f, -0.617358f, -0.080242f, 0.776051f), 1f),
    };
}

/// <summary>
/// The Stone Greyling's pose: each bone's length factor and its stone rotation.
/// </summary>
internal static class GreylingPose
{
    internal const float RigScale = 1.1f;
    internal const float StoneDrop = 0.3f;

    /// <summary>
    /// Register multiplies the bone's local position by Length and hands Stone to
    /// RnrGreylingBehaviour.
    /// </summary>
    internal struct Bone
    {
        public string Name;
        public float Length;
        public Quaternion Stone;
        public Bone(string name, float length, Quaternion stone) { Name = name; Length = length; Stone = stone; }
    }

    /// <summary>
    /// Every name must exist in the Greyling's hierarchy, or Register throws; the array index is
    /// also the index into RnrGreylingBehaviour's arrays. Left and right rotations mirror with y
    /// and z negated, but their lengths differ.
    /// </summary>
    internal static readonly Bone[] Bones =
    {
        new Bone("root",       1f,      new Quaternion(0f, 0f, 0f, 1f)),
        new Bone("spine1",     1f,      new Quaternion(0.525731f, 0f, 0f, 0.850651f)),
        new Bone("spine2",     0.7846f, new Quaternion(0.707241f, 0f, 0f, 0.706973f)),
        new Bone("spine3",     0.7606f, new Quaternion(0.395643f, 0f, 0f, 0.918404f)),
        new Bone("head",       0.8785f, new Quaternion(0.542183f, 0f, 0f, 0.84026f)),
        new Bone("l_hip",      1f,      new Quaternion(0f, -0.051579f, 0.084612f, 0.995078f)),
        new Bone("l_leg1",     0.8006f, new Quaternion(-0.424907f, -0.06169f, -0.049316f, 0.901785f)),
        new Bone("l_leg2",     0.6175f, new Quaternion(0.440854f, -0.072472f, -0.0851f, 0.890592f)),
        new Bone("l_foot",     1.2555f, new Quaternion(0.976498f, -0.049598f, -0.154389f, 0.141972f)),
        new Bone("l_shoulder", 0.8785f, new Quaternion(0.387033f, 0.062178f, -0.054818f, 0.918332f)),
        new Bone("l_arm1",     1.2539f, new Quaternion(0.330772f, -0.089833f, 0.511605f, 0.787896f)),
        new Bone("l_arm2",     0.6878f, new Quaternion(-0.238102f, 0.639294f, 0.35277f, 0.64044f)),
        new Bone("l_hand",     0.7366f, new Quaternion(-0.128376f, 0.737912f, 0.471299f, 0.465707f)),
        new Bone("r_hip",      1f,      new Quaternion(0f, 0.051579f, -0.084612f, 0.995078f)),
        new Bone("r_leg1",     0.9038f, new Quaternion(-0.424907f, 0.06169f, 0.049316f, 0.901785f)),
        new Bone("r_leg2",     0.6118f, new Quaternion(0.440854f, 0.072472f, 0.0851f, 0.890592f)),
        new Bone("r_foot",     1.0528f, new Quaternion(0.976498f, 0.049598f, 0.154389f, 0.141972f)),
        new Bone("r_shoulder", 0.8785f, new Quaternion(0.387033f, -0.062178f, 0.054818f, 0.918332f)),
        new Bone("r_arm1",     1.4655f, new Quaternion(0.330772f, 0.089833f, -0.511605f, 0.787896f)),
        new Bone("r_arm2",     0.6767f, new Quaternion(-0.238102f, -0.639294f, -0.35277f, 0.64044f)),
        new Bone("r_hand",     1.0098f, new Quaternion(-0.128376f, -0.737912f, -0.471299f, 0.465707f)),
    };
}

/// <summary>
/// The Stone Greyling: a Greyling rebuilt in stone with Seeker-level stats, three blunt
/// attacks, a stone pose and stone drops; spawned with `rnr spawn greyling [1-10]`.
/// </summary>
internal static class StoneGreyling
{
    /// <summary>
    /// StoneCommand looks up this same name through ZNetScene.
    /// </summary>
    internal const string PrefabName = "RNR_StoneGreyling";

    /// <summary>
    /// Report returns this text until Register finishes; if Register throws part way, the text
    /// stays as it is.
    /// </summary>
    private static string report = "Stone Greyling nie jest zarejestrowany.";

    internal static string Report() => report;

    /// <summary>
    /// Describes one generated weapon. Its AI fields set when the creature picks the attack, and
    /// Range, Angle, Stagger and Force set how the hit lands.
    /// </summary>
    private struct AttackSpec
    {
        public string Suffix;
        public string SeekerItem;
        public float Fallback;     // used if the authored item is missing
        public float AiRange;      // engage distance
        public float AiRangeMin;   // minimum distance for the attack
        public float AiInterval;
        public float Range;
        public float Angle;
        public float Stagger;
        public float Force;
    }

    internal static void Register(ZNetScene scene)
    {
        // the base is the Greyling prefab itself
        GameObject src = StoneKit.Need(scene, "Greyling");
        // level reference for health and damage modifiers
        GameObject seeker = StoneKit.Need(scene, "Seeker");
        GameObject warrior = StoneKit.Need(scene, "JotunWarrior");
        GameObject stoneGolem = scene.GetPrefab("StoneGolem");
        GameObject stone = scene.GetPrefab("Stone");

        // Register throws here if StoneKit's storage object has not been created yet.
        GameObject store = StoneKit.storage ?? throw new InvalidOperationException("storage missing.");
        var pool = StoneKit.owned;
        Character template = seeker.GetComponent<Character>() ?? throw new InvalidOperationException("Seeker is not a Character.");
        // If the Seeker has no Humanoid, kit is empty and every attack keeps its Fallback damage.
        GameObject[] kit = seeker.GetComponent<Humanoid>() != null ? seeker.GetComponent<Humanoid>().m_defaultItems : new GameObject[0];

        Material skin = StoneKit.CreateMaterial(stoneGolem, warrior, "greyling5.jpg", "greyling5_n.png", true);
        var body = StoneKit.MeshData.Read("greyling5_body.bin");

        GameObject go = UnityEngine.Object.Instantiate(src, store.transform, false);
        go.name = PrefabName;

        var humanoid = go.GetComponent<Humanoid>() ?? throw new InvalidOperationException("Greyling is not a Humanoid.");
        humanoid.m_name = "Stone Greyling";
        humanoid.m_faction = StoneKit.CultistFaction(scene);
        // Seeker-based health: a Seeker with 500 HP would give 400.
        humanoid.m_health = template.m_health * 0.8f;
        humanoid.m_damageModifiers = template.m_damageModifiers;
        humanoid.m_staggerDamageFactor = template.m_staggerDamageFactor;
        // stone does not mind fire
        humanoid.m_tolerateFire = true;

        // hits on it look like hits on the Stone Golem
        var golemCharacter = stoneGolem != null ? stoneGolem.GetComponent<Character>() : null;
        // When the StoneGolem prefab is missing, the Greyling's own hit effects stay.
        if (golemCharacter != null) humanoid.m_hitEffects = golemCharacter.m_hitEffects;

        var ai = go.GetComponent<MonsterAI>();
        if (ai != null)
        {
            // it never flees and does not shy away from fire
            ai.m_fleeIfLowHealth = 0f;
            ai.m_fleeTimeSinceHurt = 30f;
            ai.m_avoidFire = false;
            ai.m_afraidOfFire = false;
        }

        // The components are removed from the clone and from its inactive children.
        // DestroyImmediate removes them at once, so later GetComponentsInChildren calls no longer
        // find them.
        foreach (var e in go.GetComponentsInChildren<LevelEffects>(true)) UnityEngine.Object.DestroyImmediate(e);
        foreach (var lod in go.GetComponentsInChildren<LODGroup>(true)) UnityEngine.Object.DestroyImmediate(lod);
        // it drops stone instead of the Greyling's loot
        var drop = go.GetComponent<CharacterDrop>();
        if (drop != null)
        {
            drop.m_drops.Clear();
            // Two to four Stone always drop (chance 1); without a Stone prefab the creature drops
            // nothing.
            if (stone != null) drop.m_drops.Add(new CharacterDrop.Drop { m_prefab = stone, m_amountMin = 2, m_amountMax = 4, m_chance = 1f });
        }

        // The builder collects a summary that becomes the report and is logged at the end.
        var dump = new System.Text.StringBuilder();
        dump.AppendLine("Stone Greyling (base Greyling x" + GreylingPose.RigScale + ", level reference Seeker)");
        dump.AppendLine($"Faction {humanoid.m_faction} (Fenring Cultist)");
        dump.AppendLine($"HP {humanoid.m_health:0} (80% of {template.m_health}), below 20% HP turns to stone and mends to 75% in 7 s (at most once per 30 s)");
        // The first non-null default item of the Greyling is the template all three attacks are
        // copied from; Register throws if there is none.
        var weapon = humanoid.m_defaultItems.FirstOrDefault(i => i != null) ?? throw new InvalidOperationException("Greyling attack item missing.");
        var weaponDrop = weapon.GetComponent<ItemDrop>();

        // three attacks, each a copy of the Greyling's own weapon with its own
        // damage, reach and AI timing
        var specs = new[]
        {
            new AttackSpec { Suffix = "quick",  SeekerItem = "seeker_pincers",   Fallback = 90f,  AiRange = 1.8f, AiRangeMin = 0f, AiInterval = 2f, Range = 2.0f, Angle = 90f, Stagger = 1.0f, Force = 30f },
            new AttackSpec { Suffix = "strike", SeekerItem = "seeker_groundslam", Fallback = 100f, AiRange = 2.4f, AiRangeMin = 0f, AiInterval = 5f, Range = 2.6f, Angle = 35f, Stagger = 1.5f, Force = 70f },
            new AttackSpec { Suffix = "rush",   SeekerItem = "seeker_claw_left",  Fallback = 120f, AiRange = 7f,   AiRangeMin = 3f, AiInterval = 8f, Range = 2.4f, Angle = 60f, Stagger = 1.3f, Force = 60f },
        };

        var items = new List<GameObject>();
        foreach (var spec in specs)
        {
            GameObject item = UnityEngine.Object.Instantiate(weapon, store.transform, false);
            item.name = "RNR_StoneGreyling_" + spec.Suffix;
            var itemDrop = item.GetComponent<ItemDrop>();
            itemDrop.m_itemData = weaponDrop.m_itemData.Clone();
            // SharedData is shallow-copied by reflection so that changing damages, ranges and
            // force here leaves the Greyling weapon's own shared data untouched.
            var shared = (ItemDrop.ItemData.SharedData)typeof(object)
                .GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(weaponDrop.m_itemData.m_shared, null);
            // The shallow copy still shares the attack object, so the attack is cloned too before
            // its range, angle and stagger change.
            shared.m_attack = shared.m_attack.Clone();
    var source = kit.FirstOrDefault(i => i != null && i.name == spec.SeekerItem);
            float blunt = source != null ? StoneKit.CharacterDamage(source.GetComponent<ItemDrop>().m_itemData.m_shared.m_damages) : spec.Fallback; if (blunt <= 0f) blunt = spec.Fallback;
            // The damage each item carries is set by suffix: quick 82, strike 90, rush 105.
            blunt = spec.Suffix == "quick" ? 82f : (spec.Suffix == "strike" ? 90f : 105f);
            shared.m_damages = new HitData.DamageTypes { m_blunt = blunt };
            shared.m_damagesPerLevel = default;         // no per-level growth
            shared.m_attackForce = spec.Force;
            shared.m_aiAttackRange = spec.AiRange;
            shared.m_aiAttackRangeMin = spec.AiRangeMin;
            shared.m_aiAttackInterval = spec.AiInterval;
            // All three attacks share a 15° AI facing limit.
            shared.m_aiAttackMaxAngle = 15f;
            shared.m_attack.m_attackRange = spec.Range;
            shared.m_attack.m_attackAngle = spec.Angle;
            shared.m_attack.m_staggerMultiplier = spec.Stagger;
            itemDrop.m_itemData.m_shared = shared;
            // Each item becomes its own drop prefab.
            itemDrop.m_itemData.m_dropPrefab = item;
            items.Add(item);
            dump.AppendLine($"  {item.name}: blunt {blunt:0.0} ({spec.SeekerItem}), ai range {spec.AiRangeMin}-{spec.AiRange}, interval {spec.AiInterval}");
        }
        // Collected so that RegisterItems can add these prefabs to the ObjectDB at the end.
        StoneKit.itemPrefabs.AddRange(items);
        humanoid.m_defaultItems = items.ToArray();
        // Emptying the random gear lists leaves the three new items as the creature's only
        // weapons.
        humanoid.m_randomWeapon = new GameObject[0];
        humanoid.m_randomArmor = new GameObject[0];
        humanoid.m_randomShield = new GameObject[0];
        humanoid.m_randomSets = new Humanoid.ItemSet[0];

        humanoid.m_deathEffects = StoneKit.BuildDeathEffects(humanoid.m_deathEffects, null);
        var animator = go.GetComponentInChildren<Animator>(true)
            ?? throw new InvalidOperationException("Greyling Animator missing.");
        Transform visual = animator.transform;
        // scale the rig, not its animations
        visual.localScale *= GreylingPose.RigScale;
        var map = new Dictionary<string, Transform>();
        // When several transforms share a name, the first one found is kept.
        foreach (var t in go.GetComponentsInChildren<Transform>(true))
            if (!map.ContainsKey(t.name)) map[t.name] = t;
        // bone table for the stone pose
        var behaviour = go.AddComponent<RnrGreylingBehaviour>();
        int boneCount = GreylingPose.Bones.Length;
        behaviour.Bones = new Transform[boneCount]; behaviour.LocalPos = new Vector3[boneCount];
        behaviour.Lengths = new float[boneCount]; behaviour.Rest = new Quaternion[boneCount]; behaviour.Stone = new Quaternion[boneCount];
        for (int i = 0; i < boneCount; i++)
        {
            if (!map.TryGetValue(GreylingPose.Bones[i].Name, out var bone))
                throw new InvalidOperationException("Greyling bone missing: " + GreylingPose.Bones[i].Name);
            // The stretch changes the copied prefab, so every spawn inherits it; LocalPos records
            // the stretched position.
            bone.localPosition *= GreylingPose.Bones[i].Length;
            behaviour.Bones[i]    = bone;
            behaviour.LocalPos[i] = bone.localPosition;
            behaviour.Lengths[i]  = GreylingPose.Bones[i].Length;
            behaviour.Stone[i]    = GreylingPose.Bones[i].Stone;
        }
        // Rest rotations are stored relative to the root's rotation, taken after every bone has
        // been stretched.
        var inv = Quaternion.Inverse(go.transform.rotation);
        for (int i = 0; i < boneCount; i++) behaviour.Rest[i] = inv * behaviour.Bones[i].rotation;
        behaviour.Visual = visual;
        behaviour.VisualPos = visual.localPosition;
        behaviour.Drop = GreylingPose.StoneDrop;
        // These names must match the items built above, "RNR_StoneGreyling_" plus the suffix.
        behaviour.RushItem = "RNR_StoneGreyling_rush";
        behaviour.QuickItem = "RNR_StoneGreyling_quick";
        StoneKit.ApplySkin(go, body, skin, pool, null);
        // The animator keeps running while the creature is off screen.
        animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        // the collider grows with the rig
        var capsule = go.GetComponent<CapsuleCollider>();
        if (capsule != null)
        {
            capsule.radius *= GreylingPose.RigScale;
            capsule.height *= GreylingPose.RigScale;
            // Centring at half the height puts the capsule's bottom at the root; a height of 2
            // becomes 2.2 with its centre at 1.1.
            capsule.center = new Vector3(0f, capsule.height * 0.5f, 0f);
        }
        go.AddComponent<RnrStoneCreature>();

        // The weapon items are registered in the scene before the creature that carries them.
        foreach (var item in items) StoneKit.RegisterScene(scene, item);
        var ragdoll = StoneKit.BuildRagdoll(scene, src, go, "RNR_StoneGreyling_Ragdoll", body, skin, visual.name,
            GreylingPose.RigScale, GreylingPose.Bones.Select(b => new KeyValuePair<string, float>(b.Name, b.Length)));
        humanoid.m_deathEffects = StoneKit.BuildDeathEffects(humanoid.m_deathEffects, ragdoll);
        StoneKit.RegisterScene(scene, go);

        StoneKit.RegisterItems(ObjectDB.instance);
        // The placeholder report is replaced only when the whole registration has succeeded.
        report = dump.ToString().TrimEnd();
        StoneKit.Log.LogInfo(report);
    }
}

/// <summary>
/// The Stone Stag: the game's Deer in stone, its spine, neck and head set to StagPose's sculpted
/// rotations and its rig scaled by StagPose.RigScale; spawned with `rnr spawn stag [1-10]`.
/// </summary>
internal static class StoneStag
{
    internal const string PrefabName = "RNR_StoneStag";

    internal static void Register(ZNetScene scene)
    {
        GameObject deer = StoneKit.Need(scene, "Deer");
        GameObject go = UnityEngine.Object.Instantiate(deer, StoneKit.storage.transform, false);
        go.name = PrefabName;
        Transform visual = (go.GetComponentInChildren<Animator>(true) ?? throw new InvalidOperationException("Deer Animator missing.")).transform;
        visual.localScale *= StagPose.RigScale;
        var map = StoneKit.Bones(go.transform);
        foreach (var bone in StagPose.Bones)
        {
            if (!map.TryGetValue(bone.Name, out var t)) throw new InvalidOperationException("Deer bone missing: " + bone.Name);
            t.localRotation = bone.Sculpt;
        }
        Material skin = StoneKit.CreateMaterial(scene.GetPrefab("StoneGolem"), StoneKit.Need(scene, "JotunWarrior"), "greyling5.jpg", "greyling5_n.png", true);
        foreach (var renderer in go.GetComponentsInChildren<SkinnedMeshRenderer>(true)) renderer.sharedMaterial = skin;
        StoneKit.RegisterScene(scene, go);
        StoneKit.Log.LogInfo("Stone Stag (base Deer x" + StagPose.RigScale + ")");
    }
}
