// Stand-in for UnityEngine.Physics queries (Raycast, RaycastAll, SphereCastAll, OverlapSphere) against the scene's
// sphere, box, capsule and mesh colliders in world space, with layer masks. Mesh colliders are hit from their front side.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit
    {
        internal Collider m_Collider;

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int triangleIndex { get; internal set; }
        public Collider collider => m_Collider;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        private static IEnumerable<Collider> Colliders(int layerMask)
        {
            foreach (GameObject go in EngineHost.objects.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
                {
                    continue;
                }
                foreach (Component c in go.m_Components)
                {
                    if (c is Collider col && !col.m_Destroyed && col.enabled)
                    {
                        yield return col;
                    }
                }
            }
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : default;
            return hits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => RaycastAll(ray, maxDistance, DefaultRaycastLayers);

        /// <summary>Every collider the ray meets within maxDistance, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) => SphereCastAll(ray, 0f, maxDistance, layerMask);

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance) => SphereCastAll(ray, radius, maxDistance, DefaultRaycastLayers);

        /// <summary>
        /// Every collider a sphere of this radius touches while swept along the ray within maxDistance, nearest first.
        /// A collider already touched at the start is reported at distance 0 with point zero, as Unity does.
        /// </summary>
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            Vector3 dir = ray.direction;
            if (dir == Vector3.zero)
            {
                return new RaycastHit[0];
            }
            foreach (Collider c in Colliders(layerMask))
            {
                if (radius > 0f && c.ClosestDistance(ray.origin) <= radius)
                {
                    hits.Add(new RaycastHit { m_Collider = c, point = Vector3.zero, normal = -dir, distance = 0f, triangleIndex = -1 });
                    continue;
                }
                if (c.Cast(ray.origin, dir, radius, out float t, out Vector3 normal, out int tri) && t <= maxDistance)
                {
                    Vector3 centre = ray.origin + dir * t;
                    hits.Add(new RaycastHit { m_Collider = c, point = centre - normal * radius, normal = normal, distance = t, triangleIndex = tri });
                }
            }
            // Sorting by distance goes beyond Unity, whose RaycastAll and SphereCastAll return
            // hits in no set order. Here every result comes nearest first, and Raycast relies on
            // that when it takes element 0.
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius) => OverlapSphere(position, radius, AllLayers);

        /// <summary>Every collider within radius of the point (mesh colliders: their surface).</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Colliders(layerMask).Where(c => c.ClosestDistance(position) <= radius).ToArray();

        // ---- shared geometry ----

        /// <summary>Smallest t >= 0 where the ray meets the sphere (centre, r); false if it misses or starts inside.</summary>
        internal static bool RaySphere(Vector3 o, Vector3 d, Vector3 centre, float r, out float t)
        {
            Vector3 m = o - centre;
            float b = Vector3.Dot(m, d);
            float c = Vector3.Dot(m, m) - r * r;
            t = 0f;
            if (c < 0f || (c > 0f && b > 0f))
            {
                return false;
            }
            float disc = b * b - c;
            if (disc < 0f)
            {
                return false;
            }
            t = Math.Max(0f, -b - (float)Math.Sqrt(disc));
            return true;
        }

        /// <summary>Ray against a capsule (segment a-b, radius r): smallest t and the outward normal at the touch.</summary>
        internal static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t, out Vector3 normal)
        {
            t = float.PositiveInfinity;
            normal = Vector3.zero;
            Vector3 ba = b - a, oa = o - a;
            float baba = Vector3.Dot(ba, ba);
            if (baba > 1e-12f)
            {
                float bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa);
                float rdoa = Vector3.Dot(d, oa), oaoa = Vector3.Dot(oa, oa);
                float qa = baba - bard * bard;
                float qb = baba * rdoa - baoa * bard;
                float qc = baba * oaoa - baoa * baoa - r * r * baba;
                float h = qb * qb - qa * qc;
                if (qa > 1e-12f && h >= 0f)
                {
                    float tc = (-qb - (float)Math.Sqrt(h)) / qa;
                    float y = baoa + tc * bard;
                    if (tc >= 0f && y > 0f && y < baba)
                    {
                        t = tc;
                    }
                }
            }
            foreach (Vector3 end in new[] { a, b })
            {
                if (RaySphere(o, d, end, r, out float ts) && ts < t)
                {
                    t = ts;
                }
            }
            if (float.IsPositiveInfinity(t))
            {
                return false;
            }
            Vector3 p = o + d * t;
            normal = (p - ClosestOnSegment(p, a, b)).normalized;
            return true;
        }

        internal static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float len = Vector3.Dot(ab, ab);
            float s = len > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / len) : 0f;
            return a + ab * s;
        }

        /// <summary>Closest point of triangle abc to p (Ericson, Real-Time Collision Detection 5.1.5).</summary>
        internal static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f) return b + (c - b) * ((d4 - d3) / (d4 - d3 + (d5 - d6)));
            float denom = 1f / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }
    }
}
