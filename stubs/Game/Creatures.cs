// Stand-in for the game's creatures as the quests and the sea encounter meet them: death, damage and levels of
// characters, hits, the monster AI's settings, drops, projectiles, floating on water, and the poison effect.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Character
{
    public string m_name = "";
    public string m_faction = "";
    public bool m_boss;
    public float m_health = 25f;

    private int m_level = 1;

    public float GetMaxHealth() => m_health;

    public bool IsBoss() => m_boss;

    public int GetLevel() => m_level;

    public void SetLevel(int level) => m_level = level;

    /// <summary>The character dies: gone from the world.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void OnDeath()
    {
        if (m_nview && m_nview.IsValid()) m_nview.Destroy();
        else Object.Destroy(gameObject);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Damage(long sender, HitData hit)
    {
        if (IsDead()) return;
        SetHealth(GetHealth() - hit.GetTotalDamage());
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
        public float m_poison;
    }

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

/// <summary>A creature's AI: the settings the code tunes; creatures stand still here.</summary>
public class BaseAI : MonoBehaviour
{
    public float m_airDuration;
    public float m_groundDuration;
    public float m_chanceToLand;
    public float m_chanceToTakeoff;
    public EffectList m_alertedEffects = new EffectList();

    private bool m_alerted;

    public bool IsAlerted() => m_alerted;

    public void Alert() => m_alerted = true;
}

public class MonsterAI : BaseAI
{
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
}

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
