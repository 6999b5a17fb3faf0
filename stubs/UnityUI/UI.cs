// Stand-in for Unity UI (UnityEngine.UI): plain components keeping their settings; nothing is drawn or laid out,
// except that AspectRatioFitter sizes its RectTransform when the rect is read.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI;

public class Graphic : MonoBehaviour
{
    public virtual Color color { get; set; } = Color.white;
    public bool raycastTarget { get; set; } = true;
}

public class MaskableGraphic : Graphic { }

public class Image : MaskableGraphic
{
    public enum Type { Simple, Sliced, Tiled, Filled }

    public Sprite sprite { get; set; }
    public Type type { get; set; }
    public float pixelsPerUnitMultiplier { get; set; } = 1f;
    public bool preserveAspect { get; set; }
}

public struct ColorBlock
{
    public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
    public float colorMultiplier, fadeDuration;
}

public class Selectable : MonoBehaviour
{
    public enum Transition { None, ColorTint }

    public bool interactable { get; set; } = true;
    public Transition transition { get; set; } = Transition.ColorTint;
    public Graphic targetGraphic { get; set; }
    /// <summary>
    /// All five colours default to white here. Unity's default block makes the highlighted,
    /// pressed, selected and disabled states darker or fainter than normal.
    /// </summary>
    public ColorBlock colors { get; set; } = new ColorBlock { normalColor = Color.white, highlightedColor = Color.white,
        pressedColor = Color.white, selectedColor = Color.white, disabledColor = Color.white, colorMultiplier = 1f, fadeDuration = 0.1f };

    public virtual bool IsInteractable() => interactable;
}

public class Button : Selectable, IPointerClickHandler
{
    [Serializable]
    public class ButtonClickedEvent : UnityEvent { }

    public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

    // Nothing happens while the button is inactive, disabled or not interactable.
    public virtual void OnPointerClick(PointerEventData eventData)
    {
        // The eventData argument is never read, so any pointer button clicks. Unity's Button
        // reacts only to the left button.
        if (isActiveAndEnabled && IsInteractable())
            onClick.Invoke();
    }
}

public class AspectRatioFitter : MonoBehaviour, IRectDriver
{
    public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }

    public AspectMode aspectMode { get; set; }
    public float aspectRatio { get; set; } = 1f;

    void IRectDriver.Drive(RectTransform rect, Vector2 parentSize)
    {
        Vector2 span = Vector2.Scale(parentSize, rect.anchorMax - rect.anchorMin), size = span + rect.sizeDelta;
        if (aspectRatio <= 0f)
            return;
        if (aspectMode == AspectMode.WidthControlsHeight)
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, size.x / aspectRatio - span.y);
        else if (aspectMode == AspectMode.HeightControlsWidth)
            rect.sizeDelta = new Vector2(size.y * aspectRatio - span.x, rect.sizeDelta.y);
        else if (aspectMode != AspectMode.None)
        {
            // Fit: the side that runs out first decides; envelope: the other side.
            bool byHeight = (parentSize.x > parentSize.y * aspectRatio) == (aspectMode == AspectMode.FitInParent);
            Vector2 fitted = byHeight ? new Vector2(parentSize.y * aspectRatio, parentSize.y) : new Vector2(parentSize.x, parentSize.x / aspectRatio);
            (rect.anchorMin, rect.anchorMax, rect.anchoredPosition, rect.sizeDelta) = (Vector2.zero, Vector2.one, Vector2.zero, fitted - parentSize);
        }
    }
}

public class ContentSizeFitter : MonoBehaviour { }

public class LayoutElement : MonoBehaviour { }

public class BaseMeshEffect : MonoBehaviour { }
