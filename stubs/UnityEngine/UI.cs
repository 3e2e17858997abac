// Stand-in for the Unity engine's UI components (UnityEngine.UI): storage plus event invocation; no layout or drawing.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI;

/// <summary>
/// Only Unity's colour multiplier matches the default block in this stub. Unity's default block
/// tints highlighted and selected to 245 grey and pressed to 200 grey, and makes disabled 200 grey
/// at half alpha; this stub makes every state white.
/// </summary>
public abstract class Graphic : UIBehaviour
{
    public virtual Color color { get; set; } = Color.white;
    public bool raycastTarget { get; set; } = true;
    public RectTransform rectTransform => transform as RectTransform;
}

public abstract class MaskableGraphic : Graphic { }

public class Image : MaskableGraphic
{
    public enum Type { Simple = 0, Sliced = 1 }

    public Sprite sprite { get; set; }
    public Type type { get; set; }
    public bool preserveAspect { get; set; }
}

public class Text : MaskableGraphic
{
    public string text { get; set; } = "";
    public Font font { get; set; }
    public int fontSize { get; set; } = 14;
    public TextAnchor alignment { get; set; }
    public HorizontalWrapMode horizontalOverflow { get; set; }
    public VerticalWrapMode verticalOverflow { get; set; }
    public bool supportRichText { get; set; } = true;
}

public class Selectable : UIBehaviour
{
    public enum Transition { None = 0 }

    public Graphic targetGraphic { get; set; }
    /// <summary>
    /// This starts as None in the stub, whereas Unity's Selectable starts with a colour-tint
    /// transition.
    /// </summary>
    public Transition transition { get; set; }
    public bool interactable { get; set; } = true;
    public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
}

public struct ColorBlock
{
    public Color normalColor { get; set; }
    public Color highlightedColor { get; set; }
    public Color pressedColor { get; set; }
    public Color selectedColor { get; set; }
    public Color disabledColor { get; set; }
    public float colorMultiplier { get; set; }

    public static ColorBlock defaultColorBlock => new ColorBlock
    {
        normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.white,
        selectedColor = Color.white, disabledColor = Color.white, colorMultiplier = 1f,
    };
}

/// <summary>Layouts are not computed here: a rebuild changes nothing.</summary>
public static class LayoutRebuilder
{
    public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
}

public class Button : Selectable
{
    public class ButtonClickedEvent : UnityEvent { }

    public ButtonClickedEvent onClick { get; set; } = new();
}

public class Toggle : Selectable
{
    public class ToggleEvent : UnityEvent<bool> { }

    bool m_isOn = true;

    public Graphic graphic;
    public ToggleEvent onValueChanged = new();

    /// <summary>Setting a new value fires onValueChanged.</summary>
    public bool isOn
    {
        get => m_isOn;
        set
        {
            if (m_isOn == value) return;
            // Unity's Toggle also updates the look of its graphic here and in
            // SetIsOnWithoutNotify. This stub only stores the value and, in the setter, invokes
            // onValueChanged.
            m_isOn = value;
            onValueChanged.Invoke(value);
        }
    }

    public void SetIsOnWithoutNotify(bool value) => m_isOn = value;
}

public class Scrollbar : Selectable
{
    public enum Direction { BottomToTop = 2 }

    public Direction direction { get; set; }
    public RectTransform handleRect { get; set; }
}

public class ScrollRect : UIBehaviour
{
    public enum MovementType { Clamped = 2 }
    public enum ScrollbarVisibility { Permanent = 0 }

    public RectTransform content { get; set; }
    public float verticalNormalizedPosition { get; set; } = 1f;
    public RectTransform viewport { get; set; }
    public bool horizontal { get; set; } = true;
    public bool vertical { get; set; } = true;
    public MovementType movementType { get; set; }
    public float scrollSensitivity { get; set; } = 1f;
    public Scrollbar verticalScrollbar { get; set; }
    public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
}

public class RectMask2D : UIBehaviour { }

public abstract class LayoutGroup : UIBehaviour { }

public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
{
    public float spacing { get; set; }
    public bool childControlWidth { get; set; } = true;
    public bool childControlHeight { get; set; } = true;
    public bool childForceExpandWidth { get; set; } = true;
    public bool childForceExpandHeight { get; set; } = true;
}

public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

public class ContentSizeFitter : UIBehaviour
{
    public enum FitMode { PreferredSize = 2 }

    public FitMode verticalFit { get; set; }
}

public class LayoutElement : UIBehaviour
{
    public float minHeight { get; set; } = -1f;
    public float preferredHeight { get; set; } = -1f;
}

public abstract class BaseMeshEffect : UIBehaviour { }

public class Shadow : BaseMeshEffect
{
    public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
    public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
}

public class Outline : Shadow { }
