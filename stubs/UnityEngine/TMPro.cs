// Stand-in for the TextMesh Pro text components (TMPro): storage only.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro;

public enum HorizontalAlignmentOptions { Left = 1, Center = 2, Right = 4 }

public enum VerticalAlignmentOptions { Top = 256, Bottom = 1024 }

public enum TextAlignmentOptions { Left = 513 }

public class TMP_FontAsset : ScriptableObject { }

public abstract class TMP_Text : MaskableGraphic
{
    public string text { get; set; } = "";
    public TMP_FontAsset font { get; set; }
    public float fontSize { get; set; } = 36f;
    public HorizontalAlignmentOptions horizontalAlignment { get; set; } = HorizontalAlignmentOptions.Left;
    public VerticalAlignmentOptions verticalAlignment { get; set; } = VerticalAlignmentOptions.Top;
    public Vector4 margin { get; set; }
    public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.Left;

    /// <summary>A rough size: half an em per character, one line high.</summary>
    public Vector2 GetPreferredValues(string text) => new((text?.Length ?? 0) * fontSize * 0.5f, fontSize);
}

public class TextMeshProUGUI : TMP_Text { }
