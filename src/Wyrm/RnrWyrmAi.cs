/*
 * Runs the brinewyrm's encounter as a per-instance state machine that hands one creature between
 * its two prefabs. At half health the water form sinks, then is replaced by the air form, which is
 * launched upward carrying the same health. A Harmony postfix counts the air form's attacks. After
 * the third one, the air form plunges, vanishes, and a coroutine on a persistent director respawns
 * the water form below the surface. Flags stored on the new object's ZDO tell it to rise and roar
 * and never to dive again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace RootsAndRemedies.Foods.Wyrm;

/// <summary>
/// Counts only attacks that actually started, and only on air-form brains.
/// </summary>
[HarmonyPatch(typeof(Humanoid), "StartAttack")]
internal static class WyrmAttackCounter
{
    private static void Postfix(Humanoid __instance, bool __result)
    {
        if (__result && __instance.GetComponent<WyrmBrain>() is { Air: true } air)
        {
            air.OnAttack();
        }
    }
}

/// <summary>
/// Hosts coroutines that must outlive the wyrm that starts them, and survives scene loads. It is
/// created on first use.
/// </summary>
internal sealed class WyrmDirector : MonoBehaviour
{
    internal static WyrmDirector Instance;

    internal static WyrmDirector Get()
    {
        if (!Instance)
        {
            GameObject go = new GameObject("RNR Wyrm director");
            UnityEngine.Object.DontDestroyOnLoad(go);
            Instance = go.AddComponent<WyrmDirector>();
        }
        return Instance;
    }
}

internal sealed class WyrmBrain : MonoBehaviour
{
    public bool Air;

    /// <summary>
    /// Set on the water form after the encounter's dive so it does not dive a second time.
    /// </summary>
    private const string KDone = "rnr.wyrm.done";
    /// <summary>
    /// Set on a respawned water form so its owner begins the rise on Start. The owner then clears
    /// it.
    /// </summary>
    private const string KRoar = "rnr.wyrm.roar";

    private enum Phase { Normal, Diving, Rising, Roaring, Plunging }

    private Phase phase = Phase.Normal;
    private float timer;
    private int attacks;
    /// <summary>
    /// The game time at which the air form plunges. A value of 0 means no plunge is scheduled yet.
    /// </summary>
    private float plungeAt;
    private Character character;
    private ZNetView view;
    private MonsterAI ai;
    private Rigidbody body;
    private WyrmRig rig;
    /// <summary>
    /// Remembers which colliders SetBody(false) turned off, so SetBody(true) turns those back on
    /// and no others.
    /// </summary>
    private readonly List<Collider> colliders = new List<Collider>();

    private void Awake()
    {
        character = GetComponent<Character>();
        view = GetComponent<ZNetView>();
        ai = GetComponent<MonsterAI>();
        body = GetComponent<Rigidbody>();
        rig = GetComponentInChildren<WyrmRig>(true);
        if (rig)
        {
            rig.Flying = Air;
        }
    }

    private void Start()
    {
        if (!Air && view && view.IsValid() && view.IsOwner() && view.GetZDO().GetBool(KRoar, false))
        {
            view.GetZDO().Set(KRoar, false);
            BeginRise();
        }
    }

    private float Level()
    {
        return Floating.GetLiquidLevel(transform.position, 1f, LiquidType.All);
    }

    /// <summary>
    /// When not solid, the creature has no enabled colliders, a kinematic body and disabled AI, so
    /// phases can move the transform directly.
    /// </summary>
    private void SetBody(bool solid)
    {
        if (solid)
        {
            foreach (Collider collider in colliders)
            {
                if (collider)
                {
                    collider.enabled = true;
                }
            }
            colliders.Clear();
            if (body)
            {
                body.isKinematic = false;
            }
            if (ai)
            {
                ai.enabled = true;
            }
        }
        else
        {
            colliders.Clear();
            foreach (Collider collider in GetComponentsInChildren<Collider>())
            {
                if (collider.enabled)
                {
                    colliders.Add(collider);
                    collider.enabled = false;
                }
            }
            if (body)
            {
                body.isKinematic = true;
            }
            if (ai)
            {
                ai.enabled = false;
            }
        }
    }

    private void Update()
    {
        // The rig values are set on every client before the ownership check, so all players see
        // the same motion. Phase logic runs only on the owner of a living creature.
        if (rig)
        {
            rig.Speed = body ? body.velocity.magnitude : 0f;
            rig.Flying = Air && phase != Phase.Plunging;
            rig.Roar = phase == Phase.Roaring ? 1f : 0f;
        }
        if (!view || !view.IsValid() || !view.IsOwner() || !character || character.IsDead())
        {
            return;
        }
        float dt = Time.deltaTime;
        timer += dt;

        if (!Air)
        {
            UpdateWater(dt);
            return;
        }
        UpdateAir(dt);
    }

    private void UpdateWater(float dt)
    {
        switch (phase)
        {
            case Phase.Normal:
                // Triggers once, at half health. For example, a creature with 1000 max health
                // dives at 500 or below, unless KDone is set.
                if (!view.GetZDO().GetBool(KDone, false) && character.GetHealth() <= character.GetMaxHealth() * 0.5f)
                {
                    phase = Phase.Diving;
                    timer = 0f;
                    SetBody(false);
                }
                break;
            case Phase.Diving:
                // Sinks 6 m/s for 5 s, which is about 30 m, before the swap.
                transform.position += Vector3.down * 6f * dt;
                if (timer >= 5f)
                {
                    SpawnAir();
                }
                break;
            case Phase.Rising:
                // Rises at 16/3 m/s and stops 1.2 m below the surface. From the 8 m spawn depth it
                // covers 6.8 m in about 1.28 s, before the 1.6 s switch to roaring.
                transform.position += Vector3.up * Mathf.Min(16f / 3f * dt, Mathf.Max(0f, Level() - 1.2f - transform.position.y));
                if (timer >= 1.6f)
                {
                    phase = Phase.Roaring;
                    timer = 0f;
                    if (ai)
                    {
                        ai.m_alertedEffects.Create(transform.position, transform.rotation, null, 1f, -1, default);
                    }
                }
                break;
            case Phase.Roaring:
                if (timer >= 2.2f)
                {
                    // After 2.2 s of roaring, the body and AI return.
                    phase = Phase.Normal;
                    SetBody(true);
                }
                break;
        }
    }

    private void BeginRise()
    {
        phase = Phase.Rising;
        timer = 0f;
        SetBody(false);
    }

    private void SpawnAir()
    {
        Vector3 at = transform.position;
        // The air form spawns 1 m above the surface, carries the current health and is launched
        // upward at 18 m/s. The water form is then destroyed through ZNetScene.
        at.y = Level() + 1f;
        GameObject go = UnityEngine.Object.Instantiate(WyrmCreatures.AirPrefab, at, transform.rotation);
        Carry(go);
        Rigidbody rb = go.GetComponent<Rigidbody>();
        if (rb)
        {
            rb.velocity = Vector3.up * 18f;
        }
        ZNetScene.instance.Destroy(gameObject);
    }

    private void Carry(GameObject go)
    {
        go.GetComponent<ZNetView>().GetZDO().Set(KDone, true);
        go.GetComponent<Character>().SetHealth(character.GetHealth());
    }

    // Called by the patch on Humanoid.StartAttack when this instance starts an attack.
    internal void OnAttack()
    {
        attacks++;
        // Schedules the plunge once, 1.4 s after the third attack. Later attacks do not move the
        // plunge time.
        if (attacks >= 3 && plungeAt <= 0f)
        {
            plungeAt = Time.time + 1.4f;
        }
    }

    private void UpdateAir(float dt)
    {
        switch (phase)
        {
            case Phase.Normal:
                if (plungeAt > 0f && Time.time >= plungeAt)
                {
                    phase = Phase.Plunging;
                    timer = 0f;
                    if (ai)
                    {
                        // The AI is turned off so that only the forced velocity below moves the
                        // creature.
                        ai.enabled = false;
                    }
                }
                break;
            case Phase.Plunging:
                Vector3 v = body ? body.velocity : Vector3.zero;
                // Forces a fall of 30 m/s and damps horizontal speed by 10% every frame.
                v.y = -30f;
                v.x *= 0.9f;
                v.z *= 0.9f;
                if (body)
                {
                    body.velocity = v;
                }
                // Vanishes on reaching 0.5 m above the surface. It also vanishes after 8 s of
                // falling if it never gets there.
                if (transform.position.y <= Level() + 0.5f || timer > 8f)
                {
                    Vanish();
                }
                break;
        }
    }

    private void Vanish()
    {
        Vector3 at = transform.position;
        at.y = Level();
        // Position, health and rotation are captured before the object is destroyed, because
        // Resurface runs after it is gone.
        float health = character.GetHealth();
        Quaternion rotation = transform.rotation;
        GameObject splash = ZNetScene.instance.GetPrefab("sfx_water_splash") ?? ZNetScene.instance.GetPrefab("vfx_water_surface");
        if (splash)
        {
            UnityEngine.Object.Instantiate(splash, at, Quaternion.identity);
        }
        // The director hosts the coroutine because this object is destroyed on the next line.
        WyrmDirector.Get().StartCoroutine(Resurface(at, rotation, health));
        ZNetScene.instance.Destroy(gameObject);
    }

    private static IEnumerator Resurface(Vector3 pos, Quaternion rotation, float health)
    {
        // After 3 s, spawns the water form 8 m below the surface where the air form vanished.
        // KDone and KRoar are set on it, together with the carried health.
        yield return new WaitForSeconds(3f);
        Vector3 at = pos;
        at.y = Floating.GetLiquidLevel(pos, 1f, LiquidType.All) - 8f;
        GameObject go = UnityEngine.Object.Instantiate(WyrmCreatures.WaterPrefab, at, rotation);
        ZDO data = go.GetComponent<ZNetView>().GetZDO();
        data.Set(KDone, true);
        data.Set(KRoar, true);
        go.GetComponent<Character>().SetHealth(health);
    }
}
