// Stand-in for the game's HUD pieces the code decorates (inventory window and grid, hotkey bar, tooltip, message HUD) and ZSFX.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

/// <summary>The inventory window: its grid shows the player's inventory every frame; Tab opens and closes it.</summary>
public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public InventoryGrid m_playerGrid;

    private bool m_visible;

    public static bool IsVisible() => instance && instance.m_visible;

    public void Hide() => m_visible = false;

    private void Awake() => instance = this;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab)) m_visible = !m_visible;
        var player = Player.m_localPlayer;
        if (player && m_playerGrid) m_playerGrid.UpdateInventory(player.GetInventory(), player, null);
    }
}

/// <summary>The grid of slots showing an inventory.</summary>
public class InventoryGrid : MonoBehaviour
{
    /// <summary>One slot of the grid: its object, with a UITooltip that shows the item's tooltip.</summary>
    public class Element
    {
        public GameObject m_go;
        public UITooltip m_tooltip;
    }

    public GameObject m_elementPrefab;

    private Inventory m_inventory;
    private List<Element> m_elements = new();

    public Inventory GetInventory() => m_inventory;

    public void UpdateInventory(Inventory inventory, Player player, ItemDrop.ItemData dragItem)
    {
        m_inventory = inventory;
        UpdateGui(player, dragItem);
    }

    /// <summary>One element per slot, row by row; each shows the item in its slot and its tooltip.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateGui(Player player, ItemDrop.ItemData dragItem)
    {
        if (m_inventory == null) return;
        int width = m_inventory.GetWidth();
        int count = width * m_inventory.GetHeight();
        while (m_elements.Count < count)
        {
            var go = m_elementPrefab ? Object.Instantiate(m_elementPrefab, transform) : new GameObject("", typeof(RectTransform));
            go.transform.SetParent(transform, false);
            go.name = "Element " + m_elements.Count;
            m_elements.Add(new Element { m_go = go, m_tooltip = go.GetComponent<UITooltip>() });
        }
        var items = new ItemDrop.ItemData[m_elements.Count];
        foreach (var item in m_inventory.GetAllItems())
        {
            int index = item.m_gridPos.y * width + item.m_gridPos.x;
            if (index >= 0 && index < items.Length) items[index] = item;
        }
        for (int i = 0; i < m_elements.Count; i++)
        {
            var tooltip = m_elements[i].m_tooltip;
            if (tooltip) tooltip.Set(items[i] != null ? items[i].m_shared.m_name : "", items[i] != null ? items[i].GetTooltip() : "");
        }
    }
}

/// <summary>The bar of the first inventory row, on keys 1 to 8.</summary>
public class HotkeyBar : MonoBehaviour
{
    public class ElementData
    {
        public GameObject m_go;
        public ItemDrop.ItemData m_item;
    }

    private List<ElementData> m_elements = new();
    private List<ItemDrop.ItemData> m_items = new();

    private void Update()
    {
        if (Player.m_localPlayer) UpdateIcons(Player.m_localPlayer);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateIcons(Player player)
    {
        if (!player) return;
        var inventory = player.GetInventory();
        int width = inventory.GetWidth();
        m_items.Clear();
        foreach (var item in inventory.GetAllItems())
            if (item.m_gridPos.y == 0) m_items.Add(item);
        while (m_elements.Count < width)
        {
            var go = new GameObject("Slot " + (m_elements.Count + 1), typeof(RectTransform));
            go.transform.SetParent(transform, false);
            m_elements.Add(new ElementData { m_go = go });
        }
        foreach (var element in m_elements) element.m_item = null;
        foreach (var item in m_items)
            if (item.m_gridPos.x >= 0 && item.m_gridPos.x < m_elements.Count) m_elements[item.m_gridPos.x].m_item = item;
    }
}

/// <summary>Shows a tooltip window (topic and text) while the pointer is over its object.</summary>
public class UITooltip : MonoBehaviour
{
    /// <summary>The one tooltip window on screen, and the tooltip it shows.</summary>
    private static GameObject m_tooltip;
    private static UITooltip m_current;

    public GameObject m_tooltipPrefab;
    public string m_topic = "";
    public string m_text = "";

    public void Set(string topic, string text)
    {
        if (topic == m_topic && text == m_text) return;
        m_topic = topic;
        m_text = text;
        if (m_current == this && m_tooltip) UpdateTextElements();
    }

    /// <summary>Opens this tooltip's window (a copy of m_tooltipPrefab) under the same parent.</summary>
    public void OnHoverStart(GameObject go)
    {
        if (m_tooltip) Object.Destroy(m_tooltip);
        m_tooltip = null;
        m_current = this;
        if (!m_tooltipPrefab) return;
        m_tooltip = Object.Instantiate(m_tooltipPrefab, transform.parent != null ? transform.parent : transform);
        m_tooltip.SetActive(true);
        UpdateTextElements();
    }

    /// <summary>Writes the localized topic and text into the window's "Topic" and "Text" children.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateTextElements()
    {
        if (!m_tooltip) return;
        var topic = Utils.FindChild(m_tooltip.transform, "Topic");
        var topicText = topic ? topic.GetComponent<TMP_Text>() : null;
        if (topicText) topicText.text = Localization.instance != null ? Localization.instance.Localize(m_topic) : m_topic;
        var body = Utils.FindChild(m_tooltip.transform, "Text");
        var bodyText = body ? body.GetComponent<TMP_Text>() : null;
        if (bodyText) bodyText.text = Localization.instance != null ? Localization.instance.Localize(m_text) : m_text;
    }
}

/// <summary>The messages shown in the middle and the top left of the screen; the last ones are kept.</summary>
public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2,
    }

    public const int MaxMessages = 10;

    public static MessageHud instance;

    /// <summary>The last messages, oldest first, already localized.</summary>
    public readonly List<string> m_lastMessages = new();

    private void Awake() => instance = this;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        m_lastMessages.Add(amount > 1 ? text + " x" + amount : text);
        if (m_lastMessages.Count > MaxMessages) m_lastMessages.RemoveAt(0);
    }
}

/// <summary>A sound effect; nothing is played here.</summary>
public class ZSFX : MonoBehaviour
{
}
