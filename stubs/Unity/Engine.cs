// Stand-in for the Unity engine (frame loop, messages, Time, Input, Random, KeyCode): plain, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

// Host-facing frame loop. All lists every component in creation order.
public static class Engine
{
    internal static readonly List<Component> All = new List<Component>();
    internal const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

    /// <summary>
    /// Only Update is sent each frame: Unity also calls Start before a behaviour's first Update and
    /// LateUpdate after all Updates, and neither happens here.
    /// </summary>
    public static void RunFrame(float deltaTime = 1f / 60f)
    {
        Time.Advance(deltaTime);
        All.RemoveAll(c => c.m_destroyed);
        foreach (Component c in All.ToArray())
        {
            if (c is MonoBehaviour b && b.m_awoken && b.isActiveAndEnabled)
                Send(b, "Update");
        }
    }

    // Calls a parameterless message method, private ones too, looked up once per type.
    internal static void Send(MonoBehaviour target, string message)
    {
        if (!messages.TryGetValue((target.GetType(), message), out MethodInfo method))
        {
            for (Type t = target.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                method = t.GetMethod(message, Declared, null, Type.EmptyTypes, null);
            messages[(target.GetType(), message)] = method;
        }
        method?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    // Awake once when first active in hierarchy, then OnEnable/OnDisable as "active and enabled" changes.
    internal static void Sync(MonoBehaviour b, bool active)
    {
        if (active && !b.m_awoken)
        {
            b.m_awoken = true;
            Send(b, "Awake");
            if (b.m_destroyed)
                return;
            active = b.gameObject.activeInHierarchy;
        }
        if (b.m_on != (active && b.enabled))
        {
            b.m_on = !b.m_on;
            Send(b, b.m_on ? "OnEnable" : "OnDisable");
        }
    }

    internal static void Refresh(GameObject go)
    {
        if (go.m_destroyed)
            return;
        bool active = go.activeInHierarchy;
        foreach (Component c in go.m_components.ToArray())
        {
            if (c is MonoBehaviour b && !b.m_destroyed)
                Sync(b, active);
        }
        foreach (Transform child in go.transform.m_children.ToArray())
            Refresh(child.gameObject);
    }

    // Takes effect at once: OnDisable/OnDestroy, then the object is Unity-null and detached.
    internal static void Destroy(Object obj)
    {
        if (Object.Dead(obj) || obj is Transform)
            return;
        if (obj is GameObject go)
        {
            Kill(go);
            go.transform.m_parent?.m_children.Remove(go.transform);
            go.transform.m_parent = null;
        }
        else if (obj is Component c)
        {
            Kill(c);
            c.gameObject.m_components.Remove(c);
        }
        obj.m_destroyed = true;
    }

    private static void Kill(GameObject go)
    {
        foreach (Component c in go.m_components.ToArray())
            Kill(c);
        foreach (Transform child in go.transform.m_children.ToArray())
            Kill(child.gameObject);
        go.m_destroyed = true;
    }

    private static void Kill(Component c)
    {
        if (c is MonoBehaviour b)
        {
            if (b.m_on)
            {
                b.m_on = false;
                Send(b, "OnDisable");
            }
            if (b.m_awoken)
                Send(b, "OnDestroy");
        }
        c.m_destroyed = true;
    }
}

public static class Time
{
    public static float time { get; private set; }
    public static float deltaTime { get; private set; }
    public static float unscaledTime { get; private set; }
    public static float unscaledDeltaTime { get; private set; }
    public static int frameCount { get; private set; }

    internal static void Advance(float dt)
    {
        deltaTime = unscaledDeltaTime = dt;
        time += dt;
        unscaledTime += dt;
        frameCount++;
    }
}

/// <summary>
/// Unity's mousePosition is read-only and measured in screen pixels, unlike the settable property
/// here.
/// </summary>
public static class Input
{
    // Host-facing setter: the pointer in root canvas units, origin bottom left.
    public static Vector3 mousePosition { get; set; }
}

public static class Random
{
    private static readonly System.Random rng = new System.Random();

    /// <summary>
    /// Max itself never comes back here, though Unity's float Range can return it.
    /// </summary>
    public static float Range(float min, float max) => min + (float)rng.NextDouble() * (max - min);
    public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min;
}

/// <summary>
/// Only these keys exist, numbered in order from zero, while Unity numbers them by character code
/// (Space is 32, A is 97), so casts to int differ.
/// </summary>
public enum KeyCode
{
    None, Escape, Return, Space, Tab, PageUp, PageDown, UpArrow, DownArrow, LeftArrow, RightArrow,
    Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
    A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
}
