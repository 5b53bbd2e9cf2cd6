// Stand-in for the engine (not the real engine): 2D physics — colliders, rigidbodies, queries and the step.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public struct ContactPoint2D
    {
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
        public Vector2 relativeVelocity { get; internal set; }
        public ContactPoint2D[] contacts { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        public float fraction { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public bool isTrigger { get; set; }
        [NonSerialized] int id;
        static int ids;
        internal int Id => id != 0 ? id : (id = ++ids);

        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var b = t.GetComponent<Rigidbody2D>();
                    if (b != null) return b;
                }
                return null;
            }
        }

        // World shape: polygon paths, or (paths == null) a circle c, r.
        internal abstract void Shape(out Vector2[][] paths, out Vector2 c, out float r);
        internal Vector2 W(Vector2 local) => transform.TransformPoint(local + offset);

        internal void Bounds(out Vector2 lo, out Vector2 hi)
        {
            Shape(out var paths, out var c, out var r);
            if (paths == null) { lo = new Vector2(c.x - r, c.y - r); hi = new Vector2(c.x + r, c.y + r); return; }
            lo = new Vector2(float.MaxValue, float.MaxValue); hi = new Vector2(float.MinValue, float.MinValue);
            foreach (var p in paths.SelectMany(x => x))
            {
                lo = new Vector2(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y));
                hi = new Vector2(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y));
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1, 1);
        internal override void Shape(out Vector2[][] paths, out Vector2 c, out float r)
        {
            float x = size.x / 2, y = size.y / 2;
            paths = new[] { new[] { W(new Vector2(-x, -y)), W(new Vector2(x, -y)), W(new Vector2(x, y)), W(new Vector2(-x, y)) } };
            c = default; r = 0;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal override void Shape(out Vector2[][] paths, out Vector2 c, out float r)
        {
            Vector3 s = transform.lossyScale;
            paths = null; c = W(Vector2.zero); r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        Vector2[][] paths = { new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) } };
        public Vector2[] points { get => GetPath(0); set => SetPath(0, value); }
        public int pathCount
        {
            get => paths.Length;
            set { var n = new Vector2[value][]; for (int i = 0; i < value; i++) n[i] = i < paths.Length ? paths[i] : new Vector2[0]; paths = n; }
        }
        public Vector2[] GetPath(int index) => (Vector2[])paths[index].Clone();
        public void SetPath(int index, Vector2[] points) { var n = (Vector2[][])paths.Clone(); n[index] = (Vector2[])points.Clone(); paths = n; }
        internal override void Shape(out Vector2[][] p, out Vector2 c, out float r)
        {
            p = paths.Select(path => path.Select(W).ToArray()).ToArray(); c = default; r = 0;
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float mass { get; set; } = 1;
        public float gravityScale { get; set; } = 1;
        public bool isKinematic { get; set; }
        [NonSerialized] internal Vector2 force;

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse) velocity += force / mass; else this.force += force;
        }
        public void AddRelativeForce(Vector2 relativeForce, ForceMode2D mode = ForceMode2D.Force) => AddForce(transform.rotation * (Vector3)relativeForce, mode);
        /// <summary>
        /// Unlike Unity, where a force applied away from the centre of mass also turns the body,
        /// this stub ignores position and adds the force just as AddForce would.
        /// </summary>
        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force) => AddForce(force, mode);
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);
        public const int DefaultRaycastLayers = ~4;
        const float Eps = 1e-4f;

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => Cast(origin, 0, direction, distance, layerMask).FirstOrDefault();
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => Cast(origin, 0, direction, distance, layerMask).ToArray();
        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers)
            => Raycast(start, end - start, (end - start).magnitude, layerMask);
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => Cast(origin, radius, direction, distance, layerMask).FirstOrDefault();
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
            => OverlapCircleAll(point, radius, layerMask).FirstOrDefault();
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
            => Queryable(layerMask).Where(c => { c.Shape(out var p, out var cc, out var r); return Touches(p, cc, r, point, radius); }).ToArray();

        static IEnumerable<Collider2D> Queryable(int mask) => Engine.Live<Collider2D>().Where(c => c.enabled && (mask & (1 << c.gameObject.layer)) != 0);

        static List<RaycastHit2D> Cast(Vector2 o, float rad, Vector2 dir, float max, int mask)
        {
            var hits = new List<RaycastHit2D>();
            float len = dir.magnitude;
            Vector2 d = len > 1e-6f ? dir / len : Vector2.zero;
            foreach (var c in Queryable(mask))
            {
                c.Shape(out var paths, out var cc, out var cr);
                if (Touches(paths, cc, cr, o, rad))
                    hits.Add(Hit(c, o, -d, 0, max));
                else if (len > 1e-6f && Sweep(paths, cc, cr, o, d, rad, max, out float t, out Vector2 n))
                    hits.Add(Hit(c, o + d * t - n * rad, n, t, max));
            }
            return hits.OrderBy(h => h.distance).ToList();
        }

        static RaycastHit2D Hit(Collider2D c, Vector2 p, Vector2 n, float t, float max)
            => new RaycastHit2D { collider = c, point = p, normal = n, distance = t, fraction = float.IsInfinity(max) || max <= 0 ? 0 : t / max };

        static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;
        static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;

        static IEnumerable<(Vector2 a, Vector2 b)> Edges(Vector2[][] paths)
        {
            foreach (var p in paths)
                for (int i = 0, j = p.Length - 1; i < p.Length; j = i++) yield return (p[j], p[i]);
        }

        static bool Inside(Vector2[][] paths, Vector2 q)
        {
            bool inside = false;
            foreach (var (a, b) in Edges(paths))
                if ((a.y > q.y) != (b.y > q.y) && q.x < (b.x - a.x) * (q.y - a.y) / (b.y - a.y) + a.x) inside = !inside;
            return inside;
        }

        static float SegDist(Vector2 q, Vector2 a, Vector2 b)
        {
            var e = b - a; float l = Dot(e, e);
            float s = l > 0 ? Math.Clamp(Dot(q - a, e) / l, 0, 1) : 0;
            return (a + e * s - q).magnitude;
        }

        // Does the shape (paths, or circle c/r) touch the disc (q, rad)?
        static bool Touches(Vector2[][] paths, Vector2 c, float r, Vector2 q, float rad)
            => paths == null ? (q - c).magnitude <= r + rad : Inside(paths, q) || (rad > 0 && Edges(paths).Any(e => SegDist(q, e.a, e.b) <= rad));

        static bool RayCircle(Vector2 o, Vector2 d, Vector2 c, float r, out float t)
        {
            var m = o - c; float b = Dot(m, d), k = Dot(m, m) - r * r, disc = b * b - k;
            t = disc < 0 ? -1 : -b - MathF.Sqrt(disc);
            return t >= 0;
        }

        static bool RaySeg(Vector2 o, Vector2 d, Vector2 a, Vector2 b, out float t)
        {
            var e = b - a; float den = Cross(d, e); t = -1;
            if (Math.Abs(den) < 1e-9f) return false;
            float s = Cross(a - o, d) / den; t = Cross(a - o, e) / den;
            return s >= 0 && s <= 1 && t >= 0;
        }

        // First contact of a disc of radius rad moving from o along unit d with the shape's boundary.
        static bool Sweep(Vector2[][] paths, Vector2 c, float r, Vector2 o, Vector2 d, float rad, float max, out float best, out Vector2 n)
        {
            best = float.PositiveInfinity; n = Vector2.zero;
            if (paths == null)
            {
                if (RayCircle(o, d, c, r + rad, out float t) && t <= max) { best = t; n = (o + d * t - c) / (r + rad); }
            }
            else foreach (var (a, b) in Edges(paths))
            {
                var e = b - a; float el = e.magnitude;
                if (el < 1e-9f) continue;
                var en = new Vector2(e.y / el, -e.x / el);
                if (Dot(en, d) > 0) en = -en;
                if (RaySeg(o, d, a + en * rad, b + en * rad, out float t) && t <= max && t < best) { best = t; n = en; }
                if (rad > 0 && RayCircle(o, d, a, rad, out t) && t <= max && t < best) { best = t; n = (o + d * t - a) / rad; }
            }
            return best <= max;
        }

        static bool Overlap(Collider2D x, Collider2D y)
        {
            x.Shape(out var px, out var cx, out var rx); y.Shape(out var py, out var cy, out var ry);
            if (px == null) return Touches(py, cy, ry, cx, rx);
            if (py == null) return Touches(px, cx, rx, cy, ry);
            return px.SelectMany(p => p).Any(v => Inside(py, v)) || py.SelectMany(p => p).Any(v => Inside(px, v))
                || Edges(px).Any(e => Edges(py).Any(f => RaySeg(e.a, e.b - e.a, f.a, f.b, out float t) && t <= 1));
        }

        class Contact { public Collider2D a, b; public Vector2 normalA; public List<Vector2> points = new List<Vector2>(); }

        static HashSet<(int, int)> prevContacts = new HashSet<(int, int)>();
        static Dictionary<(int, int), (Collider2D a, Collider2D b)> prevTriggers = new Dictionary<(int, int), (Collider2D, Collider2D)>();

        static (int, int) Key(Collider2D a, Collider2D b) => a.Id < b.Id ? (a.Id, b.Id) : (b.Id, a.Id);
        static float Ax(Vector2 v, int axis) => axis == 0 ? v.x : v.y;
        static bool Alive(Collider2D c) => c != null && c.gameObject != null && c.gameObject.activeInHierarchy;

        static void SendBoth(Collider2D c, string msg, object arg)
        {
            if (!Alive(c)) return;
            Engine.Send(c.gameObject, msg, arg);
            var body = c.attachedRigidbody;
            if (body != null && body.gameObject != c.gameObject) Engine.Send(body.gameObject, msg, arg);
        }

        internal static void Step(float dt)
        {
            var solids = Engine.Live<Collider2D>().Where(c => c.enabled && !c.isTrigger).ToList();
            var owner = solids.ToDictionary(c => c, c => c.attachedRigidbody);
            var box = new Dictionary<Collider2D, (Vector2 lo, Vector2 hi)>();
            foreach (var c in solids) { c.Bounds(out var lo, out var hi); box[c] = (lo, hi); }
            var pre = new Dictionary<Rigidbody2D, Vector2>();
            var contacts = new Dictionary<(int, int), Contact>();

            foreach (var rb in Engine.Live<Rigidbody2D>().ToList())
            {
                if (!rb.isKinematic) rb.velocity += (gravity * rb.gravityScale + rb.force / rb.mass) * dt;
                rb.force = Vector2.zero;
                pre[rb] = rb.velocity;
                var tr = rb.transform;
                if (rb.angularVelocity != 0) tr.rotation = Quaternion.Euler(0, 0, rb.angularVelocity * dt) * tr.rotation;
                var own = solids.Where(c => owner[c] == rb).ToList();
                // Solid contact here differs from Unity. Each body moves one axis at a time and is
                // stopped by the axis-aligned bounds of other solids rather than their real
                // shapes. The blocked velocity component is simply set to zero, with no bounce or
                // friction response as Unity would compute.
                for (int axis = 0; axis < 2; axis++)
                {
                    foreach (var c in own) { c.Bounds(out var lo, out var hi); box[c] = (lo, hi); }
                    float d = Ax(rb.velocity, axis) * dt, allowed = d;
                    if (d == 0) continue;
                    var stops = new List<(Collider2D o, Collider2D s, float gap)>();
                    if (!rb.isKinematic)
                        foreach (var o in own)
                        {
                            var (olo, ohi) = box[o];
                            foreach (var s in solids)
                            {
                                if (owner[s] == rb) continue;
                                var (slo, shi) = box[s];
                                int p = 1 - axis;
                                if (!(Ax(olo, p) < Ax(shi, p) - Eps && Ax(ohi, p) > Ax(slo, p) + Eps)) continue;
                                float gap = d > 0 ? Ax(slo, axis) - Ax(ohi, axis) : Ax(shi, axis) - Ax(olo, axis);
                                if (d > 0 ? gap < -Eps || gap >= d : gap > Eps || gap <= d) continue;
                                stops.Add((o, s, gap));
                                allowed = d > 0 ? Math.Min(allowed, gap) : Math.Max(allowed, gap);
                            }
                        }
                    var pos = tr.position;
                    if (axis == 0) pos.x += allowed; else pos.y += allowed;
                    tr.position = pos;
                    if (stops.Count == 0) continue;
                    var v = rb.velocity;
                    if (axis == 0) v.x = 0; else v.y = 0;
                    rb.velocity = v;
                    foreach (var (o, s, gap) in stops)
                    {
                        if (Math.Abs(gap - allowed) > Eps) continue;
                        var (olo, ohi) = box[o]; var (slo, shi) = box[s];
                        int p = 1 - axis;
                        float face = d > 0 ? Ax(slo, axis) : Ax(shi, axis);
                        // Unity reports contact points and normals from the actual shapes. Here
                        // each touching pair of bounding boxes gets a point at the middle of their
                        // shared edge, with an axis-aligned normal.
                        float mid = (Math.Max(Ax(olo, p), Ax(slo, p)) + Math.Min(Ax(ohi, p), Ax(shi, p))) / 2;
                        var pt = axis == 0 ? new Vector2(face, mid) : new Vector2(mid, face);
                        var nrm = axis == 0 ? new Vector2(-Math.Sign(d), 0) : new Vector2(0, -Math.Sign(d));
                        var k = Key(o, s);
                        if (!contacts.TryGetValue(k, out var ct)) contacts[k] = ct = new Contact { a = o, b = s, normalA = nrm };
                        ct.points.Add(pt);
                    }
                }
            }

            foreach (var kv in contacts)
            {
                var ct = kv.Value;
                string msg = prevContacts.Contains(kv.Key) ? "OnCollisionStay2D" : "OnCollisionEnter2D";
                Vector2 va = owner[ct.a] != null ? pre.GetValueOrDefault(owner[ct.a], owner[ct.a].velocity) : Vector2.zero;
                Vector2 vb = owner[ct.b] != null ? pre.GetValueOrDefault(owner[ct.b], owner[ct.b].velocity) : Vector2.zero;
                SendBoth(ct.a, msg, new Collision2D { collider = ct.b, otherCollider = ct.a, rigidbody = owner[ct.b], relativeVelocity = vb - va,
                    contacts = ct.points.Select(q => new ContactPoint2D { point = q, normal = ct.normalA }).ToArray() });
                SendBoth(ct.b, msg, new Collision2D { collider = ct.a, otherCollider = ct.b, rigidbody = owner[ct.a], relativeVelocity = va - vb,
                    contacts = ct.points.Select(q => new ContactPoint2D { point = q, normal = Vector2.zero - ct.normalA }).ToArray() });
            }
            // Pairs that stop touching are dropped without any OnCollisionExit2D, which Unity
            // would send when contact ends.
            prevContacts = new HashSet<(int, int)>(contacts.Keys);

            var all = Engine.Live<Collider2D>().Where(c => c.enabled)
                .Select(c => { c.Bounds(out var lo, out var hi); return (c, body: c.attachedRigidbody, lo, hi); }).ToList();
            var now = new Dictionary<(int, int), (Collider2D a, Collider2D b)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    var x = all[i]; var y = all[j];
                    if (!x.c.isTrigger && !y.c.isTrigger || x.body == null && y.body == null || x.body != null && x.body == y.body) continue;
                    if (x.lo.x > y.hi.x || y.lo.x > x.hi.x || x.lo.y > y.hi.y || y.lo.y > x.hi.y || !Overlap(x.c, y.c)) continue;
                    now[Key(x.c, y.c)] = (x.c, y.c);
                }
            var old = prevTriggers;
            prevTriggers = now;
            // Only enter and exit messages are sent for triggers. Unity also sends OnTriggerStay2D
            // while a pair keeps overlapping.
            foreach (var kv in now.Where(kv => !old.ContainsKey(kv.Key)).ToList())
            {
                SendBoth(kv.Value.a, "OnTriggerEnter2D", kv.Value.b);
                SendBoth(kv.Value.b, "OnTriggerEnter2D", kv.Value.a);
            }
            foreach (var kv in old.Where(kv => !now.ContainsKey(kv.Key)).ToList())
            {
                SendBoth(kv.Value.a, "OnTriggerExit2D", kv.Value.b);
                SendBoth(kv.Value.b, "OnTriggerExit2D", kv.Value.a);
            }
        }
    }
}
