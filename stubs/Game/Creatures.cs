// Stand-in for the game's creatures as the quests and the sea encounter meet them: death, damage and levels of
// characters, hits, the monster AI's settings, drops, ragdolls, projectiles, floating on water, and the poison effect.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public partial class Character
{
    public string m_name = "";
    public string m_faction = "";
    public bool m_boss;
    public float m_health = 25f;
    public float m_staggerDamageFactor;
    public bool m_tolerateFire;
    public HitData.DamageModifiers m_damageModifiers;
    public EffectList m_hitEffects = new EffectList();
    public EffectList m_deathEffects = new EffectList();
    public Action m_onDeath;

    private int m_level = 1;

    public float GetMaxHealth() => m_health;

    public bool IsBoss() => m_boss;

    public int GetLevel() => m_level;

    public void SetLevel(int level) => m_level = level;

    /// <summary>A hit, sent to the character's owner (here at once).</summary>
    public void Damage(HitData hit)
    {
        if (m_nview && m_nview.IsValid()) m_nview.InvokeRPC("RPC_Damage", hit);
    }

    /// <summary>The character dies: its death effects (a ragdoll among them) are made where it stands, those
    /// listening hear of it (its drops fall), and it is gone from the world.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnDeath()
    {
        m_deathEffects.Create(transform.position, transform.rotation, transform);
        m_onDeath?.Invoke();
        if (m_nview && m_nview.IsValid()) m_nview.Destroy();
        else Object.Destroy(gameObject);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Damage(long sender, HitData hit)
    {
        if (IsDead()) return;
        SetHealth(GetHealth() - hit.GetTotalDamage());
        m_hitEffects.Create(transform.position, transform.rotation, transform);
        if (IsDead()) OnDeath();
    }
}

public class HitData
{
    public struct DamageTypes
    {
        public float m_blunt;
        public float m_slash;
        public float m_pierce;
        public float m_fire;
        public float m_frost;
        public float m_lightning;
        public float m_poison;
        public float m_spirit;
    }

    /// <summary>How a character takes each kind of damage; passed along whole here.</summary>
    public struct DamageModifiers { }

    public float m_damage;
    public ZDOID m_attacker;

    public float GetTotalDamage() => m_damage;

    public Character GetAttacker()
    {
        var zdo = ZDOMan.instance ? ZDOMan.instance.GetZDO(m_attacker) : null;
        var view = zdo != null && ZNetScene.instance ? ZNetScene.instance.FindInstance(zdo) : null;
        return view ? view.GetComponent<Character>() : null;
    }
}

public partial class Humanoid
{
    public GameObject[] m_defaultItems = new GameObject[0];
    public GameObject[] m_randomWeapon = new GameObject[0];
    public GameObject[] m_randomArmor = new GameObject[0];
    public GameObject[] m_randomShield = new GameObject[0];
    public ItemSet[] m_randomSets = new ItemSet[0];

    /// <summary>A set of gear given together.</summary>
    [System.Serializable]
    public class ItemSet
    {
        public string m_name = "";
        public GameObject[] m_items = new GameObject[0];
    }

    /// <summary>A new creature carries its default items.</summary>
    protected virtual void Start()
    {
        foreach (var item in m_defaultItems)
            if (item) m_inventory.AddItem(item, 1);
    }

    /// <summary>Takes the item in hand.</summary>
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        m_rightItem = item;
        return true;
    }

    /// <summary>Starts an attack with the weapon in hand; false without one.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StartAttack(Character target, bool secondaryAttack) => GetCurrentWeapon() != null;
}

public partial class Player
{
    /// <summary>What the player looks at (the host's /look).</summary>
    public GameObject m_hovering;

    public bool m_crouchToggled;

    public GameObject GetHoverObject() => m_hovering;

    public long GetPlayerID() => ZDOMan.GetSessionID();

    /// <summary>Dungeons lie far above the world, as in the game.</summary>
    public bool InInterior() => transform.position.y > 3000f;

    public bool IsCrouching() => m_crouchToggled;

    /// <summary>There are no ships here.</summary>
    public object GetControlledShip() => null;

    public object GetStandingOnShip() => null;

    public bool TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport)
    {
        transform.position = pos;
        transform.rotation = rot;
        return true;
    }
}

/// <summary>A creature's AI: the settings the code tunes and its target; creatures stand still here.</summary>
public class BaseAI : MonoBehaviour
{
    public float m_airDuration;
    public float m_groundDuration;
    public float m_chanceToLand;
    public float m_chanceToTakeoff;
    public EffectList m_alertedEffects = new EffectList();
    public bool m_avoidFire;
    public bool m_afraidOfFire;

    private bool m_alerted;

    public bool IsAlerted() => m_alerted;

    public void Alert() => m_alerted = true;
}

public class MonsterAI : BaseAI
{
    public float m_fleeIfLowHealth;
    public float m_fleeTimeSinceHurt = 20f;
    public float m_viewRange = 30f;

    private Character m_targetCreature;

    public Character GetTargetCreature() => m_targetCreature;

    /// <summary>The enemy it goes for: the local player, while alive and in view.</summary>
    private void Update()
    {
        var player = Player.m_localPlayer;
        m_targetCreature = player && !player.IsDead() && Vector3.Distance(player.transform.position, transform.position) <= m_viewRange ? player : null;
    }
}

/// <summary>Poison: damage over a time that grows with the damage taken.</summary>
public class SE_Poison : StatusEffect
{
    public float m_damageInterval = 1f;
    public float m_baseTTL = 2f;
    public float m_TTLPerDamagePlayer = 2f;
    public float m_TTLPerDamage = 2f;
    public float m_TTLPower = 0.5f;

    private float m_damageLeft;

    public void AddDamage(float damage) => m_damageLeft += damage;
}

/// <summary>What a creature drops when it dies.</summary>
public class CharacterDrop : MonoBehaviour
{
    public class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin = 1;
        public int m_amountMax = 1;
        public float m_chance = 1f;
        public bool m_levelMultiplier = true;
    }

    public List<Drop> m_drops = new List<Drop>();

    private Character m_character;

    private void Start()
    {
        m_character = GetComponent<Character>();
        if (m_character) m_character.m_onDeath += OnDeath;
    }

    private void OnDeath() => DropItems(GenerateDropList(), m_character.transform.position + Vector3.up * 0.75f);

    /// <summary>Each drop by its chance, in an amount between its least and most (times the level where it says so).</summary>
    public List<KeyValuePair<GameObject, int>> GenerateDropList()
    {
        var list = new List<KeyValuePair<GameObject, int>>();
        int level = m_character ? m_character.GetLevel() : 1;
        foreach (var drop in m_drops)
        {
            if (!drop.m_prefab || Random.value > drop.m_chance) continue;
            int amount = Random.Range(drop.m_amountMin, drop.m_amountMax + 1);
            if (drop.m_levelMultiplier) amount *= level;
            if (amount > 0) list.Add(new KeyValuePair<GameObject, int>(drop.m_prefab, amount));
        }
        return list;
    }

    /// <summary>Each item falls on its own around the point.</summary>
    public static void DropItems(List<KeyValuePair<GameObject, int>> drops, Vector3 centerPos)
    {
        foreach (var drop in drops)
            for (int i = 0; i < drop.Value; i++)
            {
                var spot = Random.insideUnitCircle * 0.5f;
                Object.Instantiate(drop.Key, centerPos + new Vector3(spot.x, 0f, spot.y), Quaternion.identity);
            }
    }
}

/// <summary>The body a creature leaves when it dies (a death effect); it lies where it fell here.</summary>
public class Ragdoll : MonoBehaviour { }

public class Tameable : MonoBehaviour { }

public class Procreation : MonoBehaviour { }

public class LevelEffects : MonoBehaviour { }

public class Projectile : MonoBehaviour
{
    public EffectList m_hitEffects = new EffectList();
    public string m_statusEffect = "";
}

public enum LiquidType { Water = 0, Tar = 1, All = 10 }

/// <summary>Keeps an object on the water surface.</summary>
public class Floating : MonoBehaviour
{
    /// <summary>The surface of the liquid at a point: the sea level (no waves here).</summary>
    public static float GetLiquidLevel(Vector3 p, float waveFactor = 1f, LiquidType type = LiquidType.All) =>
        ZoneSystem.instance ? ZoneSystem.instance.m_waterLevel : 30f;
}
