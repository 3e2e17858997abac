// Stand-in for the game's sea life: the Serpent and the Hatchling with their attacks, the serpent's drops and roar,
// the splash of the water, the models of the fish that a shoal is made of, and the boat (Karve) on the hammer.
using System.Linq;
using UnityEngine;
using static ItemDrop.ItemData;

namespace Host;

public static partial class World
{
    private static void Sea()
    {
        var bite = Item("Serpent_attack", ItemType.TwoHandedWeapon, 1);
        bite.m_damages = new HitData.DamageTypes { m_slash = 70 };
        bite.m_aiAttackRange = 4;
        var spit = Item("hatchling_spit_cold", ItemType.TwoHandedWeapon, 1);
        spit.m_damages = new HitData.DamageTypes { m_frost = 20 };
        spit.m_aiAttackRange = 30;
        spit.m_attack.m_attackProjectile = Prefab("hatchling_cold_projectile");
        spit.m_attack.m_attackProjectile.AddComponent<Projectile>();
        spit.m_attack.m_projectileVel = 25;
        Item("SerpentScale", ItemType.Material, 50);

        var serpent = Creature("Serpent", "Serpent", 800, Character.Faction.SeaMonsters, "Serpent_attack");
        serpent.AddComponent<CharacterDrop>().m_drops.AddRange(new[] { "SerpentMeat", "SerpentScale", "TrophySerpent" }.Select(drop => new CharacterDrop.Drop { m_prefab = items.First(i => i.name == drop) }));
        serpent.GetComponent<MonsterAI>().m_alertedEffects.m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = Prefab("sfx_serpent_alerted") } };
        Creature("Hatchling", "Drake", 100, Character.Faction.MountainMonsters, "hatchling_spit_cold");
        Prefab("sfx_water_splash");
        Piece("Karve", "Karve", ObjectDBTable("Hammer"), ("FineWood", 30), ("Resin", 20)).AddComponent<Ship>();

        var mesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.forward * .6f, Vector3.right * .2f }, triangles = new[] { 0, 1, 2 } };
        mesh.RecalculateBounds();
        foreach (var (fish, _) in Fish)
        {
            var model = new GameObject("model");
            model.transform.SetParent(items.First(i => i.name == fish).transform, false);
            model.AddComponent<MeshFilter>().sharedMesh = mesh;
            model.AddComponent<MeshRenderer>();
        }
    }

    private static GameObject Creature(string name, string english, float health, Character.Faction faction, string attack)
    {
        var go = Prefab(name);
        go.AddComponent<Rigidbody>();
        var creature = go.AddComponent<Humanoid>();
        creature.m_name = Word("$enemy_" + name.ToLowerInvariant(), english);
        creature.m_health = health;
        creature.m_faction = faction;
        creature.m_defaultItems = new[] { items.First(i => i.name == attack) };
        go.AddComponent<MonsterAI>();
        var visual = new GameObject("Visual");
        visual.transform.SetParent(go.transform, false);
        visual.AddComponent<SkinnedMeshRenderer>().sharedMaterial = new Material(Shader.Find("Custom/Creature")) { name = name };
        return go;
    }
}
