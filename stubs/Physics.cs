// A plain stand-in for Unity 6's 2D physics: boxes (turned by the z rotation), circles and capsules,
// rays and overlap queries, bodies that move by their velocity and are pushed out of solid colliders,
// and the trigger and collision messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] Names = new string[32];
        private int _mask;

        /// <summary>
        /// Host: a mask of layer bits, to fill LayerMask fields.
        /// </summary>
        internal LayerMask(int mask)
        {
            _mask = mask;
        }

        public static implicit operator int(LayerMask mask) => mask._mask;

        public static int GetMask(params string[] layerNames) =>
            layerNames.Select(n => Array.IndexOf(Names, n)).Where(i => i >= 0).Aggregate(0, (m, i) => m | 1 << i);

        /// <summary>
        /// Host: names a layer, as the project's tag and layer settings do.
        /// </summary>
        internal static void SetName(int layer, string name) => Names[layer] = name;
    }

    /// <summary>
    /// A collider's world shape: a circle (radius r) or a box (centre, axes u and v, half extents h).
    /// </summary>
    internal struct Shape
    {
        internal Vector2 c, u, v, h;
        internal float r;
        internal bool circle;

        internal float Extent(Vector2 n) => circle ? r : h.x * Mathf.Abs(Vector2.Dot(u, n)) + h.y * Mathf.Abs(Vector2.Dot(v, n));

        internal float Bound => circle ? r : h.magnitude;

        internal Vector2 Local(Vector2 p) => new(Vector2.Dot(p - c, u), Vector2.Dot(p - c, v));

        internal Vector2 Closest(Vector2 p)
        {
            var l = Local(p);
            return c + u * Mathf.Clamp(l.x, -h.x, h.x) + v * Mathf.Clamp(l.y, -h.y, h.y);
        }
    }

    public class Collider2D : Behaviour
    {
        /// <summary>
        /// Host: the shape's offset from the object and whether it is a trigger.
        /// </summary>
        internal Vector2 offset;
        internal bool isTrigger;

        internal virtual Vector2 BoxSize => default;

        internal virtual float Radius => 0f;

        internal Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        internal bool Live => this && enabled && gameObject.activeInHierarchy;

        public Bounds bounds
        {
            get
            {
                var s = Shape();
                var e = s.circle ? new Vector2(s.r, s.r) : new Vector2(s.Extent(Vector2.right), s.Extent(Vector2.up));
                return new Bounds(s.c, e * 2f);
            }
        }

        /// <summary>
        /// The shapes whose union is the collider (a capsule is three).
        /// </summary>
        internal virtual Shape[] Shapes() => new[] { Shape() };

        /// <summary>
        /// The world shape: the offset through the transform, the size by the absolute scale of the
        /// object and its parents.
        /// </summary>
        internal Shape Shape()
        {
            var scale = new Vector2(1f, 1f);
            for (var t = transform; t != null; t = t.parent)
                scale = new Vector2(scale.x * Mathf.Abs(t.localScale.x), scale.y * Mathf.Abs(t.localScale.y));
            var u = ((Vector2)(transform.rotation * new Vector3(1f, 0f, 0f))).normalized;
            if (u == Vector2.zero) u = Vector2.right;
            return new Shape
            {
                c = transform.TransformPoint(offset), u = u, v = new Vector2(-u.y, u.x), h = new Vector2(BoxSize.x * scale.x, BoxSize.y * scale.y) * 0.5f,
                r = Radius * Mathf.Max(scale.x, scale.y), circle = this is CircleCollider2D
            };
        }
    }

    public class BoxCollider2D : Collider2D
    {
        /// <summary>
        /// Host: the box size before scaling.
        /// </summary>
        internal Vector2 size = new(1f, 1f);

        internal override Vector2 BoxSize => size;
    }

    /// <summary>
    /// A capsule: its box with the ends rounded, so it can stand on a slope.
    /// </summary>
    public class CapsuleCollider2D : Collider2D
    {
        /// <summary>
        /// Host: the capsule size before scaling.
        /// </summary>
        internal Vector2 capsuleSize = new(1f, 1f);

        public Vector2 size => capsuleSize;

        internal override Vector2 BoxSize => capsuleSize;

        /// <summary>
        /// A stadium: the box between the end centres and a circle at each end.
        /// </summary>
        internal override Shape[] Shapes()
        {
            var s = Shape();
            bool tall = s.h.y >= s.h.x;
            float r = tall ? s.h.x : s.h.y;
            var axis = (tall ? s.v : s.u) * ((tall ? s.h.y : s.h.x) - r);
            var middle = s;
            middle.h = tall ? new Vector2(r, s.h.y - r) : new Vector2(s.h.x - r, r);
            return new[] { middle, new Shape { c = s.c + axis, r = r, circle = true }, new Shape { c = s.c - axis, r = r, circle = true } };
        }
    }

    internal class CircleCollider2D : Collider2D
    {
        /// <summary>
        /// Host: the radius before scaling.
        /// </summary>
        internal float radius = 0.5f;

        internal override float Radius => radius;
    }

    public class Rigidbody2D : Component
    {
        private Vector2 _velocity;

        public Vector2 linearVelocity
        {
            internal get => _velocity;
            set => _velocity = value;
        }
    }

    public struct RaycastHit2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        public float fraction { get; internal set; }
        public Collider2D collider { get; internal set; }

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public class Collision2D
    {
        /// <summary>
        /// The other collider of the contact.
        /// </summary>
        public Collider2D collider { get; internal set; }
    }

    public static partial class Physics2D
    {
        /// <summary>
        /// How deep a point or shape may lie in a collider and still count as on its surface.
        /// </summary>
        private const float Skin = 1e-4f;
        private static HashSet<(Collider2D, Collider2D)> _triggers = new(), _contacts = new();

        private static IEnumerable<Collider2D> Colliders(int layerMask) =>
            Engine.Live<Collider2D>().Where(c => c.enabled && (layerMask & 1 << c.gameObject.layer) != 0);

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var d = direction.normalized;
            var best = new RaycastHit2D { distance = float.PositiveInfinity };
            foreach (var c in Colliders(layerMask))
            {
                foreach (var s in c.Shapes())
                    if ((s.c - origin).magnitude - s.Bound <= distance && Ray(s, origin, d, out var t, out var n) && t <= distance && t < best.distance)
                        best = new RaycastHit2D { point = origin + d * t, normal = n, distance = t, fraction = distance > 0f ? t / distance : 0f, collider = c };
            }
            return best.collider != null ? best : default;
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask) =>
            OverlapCircleAll(point, radius, layerMask).FirstOrDefault();

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
        {
            var query = new Shape { c = point, r = radius, circle = true };
            return Colliders(layerMask).Where(c => c.Shapes().Any(s => Depth(query, s, out _) >= 0f)).ToArray();
        }

        /// <summary>
        /// The ray's entry into the shape: distance 0 and the normal against the ray when it starts
        /// inside; a ray along a surface or leaving it misses.
        /// </summary>
        private static bool Ray(Shape s, Vector2 o, Vector2 d, out float t, out Vector2 n)
        {
            t = 0f;
            n = d * -1f;
            if (s.circle)
            {
                var oc = o - s.c;
                float b = Vector2.Dot(oc, d), k = Vector2.Dot(oc, oc) - s.r * s.r;
                if (oc.magnitude < s.r - Skin) return true;
                if (b * b - k <= 0f) return false;
                t = -b - MathF.Sqrt(b * b - k);
                n = (oc + d * t).normalized;
                if (t < -Skin) return false;
                t = Mathf.Max(t, 0f);
                return true;
            }
            Vector2 lo = s.Local(o), ld = new(Vector2.Dot(d, s.u), Vector2.Dot(d, s.v));
            if (Mathf.Abs(lo.x) < s.h.x - Skin && Mathf.Abs(lo.y) < s.h.y - Skin) return true;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            for (int i = 0; i < 2; i++)
            {
                float p = i == 0 ? lo.x : lo.y, q = i == 0 ? ld.x : ld.y, h = i == 0 ? s.h.x : s.h.y;
                if (Mathf.Abs(q) < 1e-6f)
                {
                    if (Mathf.Abs(p) >= h - Skin) return false;
                    continue;
                }
                float a = (-Mathf.Sign(q) * h - p) / q, e = (Mathf.Sign(q) * h - p) / q;
                if (a > enter)
                {
                    enter = a;
                    n = (i == 0 ? s.u : s.v) * -Mathf.Sign(q);
                }
                exit = Mathf.Min(exit, e);
            }
            t = Mathf.Max(enter, 0f);
            return enter >= -Skin && enter <= exit;
        }

        /// <summary>
        /// How deep shape a lies in shape b (negative when apart), and the way n to push a out.
        /// </summary>
        private static float Depth(Shape a, Shape b, out Vector2 n)
        {
            n = Vector2.up;
            float gap = (a.c - b.c).magnitude - a.Bound - b.Bound;
            if (gap > Skin) return -gap;
            Span<Vector2> axes = stackalloc Vector2[5];
            int k = 0;
            if (!a.circle) (axes[k++], axes[k++]) = (a.u, a.v);
            if (!b.circle) (axes[k++], axes[k++]) = (b.u, b.v);
            var extra = a.circle && b.circle ? a.c - b.c : a.circle ? a.c - b.Closest(a.c) : b.circle ? b.c - a.Closest(b.c) : default;
            axes[k++] = Vector2.Dot(extra, extra) > 1e-12f ? extra.normalized : Vector2.up;
            float best = float.PositiveInfinity;
            foreach (var axis in axes[..k])
            {
                float dist = Vector2.Dot(a.c - b.c, axis), depth = a.Extent(axis) + b.Extent(axis) - Mathf.Abs(dist);
                if (depth >= best) continue;
                best = depth;
                n = dist >= 0f ? axis : axis * -1f;
            }
            return best;
        }

        private static (Collider2D, Collider2D) Key(Collider2D a, Collider2D b) =>
            RuntimeHelpers.GetHashCode(a) <= RuntimeHelpers.GetHashCode(b) ? (a, b) : (b, a);

        private static readonly HashSet<(int, int)> IgnoredLayers = new();

        /// <summary>
        /// Host: the project's layer collision matrix; colliders on the two layers never touch.
        /// </summary>
        internal static void IgnoreLayerCollision(int layer1, int layer2)
        {
            IgnoredLayers.Add((layer1, layer2));
            IgnoredLayers.Add((layer2, layer1));
        }

        private static bool Touch(Collider2D a, Collider2D b) => !IgnoredLayers.Contains((a.gameObject.layer, b.gameObject.layer));

        static partial void Step(float deltaTime)
        {
            var colliders = Engine.Live<Collider2D>().Where(c => c.enabled).ToList();
            var owners = colliders.ToDictionary(c => c, c => c.attachedRigidbody);
            var contacts = new HashSet<(Collider2D, Collider2D)>();
            foreach (var rb in Engine.Live<Rigidbody2D>().ToList())
            {
                rb.transform.position += (Vector3)(rb.linearVelocity * deltaTime);
                var own = colliders.Where(c => owners[c] == rb && !c.isTrigger).ToList();
                var others = colliders.Where(c => owners[c] != rb && !c.isTrigger).SelectMany(c => c.Shapes().Select(s => (c, s))).ToList();
                for (int i = 0; i < 8; i++)
                {
                    float deepest = 0f;
                    var push = Vector2.zero;
                    foreach (var (a, sa) in own.SelectMany(a => a.Shapes().Select(s => (a, s))))
                        foreach (var (b, sb) in others.Where(o => Touch(a, o.c)))
                        {
                            float depth = Depth(sa, sb, out var n);
                            if (depth > -Skin) contacts.Add(Key(a, b));
                            if (depth <= deepest) continue;
                            deepest = depth;
                            push = n;
                        }
                    if (deepest == 0f) break;
                    rb.transform.position += (Vector3)(push * deepest);
                    var into = Vector2.Dot(rb.linearVelocity, push);
                    if (into < 0f) rb.linearVelocity -= push * into;
                }
            }
            var shapes = colliders.ToDictionary(c => c, c => c.Shapes());
            var triggers = new HashSet<(Collider2D, Collider2D)>();
            foreach (var a in colliders.Where(c => owners[c] != null))
                foreach (var b in colliders)
                    if ((a.isTrigger || b.isTrigger) && owners[a] != owners[b] && Touch(a, b) && shapes[a].Any(sa => shapes[b].Any(sb => Depth(sa, sb, out _) > 0f)))
                        triggers.Add(Key(a, b));
            foreach (var (a, b) in contacts.Except(_contacts))
            {
                Send(a, "OnCollisionEnter2D", new Collision2D { collider = b });
                Send(b, "OnCollisionEnter2D", new Collision2D { collider = a });
            }
            foreach (var (a, b) in triggers)
            {
                var message = _triggers.Contains((a, b)) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                Send(a, message, b);
                Send(b, message, a);
            }
            foreach (var (a, b) in _triggers.Except(triggers).Where(p => p.Item1.Live && p.Item2.Live))
            {
                Send(a, "OnTriggerExit2D", b);
                Send(b, "OnTriggerExit2D", a);
            }
            _contacts = contacts;
            _triggers = triggers;
        }

        /// <summary>
        /// Sends a contact message to the collider's object and to its body's object.
        /// </summary>
        private static void Send(Collider2D c, string message, object arg)
        {
            Engine.Send(c.gameObject, message, arg);
            var rb = c.attachedRigidbody;
            if (rb != null && rb.gameObject != c.gameObject) Engine.Send(rb.gameObject, message, arg);
        }
    }
}
