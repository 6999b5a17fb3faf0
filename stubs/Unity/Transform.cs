// Stand-in for the Unity engine (UnityEngine.Transform, RectTransform, Canvas, Camera): plain, nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component, IEnumerable
{
    [NonSerialized] internal Transform m_parent;
    [NonSerialized] internal readonly List<Transform> m_children = new List<Transform>();

    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;
    internal Vector3 LossyScale => m_parent == null ? localScale : Vector3.Scale(m_parent.LossyScale, localScale);

    // Scale applies down the hierarchy; rotations are carried, not applied.
    public Vector3 position
    {
        get => m_parent == null ? localPosition : m_parent.position + Vector3.Scale(m_parent.LossyScale, localPosition);
        set => localPosition = m_parent == null ? value : Vector3.Divide(value - m_parent.position, m_parent.LossyScale);
    }

    public Quaternion rotation { get => localRotation; set => localRotation = value; }

    public Transform parent { get => m_parent; set => SetParent(value); }
    public int childCount => m_children.Count;
    public Transform GetChild(int index) => m_children[index];
    public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator(); // a snapshot
    public void SetAsLastSibling()
    {
        if (m_parent != null && m_parent.m_children.Remove(this))
            m_parent.m_children.Add(this);
    }

    // Direct child by name; "a/b" walks down.
    public Transform Find(string n)
    {
        Transform t = this;
        foreach (string part in n.Split('/'))
        {
            if ((t = t.m_children.Find(c => c.name == part)) == null)
                return null;
        }
        return t;
    }

    public void SetParent(Transform parent, bool worldPositionStays = true)
    {
        Attach(parent, worldPositionStays);
        Engine.Refresh(gameObject);
    }

    internal void Attach(Transform parent, bool worldPositionStays)
    {
        (Vector3 pos, Vector3 scale) = (position, LossyScale);
        m_parent?.m_children.Remove(this);
        m_parent = parent != null ? parent : null;
        m_parent?.m_children.Add(this);
        if (worldPositionStays)
            (position, localScale) = (pos, m_parent == null ? scale : Vector3.Divide(scale, m_parent.LossyScale));
    }

    // Hands place, parent and children over to a replacement (a RectTransform added later).
    internal void MoveTo(Transform other)
    {
        (other.localPosition, other.localRotation, other.localScale, other.m_parent) = (localPosition, localRotation, localScale, m_parent);
        if (m_parent != null)
            m_parent.m_children[m_parent.m_children.IndexOf(this)] = other;
        foreach (Transform child in m_children)
            child.m_parent = other;
        other.m_children.AddRange(m_children);
        m_destroyed = true;
    }
}

// Lets a layout component size its RectTransform when the rect is read (AspectRatioFitter).
internal interface IRectDriver
{
    void Drive(RectTransform rect, Vector2 parentSize);
}

public sealed class RectTransform : Transform
{
    public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
    public Vector2 anchoredPosition { get; set; }

    // Corners relative to the anchor corners; setting one corner leaves the other in place.
    public Vector2 offsetMin
    {
        get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
        set
        {
            Vector2 d = value - offsetMin;
            sizeDelta -= d;
            anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
        }
    }

    public Vector2 offsetMax
    {
        get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
        set
        {
            Vector2 d = value - offsetMax;
            sizeDelta += d;
            anchoredPosition += Vector2.Scale(d, pivot);
        }
    }

    // Around the pivot: the parent's size spread by the anchors plus sizeDelta; a root canvas is the screen.
    public Rect rect
    {
        get
        {
            Vector2 size = sizeDelta;
            if (m_parent is RectTransform p)
            {
                Vector2 parentSize = p.rect.size;
                foreach (Component c in gameObject.m_components)
                {
                    if (c is IRectDriver driver && ((Behaviour)c).enabled)
                        driver.Drive(this, parentSize);
                }
                size = Vector2.Scale(parentSize, anchorMax - anchorMin) + sizeDelta;
            }
            else if (GetComponent<Canvas>() != null)
                size = Canvas.ScreenSize;
            return new Rect(-size.x * pivot.x, -size.y * pivot.y, size.x, size.y);
        }
    }

    // The pivot in root canvas units from the root's bottom left (scale and rotation ignored).
    internal Vector2 PivotInRoot()
    {
        Rect own = rect;
        if (!(m_parent is RectTransform p))
            return Vector2.Scale(own.size, pivot);
        Rect pr = p.rect;
        return p.PivotInRoot() + pr.min + Vector2.Scale(pr.size, anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot)) + anchoredPosition;
    }
}

public static class RectTransformUtility
{
    /// <summary>
    /// The cam argument is ignored and the result is always true. The point is measured from the
    /// root canvas corner, leaving scale and rotation out. Unity uses the camera for camera and
    /// world space canvases and returns false when the point cannot be projected onto the
    /// rectangle's plane.
    /// </summary>
    public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
    {
        localPoint = screenPoint - rect.PivotInRoot();
        return true;
    }
}

public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

public sealed class Canvas : Behaviour
{
    /// <summary>
    /// A root canvas is always this fixed size here, while in Unity a screen-space root canvas
    /// follows the actual screen size.
    /// </summary>
    internal static readonly Vector2 ScreenSize = new Vector2(1920f, 1080f);

    public RenderMode renderMode { get; set; }
    public Camera worldCamera { get; set; }

    public Canvas rootCanvas
    {
        get
        {
            Canvas root = this;
            for (Transform t = transform.m_parent; t != null; t = t.m_parent)
                root = t.GetComponent<Canvas>() ?? root;
            return root;
        }
    }
}

public class Camera : Behaviour { }
