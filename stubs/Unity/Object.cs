// Stand-in for the Unity engine (UnityEngine.Object, Instantiate, Destroy): plain, nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine;

public class Object
{
    [NonSerialized] internal bool m_destroyed;
    private string m_name = "";

    public virtual string name { get => m_name; set => m_name = value; }

    // Unity's null: a destroyed object equals null.
    internal static bool Dead(Object o) => ReferenceEquals(o, null) || o.m_destroyed;
    public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !Dead(o);
    public override bool Equals(object other) => ReferenceEquals(this, other);
    public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
    public override string ToString() => name + " (" + GetType().Name + ")";

    public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, null);

    public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace = false) where T : Object
        => (T)Clone(original, parent, instantiateInWorldSpace, null, null);

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object
        => (T)Clone(original, parent, false, position, rotation);

    /// <summary>
    /// Unity holds a Destroy until the end of the frame, but here the object already equals null
    /// when the call returns.
    /// </summary>
    public static void Destroy(Object obj) => Engine.Destroy(obj);
    /// <summary>
    /// The delay t is ignored and the object goes at once, where Unity would wait t seconds.
    /// </summary>
    public static void Destroy(Object obj, float t) => Engine.Destroy(obj);
    public static void DestroyImmediate(Object obj) => Engine.Destroy(obj);

    // Host-facing: components of T on objects active in hierarchy, in creation order.
    public static T[] FindObjectsOfType<T>() where T : Object
        => Engine.All.FindAll(c => !c.m_destroyed && c is T && c.gameObject.activeInHierarchy).ConvertAll(c => c as T).ToArray();

    private static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
    {
        if (Dead(original))
            throw new ArgumentException("The Object you want to instantiate is null.");
        var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        GameObject source = original as GameObject ?? (original as Component)?.gameObject;
        if (source == null)
        {
            Object loose = (Object)Cloner.New(original.GetType(), out bool ctorRan);
            map[original] = loose;
            Cloner.CopyFields(original, loose, map, ctorRan);
            loose.name = original.name + "(Clone)";
            return loose;
        }
        var pairs = new List<(Component, Component)>();
        GameObject copy = Cloner.Build(source, map, pairs);
        foreach ((Component from, Component to) in pairs)
            Cloner.CopyFields(from, to, map, true);
        copy.name = source.name + "(Clone)";
        Transform t = copy.transform;
        if (worldStays)
            (t.localPosition, t.localRotation) = (source.transform.position, source.transform.rotation);
        if (parent != null)
            t.Attach(parent, worldStays);
        if (position.HasValue)
            (t.position, t.rotation) = (position.Value, rotation.Value);
        Engine.Refresh(copy); // Awake/OnEnable once every component holds its copied values
        return (Object)map[original];
    }
}

// Instantiate's copy rules: [Serializable] plain classes, arrays and List<> deep, structs by value, Objects inside
// the copied hierarchy remapped to their copies, [NonSerialized] left default, anything else shared.
internal static class Cloner
{
    private static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();

    internal static GameObject Build(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs)
    {
        GameObject go = new GameObject(source.transform.GetType(), source.name) { m_activeSelf = source.m_activeSelf };
        map[source] = go;
        foreach (Component c in source.m_components)
        {
            Component n = c is Transform ? go.transform : go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            map[c] = n;
            pairs.Add((c, n));
        }
        foreach (Transform child in source.transform.m_children)
            Build(child.gameObject, map, pairs).transform.Attach(go.transform, false);
        return go;
    }

    internal static object New(Type type, out bool ctorRan)
    {
        ctorRan = type.GetConstructor(Engine.Declared & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null;
        return ctorRan ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
    }

    // Readonly fields keep what the constructor made, when one ran.
    internal static void CopyFields(object from, object to, Dictionary<object, object> map, bool skipReadonly)
    {
        if (!fields.TryGetValue(from.GetType(), out FieldInfo[] list))
        {
            var found = new List<FieldInfo>();
            // Private fields are copied too, even without SerializeField, while Unity's
            // Instantiate copies only public and SerializeField fields and leaves other private
            // fields at their initial values.
            for (Type t = from.GetType(); t != typeof(Object) && t != typeof(object); t = t.BaseType)
                found.AddRange(Array.FindAll(t.GetFields(Engine.Declared),
                                             f => !f.IsDefined(typeof(NonSerializedAttribute), false)));
            fields[from.GetType()] = list = found.ToArray();
        }
        foreach (FieldInfo f in list)
        {
            if (!(skipReadonly && f.IsInitOnly))
                f.SetValue(to, Copy(f.GetValue(from), map));
        }
    }

    private static object Copy(object value, Dictionary<object, object> map)
    {
        if (value == null || value is string || value is Delegate)
            return value;
        if (value is Object o)
            return map.TryGetValue(o, out object mapped) ? mapped : o;
        Type type = value.GetType();
        if (type.IsPrimitive || type.IsEnum)
            return value;
        if (type.IsValueType)
        {
            CopyFields(value, value, map, false); // value is already a fresh box
            return value;
        }
        if (map.TryGetValue(value, out object done))
            return done;
        if (value is Array array)
        {
            Array copy = (Array)(map[value] = array.Clone());
            for (int i = 0; i < copy.Length; i++)
                copy.SetValue(Copy(array.GetValue(i), map), i);
            return copy;
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            IList list = (IList)(map[value] = Activator.CreateInstance(type));
            foreach (object item in (IList)value)
                list.Add(Copy(item, map));
            return list;
        }
        if (type.IsDefined(typeof(SerializableAttribute), false) && !(type.Namespace ?? "").StartsWith("System"))
        {
            object copy = map[value] = New(type, out bool ctorRan);
            CopyFields(value, copy, map, ctorRan);
            return copy;
        }
        // Unity does not serialize such values, so its clone keeps the field's initial value
        // rather than sharing this same reference.
        return value;
    }
}

public class UnityException : Exception
{
    public UnityException(string message) : base(message) { }
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute { }
