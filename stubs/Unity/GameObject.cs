// Stand-in for Unity's GameObject (no Unity here): components, activation, messages by reflection, Destroy, serialized fields, Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public sealed class GameObject : Object
{
    internal readonly List<Component> comps = new List<Component>();
    internal bool self = true, assetRoot, keep;

    public GameObject(string name = "New Game Object")
    {
        this.name = name;
        transform = (Transform)Attach(new Transform());
        World.objects.Add(this);
    }

    public Transform transform { get; }
    public GameObject gameObject => this;
    public string tag { get; set; } = "Untagged";
    public bool CompareTag(string tag) => this.tag == tag;
    public bool activeSelf => self;
    public bool activeInHierarchy => self && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
    internal bool IsAsset => transform.root.gameObject.assetRoot;

    public void SetActive(bool value)
    {
        if (self == value) return;
        self = value;
        World.Refresh(this);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type componentType)
    {
        foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
        var c = Add(componentType);
        World.Refresh(this);
        return c;
    }

    internal Component Add(Type type)
    {
        var c = Attach((Component)Activator.CreateInstance(type, true));
        World.InitFields(c);
        return c;
    }

    Component Attach(Component c)
    {
        comps.Add(c);
        c.go = this;
        return c;
    }

    public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
    public Component GetComponent(Type type) => comps.FirstOrDefault(type.IsInstanceOfType);
    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        => World.Tree(this).Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.comps.OfType<T>()).ToArray();

    public T GetComponentInParent<T>()
        => GetComponent<T>() is T c ? c : transform.parent is null ? default : transform.parent.gameObject.GetComponentInParent<T>();
}

public static class Prefabs
{
    // An asset outside every scene: nothing in its hierarchy gets messages; Instantiate clones it into the scene.
    public static GameObject New(string name) => new GameObject(name) { assetRoot = true };
}

internal static class World
{
    internal static readonly List<GameObject> objects = new List<GameObject>();
    static readonly List<(Object obj, double at)> doomed = new List<(Object, double)>();
    static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
    static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
    const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    static int building; // while Instantiate builds a copy: no messages yet

    // The object and all below it, depth-first.
    internal static List<GameObject> Tree(GameObject root)
    {
        var list = new List<GameObject> { root };
        foreach (var t in root.transform.children.ToArray()) list.AddRange(Tree(t.gameObject));
        return list;
    }

    internal static List<MonoBehaviour> Scripts() => objects.SelectMany(g => g.comps).OfType<MonoBehaviour>().Where(m => m.live).ToList();

    // Brings the scripts under root in line with their objects: Awake once, OnEnable / OnDisable on change.
    internal static void Refresh(GameObject root)
    {
        if (building > 0 || !root) return;
        bool asset = root.IsAsset;
        foreach (var g in Tree(root))
        {
            if (asset || !g.activeInHierarchy) Coroutine.StopAll(c => c.owner.go == g);
            foreach (var mb in g.comps.OfType<MonoBehaviour>().ToArray())
            {
                if (!asset && !mb.awoken && g.activeInHierarchy)
                {
                    mb.awoken = true;
                    Send(mb, "Awake");
                }
                bool want = !asset && mb.awoken && !mb.destroyed && mb.on && g.activeInHierarchy;
                if (want != mb.live) Send(mb, (mb.live = want) ? "OnEnable" : "OnDisable");
            }
        }
    }

    // Calls the method of that name on the type or a base type, whatever its access (found once per type).
    internal static void Send(object target, string message, object arg = null)
    {
        var type = target.GetType();
        if (!methods.TryGetValue((type, message), out var m))
            for (var t = type; m == null && t != null; t = t.BaseType)
                methods[(type, message)] = m = t.GetMethods(All).FirstOrDefault(x => x.Name == message && x.GetParameters() is var p
                    && (p.Length == 0 || (p.Length == 1 && p[0].ParameterType.IsInstanceOfType(arg))));
        try
        {
            if (m?.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg }) is IEnumerator e && target is MonoBehaviour mb)
                mb.StartCoroutine(e);
        }
        catch (TargetInvocationException ex)
        {
            Debug.LogException(ex.InnerException);
        }
    }

    internal static void SendAll(GameObject g, string message, object arg)
    {
        foreach (var mb in g.comps.OfType<MonoBehaviour>().Where(m => m.live).ToArray()) Send(mb, message, arg);
    }

    internal static void Destroy(Object obj, float t)
    {
        if (obj) doomed.Add((obj, EngineLoop.now + t));
    }

    internal static void DestroyDue()
    {
        for (int i = 0; i < doomed.Count; i++)
            if (doomed[i].at <= EngineLoop.now + 1e-6)
            {
                var obj = doomed[i].obj;
                doomed.RemoveAt(i--);
                Kill(obj);
            }
    }

    static void Goodbye(MonoBehaviour mb)
    {
        if (mb.live) Send(mb, "OnDisable");
        mb.live = false;
        if (mb.awoken) Send(mb, "OnDestroy");
    }

    internal static void Kill(Object obj)
    {
        if (!obj || obj is Transform) return;
        if (obj is GameObject g)
        {
            var tree = Tree(g);
            foreach (var mb in tree.SelectMany(x => x.comps).OfType<MonoBehaviour>().ToArray()) Goodbye(mb);
            g.transform.Attach(null);
            Mark(tree);
        }
        else if (obj is Component c)
        {
            if (c is MonoBehaviour mb) Goodbye(mb);
            c.go.comps.Remove(c);
        }
        obj.destroyed = true;
        Coroutine.StopAll(x => x.owner.destroyed || x.owner.go.destroyed);
    }

    static void Mark(IEnumerable<GameObject> list)
    {
        foreach (var g in list) g.comps.Append<Object>(g).ToList().ForEach(o => o.destroyed = true);
        objects.RemoveAll(g => g.destroyed);
    }

    // Scene change: every root object not kept by DontDestroyOnLoad, and not an asset, goes.
    internal static void Unload() => objects.Where(g => g.transform.parent is null && !g.keep && !g.assetRoot).ToList().ForEach(Kill);

    // EngineLoop.Reset: every object goes at once, without messages.
    internal static void Clear()
    {
        Mark(objects.ToList());
        doomed.Clear();
    }

    // Serialized: public or [SerializeField]; not static, readonly or [NonSerialized]; of a type Unity stores.
    internal static FieldInfo[] Fields(Type type)
    {
        if (fields.TryGetValue(type, out var found)) return found;
        var list = new List<FieldInfo>();
        for (var t = type; t != typeof(object); t = t.BaseType)
            list.AddRange(t.GetFields(All).Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly
                && !f.IsDefined(typeof(NonSerializedAttribute)) && (Storable(f.FieldType) || Storable(ElementOf(f.FieldType)))));
        return fields[type] = list.ToArray();
    }

    static bool Storable(Type t) => t != null && (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
        || (t.IsValueType && (t.Namespace == "UnityEngine" || Ser(t))) || Plain(t));

    static bool Ser(Type t) => t.IsDefined(typeof(SerializableAttribute), false);

    // A [Serializable] class of the game's (not a collection, delegate or engine object).
    static bool Plain(Type t) => t.IsClass && !t.IsAbstract && Ser(t) && t.Assembly != typeof(object).Assembly
        && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
        && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;

    static Type ElementOf(Type t) => t.IsArray ? (t.GetArrayRank() == 1 ? t.GetElementType() : null)
        : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

    // A null [Serializable] class gets an instance, a null list or array an empty one.
    internal static void InitFields(object o, int depth = 0)
    {
        foreach (var f in Fields(o.GetType()).Where(f => depth < 8 && !f.FieldType.IsValueType && f.GetValue(o) == null))
        {
            var t = f.FieldType;
            var v = Plain(t) ? Activator.CreateInstance(t, true) : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0)
                : ElementOf(t) != null ? Activator.CreateInstance(t) : null;
            if (Plain(t)) InitFields(v, depth + 1);
            if (v != null) f.SetValue(o, v);
        }
    }

    internal static Object Clone(Object original, Transform parent, bool stays, Vector3? position, Quaternion rotation)
    {
        var src = original as GameObject ?? (original as Component)?.gameObject;
        if (!src) throw new ArgumentException("The Object you want to instantiate is null or not a GameObject or component.");
        var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        GameObject copy;
        building++;
        try
        {
            copy = Copy(src, map);
            foreach (var (k, v) in map.Where(p => !(p.Key is GameObject || p.Key is Transform)))
                foreach (var f in Fields(k.GetType())) f.SetValue(v, CopyValue(f.GetValue(k), map, 0));
        }
        finally
        {
            building--;
        }
        copy.name = src.name + "(Clone)";
        Transform t = copy.transform, st = src.transform;
        if (position.HasValue || parent is null || stays)
        {
            t.localPosition = position ?? st.position;
            t.localRotation = position.HasValue ? rotation : st.rotation;
        }
        if (parent) t.SetParent(parent, stays);
        Refresh(copy);
        return original is GameObject ? copy : map[original];
    }

    // Same hierarchy, tag, active state, enabled, transform locals; components added as AddComponent does.
    static GameObject Copy(GameObject s, Dictionary<Object, Object> map)
    {
        var g = new GameObject(s.name) { tag = s.tag, self = s.self };
        (map[s], map[s.transform]) = (g, g.transform);
        var (t, st) = (g.transform, s.transform);
        (t.localPosition, t.localRotation, t.localScale) = (st.localPosition, st.localRotation, st.localScale);
        foreach (var c in s.comps.Where(c => !(c is Transform)))
            if ((map[c] = g.Add(c.GetType())) is Behaviour b) b.on = ((Behaviour)c).on;
        foreach (var child in s.transform.children) Copy(child.gameObject, map).transform.Attach(g.transform);
        return g;
    }

    // References into the copied hierarchy go to the copies; [Serializable] classes, lists and arrays are deep-copied.
    static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
    {
        if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
        if (v is IList l && (v is Array || ElementOf(v.GetType()) != null))
        {
            var r = v is Array a ? Array.CreateInstance(a.GetType().GetElementType(), a.Length) : (IList)Activator.CreateInstance(v.GetType());
            for (int i = 0; i < l.Count; i++)
                if (r is Array) r[i] = CopyValue(l[i], map, depth);
                else r.Add(CopyValue(l[i], map, depth));
            return r;
        }
        if (v == null || !Plain(v.GetType()) || depth > 7) return v;
        var n = Activator.CreateInstance(v.GetType(), true);
        foreach (var f in Fields(v.GetType())) f.SetValue(n, CopyValue(f.GetValue(v), map, depth + 1));
        return n;
    }
}
