// Stand-in for TextMeshPro (TMPro): plain text components, nothing is drawn; sizes are rough estimates.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro;

[Flags]
public enum FontStyles { Normal = 0, Bold = 1, Italic = 2 }
public enum TextWrappingModes { NoWrap, Normal }
public enum TextOverflowModes { Overflow, Truncate }
public enum TextAlignmentOptions { TopLeft, TopRight, Left, Center }

public class TMP_Text : MaskableGraphic
{
    public string text { get; set; } = "";
    public TextAlignmentOptions alignment { get; set; }
    public FontStyles fontStyle { get; set; }
    public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
    public TextOverflowModes overflowMode { get; set; }
    public bool richText { get; set; } = true;
    public bool enableAutoSizing { get; set; }
    public float fontSize { get; set; } = 36f;
    public float fontSizeMin { get; set; } = 18f;
    public float fontSizeMax { get; set; } = 72f;

    // Auto sizing without a layout: the largest size allowed.
    public void ForceMeshUpdate()
    {
        if (enableAutoSizing)
            fontSize = Mathf.Clamp(fontSizeMax, fontSizeMin, fontSizeMax);
    }

    // Half a font size per character; lines × fontSize × 1.2 high, wrapped at width when wrapping.
    public Vector2 GetPreferredValues(string text, float width, float height)
    {
        float longest = 0f;
        int lines = 0;
        foreach (string line in (richText ? Regex.Replace(text ?? "", "<[^>]*>", "") : text ?? "").Split('\n'))
        {
            float w = line.Length * fontSize * 0.5f;
            int rows = textWrappingMode == TextWrappingModes.Normal && width > 0f && w > width ? (int)Math.Ceiling(w / width) : 1;
            lines += rows;
            longest = Math.Max(longest, rows > 1 ? width : w);
        }
        return new Vector2(longest, lines * fontSize * 1.2f);
    }
}

public class TextMeshProUGUI : TMP_Text { }
