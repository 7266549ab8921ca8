// Stand-in for UnityEngine's object model (Unity itself can't be had here): Object and Unity's null, components, attributes.
using System;
using System.Collections;

namespace UnityEngine;

public class Object
{
    static int lastId;
    internal readonly int id = ++lastId;
    internal bool destroyed;
    string objName = "";

    public virtual string name { get => objName; set => objName = value; }

    // A destroyed object counts as null.
    public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

    public static bool operator ==(Object a, Object b)
    {
        bool la = a, lb = b;
        return la && lb ? ReferenceEquals(a, b) : la == lb;
    }

    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object other) => ReferenceEquals(this, other) || (other is null && destroyed);
    public override int GetHashCode() => id;
    public override string ToString() => destroyed ? "null" : $"{name} ({GetType().FullName})";

    public static T Instantiate<T>(T original) where T : Object => (T)World.Clone(original, null, false, null, default);

    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        => (T)World.Clone(original, parent, worldPositionStays, null, default);

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        => (T)World.Clone(original, null, false, position, rotation);

    public static void Destroy(Object obj, float t = 0f) => World.Destroy(obj, t);

    public static void DontDestroyOnLoad(Object target)
    {
        var go = target as GameObject ?? (target as Component)?.gameObject;
        // Unity only warns when the target is not on a root object; this stub keeps the target's
        // root instead.
        if (go) go.transform.root.gameObject.keep = true;
    }
}

public class Component : Object
{
    internal GameObject go;
    public GameObject gameObject => go;
    public Transform transform => go.transform;
    public override string name { get => go.name; set => go.name = value; }
    public string tag { get => go.tag; set => go.tag = value; }
    public bool CompareTag(string tag) => go.CompareTag(tag);
    public T GetComponent<T>() => go.GetComponent<T>();
    public Component GetComponent(Type type) => go.GetComponent(type);
    public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
}

public class Behaviour : Component
{
    internal bool on = true;

    public bool enabled
    {
        get => on;
        set
        {
            if (on == value) return;
            on = value;
            World.Refresh(go);
        }
    }
}

public class MonoBehaviour : Behaviour
{
    internal bool awoken, started, live; // live: OnEnable sent, no OnDisable since

    public Coroutine StartCoroutine(IEnumerator routine) => Coroutine.Start(this, routine);
    public void StopAllCoroutines() => Coroutine.StopAll(c => c.owner == this);
    public static void print(object message) => Debug.Log(message);
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject
    {
        var so = (T)Activator.CreateInstance(typeof(T), true);
        World.InitFields(so);
        World.Send(so, "Awake");
        World.Send(so, "OnEnable");
        return so;
    }
}

public sealed class SerializeField : Attribute { }
public sealed class CreateAssetMenuAttribute : Attribute { }

public class HeaderAttribute : Attribute
{
    /// <summary>
    /// The text is dropped, unlike Unity's HeaderAttribute, which keeps it in a header field.
    /// </summary>
    public HeaderAttribute(string header) { }
}

public class TooltipAttribute : Attribute
{
    /// <summary>
    /// The text is dropped, unlike Unity, which keeps it in a tooltip field.
    /// </summary>
    public TooltipAttribute(string tooltip) { }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RequireComponent : Attribute
{
    public Type m_Type0;
    /// <summary>
    /// Only one type is taken; Unity also has constructors for two and three types.
    /// </summary>
    public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
}
