// Stand-in for the game's creatures that the stone beasts are built from: the Greyling (with its attack and its
// ragdoll), the Seeker (with its three attacks), the Jotun warrior, the Stone Golem, the Fenring cultist and the
// Deer, each with its rig of named bones under an animated visual, its skinned body, collider, drops and effects.
using System.Collections.Generic;
using UnityEngine;
using static ItemDrop.ItemData;

namespace Host;

public static partial class World
{
    private static readonly string[] GreylingBones = { "root", "spine1", "spine2", "spine3", "head", "l_hip", "l_leg1", "l_leg2", "l_foot",
        "l_shoulder", "l_arm1", "l_arm2", "l_hand", "r_hip", "r_leg1", "r_leg2", "r_foot", "r_shoulder", "r_arm1", "r_arm2", "r_hand" };
    // Each bone's parent, by its place in the list above (-1: the visual).
    private static readonly int[] GreylingParents = { -1, 0, 1, 2, 3, 0, 5, 6, 7, 3, 9, 10, 11, 0, 13, 14, 15, 3, 17, 18, 19 };
    private static readonly string[] DeerBones = { "DEF-hips", "DEF-spine.006", "DEF-neck.001", "DEF-neck.004", "DEF-head" };

    private static void Creatures()
    {
        var ragdoll = Prefab("Greyling_ragdoll");
        ragdoll.AddComponent<Ragdoll>();
        Rig(ragdoll, "Greyling", GreylingBones, GreylingParents);
        var greyling = Creature("Greyling", "$enemy_greyling", "Greyling", 40, Character.Faction.ForestMonsters, GreylingBones, GreylingParents);
        var attack = Item("Greyling_attack", ItemType.TwoHandedWeapon, 1);
        attack.m_damages = new HitData.DamageTypes { m_slash = 5 };
        greyling.m_defaultItems = new[] { items.Find(i => i.name == "Greyling_attack") };
        greyling.m_deathEffects.m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = ragdoll } };
        greyling.gameObject.AddComponent<LevelEffects>();
        greyling.GetComponent<CharacterDrop>().m_drops.Add(new CharacterDrop.Drop { m_prefab = items.Find(i => i.name == "Resin"), m_amountMin = 1, m_amountMax = 2, m_chance = 1 });

        var seeker = Creature("Seeker", "$enemy_seeker", "Seeker", 500, Character.Faction.MistlandsMonsters, new[] { "Root" }, new[] { -1 });
        seeker.m_staggerDamageFactor = .3f;
        var kit = new List<GameObject>();
        foreach (var (name, damages) in new[] { ("seeker_pincers", new HitData.DamageTypes { m_pierce = 70 }), ("seeker_groundslam", new HitData.DamageTypes { m_blunt = 80 }), ("seeker_claw_left", new HitData.DamageTypes { m_slash = 75 }) })
        {
            Item(name, ItemType.TwoHandedWeapon, 1).m_damages = damages;
            kit.Add(items.Find(i => i.name == name));
        }
        seeker.m_defaultItems = kit.ToArray();
        Creature("JotunWarrior", "$enemy_jotunwarrior", "JotunWarrior", 1200, Character.Faction.PlainsMonsters, new[] { "Root" }, new[] { -1 });
        Creature("StoneGolem", "$enemy_stonegolem", "Stone golem", 1000, Character.Faction.MountainMonsters, new[] { "Root" }, new[] { -1 });
        Creature("Fenring_Cultist", "$enemy_fenringcultist", "Fenring cultist", 300, Character.Faction.MountainMonsters, new[] { "Root" }, new[] { -1 });
        var deer = Creature("Deer", "$enemy_deer", "Deer", 10, Character.Faction.AnimalsVeg, DeerBones, new[] { -1, 0, 1, 2, 3 });
        deer.GetComponent<CharacterDrop>().m_drops.Add(new CharacterDrop.Drop { m_prefab = items.Find(i => i.name == "RawMeat"), m_amountMin = 1, m_amountMax = 2, m_chance = 1 });
    }

    /// <summary>A creature prefab: a Humanoid with the monster AI, a collider, its drops and its rig.</summary>
    private static Humanoid Creature(string name, string key, string english, float health, Character.Faction faction, string[] bones, int[] parents)
    {
        var go = Prefab(name);
        var capsule = go.AddComponent<CapsuleCollider>();
        capsule.center = new Vector3(0, 1, 0);
        var creature = go.AddComponent<Humanoid>();
        creature.m_name = Word(key, english);
        creature.m_health = health;
        creature.m_faction = faction;
        go.AddComponent<MonsterAI>();
        go.AddComponent<CharacterDrop>();
        Rig(go, name, bones, parents);
        return creature;
    }

    /// <summary>The animated visual with the bones, each 0.25 m from its parent, and the skinned body on them in the
    /// creature's own material.</summary>
    private static void Rig(GameObject go, string name, string[] names, int[] parents)
    {
        var visual = new GameObject("Visual");
        visual.transform.SetParent(go.transform, false);
        visual.AddComponent<Animator>();
        var bones = new Transform[names.Length];
        for (var i = 0; i < names.Length; i++)
        {
            bones[i] = new GameObject(names[i]).transform;
            bones[i].SetParent(parents[i] < 0 ? visual.transform : bones[parents[i]], false);
            bones[i].localPosition = new Vector3(0, parents[i] < 0 ? 0 : .25f, 0);
        }
        var body = new GameObject("body").AddComponent<SkinnedMeshRenderer>();
        body.transform.SetParent(visual.transform, false);
        body.bones = bones;
        body.rootBone = bones[0];
        body.sharedMesh = new Mesh { name = name };
        body.sharedMaterial = new Material(Shader.Find("Custom/Creature")) { name = name + "_mat" };
        body.sharedMaterial.SetTexture("_MainTex", Blank.texture);
    }
}
