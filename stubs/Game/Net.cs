// Stand-in for the game's network layer in one process (ZNet server without peers, ZDOs, ZNetView with at-once RPCs, ZNetScene).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ZNet : MonoBehaviour
{
    public static ZNet instance;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>Host hook: false makes this process a client of a server elsewhere.</summary>
    public static bool m_isServer = true;

    public bool IsServer() => m_isServer;
}

public struct ZDOID : IEquatable<ZDOID>
{
    public ZDOID(long userID, uint id)
    {
        UserID = userID;
        ID = id;
    }

    public long UserID { get; }
    public uint ID { get; }

    public bool IsNone() => UserID == 0L && ID == 0u;

    public bool Equals(ZDOID other) => UserID == other.UserID && ID == other.ID;
    public override bool Equals(object obj) => obj is ZDOID other && Equals(other);
    public override int GetHashCode() => UserID.GetHashCode() ^ (int)ID;
    public static bool operator ==(ZDOID a, ZDOID b) => a.Equals(b);
    public static bool operator !=(ZDOID a, ZDOID b) => !a.Equals(b);
    public override string ToString() => UserID + ":" + ID;
}

/// <summary>The saved state of one networked object: a key/value store keyed by hashed names.</summary>
public class ZDO
{
    public ZDOID m_uid;

    private int m_prefab;
    private Vector3 m_position;
    private Quaternion m_rotation = Quaternion.identity;
    private long m_owner;
    internal bool m_destroyed;

    private readonly Dictionary<int, int> m_ints = new();
    private readonly Dictionary<int, long> m_longs = new();
    private readonly Dictionary<int, float> m_floats = new();
    private readonly Dictionary<int, string> m_strings = new();
    private readonly Dictionary<int, Vector3> m_vec3 = new();

    public ZDO(ZDOID id, Vector3 position)
    {
        m_uid = id;
        m_position = position;
    }

    public bool IsValid() => !m_destroyed;

    public int GetPrefab() => m_prefab;
    public void SetPrefab(int prefab) => m_prefab = prefab;
    public Vector3 GetPosition() => m_position;
    public Quaternion GetRotation() => m_rotation;
    public void SetRotation(Quaternion rot) => m_rotation = rot;

    public void SetOwner(long uid) => m_owner = uid;
    public bool IsOwner() => m_owner == ZDOMan.GetSessionID();

    public void Set(string name, int value) => Set(name.GetStableHashCode(), value);
    public void Set(int hash, int value) => m_ints[hash] = value;
    public void Set(string name, bool value) => Set(name.GetStableHashCode(), value);
    public void Set(int hash, bool value) => m_ints[hash] = value ? 1 : 0;
    public void Set(string name, float value) => Set(name.GetStableHashCode(), value);
    public void Set(int hash, float value) => m_floats[hash] = value;
    public void Set(string name, string value) => Set(name.GetStableHashCode(), value);
    public void Set(int hash, string value) => m_strings[hash] = value;

    public int GetInt(string name, int defaultValue = 0) => GetInt(name.GetStableHashCode(), defaultValue);
    public int GetInt(int hash, int defaultValue = 0) => m_ints.TryGetValue(hash, out var v) ? v : defaultValue;
    public bool GetBool(string name, bool defaultValue = false) => GetBool(name.GetStableHashCode(), defaultValue);
    public bool GetBool(int hash, bool defaultValue = false) => m_ints.TryGetValue(hash, out var v) ? v != 0 : defaultValue;
    public long GetLong(string name, long defaultValue = 0L) => GetLong(name.GetStableHashCode(), defaultValue);
    public long GetLong(int hash, long defaultValue = 0L) => m_longs.TryGetValue(hash, out var v) ? v : defaultValue;
    public float GetFloat(string name, float defaultValue = 0f) => GetFloat(name.GetStableHashCode(), defaultValue);
    public float GetFloat(int hash, float defaultValue = 0f) => m_floats.TryGetValue(hash, out var v) ? v : defaultValue;
    public string GetString(string name, string defaultValue = "") => GetString(name.GetStableHashCode(), defaultValue);
    public string GetString(int hash, string defaultValue = "") => m_strings.TryGetValue(hash, out var v) ? v : defaultValue;
    public Vector3 GetVec3(int hash, Vector3 defaultValue) => m_vec3.TryGetValue(hash, out var v) ? v : defaultValue;
}

/// <summary>Every ZDO of the world, by id; a component beside ZNet.</summary>
public class ZDOMan : MonoBehaviour
{
    public static ZDOMan instance;

    // This process is the server and its only player.
    private const long SessionID = 1L;

    private readonly Dictionary<ZDOID, ZDO> m_objectsByID = new();
    private uint m_nextUid = 1;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public static long GetSessionID() => SessionID;

    public ZDO CreateNewZDO(Vector3 position, int prefabHash)
    {
        var zdo = new ZDO(new ZDOID(SessionID, m_nextUid++), position);
        zdo.SetPrefab(prefabHash);
        zdo.SetOwner(SessionID);
        m_objectsByID[zdo.m_uid] = zdo;
        return zdo;
    }

    public ZDO GetZDO(ZDOID id)
    {
        if (id.IsNone()) return null;
        return m_objectsByID.TryGetValue(id, out var zdo) ? zdo : null;
    }

    public void DestroyZDO(ZDO zdo)
    {
        if (zdo == null || zdo.m_destroyed) return;
        zdo.m_destroyed = true;
        m_objectsByID.Remove(zdo.m_uid);
    }

    /// <summary>
    /// The ZDOs of the zones within area.m_nearArea of the sector (a square of zones), and in
    /// distantSectorObjects those of the ring m_distantArea zones further out.
    /// </summary>
    public void FindSectorObjects(Vector2i sector, SimulationDistance area, List<ZDO> sectorObjects, List<ZDO> distantSectorObjects)
    {
        foreach (var zdo in m_objectsByID.Values)
        {
            var zone = ZoneSystem.GetZone(zdo.GetPosition());
            int d = Math.Max(Math.Abs(zone.x - sector.x), Math.Abs(zone.y - sector.y));
            if (d <= area.m_nearArea) sectorObjects.Add(zdo);
            else if (distantSectorObjects != null && d <= area.m_nearArea + area.m_distantArea) distantSectorObjects.Add(zdo);
        }
    }
}

/// <summary>How many zones around a sector a search covers.</summary>
public class SimulationDistance
{
    public int m_nearArea;
    public int m_distantArea;
    public bool m_includeCenter;

    public SimulationDistance(int nearArea, int distantArea, bool includeCenter)
    {
        m_nearArea = nearArea;
        m_distantArea = distantArea;
        m_includeCenter = includeCenter;
    }
}

public static class ZDOVars
{
    public static readonly int s_fuel = "fuel".GetStableHashCode();
    public static readonly int s_scaleHash = "scale".GetStableHashCode();
    public static readonly int s_stack = "stack".GetStableHashCode();
    public static readonly int s_quality = "quality".GetStableHashCode();
    public static readonly int s_variant = "variant".GetStableHashCode();
    public static readonly int s_dataCount = "dataCount".GetStableHashCode();
}

/// <summary>The link between a scene object and its ZDO.</summary>
public class ZNetView : MonoBehaviour
{
    /// <summary>While set, new objects get no ZDO (local copies only).</summary>
    public static bool m_forceDisableInit;

    // Views already set up. The cloner copies private fields, so a flag field would be copied too.
    private static readonly ConditionalWeakTable<ZNetView, object> s_initialized = new();
    private static readonly object s_mark = new();

    private ZDO m_zdo;
    private Dictionary<int, Delegate> m_functions;

    private void Awake() => Init();

    // The ZDO is made once per live view, on Awake or on first use by another component's
    // Awake that ran before this one.
    private void Init()
    {
        if (s_initialized.TryGetValue(this, out _) || !gameObject.activeInHierarchy) return;
        s_initialized.Add(this, s_mark);
        m_zdo = null;
        m_functions = new Dictionary<int, Delegate>();
        if (m_forceDisableInit || ZDOMan.instance == null) return;
        m_zdo = ZDOMan.instance.CreateNewZDO(transform.position, Utils.GetPrefabName(gameObject).GetStableHashCode());
        m_zdo.SetRotation(transform.rotation);
        if (ZNetScene.instance) ZNetScene.instance.AddInstance(m_zdo, this);
    }

    // Nothing reloads objects from their ZDOs here, so an object that is gone takes its ZDO along.
    private void OnDestroy()
    {
        if (GetZDO() == null) return;
        if (ZNetScene.instance) ZNetScene.instance.RemoveInstance(m_zdo, this);
        ZDOMan.instance?.DestroyZDO(m_zdo);
        m_zdo = null;
    }

    // A view that was never set up (its object not yet active) has no ZDO of its own; a value
    // in m_zdo would then be one copied from the object it was cloned from.
    public ZDO GetZDO()
    {
        Init();
        return s_initialized.TryGetValue(this, out _) ? m_zdo : null;
    }

    public bool IsValid()
    {
        var zdo = GetZDO();
        return zdo != null && zdo.IsValid();
    }

    public bool IsOwner() => IsValid() && GetZDO().IsOwner();

    public void ClaimOwnership()
    {
        if (IsValid() && !GetZDO().IsOwner()) GetZDO().SetOwner(ZDOMan.GetSessionID());
    }

    public void ResetZDO() => m_zdo = null;

    /// <summary>Destroys the object and its ZDO.</summary>
    public void Destroy()
    {
        if (ZNetScene.instance) ZNetScene.instance.Destroy(gameObject);
        else UnityEngine.Object.Destroy(gameObject);
    }

    public void Register(string name, Action<long> f) => AddFunction(name, f);
    public void Register<T>(string name, Action<long, T> f) => AddFunction(name, f);

    private void AddFunction(string name, Delegate f)
    {
        Init();
        m_functions ??= new Dictionary<int, Delegate>();
        m_functions[name.GetStableHashCode()] = f;
    }

    /// <summary>Runs the registered handler at once, with this process as the sender.</summary>
    public void InvokeRPC(string method, params object[] parameters)
    {
        if (!IsValid() || m_functions == null || !m_functions.TryGetValue(method.GetStableHashCode(), out var f)) return;
        var args = new object[(parameters?.Length ?? 0) + 1];
        args[0] = ZDOMan.GetSessionID();
        parameters?.CopyTo(args, 1);
        f.DynamicInvoke(args);
    }
}

/// <summary>The registry of networked prefabs and of the live objects of each ZDO.</summary>
public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new();
    public Dictionary<int, GameObject> m_namedPrefabs = new();

    private readonly Dictionary<ZDO, ZNetView> m_instances = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        foreach (var prefab in m_prefabs)
            if (prefab) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public GameObject GetPrefab(string name) => GetPrefab(name.GetStableHashCode());

    public GameObject GetPrefab(int hash)
    {
        if (m_namedPrefabs.TryGetValue(hash, out var prefab) && prefab) return prefab;
        // Prefabs added to the list after Awake are indexed when first asked for.
        foreach (var candidate in m_prefabs)
        {
            if (!candidate || candidate.name.GetStableHashCode() != hash) continue;
            m_namedPrefabs[hash] = candidate;
            return candidate;
        }
        return null;
    }

    public ZNetView FindInstance(ZDO zdo) =>
        zdo != null && m_instances.TryGetValue(zdo, out var view) && view ? view : null;

    /// <summary>Destroys the object and, if it has one, its ZDO.</summary>
    public void Destroy(GameObject go)
    {
        if (!go) return;
        var view = go.GetComponent<ZNetView>();
        if (view && view.GetZDO() != null)
        {
            var zdo = view.GetZDO();
            m_instances.Remove(zdo);
            ZDOMan.instance?.DestroyZDO(zdo);
            view.ResetZDO();
        }
        UnityEngine.Object.Destroy(go);
    }

    internal void AddInstance(ZDO zdo, ZNetView view) => m_instances[zdo] = view;

    internal void RemoveInstance(ZDO zdo, ZNetView view)
    {
        if (m_instances.TryGetValue(zdo, out var current) && ReferenceEquals(current, view)) m_instances.Remove(zdo);
    }
}
