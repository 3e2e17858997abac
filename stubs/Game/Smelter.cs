// Stand-in for the game's processing machines: Smelter (queue and fuel in the ZDO, worked over time), its Switch
// buttons, and the CookingStation's conversion list.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Switch : MonoBehaviour, Interactable, Hoverable
{
    public delegate bool Callback(Switch caller, Humanoid user, ItemDrop.ItemData item);
    public delegate string TooltipCallback();

    public Callback m_onUse;
    public TooltipCallback m_onHover;
    public string m_hoverText = "";
    public string m_name = "";

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold) return false;
        return m_onUse != null && m_onUse(this, user, null);
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => m_onUse != null && m_onUse(this, user, item);

    public string GetHoverText() => m_onHover != null ? m_onHover() : GameText.Localize(m_hoverText);

    public string GetHoverName() => m_name;
}

public class Smelter : MonoBehaviour
{
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }

    public string m_name = "Smelter";
    public Switch m_addOreSwitch;
    public Switch m_addWoodSwitch;
    public Switch m_emptyOreSwitch;
    public Transform m_outputPoint;
    public ItemDrop m_fuelItem;
    public int m_maxOre = 10;
    public int m_maxFuel = 10;
    public int m_fuelPerProduct = 1;
    public float m_secPerProduct = 10f;
    public List<ItemConversion> m_conversion = new List<ItemConversion>();
    public EffectList m_produceEffects = new EffectList();

    private ZNetView m_nview;

    // ZDO keys of the queue and the clock; the fuel lives under ZDOVars.s_fuel.
    private const string QueuedKey = "queued";
    private const string ItemKey = "item";
    private const string AccKey = "accTime";
    private const string BakeKey = "bakeTimer";
    private const string BurnKey = "burnTimer";

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_addOreSwitch)
        {
            m_addOreSwitch.m_onUse = OnAddOre;
            m_addOreSwitch.m_onHover = OnHoverAddOre;
        }
        if (m_addWoodSwitch)
        {
            m_addWoodSwitch.m_onUse = OnAddFuel;
            m_addWoodSwitch.m_onHover = OnHoverAddFuel;
        }
        if (m_emptyOreSwitch)
        {
            m_emptyOreSwitch.m_onUse = OnEmpty;
            m_emptyOreSwitch.m_onHover = OnHoverEmptyOre;
        }
        if (m_nview == null) return;
        // Only the two add RPCs are registered here; the game's smelter also registers an RPC that
        // empties processed items, which its empty switch invokes when items have been held back,
        // while in this stub the empty switch always returns false.
        m_nview.Register<string>("RPC_AddOre", RPC_AddOre);
        m_nview.Register("RPC_AddFuel", RPC_AddFuel);
    }

    /// <summary>
    /// Work advances only while this object updates each frame on the owner, adding Time.deltaTime
    /// to the ZDO clock, so no time passes while it is not loaded; the game's smelter instead
    /// measures elapsed time from a start time stored with the network time, and so catches up on
    /// work after being away.
    /// </summary>
    private void Update()
    {
        if (m_nview != null && m_nview.IsValid() && m_nview.IsOwner()) UpdateSmelter();
    }

    private ZDO Zdo => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO() : null;

    private float GetFuel() => Zdo?.GetFloat(ZDOVars.s_fuel, 0f) ?? 0f;

    private void SetFuel(float fuel) => Zdo?.Set(ZDOVars.s_fuel, fuel);

    public int GetQueueSize() => Zdo?.GetInt(QueuedKey, 0) ?? 0;

    private string GetQueuedOre() => GetQueueSize() > 0 ? Zdo.GetString(ItemKey + "0", "") : "";

    private void QueueOre(string name)
    {
        var zdo = Zdo;
        if (zdo == null) return;
        int n = zdo.GetInt(QueuedKey, 0);
        zdo.Set(ItemKey + n, name);
        zdo.Set(QueuedKey, n + 1);
    }

    private ItemConversion GetConversion(string prefabName)
    {
        foreach (var c in m_conversion)
            if (c != null && c.m_from && c.m_from.gameObject.name == prefabName) return c;
        return null;
    }

    // The conversion that takes this item: by its prefab, else by its shared name.
    private ItemConversion GetConversion(ItemDrop.ItemData item)
    {
        if (item == null) return null;
        if (item.m_dropPrefab)
        {
            var byPrefab = GetConversion(item.m_dropPrefab.name);
            if (byPrefab != null) return byPrefab;
        }
        foreach (var c in m_conversion)
            if (c != null && c.m_from && c.m_from.m_itemData.m_shared.m_name == item.m_shared.m_name) return c;
        return null;
    }

    // With no item given, the first inventory item among the names the switch accepts.
    private ItemDrop.ItemData FindUsable(Humanoid user, Switch sw)
    {
        var player = user as Player;
        if (player == null || !CanUseItems(player, sw) || !TryGetItems(player, sw, out var names)) return null;
        var inventory = user.GetInventory();
        foreach (var name in names)
        {
            var item = inventory.GetItem(name);
            if (item != null) return item;
        }
        return null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool OnAddOre(Switch sw, Humanoid user, ItemDrop.ItemData item)
    {
        if (item == null) item = FindUsable(user, sw);
        if (item == null)
        {
            user.Message(MessageHud.MessageType.Center, GetQueueSize() >= m_maxOre ? "$msg_itsfull" : "$msg_noprocessableitems");
            return false;
        }
        var conversion = GetConversion(item);
        if (conversion == null)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_wrongitem");
            return false;
        }
        if (GetQueueSize() >= m_maxOre)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_itsfull");
            return false;
        }
        user.Message(MessageHud.MessageType.Center, "$msg_added " + item.m_shared.m_name);
        user.GetInventory().RemoveItem(item, 1);
        m_nview.InvokeRPC("RPC_AddOre", conversion.m_from.gameObject.name);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool OnAddFuel(Switch sw, Humanoid user, ItemDrop.ItemData item)
    {
        if (item == null) item = FindUsable(user, sw);
        if (item == null)
        {
            string fuelName = m_fuelItem ? m_fuelItem.m_itemData.m_shared.m_name : "";
            user.Message(MessageHud.MessageType.Center, GetFuel() > m_maxFuel - 1 ? "$msg_itsfull" : "$msg_donthaveany " + fuelName);
            return false;
        }
        TryGetItems(user as Player, sw, out var accepted);
        if (!accepted.Contains(item.m_shared.m_name))
        {
            user.Message(MessageHud.MessageType.Center, "$msg_wrongitem");
            return false;
        }
        if (GetFuel() > m_maxFuel - 1)
        {
            user.Message(MessageHud.MessageType.Center, "$msg_itsfull");
            return false;
        }
        user.Message(MessageHud.MessageType.Center, "$msg_added " + item.m_shared.m_name);
        user.GetInventory().RemoveItem(item, 1);
        m_nview.InvokeRPC("RPC_AddFuel");
        return true;
    }

    // Products are spawned at once, so nothing processed is ever held back to empty.
    private bool OnEmpty(Switch sw, Humanoid user, ItemDrop.ItemData item) => false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_AddOre(long sender, string name)
    {
        if (!m_nview.IsOwner() || GetConversion(name) == null) return;
        QueueOre(name);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_AddFuel(long sender)
    {
        if (!m_nview.IsOwner()) return;
        SetFuel(GetFuel() + 1f);
    }

    /// <summary>
    /// One tick, in whole seconds of work while something is queued: one unit of fuel burns every
    /// m_secPerProduct / m_fuelPerProduct seconds, and every m_secPerProduct seconds the queue head is done.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateSmelter()
    {
        var zdo = Zdo;
        if (zdo == null) return;
        float acc = zdo.GetFloat(AccKey, 0f) + Time.deltaTime;
        int steps = (int)acc;
        zdo.Set(AccKey, acc - steps);
        for (int i = 0; i < steps; i++)
        {
            if (GetQueueSize() == 0)
            {
                zdo.Set(BakeKey, 0f);
                return;
            }
            if (m_maxFuel > 0)
            {
                float fuel = GetFuel();
                if (fuel <= 0f) return;
                float burn = zdo.GetFloat(BurnKey, 0f) + 1f;
                float interval = m_fuelPerProduct > 0 ? m_secPerProduct / m_fuelPerProduct : float.MaxValue;
                while (burn >= interval && fuel > 0f)
                {
                    burn -= interval;
                    fuel = Mathf.Max(0f, fuel - 1f);
                }
                zdo.Set(BurnKey, burn);
                SetFuel(fuel);
            }
            float bake = zdo.GetFloat(BakeKey, 0f) + 1f;
            if (bake >= m_secPerProduct)
            {
                bake = 0f;
                string ore = GetQueuedOre();
                RemoveOneOre();
                Spawn(ore, 1);
            }
            zdo.Set(BakeKey, bake);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveOneOre()
    {
        var zdo = Zdo;
        if (zdo == null) return;
        int n = zdo.GetInt(QueuedKey, 0);
        if (n <= 0) return;
        for (int i = 0; i < n - 1; i++) zdo.Set(ItemKey + i, zdo.GetString(ItemKey + (i + 1), ""));
        zdo.Set(ItemKey + (n - 1), "");
        zdo.Set(QueuedKey, n - 1);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Spawn(string ore, int stack)
    {
        var conversion = GetConversion(ore);
        if (conversion == null || !conversion.m_to) return;
        m_produceEffects?.Create(transform.position, transform.rotation);
        var at = m_outputPoint ? m_outputPoint : transform;
        var drop = Instantiate(conversion.m_to.gameObject, at.position, at.rotation).GetComponent<ItemDrop>();
        if (!drop) return;
        drop.m_itemData.m_stack = stack;
        ItemDrop.OnCreateNew(drop);
    }

    /// <summary>The shared names the switch takes: the fuel item for the wood switch, the conversions' inputs for the ore switch.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryGetItems(Player player, Switch sw, out List<string> items)
    {
        items = new List<string>();
        if (sw == null) return false;
        if (sw == m_addWoodSwitch)
        {
            if (m_fuelItem) items.Add(m_fuelItem.m_itemData.m_shared.m_name);
        }
        else if (sw == m_addOreSwitch)
        {
            foreach (var c in m_conversion)
                if (c != null && c.m_from && !items.Contains(c.m_from.m_itemData.m_shared.m_name))
                    items.Add(c.m_from.m_itemData.m_shared.m_name);
        }
        return items.Count > 0;
    }

    /// <summary>Room for one more, and the player carries one of the items the switch takes.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanUseItems(Player player, Switch sw)
    {
        if (player == null || !TryGetItems(player, sw, out var items)) return false;
        if (sw == m_addWoodSwitch && GetFuel() > m_maxFuel - 1) return false;
        if (sw == m_addOreSwitch && GetQueueSize() >= m_maxOre) return false;
        var inventory = player.GetInventory();
        foreach (var name in items)
            if (inventory.GetItem(name) != null) return true;
        return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string OnHoverAddFuel()
    {
        string fuelName = m_fuelItem ? m_fuelItem.m_itemData.m_shared.m_name : "fuel";
        return GameText.Localize(m_name + " (" + fuelName + " " + Mathf.Ceil(GetFuel()) + "/" + m_maxFuel
            + ")\n[<color=yellow><b>$KEY_Use</b></color>] Add " + fuelName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string OnHoverAddOre()
    {
        return GameText.Localize(m_name + " (" + GetQueueSize() + "/" + m_maxOre
            + ")\n[<color=yellow><b>$KEY_Use</b></color>] Add item");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string OnHoverEmptyOre() => GameText.Localize(m_name);
}

public class CookingStation : MonoBehaviour
{
    public class ItemConversion
    {
        public ItemDrop m_to;
    }

    public List<ItemConversion> m_conversion = new List<ItemConversion>();
}

/// <summary>Localizes through the game's Localization when it is up (text as is before that).</summary>
internal static class GameText
{
    internal static string Localize(string text) =>
        Localization.instance != null ? Localization.instance.Localize(text) : text;
}
