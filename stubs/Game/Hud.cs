// Stand-in for the game's screens that the quests use: the HUD's crosshair hover name, the minimap's pins,
// the text viewer, and the menus that hide the HUD (game menu, store, text input).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The HUD: each frame the crosshair shows the name of what the player hovers.</summary>
public class Hud : MonoBehaviour
{
    public static Hud instance;

    public TMP_Text m_hoverName;

    private void Awake() => instance = this;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        if (Player.m_localPlayer) UpdateCrosshair(Player.m_localPlayer, 0f);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateCrosshair(Player player, float bowDrawPercentage)
    {
        var hover = player.GetHoverObject();
        var hoverable = hover ? hover.GetComponentInParent<Hoverable>() : null;
        if (m_hoverName) m_hoverName.text = hoverable != null ? hoverable.GetHoverName() : "";
    }
}

/// <summary>The map: its pins, kept until removed. The large map is never opened here.</summary>
public class Minimap : MonoBehaviour
{
    public enum PinType
    {
        Boss = 9,
        EventArea = 13,
    }

    public class PinData
    {
        public string m_name;
        public PinType m_type;
        public Vector3 m_pos;
        public bool m_save;
        public bool m_checked;
        public long m_ownerID;
        public string m_author;
        public float m_worldSize;
    }

    public static Minimap instance;

    public readonly List<PinData> m_pins = new();

    private void Awake() => instance = this;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public static bool IsOpen() => false;

    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked, long ownerID = 0, string author = "")
    {
        var pin = new PinData { m_name = name, m_type = type, m_pos = pos, m_save = save, m_checked = isChecked, m_ownerID = ownerID, m_author = author };
        m_pins.Add(pin);
        return pin;
    }

    public void RemovePin(PinData pin) => m_pins.Remove(pin);
}

/// <summary>The window that shows a text (runestones, letters): a topic and a text, closed with Escape.</summary>
public class TextViewer : MonoBehaviour
{
    public enum Style
    {
        Rune,
    }

    public static TextViewer instance;

    public GameObject m_root;
    public Text m_topic;
    public Text m_text;

    private void Awake() => instance = this;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    private void Update()
    {
        if (IsVisible() && Input.GetKeyDown(KeyCode.Escape)) Hide();
    }

    public void ShowText(Style style, string topic, string text, bool autoHide)
    {
        m_topic.text = Localization.instance.Localize(topic);
        m_text.text = Localization.instance.Localize(text);
        m_root.SetActive(true);
    }

    public void Hide() => m_root.SetActive(false);

    public static bool IsVisible() => instance && instance.m_root.activeSelf;
}

/// <summary>The game menu; the host never opens it.</summary>
public class Menu : MonoBehaviour
{
    public static bool IsVisible() => false;
}

/// <summary>The trader's store window; the host never opens it.</summary>
public class StoreGui : MonoBehaviour
{
    public static bool IsVisible() => false;
}

/// <summary>The text input box (signs, tames); the host never opens it.</summary>
public class TextInput : MonoBehaviour
{
    public static bool IsVisible() => false;
}
