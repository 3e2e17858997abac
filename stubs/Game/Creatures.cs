// Stand-in for the game's creatures as the quests and the sea encounter meet them: death, damage and levels of
// characters, hits, the monster AI (targets and attacks; a creature moves only by its body's velocity), drops,
// ragdolls, projectiles, floating on water, the player's boat, and the poison effect.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Character
{
    public enum Faction { Players, AnimalsVeg, ForestMonsters, Undead, MountainMonsters, SeaMonsters, PlainsMonsters, Boss, MistlandsMonsters }

    public string m_name = "";
    public Faction m_faction;
    public bool m_boss;
    public float m_health = 25f;
    public float m_staggerDamageFactor;
    public bool m_tolerateFire;
    public HitData.DamageModifiers m_damageModifiers;
    public EffectList m_hitEffects = new EffectList();
    public EffectList m_deathEffects = new EffectList();
    public float m_acceleration = 10f;

    private int m_level = 1;

    /// <summary>Run when the character dies (its drops listen to it).</summary>
    public Action m_onDeath;

    public virtual float GetMaxHealth() => m_health;

    public bool IsBoss() => m_boss;

    public int GetLevel() => m_level;

    public void SetLevel(int level) => m_level = level;

    /// <summary>The character moves with its body's velocity, which slows by its acceleration when nothing drives
    /// it, and stays above the ground.</summary>
    private void Update()
    {
        var body = GetComponent<Rigidbody>();
        if (!body || body.isKinematic || IsDead()) return;
        var p = transform.position + body.velocity * Time.deltaTime;
        p.y = Mathf.Max(p.y, ZoneSystem.instance.GetGroundHeight(p));
        transform.position = p;
        var speed = body.velocity.magnitude;
        body.velocity = speed > 0f ? body.velocity * (Mathf.Max(0f, speed - m_acceleration * Time.deltaTime) / speed) : body.velocity;
    }

    /// <summary>A hit on the character: its owner takes it.</summary>
    public void Damage(HitData hit)
    {
        if (m_nview && m_nview.IsValid()) m_nview.InvokeRPC("RPC_Damage", hit);
        else RPC_Damage(0L, hit);
    }

    /// <summary>The character dies: its death effects (a ragdoll among them) are made where it stands, those
    /// listening hear of it (its drops fall), and it is gone from the world.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnDeath()
    {
        m_deathEffects.Create(transform.position, transform.rotation, transform);
        m_onDeath?.Invoke();
        if (m_nview && m_nview.IsValid()) m_nview.Destroy();
        else UnityEngine.Object.Destroy(gameObject);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Damage(long sender, HitData hit)
    {
        if (IsDead() || this is Player player && player.InGodMode()) return;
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

        public float GetTotalDamage() => m_blunt + m_slash + m_pierce + m_fire + m_frost + m_lightning + m_poison + m_spirit;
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
    public class ItemSet { }

    /// <summary>Takes the item in hand.</summary>
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        m_rightItem = item;
        return true;
    }

    /// <summary>A creature is given its default items; the first is in its hand.</summary>
    private void Start()
    {
        foreach (var prefab in m_defaultItems)
        {
            var item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
            item.m_dropPrefab = prefab;
            m_inventory.AddItem(item);
            m_rightItem ??= item;
        }
    }

    /// <summary>Starts an attack with the weapon in hand at the target; false without one.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StartAttack(Character target, bool secondaryAttack)
    {
        var weapon = GetCurrentWeapon();
        if (weapon == null || IsDead()) return false;
        weapon.m_shared.m_attack.Start(this, target, weapon);
        return true;
    }
}

public partial class Player
{
    /// <summary>What the player looks at (the host's /look).</summary>
    public GameObject m_hovering;

    public bool m_crouchToggled;

    private bool m_godMode;

    public void SetGodMode(bool godMode) => m_godMode = godMode;

    public bool InGodMode() => m_godMode;

    public GameObject GetHoverObject() => m_hovering;

    public long GetPlayerID() => ZDOMan.GetSessionID();

    /// <summary>Dungeons lie far above the world, as in the game.</summary>
    public bool InInterior() => transform.position.y > 3000f;

    public bool IsCrouching() => m_crouchToggled;

    /// <summary>Nobody holds a rudder here: a boat sails with the player on its deck (the host's /sail).</summary>
    public Ship GetControlledShip() => null;

    /// <summary>The boat whose deck the player stands on.</summary>
    public Ship GetStandingOnShip()
    {
        foreach (var ship in FindObjectsOfType<Ship>())
        {
            var offset = ship.transform.position - transform.position;
            if (Mathf.Abs(offset.y) < 1f && new Vector2(offset.x, offset.z).magnitude <= ship.m_deckRadius) return ship;
        }
        return null;
    }

    public bool TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport)
    {
        transform.position = pos;
        transform.rotation = rot;
        return true;
    }
}

/// <summary>A creature's AI: the settings the code tunes and the enemy it sees; it does not walk or fly here.</summary>
public class BaseAI : MonoBehaviour
{
    public float m_viewRange = 50f;
    public float m_airDuration;
    public float m_groundDuration;
    public float m_chanceToLand;
    public float m_chanceToTakeoff;
    public EffectList m_alertedEffects = new EffectList();
    public bool m_avoidFire;
    public bool m_afraidOfFire;

    public void Alert() { }

    /// <summary>The nearest living character of another faction within view.</summary>
    protected Character FindEnemy()
    {
        var self = GetComponent<Character>();
        Character best = null;
        foreach (var other in FindObjectsOfType<Character>())
        {
            var distance = Vector3.Distance(other.transform.position, transform.position);
            if (other.IsDead() || other.m_faction == self.m_faction || distance > m_viewRange) continue;
            if (!best || distance < Vector3.Distance(best.transform.position, transform.position)) best = other;
        }
        return best;
    }
}

/// <summary>A monster attacks its enemy with the weapon in hand when the enemy is in the weapon's reach, once
/// each of the weapon's attack intervals.</summary>
public class MonsterAI : BaseAI
{
    public float m_fleeIfLowHealth;
    public float m_fleeTimeSinceHurt = 20f;

    private float m_lastAttack = float.MinValue;
    private Character m_targetCreature;

    public Character GetTargetCreature() => m_targetCreature;

    private void Update()
    {
        var self = GetComponent<Humanoid>();
        var view = GetComponent<ZNetView>();
        if (!self || self.IsDead() || view && !view.IsOwner()) return;
        var target = m_targetCreature = FindEnemy();
        var weapon = self.GetCurrentWeapon();
        if (!target || weapon == null) return;
        Alert();
        if (Time.time - m_lastAttack < weapon.m_shared.m_aiAttackInterval) return;
        if (Vector3.Distance(target.transform.position, transform.position) > weapon.m_shared.m_aiAttackRange) return;
        if (self.StartAttack(target, false)) m_lastAttack = Time.time;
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
    private float m_damagePerHit;
    private float m_timer;

    /// <summary>A stronger poison starts over: its damage is spread over its time, one hit each interval.</summary>
    public void AddDamage(float damage)
    {
        if (damage < m_damageLeft) return;
        m_damageLeft = damage;
        m_ttl = m_baseTTL + Mathf.Pow(damage * (m_character is Player ? m_TTLPerDamagePlayer : m_TTLPerDamage), m_TTLPower);
        m_damagePerHit = damage / Math.Max(1, (int)(m_ttl / m_damageInterval));
        m_time = 0f;
        m_timer = m_damageInterval;
    }

    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);
        if ((m_timer -= dt) > 0f || m_damageLeft <= 0f) return;
        m_timer = m_damageInterval;
        var damage = Mathf.Min(m_damagePerHit, m_damageLeft);
        m_damageLeft -= damage;
        m_character.Damage(new HitData { m_damage = damage });
    }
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

    private void Start() => GetComponent<Character>().m_onDeath += OnDeath;

    /// <summary>Each drop by its chance, its amount (times the level where it says so), at the creature.</summary>
    private void OnDeath()
    {
        var character = GetComponent<Character>();
        foreach (var drop in m_drops)
        {
            if (!drop.m_prefab || UnityEngine.Random.value > drop.m_chance) continue;
            var amount = UnityEngine.Random.Range(drop.m_amountMin, drop.m_amountMax + 1) * (drop.m_levelMultiplier ? character.GetLevel() : 1);
            for (var i = 0; i < amount; i++) Instantiate(drop.m_prefab, transform.position + Vector3.up * 0.5f, Quaternion.identity);
        }
    }
}

/// <summary>The body a creature leaves when it dies (a death effect); it lies where it fell here.</summary>
public class Ragdoll : MonoBehaviour { }

public class Tameable : MonoBehaviour { }

public class Procreation : MonoBehaviour { }

public class LevelEffects : MonoBehaviour { }

/// <summary>A flying shot: it hits the first character other than its owner that it comes within reach of, with
/// its damage and status effect, and is gone when it hits the ground or the water or its time is out.</summary>
public class Projectile : MonoBehaviour
{
    public EffectList m_hitEffects = new EffectList();
    public string m_statusEffect = "";
    public float m_ttl = 4f;

    private Character m_owner;
    private Vector3 m_vel;
    private HitData m_damage;
    private float m_time;

    public void Setup(Character owner, Vector3 velocity, HitData hitData)
    {
        m_owner = owner;
        m_vel = velocity;
        m_damage = hitData;
    }

    private void Update()
    {
        var from = transform.position;
        var p = transform.position = from + m_vel * Time.deltaTime;
        foreach (var character in FindObjectsOfType<Character>())
        {
            // The point of this frame's flight nearest to the character's middle.
            var middle = character.transform.position + Vector3.up;
            Vector3 toMiddle = middle - from, flight = p - from;
            var along = Mathf.Clamp01(Vector3.Dot(toMiddle, flight) / Mathf.Max(flight.sqrMagnitude, 1e-6f));
            if (character == m_owner || character.IsDead() || Vector3.Distance(from + flight * along, middle) > 1f) continue;
            character.Damage(m_damage);
            if (m_statusEffect.Length > 0) character.GetSEMan().AddStatusEffect(m_statusEffect);
            m_hitEffects.Create(p, Quaternion.identity);
            ZNetScene.instance.Destroy(gameObject);
            return;
        }
        if ((m_time += Time.deltaTime) > m_ttl || p.y < ZoneSystem.instance.GetGroundHeight(p) || p.y < Floating.GetLiquidLevel(p)) ZNetScene.instance.Destroy(gameObject);
    }
}

public enum LiquidType { Water = 0, All = 10 }

/// <summary>Keeps an object on the water surface.</summary>
public class Floating : MonoBehaviour
{
    /// <summary>The surface of the liquid at a point: the sea level (no waves here).</summary>
    public static float GetLiquidLevel(Vector3 p, float waveFactor = 1f, LiquidType type = LiquidType.All) =>
        ZoneSystem.instance ? ZoneSystem.instance.m_waterLevel : 30f;
}
