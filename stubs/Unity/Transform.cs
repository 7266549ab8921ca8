// Stand-in for Unity's Transform (no Unity here): the hierarchy, and world = parent world ∘ local (scale, rotation, translation).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component, IEnumerable
{
    internal readonly List<Transform> children = new List<Transform>();
    Transform up;

    internal Transform() { }

    public Transform parent { get => up; set => SetParent(value); }
    public Transform root => up is null ? this : up.root;
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    /// <summary>
    /// Loops over a copy of the children, so reparenting a child inside a foreach skips none,
    /// unlike Unity's enumerator, which reads the live child list by index.
    /// </summary>
    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

    // Direct child by name (inactive ones too); "a/b" walks down.
    public Transform Find(string n)
    {
        var t = this;
        foreach (var part in n.Split('/'))
            if ((t = t.children.Find(c => c.name == part)) is null) return null;
        return t;
    }

    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;
    public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

    public Vector3 position
    {
        get => up is null ? localPosition : up.ToWorld(localPosition);
        set => localPosition = up is null ? value : up.ToLocal(value);
    }

    public Quaternion rotation
    {
        get => up is null ? localRotation : up.rotation * localRotation;
        set => localRotation = up is null ? value : Quaternion.Inverse(up.rotation) * value;
    }

    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    public Vector3 lossyScale => up is null ? localScale : Vector3.Scale(up.lossyScale, localScale);

    // A point in this transform's local space, in world space, and back.
    Vector3 ToWorld(Vector3 v)
    {
        v = localPosition + localRotation * Vector3.Scale(localScale, v);
        return up is null ? v : up.ToWorld(v);
    }

    Vector3 ToLocal(Vector3 w)
    {
        if (!(up is null)) w = up.ToLocal(w);
        return Div(Quaternion.Inverse(localRotation) * (w - localPosition), localScale);
    }

    static Vector3 Div(Vector3 a, Vector3 b)
        => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

    public void SetParent(Transform parent, bool worldPositionStays = true)
    {
        if (ReferenceEquals(parent, up)) return;
        for (var a = parent; !(a is null); a = a.up)
            if (a == this) return; // no cycles
        Vector3 wp = position, ws = lossyScale;
        Quaternion wr = rotation;
        Attach(parent);
        if (worldPositionStays)
        {
            position = wp;
            rotation = wr;
            localScale = parent is null ? ws : Div(ws, parent.lossyScale);
        }
        World.Refresh(go);
    }

    internal void Attach(Transform parent)
    {
        up?.children.Remove(this);
        up = parent;
        parent?.children.Add(this);
    }
}
