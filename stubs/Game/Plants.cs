// Stand-in for the game's growing things and their drops: Plant (grows on cultivated ground), Pickable
// (picked, regrows), Beehive (stock rises, extracted), Destructible, DropOnDestroyed and DropTable.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Plant : MonoBehaviour, Hoverable
{
    public string m_name = "Plant";
    public float m_growTime = 10f;
    public float m_growTimeMax = 10f;
    public GameObject[] m_grownPrefabs = new GameObject[0];
    public float m_minScale = 1f;
    public float m_maxScale = 1f;
    public float m_growRadius = 1f;
    public bool m_needCultivatedGround;
    public bool m_destroyIfCantGrow;
    public Heightmap.Biome m_biome = Heightmap.Biome.Meadows;

    // The stage models: young and half-grown, each healthy or not.
    private GameObject m_healthy;
    private GameObject m_unhealthy;
    private GameObject m_healthyGrown;
    private GameObject m_unhealthyGrown;

    private ZNetView m_nview;
    private float m_growFraction;

    private const string PlantTimeKey = "plantTime";

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        m_nview = GetComponent<ZNetView>();
        // The grow time is rolled afresh at each Start in this stub, unlike the game, which seeds
        // the roll from the plant's ZDO id, so one plant keeps the same grow time.
        m_growFraction = Random.value;
        var zdo = Zdo;
        // The planting time is Time.time of this run, unlike the game, which takes it from the
        // world clock, so growth there goes on across saves and loads.
        if (zdo != null && m_nview.IsOwner() && zdo.GetFloat(PlantTimeKey, -1f) < 0f) zdo.Set(PlantTimeKey, Time.time);
        ShowStage(GetStatus());
    }

    private void Update()
    {
        var zdo = Zdo;
        if (zdo == null) return;
        string status = GetStatus();
        ShowStage(status);
        if (!m_nview.IsOwner() || TimeSincePlanted() < GetGrowTime()) return;
        if (status == null) Grow();
        else if (m_destroyIfCantGrow) m_nview.Destroy();
    }

    private ZDO Zdo => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO() : null;

    private float TimeSincePlanted()
    {
        var zdo = Zdo;
        return zdo == null ? 0f : Time.time - zdo.GetFloat(PlantTimeKey, Time.time);
    }

    private float GetGrowTime() => Mathf.Lerp(m_growTime, m_growTimeMax, m_growFraction);

    // null when healthy, else what keeps it from growing.
    private string GetStatus()
    {
        // Only the biome and cultivated ground are checked in this stub, unlike the game, which
        // also stops a plant that has no sun above it or too little free space within
        // m_growRadius.
        Vector3 at = transform.position;
        if ((Heightmap.FindBiome(at) & m_biome) == 0) return "Wrong biome";
        if (m_needCultivatedGround && !Heightmap.IsCultivated(at)) return "Needs cultivated ground";
        return null;
    }

    private void ShowStage(string status)
    {
        bool healthy = status == null;
        bool half = TimeSincePlanted() > GetGrowTime() * 0.5f;
        if (m_healthy) m_healthy.SetActive(healthy && !half);
        if (m_healthyGrown) m_healthyGrown.SetActive(healthy && half);
        if (m_unhealthy) m_unhealthy.SetActive(!healthy && !half);
        if (m_unhealthyGrown) m_unhealthyGrown.SetActive(!healthy && half);
    }

    private void Grow()
    {
        if (m_grownPrefabs == null || m_grownPrefabs.Length == 0) return;
        var prefab = m_grownPrefabs[Random.Range(0, m_grownPrefabs.Length)];
        if (prefab)
        {
            var grown = Instantiate(prefab, transform.position, transform.rotation);
            grown.transform.localScale = Vector3.one * Random.Range(m_minScale, m_maxScale);
        }
        m_nview.Destroy();
    }

    public string GetHoverText() => GameText.Localize(m_name + " ( " + (GetStatus() ?? "Healthy") + " )");

    public string GetHoverName() => GameText.Localize(m_name);
}

public class Pickable : MonoBehaviour, Interactable, Hoverable
{
    public GameObject m_itemPrefab;
    public int m_amount = 1;
    public string m_overrideName = "";
    public float m_respawnTimeMinutes;
    public GameObject m_hideWhenPicked;
    public bool m_defaultPicked;
    public bool m_defaultEnabled = true;
    public float m_respawnTimeInitMin;
    public float m_respawnTimeInitMax;
    /// <summary>
    /// Never dropped in this stub, unlike the game, which drops a roll of this table along with
    /// each pick.
    /// </summary>
    public DropTable m_extraDrops = new DropTable();
    public float m_hoverOffset;

    private ZNetView m_nview;

    // One game minute of regrowth is 60 s of Time.time.
    private const float SecondsPerMinute = 60f;

    private void Start()
    {
        m_nview = GetComponent<ZNetView>();
        var zdo = Zdo;
        if (zdo == null || !m_nview.IsOwner() || zdo.GetBool("pickable_init", false)) return;
        zdo.Set("pickable_init", true);
        // A pickable placed picked regrows after the initial delay plus one full respawn time.
        SetPicked(m_defaultPicked, Time.time + Random.Range(m_respawnTimeInitMin, m_respawnTimeInitMax) * SecondsPerMinute);
    }

    private void Update()
    {
        var zdo = Zdo;
        if (zdo == null) return;
        bool picked = IsPicked();
        if (picked && m_nview.IsOwner() && m_respawnTimeMinutes > 0f
            && Time.time - zdo.GetFloat("picked_time", 0f) >= m_respawnTimeMinutes * SecondsPerMinute)
            SetPicked(picked = false, Time.time);
        if (m_hideWhenPicked && m_hideWhenPicked.activeSelf == picked) m_hideWhenPicked.SetActive(!picked);
    }

    private ZDO Zdo => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO() : null;

    private bool IsPicked() => Zdo?.GetBool("picked", false) ?? false;

    private void SetPicked(bool picked, float time)
    {
        var zdo = Zdo;
        if (zdo == null) return;
        zdo.Set("picked", picked);
        zdo.Set("picked_time", time);
        if (m_hideWhenPicked) m_hideWhenPicked.SetActive(!picked);
    }

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || Zdo == null || IsPicked()) return false;
        if (m_itemPrefab && (user == null || !user.GetInventory().AddItem(m_itemPrefab, m_amount)))
            Drop(m_itemPrefab, m_amount);
        SetPicked(true, Time.time);
        // Without a regrow time the pickable is used up (a harvested crop).
        if (m_respawnTimeMinutes <= 0f) m_nview.Destroy();
        return true;
    }

    private void Drop(GameObject prefab, int amount)
    {
        var item = Instantiate(prefab, transform.position + Vector3.up * 0.2f, Quaternion.identity).GetComponent<ItemDrop>();
        if (item) item.m_itemData.m_stack = amount;
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;

    public string GetHoverText()
    {
        string name = GetHoverName();
        if (IsPicked()) return GameText.Localize(name);
        return GameText.Localize(name + "\n[<color=yellow><b>$KEY_Use</b></color>] Pick");
    }

    public string GetHoverName()
    {
        if (!string.IsNullOrEmpty(m_overrideName)) return m_overrideName;
        var drop = m_itemPrefab ? m_itemPrefab.GetComponent<ItemDrop>() : null;
        return drop ? drop.m_itemData.m_shared.m_name : name;
    }
}

public class Beehive : MonoBehaviour, Interactable, Hoverable
{
    public string m_name = "Beehive";
    public ItemDrop m_honeyItem;
    public int m_maxHoney = 4;
    public float m_secPerUnit = 60f;
    public bool m_effectOnlyInDaylight = true;
    public float m_maxCover = 0.25f;
    public Heightmap.Biome m_biome = Heightmap.Biome.Meadows;
    public string m_extractText = "Extract";
    public string m_checkText = "Check";
    public string m_happyText = "";
    public string m_sleepText = "";
    public string m_areaText = "";
    public string m_freespaceText = "";
    public GameObject m_beeEffect;
    public Transform m_spawnPoint;
    public EffectList m_spawnEffect = new EffectList();

    private ZNetView m_nview;
    // The time towards the next unit (also kept in the ZDO), summed in a double: a float sum of frame steps drifts.
    private double m_product = -1;

    private void Awake() => m_nview = GetComponent<ZNetView>();

    // Only while enabled: a switched-off hive keeps its stock where it is.
    private void Update()
    {
        var zdo = Zdo;
        if (zdo == null || !m_nview.IsOwner()) return;
        bool working = InBiome();
        if (m_beeEffect) m_beeEffect.SetActive(working && (!m_effectOnlyInDaylight || EnvMan.IsDay()));
        if (!working) return;
        int level = GetHoneyLevel();
        if (level >= m_maxHoney)
        {
            m_product = 0;
            zdo.Set("product", 0f);
            return;
        }
        if (m_product < 0) m_product = zdo.GetFloat("product", 0f);
        m_product += Time.deltaTime;
        while (m_secPerUnit > 0f && m_product >= m_secPerUnit && level < m_maxHoney)
        {
            m_product -= m_secPerUnit;
            level++;
        }
        zdo.Set("product", (float)m_product);
        zdo.Set("level", level);
    }

    private ZDO Zdo => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO() : null;

    private int GetHoneyLevel() => Zdo?.GetInt("level", 0) ?? 0;

    /// <summary>
    /// Only the biome decides whether the hive works in this stub, unlike the game, which also
    /// stops a hive that is too covered (m_maxCover) or has too little free space around it.
    /// </summary>
    private bool InBiome() => (Heightmap.FindBiome(transform.position) & m_biome) != 0;

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || Zdo == null) return false;
        int level = GetHoneyLevel();
        if (level > 0)
        {
            Extract(level);
            return true;
        }
        string state = !InBiome() ? m_areaText : m_effectOnlyInDaylight && !EnvMan.IsDay() ? m_sleepText : m_happyText;
        if (user != null && !string.IsNullOrEmpty(state)) user.Message(MessageHud.MessageType.Center, m_name + " " + state);
        return true;
    }

    private void Extract(int level)
    {
        Zdo.Set("level", 0);
        var at = m_spawnPoint ? m_spawnPoint : transform;
        m_spawnEffect?.Create(at.position, Quaternion.identity);
        if (!m_honeyItem) return;
        for (int i = 0; i < level; i++)
            Instantiate(m_honeyItem.gameObject, at.position + new Vector3(0.1f * i, 0.25f, 0f), Quaternion.identity);
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;

    public string GetHoverText()
    {
        int level = GetHoneyLevel();
        string product = m_honeyItem ? m_honeyItem.m_itemData.m_shared.m_name : "";
        return GameText.Localize(m_name + " ( " + product + " " + level + "/" + m_maxHoney
            + " )\n[<color=yellow><b>$KEY_Use</b></color>] " + (level > 0 ? m_extractText : m_checkText));
    }

    public string GetHoverName() => m_name;
}

public enum DestructibleType
{
    None = 0,
    Default = 1,
}

public class Destructible : MonoBehaviour
{
    public DestructibleType m_destructibleType = DestructibleType.Default;
    public float m_health = 1f;
    public int m_minToolTier;
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_destroyedEffect = new EffectList();

    /// <summary>A hit: what it takes off the health, and broken when none is left.</summary>
    public void Damage(HitData hit)
    {
        // Every hit takes off its full total damage in this stub, unlike the game, where a tool
        // below m_minToolTier does no damage; m_hitEffect and m_destroyedEffect are also never
        // played here.
        m_health -= hit.GetTotalDamage();
        if (m_health <= 0f) Destroy(hit);
    }

    /// <summary>Broken: its drops fall where it stood and it is gone.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Destroy(HitData hit = null)
    {
        var drops = GetComponent<DropOnDestroyed>();
        if (drops) foreach (var drop in drops.m_dropWhenDestroyed.GetDropList()) Instantiate(drop, transform.position + Vector3.up * 0.5f, Quaternion.identity);
        var view = GetComponent<ZNetView>();
        if (view && view.IsValid()) view.Destroy();
        else Object.Destroy(gameObject);
    }
}

public class DropOnDestroyed : MonoBehaviour
{
    public DropTable m_dropWhenDestroyed = new DropTable();
}

public class DropTable
{
    public struct DropData
    {
        public GameObject m_item;
        public int m_stackMin;
        public int m_stackMax;
        public float m_weight;

        public DropData()
        {
            m_item = null;
            m_stackMin = 1;
            m_stackMax = 1;
            m_weight = 1f;
        }
    }

    public List<DropData> m_drops = new List<DropData>();
    public int m_dropMin = 1;
    public int m_dropMax = 1;
    public float m_dropChance = 1f;
    public bool m_oneOfEach;

    /// <summary>Between m_dropMin and m_dropMax weighted picks (each a stack of its item), if the chance comes up.</summary>
    public List<GameObject> GetDropList()
    {
        var result = new List<GameObject>();
        if (m_drops.Count == 0 || Random.value > m_dropChance) return result;
        var pool = new List<DropData>(m_drops);
        int count = Random.Range(m_dropMin, m_dropMax + 1);
        for (int i = 0; i < count && pool.Count > 0; i++)
        {
            int pick = WeightedPick(pool);
            var drop = pool[pick];
            int stack = Mathf.Max(1, Random.Range(drop.m_stackMin, drop.m_stackMax + 1));
            if (drop.m_item)
                for (int s = 0; s < stack; s++) result.Add(drop.m_item);
            if (m_oneOfEach) pool.RemoveAt(pick);
        }
        return result;
    }

    private static int WeightedPick(List<DropData> pool)
    {
        float total = 0f;
        foreach (var drop in pool) total += Mathf.Max(0f, drop.m_weight);
        if (total <= 0f) return Random.Range(0, pool.Count);
        float roll = Random.value * total;
        for (int i = 0; i < pool.Count; i++)
        {
            roll -= Mathf.Max(0f, pool[i].m_weight);
            if (roll <= 0f) return i;
        }
        return pool.Count - 1;
    }
}
