// Stand-in for the Unity engine (UnityEngine.GameObject, Component, MonoBehaviour, ScriptableObject): plain, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public sealed class GameObject : Object
{
    internal readonly List<Component> m_components = new List<Component>();
    internal bool m_activeSelf = true;

    public GameObject() : this("New Game Object") { }

    public GameObject(string name) : this(name, Type.EmptyTypes) { }

    public GameObject(string name, params Type[] components)
        : this(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? typeof(RectTransform) : typeof(Transform), name)
    {
        foreach (Type t in components)
            AddComponent(t);
    }

    internal GameObject(Type transformType, string name)
    {
        this.name = name;
        transform = (Transform)Attach((Component)Activator.CreateInstance(transformType, true));
    }

    public Transform transform { get; private set; }
    public bool activeSelf => m_activeSelf;
    public bool activeInHierarchy => !m_destroyed && m_activeSelf && (transform.m_parent == null || transform.m_parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        if (m_activeSelf == value)
            return;
        m_activeSelf = value;
        Engine.Refresh(this);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type componentType)
    {
        if (typeof(Transform).IsAssignableFrom(componentType))
        {
            if (componentType == typeof(RectTransform) && !(transform is RectTransform))
            {
                RectTransform rect = new RectTransform { gameObject = this };
                transform.MoveTo(rect);
                m_components[m_components.IndexOf(transform)] = rect;
                Engine.All.Add(transform = rect);
            }
            return transform;
        }
        Component c = Attach((Component)Activator.CreateInstance(componentType, true));
        if (c is MonoBehaviour b)
            Engine.Sync(b, activeInHierarchy);
        return c;
    }

    internal Component Attach(Component c)
    {
        c.gameObject = this;
        m_components.Add(c);
        Engine.All.Add(c);
        return c;
    }

    public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();
    public Component GetComponent(Type type) => m_components.Find(type.IsInstanceOfType);
    public T[] GetComponents<T>() => m_components.OfType<T>().ToArray();
    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

    // This object and its descendants, depth first; inactive ones only with includeInactive.
    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        if (!includeInactive && !activeInHierarchy)
            return new T[0];
        return GetComponents<T>().Concat(transform.m_children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
    }

    public T GetComponentInParent<T>()
    {
        for (Transform t = transform; t != null; t = t.m_parent)
        {
            if (t.gameObject.GetComponent<T>() is T found)
                return found;
        }
        return default;
    }
}

public class Component : Object
{
    [field: NonSerialized]
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }

    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public Component GetComponent(Type type) => gameObject.GetComponent(type);
    public T[] GetComponents<T>() => gameObject.GetComponents<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
}

public class Behaviour : Component
{
    private bool m_enabled = true;

    public bool enabled
    {
        get => m_enabled;
        set
        {
            if (m_enabled == value)
                return;
            m_enabled = value;
            if (this is MonoBehaviour b && !m_destroyed)
                Engine.Sync(b, gameObject.activeInHierarchy);
        }
    }

    public bool isActiveAndEnabled => !m_destroyed && m_enabled && gameObject.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
    [NonSerialized] internal bool m_awoken, m_on;
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    /// <summary>
    /// Only the constructor runs here, while Unity's CreateInstance also sends Awake and OnEnable
    /// to the new instance.
    /// </summary>
    public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
}
