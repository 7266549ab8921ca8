// Stand-in for Unity's physics (no Unity here): Rigidbody motion with gravity and resting on solid colliders, simple overlap shapes, contact messages, Physics.Overlap*.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Rigidbody : Component
{
    public Vector3 velocity;
    public bool useGravity = true;
}

public abstract class Collider : Component
{
    public bool enabled = true;
    public bool isTrigger;
    internal Shape Shape => Bounds(transform.position, Shape.Abs(transform.lossyScale));
    internal abstract Shape Bounds(Vector3 position, Vector3 scale);
    internal Rigidbody Body => go.GetComponentInParent<Rigidbody>();
}

public class SphereCollider : Collider
{
    public Vector3 center;
    public float radius = 0.5f;
    internal override Shape Bounds(Vector3 p, Vector3 s) => Shape.Round(p + Vector3.Scale(center, s), radius * Math.Max(s.x, Math.Max(s.y, s.z)), 0);
}

public class CapsuleCollider : Collider // along y
{
    public Vector3 center;
    public float radius = 0.5f, height = 2f;
    internal override Shape Bounds(Vector3 p, Vector3 s) => Shape.Round(p + Vector3.Scale(center, s), radius * Math.Max(s.x, s.z), height * s.y / 2);
}

public class BoxCollider : Collider
{
    public Vector3 center, size = Vector3.one;
    internal override Shape Bounds(Vector3 p, Vector3 s) => new Shape { c = p + Vector3.Scale(center, s), h = Vector3.Scale(size, s) / 2, box = true };
}

public class MeshCollider : Collider // a unit box scaled by the transform
{
    internal override Shape Bounds(Vector3 p, Vector3 s) => new Shape { c = p, h = s / 2, box = true };
}

public class Collision
{
    internal Collision(Collider other) => collider = other;
    public Collider collider { get; }
    public GameObject gameObject => collider.gameObject;
    public Transform transform => collider.transform;
}

// World bounds, rotation ignored: an axis-aligned box (centre c, half size h), or the segment c-h..c+h swept by radius r.
internal struct Shape
{
    internal Vector3 c, h;
    internal float r;
    internal bool box;

    internal static Shape Round(Vector3 c, float r, float halfHeight) => new Shape { c = c, r = r, h = new Vector3(0, Math.Max(0, halfHeight - r), 0) };
    internal static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
    internal Shape Grow(float d) => new Shape { c = c, h = box ? h + new Vector3(d, d, d) : h, r = box ? r : r + d, box = box };

    internal float Distance(Vector3 p)
    {
        var d = Abs(p - c) - h;
        if (box) return new Vector3(Math.Max(d.x, 0), Math.Max(d.y, 0), Math.Max(d.z, 0)).magnitude;
        float len = Vector3.Dot(h, h), t = len == 0 ? 0 : Mathf.Clamp(Vector3.Dot(p - c, h) / len, -1, 1);
        return (p - c - h * t).magnitude;
    }

    internal bool Touches(Shape o)
    {
        if (box && o.box)
        {
            var d = Abs(c - o.c) - h - o.h;
            return d.x <= 0 && d.y <= 0 && d.z <= 0;
        }
        if (box) return o.Touches(this);
        // The distance from a point sliding along this segment to the other shape is convex in t: ternary search.
        float lo = -1, hi = h == Vector3.zero ? -1 : 1;
        while (hi - lo > 1e-4f)
        {
            float m1 = lo + (hi - lo) / 3, m2 = hi - (hi - lo) / 3;
            if (o.Distance(c + h * m1) < o.Distance(c + h * m2)) hi = m2;
            else lo = m1;
        }
        return o.Distance(c + h * lo) <= r + o.r;
    }
}

public static class Physics
{
    const float Gravity = -9.81f, Skin = 0.005f;
    static Dictionary<(Collider, Collider), bool> contacts = new Dictionary<(Collider, Collider), bool>();
    static readonly HashSet<(Collider, Collider)> resting = new HashSet<(Collider, Collider)>();

    static IEnumerable<GameObject> Scene() => World.objects.Where(g => g.activeInHierarchy && !g.IsAsset);
    static List<Collider> Live() => Scene().SelectMany(g => g.comps.OfType<Collider>()).Where(c => c.enabled).ToList();
    static (Collider, Collider) Key(Collider a, Collider b) => a.id < b.id ? (a, b) : (b, a);

    public static Collider[] OverlapSphere(Vector3 position, float radius)
        => Live().Where(c => c.Shape.Touches(Shape.Round(position, radius, 0))).ToArray();

    /// <summary>
    /// The orientation is ignored, so the box stays axis-aligned; Unity turns the box by it.
    /// </summary>
    public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation)
        => Live().Where(c => c.Shape.Touches(new Shape { c = center, h = halfExtents, box = true })).ToArray();

    // A body whose solid collider would run into a solid collider without a Rigidbody stops where it touches, with
    // velocity 0. Solid pairs within Skin after the move count as touching, so a body at rest keeps its contact.
    internal static void Move()
    {
        resting.Clear();
        var cols = Live();
        var statics = cols.Where(c => !c.isTrigger && c.Body is null).ToList();
        var bodies = Scene().SelectMany(g => g.comps.OfType<Rigidbody>()).ToList();
        var start = bodies.ToDictionary(b => b, b => b.transform.position); // a body is not carried by a parent body
        foreach (var rb in bodies)
        {
            // Each call steps by Time.deltaTime, whereas Unity moves bodies on the fixed physics
            // timestep.
            if (rb.useGravity) rb.velocity.y += Gravity * Time.deltaTime;
            var mine = cols.Where(c => !c.isTrigger && c.Body == rb).ToList();
            // Only colliders without a Rigidbody stop a body, so two bodies pass through each
            // other where Unity would make them collide.
            bool Hits() => mine.Any(m => statics.Any(s => m.Shape.Touches(s.Shape)));
            var t = rb.transform;
            Vector3 from = start[rb], step = rb.velocity * Time.deltaTime;
            t.position = from + step;
            if (Hits())
            {
                float lo = 0, hi = 1;
                for (int i = 0; i < 12; i++)
                {
                    t.position = from + step * ((lo + hi) / 2);
                    if (Hits()) hi = (lo + hi) / 2;
                    else lo = (lo + hi) / 2;
                }
                t.position = from + step * lo;
                rb.velocity = Vector3.zero;
            }
            foreach (var m in mine)
                resting.UnionWith(statics.Where(s => m.Shape.Grow(Skin).Touches(s.Shape)).Select(s => Key(m, s)));
        }
    }

    // Pairs touching now against last frame: Enter, Stay (triggers only) and Exit, to both objects.
    internal static void Contacts()
    {
        var cols = Live();
        var shapes = cols.Select(c => c.Shape).ToList();
        var now = new Dictionary<(Collider, Collider), bool>();
        for (int i = 0; i < cols.Count; i++)
            for (int j = i + 1; j < cols.Count; j++)
            {
                var k = Key(cols[i], cols[j]);
                // Touching colliders on different objects report contacts even when neither has a
                // Rigidbody, which Unity needs on at least one side.
                if (cols[i].go != cols[j].go && (resting.Contains(k) || shapes[i].Touches(shapes[j])))
                    now[k] = cols[i].isTrigger || cols[j].isTrigger;
            }
        foreach (var (k, trigger) in contacts)
            if (!now.TryGetValue(k, out var t) || t != trigger) Tell(k, trigger, "Exit");
        var before = contacts;
        contacts = now;
        // Unity also sends OnCollisionStay for solid pairs; here only trigger pairs get Stay.
        foreach (var (k, trigger) in now)
            if (!before.TryGetValue(k, out var t) || t != trigger) Tell(k, trigger, "Enter");
            else if (trigger) Tell(k, true, "Stay");
    }

    static void Tell((Collider a, Collider b) k, bool trigger, string phase)
    {
        World.SendAll(k.a.go, (trigger ? "OnTrigger" : "OnCollision") + phase, trigger ? k.b : (object)new Collision(k.b));
        World.SendAll(k.b.go, (trigger ? "OnTrigger" : "OnCollision") + phase, trigger ? k.a : (object)new Collision(k.a));
    }

    internal static void Clear()
    {
        contacts.Clear();
        resting.Clear();
    }
}
