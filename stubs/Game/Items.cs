// Stand-in for the game's items (ObjectDB registry, ItemDrop with ItemData/SharedData, Inventory, Attack, EffectList).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

/// <summary>The registry of item prefabs, recipes and status effects.</summary>
public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new();
    public List<Recipe> m_recipes = new();
    public List<StatusEffect> m_StatusEffects = new();

    private Dictionary<int, GameObject> m_itemByHash = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        UpdateRegisters();
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>Rebuilds the name-hash index from m_items.</summary>
    public void UpdateRegisters()
    {
        m_itemByHash.Clear();
        foreach (var item in m_items)
            if (item) m_itemByHash[item.name.GetStableHashCode()] = item;
    }

    public GameObject GetItemPrefab(string name) => GetItemPrefab(name.GetStableHashCode());

    public GameObject GetItemPrefab(int hash) => m_itemByHash.TryGetValue(hash, out var item) ? item : null;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        // Every instance gets its own item data; SharedData stays shared with the prefab.
        m_itemData = m_itemData != null ? m_itemData.Clone() : new ItemData();
        if (!m_itemData.m_dropPrefab && ObjectDB.instance)
            m_itemData.m_dropPrefab = ObjectDB.instance.GetItemPrefab(Utils.GetPrefabName(gameObject));
        if (m_nview == null || !m_nview.IsValid()) return;
        if (m_nview.GetZDO().GetInt(ZDOVars.s_stack, 0) > 0) Load();
        else Save();
    }

    public void SetStack(int stack)
    {
        m_itemData.m_stack = Math.Max(1, Math.Min(stack, m_itemData.m_shared.m_maxStackSize));
        Save();
    }

    /// <summary>Called on a drop that was just made by code (a machine's output).</summary>
    public static void OnCreateNew(ItemDrop item) => item.Save();

    private void Save()
    {
        if (m_nview == null || !m_nview.IsValid()) return;
        var zdo = m_nview.GetZDO();
        zdo.Set(ZDOVars.s_stack, m_itemData.m_stack);
        zdo.Set(ZDOVars.s_quality, m_itemData.m_quality);
        zdo.Set(ZDOVars.s_variant, m_itemData.m_variant);
        zdo.Set(ZDOVars.s_dataCount, m_itemData.m_customData.Count);
        int i = 0;
        foreach (var pair in m_itemData.m_customData)
        {
            zdo.Set("data_" + i, pair.Key);
            zdo.Set("data__" + i, pair.Value);
            i++;
        }
    }

    private void Load()
    {
        var zdo = m_nview.GetZDO();
        m_itemData.m_stack = zdo.GetInt(ZDOVars.s_stack, m_itemData.m_stack);
        m_itemData.m_quality = zdo.GetInt(ZDOVars.s_quality, m_itemData.m_quality);
        m_itemData.m_variant = zdo.GetInt(ZDOVars.s_variant, m_itemData.m_variant);
        int count = zdo.GetInt(ZDOVars.s_dataCount, 0);
        m_itemData.m_customData.Clear();
        for (int i = 0; i < count; i++)
            m_itemData.m_customData[zdo.GetString("data_" + i)] = zdo.GetString("data__" + i);
    }

    [Serializable]
    public class ItemData
    {
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_variant;
        public Vector2i m_gridPos;
        public Dictionary<string, string> m_customData = new();
        public SharedData m_shared = new SharedData();
        [NonSerialized] public GameObject m_dropPrefab;

        /// <summary>A copy with its own custom data; the SharedData stays shared.</summary>
        public ItemData Clone()
        {
            var copy = (ItemData)MemberwiseClone();
            copy.m_customData = m_customData != null ? new Dictionary<string, string>(m_customData) : new Dictionary<string, string>();
            return copy;
        }

        public Sprite GetIcon()
        {
            var icons = m_shared.m_icons;
            if (icons == null || icons.Length == 0) return null;
            return icons[Math.Max(0, Math.Min(m_variant, icons.Length - 1))];
        }

        /// <summary>Eitr per second while a weapon is drawn.</summary>
        public float GetDrawEitrDrain() => m_shared.m_attack != null ? m_shared.m_attack.m_drawEitrDrain : 0f;

        private static bool IsFood(SharedData shared) => shared.m_food > 0f || shared.m_foodStamina > 0f || shared.m_foodEitr > 0f;

        /// <summary>This item's tooltip, at its own quality.</summary>
        public string GetTooltip(int stackOverride = -1) => GetTooltip(this, m_quality, false, 0, stackOverride, false);

        /// <summary>The tooltip text with $words left for the UI to localize.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride, bool compact)
        {
            // The tooltip built here holds only description, stack, weight, quality, food, eitr
            // cost and the consume effect's text. The game's tooltip also lists other stats such
            // as durability and damages.
            var shared = item.m_shared;
            var inv = CultureInfo.InvariantCulture;
            int stack = stackOverride >= 0 ? stackOverride : item.m_stack;
            var text = new StringBuilder(256);
            text.Append(shared.m_description);
            text.Append('\n');
            if (shared.m_maxStackSize > 1)
                text.Append("\n$item_stack: <color=orange>" + stack + "/" + shared.m_maxStackSize + "</color>");
            text.Append("\n$item_weight: <color=orange>" + (shared.m_weight * Math.Max(1, stack)).ToString("0.0", inv) + "</color>");
            if (qualityLevel > 1) text.Append("\n$item_quality: <color=orange>" + qualityLevel + "</color>");
            if (IsFood(shared))
            {
                text.Append("\n$item_food_health: <color=orange>" + shared.m_food.ToString("0", inv) + "</color>");
                text.Append("\n$item_food_stamina: <color=orange>" + shared.m_foodStamina.ToString("0", inv) + "</color>");
                if (shared.m_foodEitr > 0f) text.Append("\n$item_food_eitr: <color=orange>" + shared.m_foodEitr.ToString("0", inv) + "</color>");
                text.Append("\n$item_food_duration: <color=orange>" + GetDurationString(shared.m_foodBurnTime) + "</color>");
                text.Append("\n$item_food_regen: <color=orange>" + shared.m_foodRegen.ToString("0.#", inv) + " hp/tick</color>");
            }
            if (shared.m_attack != null && shared.m_attack.m_attackEitr > 0f)
                text.Append("\n$item_eitr: <color=orange>" + shared.m_attack.m_attackEitr.ToString("0.#", inv) + "</color>");
            if (shared.m_consumeStatusEffect)
                text.Append("\n\n" + shared.m_consumeStatusEffect.GetTooltipString());
            return text.ToString();
        }

        /// <summary>Whole minutes, rounded up: "45s", "30m", "1h", "1h 5m".</summary>
        public static string GetDurationString(float time)
        {
            if (time < 60f) return Math.Max(0, (int)Math.Ceiling(time)) + "s";
            int minutes = (int)Math.Ceiling(time / 60f - 0.0001f);
            int hours = minutes / 60;
            minutes %= 60;
            if (hours == 0) return minutes + "m";
            return minutes == 0 ? hours + "h" : hours + "h " + minutes + "m";
        }

        public enum ItemType
        {
            None = 0,
            Material = 1,
            Consumable = 2,
            Bow = 3,
            TwoHandedWeapon = 4,
            Tool = 5,
            Trophy = 13,
        }

        /// <summary>What every item of a kind shares. Plain fields only (the code copies them one by one).</summary>
        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public Sprite[] m_icons = new Sprite[0];
            public ItemType m_itemType = ItemType.Material;
            public int m_maxStackSize = 1;
            public float m_weight = 1f;
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public float m_foodBurnTime;
            public float m_foodRegen;
            public StatusEffect m_consumeStatusEffect;
            public GameObject m_appendToolTip;
            public PieceTable m_buildPieces;
            public Attack m_attack = new Attack();
            public HitData.DamageTypes m_damages;
            public HitData.DamageTypes m_damagesPerLevel;
            public float m_aiAttackInterval = 2f;
            public float m_aiAttackRange = 2f;
            public float m_aiAttackRangeMin;
            public float m_aiAttackMaxAngle = 5f;
            public float m_attackForce = 30f;
        }
    }
}

/// <summary>A grid of item stacks.</summary>
public class Inventory
{
    private readonly string m_name;
    private readonly Sprite m_bkg;
    private readonly int m_width;
    private readonly int m_height;
    private readonly List<ItemDrop.ItemData> m_inventory = new();

    /// <summary>Called after every change.</summary>
    public Action m_onChanged;

    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_name = name;
        m_bkg = bkg;
        m_width = w;
        m_height = h;
    }

    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    /// <summary>Adds amount of the prefab's item, a full stack at a time.</summary>
    public bool AddItem(GameObject prefab, int amount)
    {
        var drop = prefab ? prefab.GetComponent<ItemDrop>() : null;
        if (drop == null || amount <= 0) return false;
        bool added = false;
        while (amount > 0)
        {
            var item = drop.m_itemData.Clone();
            item.m_dropPrefab = prefab;
            item.m_stack = Math.Min(amount, Math.Max(1, item.m_shared.m_maxStackSize));
            if (!AddItem(item)) break;
            amount -= item.m_stack;
            added = true;
        }
        return added;
    }

    /// <summary>Tops up stacks of the same item first, then takes the first free slot.</summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (item == null || !CanAddItem(item)) return false;
        int left = item.m_stack;
        foreach (var other in m_inventory)
        {
            if (left <= 0) break;
            if (!SameKind(other, item)) continue;
            int move = Math.Min(item.m_shared.m_maxStackSize - other.m_stack, left);
            if (move <= 0) continue;
            other.m_stack += move;
            left -= move;
        }
        if (left > 0)
        {
            item.m_stack = left;
            item.m_gridPos = FindEmptySlot();
            m_inventory.Add(item);
        }
        Changed();
        return true;
    }

    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        if (stack < 0) stack = item.m_stack;
        int room = 0;
        foreach (var other in m_inventory)
            if (SameKind(other, item)) room += Math.Max(0, item.m_shared.m_maxStackSize - other.m_stack);
        if (room >= stack) return true;
        return m_inventory.Count < m_width * m_height;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item)) return false;
        item.m_stack -= Math.Min(item.m_stack, amount);
        if (item.m_stack <= 0) m_inventory.Remove(item);
        Changed();
        return true;
    }

    public bool RemoveOneItem(ItemDrop.ItemData item) => RemoveItem(item, 1);

    /// <summary>Adds a stack of the named prefab's item; null when the prefab is unknown or there is no room.</summary>
    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName, bool pickedUp = false, bool isDamaged = false)
    {
        var prefab = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(name) : null;
        if (!prefab) return null;
        var item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_dropPrefab = prefab;
        // The variant, crafterID, crafterName, pickedUp and isDamaged arguments are ignored in
        // this stub, and only stack and quality reach the item. The game also sets the item's
        // variant and records its crafter.
        item.m_stack = Math.Min(stack, Math.Max(1, item.m_shared.m_maxStackSize));
        item.m_quality = quality;
        return AddItem(item) ? item : null;
    }

    /// <summary>Removes amount of the items with this shared name, from the smallest stacks up.</summary>
    public void RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true)
    {
        var stacks = m_inventory.FindAll(i => i.m_shared.m_name == name && (itemQuality < 0 || i.m_quality == itemQuality));
        stacks.Sort((a, b) => a.m_stack.CompareTo(b.m_stack));
        foreach (var item in stacks)
        {
            if (amount <= 0) break;
            int take = Math.Min(item.m_stack, amount);
            item.m_stack -= take;
            amount -= take;
            if (item.m_stack <= 0) m_inventory.Remove(item);
        }
        Changed();
    }

    /// <summary>The count of items with this shared name (and quality, unless -1).</summary>
    public int CountItems(string name, int quality = -1)
    {
        int count = 0;
        foreach (var item in m_inventory)
            if (item.m_shared.m_name == name && (quality < 0 || item.m_quality == quality)) count += item.m_stack;
        return count;
    }

    public bool HaveItem(string name) => CountItems(name) > 0;

    public ItemDrop.ItemData GetItem(string name, int quality = -1, bool isPrefabName = false)
    {
        foreach (var item in m_inventory)
        {
            bool match = isPrefabName ? item.m_dropPrefab && item.m_dropPrefab.name == name : item.m_shared.m_name == name;
            if (match && (quality < 0 || item.m_quality == quality)) return item;
        }
        return null;
    }

    private static bool SameKind(ItemDrop.ItemData a, ItemDrop.ItemData b) =>
        a != b && a.m_shared.m_name == b.m_shared.m_name && a.m_quality == b.m_quality;

    // Row by row, the first slot no item occupies.
    private Vector2i FindEmptySlot()
    {
        for (int y = 0; y < m_height; y++)
        for (int x = 0; x < m_width; x++)
        {
            bool used = false;
            foreach (var item in m_inventory)
                if (item.m_gridPos.x == x && item.m_gridPos.y == y) { used = true; break; }
            if (!used) return new Vector2i(x, y);
        }
        return new Vector2i(-1, -1);
    }

    private void Changed() => m_onChanged?.Invoke();
}

/// <summary>How a weapon attacks: its costs, reach and stagger.</summary>
[Serializable]
public class Attack
{
    public float m_attackStamina = 20f;
    public float m_attackEitr;
    public float m_drawEitrDrain;
    public GameObject m_attackProjectile;
    public float m_projectileVel = 10f;
    public float m_attackRange = 1.5f;
    public float m_attackAngle = 90f;
    public float m_staggerMultiplier = 1f;

    public Attack Clone() => (Attack)MemberwiseClone();

    /// <summary>The attacker's hit with the weapon's damages: a projectile shot at the target when the attack has
    /// one, else a blow to the target within the weapon's reach.</summary>
    public void Start(Humanoid character, Character target, ItemDrop.ItemData weapon)
    {
        // This stub applies the hit at once, either a projectile or a blow within m_aiAttackRange.
        // In the game, an attack plays out over the attacker's animation.
        var view = character.GetComponent<ZNetView>();
        var hit = new HitData { m_damage = weapon.m_shared.m_damages.GetTotalDamage(), m_attacker = view && view.IsValid() ? view.GetZDO().m_uid : default };
        if (m_attackProjectile)
        {
            var from = character.transform.position + Vector3.up;
            var direction = (target.transform.position + Vector3.up - from).normalized;
            var shot = UnityEngine.Object.Instantiate(m_attackProjectile, from, Quaternion.LookRotation(direction));
            shot.GetComponent<Projectile>().Setup(character, direction * m_projectileVel, hit);
        }
        else if (target && Vector3.Distance(target.transform.position, character.transform.position) <= weapon.m_shared.m_aiAttackRange) target.Damage(hit);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetAttackEitr(Character character, ItemDrop.ItemData weapon) => m_attackEitr;
}

/// <summary>Visual/sound effects made at a point: each enabled prefab is placed there (nothing is drawn here).</summary>
[Serializable]
public class EffectList
{
    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
        public int m_variant = -1;
    }

    public EffectData[] m_effectPrefabs = Array.Empty<EffectData>();

    /// <summary>Each enabled effect's prefab is made at the point.</summary>
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1, object unknownSixth = null)
    {
        var made = new List<GameObject>();
        // The stub only places each matching prefab at basePos and baseRot, and it ignores
        // baseParent and scale. The game can also attach effects to the given parent and scale
        // them.
        foreach (var effect in m_effectPrefabs)
            if (effect.m_enabled && effect.m_prefab && (effect.m_variant < 0 || effect.m_variant == variant))
                made.Add(UnityEngine.Object.Instantiate(effect.m_prefab, basePos, baseRot));
        return made.ToArray();
    }
}
