// Stand-in for UnityEngine.Collider, SphereCollider, BoxCollider, CapsuleCollider and MeshCollider: shapes in the
// object's local space that Physics queries in world space.
using System;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>Sweeps a sphere of radius r (0: a ray) from o along the unit direction d: distance, outward normal, triangle.</summary>
        internal abstract bool Cast(Vector3 o, Vector3 d, float r, out float t, out Vector3 normal, out int triangle);

        /// <summary>Distance from p to the shape (0 inside solid shapes).</summary>
        internal abstract float ClosestDistance(Vector3 p);

        internal static float MaxAbs(float a, float b) => Math.Max(Math.Abs(a), Math.Abs(b));
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        private Vector3 WorldCenter => transform.TransformPoint(center);

        private float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * MaxAbs(s.x, MaxAbs(s.y, s.z));
            }
        }

        internal override bool Cast(Vector3 o, Vector3 d, float r, out float t, out Vector3 normal, out int triangle)
        {
            triangle = -1;
            Vector3 c = WorldCenter;
            bool hit = Physics.RaySphere(o, d, c, WorldRadius + r, out t);
            normal = hit ? (o + d * t - c).normalized : Vector3.zero;
            return hit;
        }

        internal override float ClosestDistance(Vector3 p) => Math.Max(0f, (p - WorldCenter).magnitude - WorldRadius);
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override bool Cast(Vector3 o, Vector3 d, float r, out float t, out Vector3 normal, out int triangle)
        {
            triangle = -1;
            t = 0f;
            normal = Vector3.zero;
            Vector3 scale = transform.lossyScale;
            // The sphere sweep widens the box by r on every side (corners are not rounded).
            Vector3 half = size * 0.5f + new Vector3(Div(r, scale.x), Div(r, scale.y), Div(r, scale.z));
            Vector3 lo = transform.InverseTransformPoint(o);
            Vector3 ld = transform.InverseTransformPoint(o + d) - lo;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1;
            float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                float min = center[i] - half[i], max = center[i] + half[i];
                if (Math.Abs(ld[i]) < 1e-12f)
                {
                    if (lo[i] < min || lo[i] > max)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (min - lo[i]) / ld[i], t2 = (max - lo[i]) / ld[i];
                float s = -1f;
                if (t1 > t2)
                {
                    (t1, t2) = (t2, t1);
                    s = 1f;
                }
                if (t1 > tmin)
                {
                    tmin = t1;
                    axis = i;
                    sign = s;
                }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax)
                {
                    return false;
                }
            }
            if (axis < 0 || tmin < 0f)
            {
                return false;
            }
            t = tmin;
            Vector3 ln = Vector3.zero;
            ln[axis] = sign / (scale[axis] == 0f ? 1f : scale[axis]);
            normal = (transform.rotation * ln).normalized;
            return true;
        }

        private static float Div(float a, float b) => b == 0f ? 0f : a / Math.Abs(b);

        internal override float ClosestDistance(Vector3 p)
        {
            Vector3 lp = transform.InverseTransformPoint(p);
            Vector3 half = size * 0.5f;
            var q = new Vector3(
                Mathf.Clamp(lp.x, center.x - half.x, center.x + half.x),
                Mathf.Clamp(lp.y, center.y - half.y, center.y + half.y),
                Mathf.Clamp(lp.z, center.z - half.z, center.z + half.z));
            return (transform.TransformPoint(q) - p).magnitude;
        }
    }

    public sealed class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;

        /// <summary>The capsule's axis: 0 X, 1 Y, 2 Z.</summary>
        public int direction { get; set; } = 1;

        private void Segment(out Vector3 a, out Vector3 b, out float worldRadius)
        {
            Vector3 s = transform.lossyScale;
            Vector3 axis = Vector3.zero;
            axis[direction] = 1f;
            worldRadius = radius * MaxAbs(s[(direction + 1) % 3], s[(direction + 2) % 3]);
            float half = Math.Max(height * Math.Abs(s[direction]) * 0.5f, worldRadius) - worldRadius;
            Vector3 c = transform.TransformPoint(center);
            Vector3 w = (transform.rotation * axis) * half;
            a = c - w;
            b = c + w;
        }

        internal override bool Cast(Vector3 o, Vector3 d, float r, out float t, out Vector3 normal, out int triangle)
        {
            triangle = -1;
            Segment(out Vector3 a, out Vector3 b, out float wr);
            return Physics.RayCapsule(o, d, a, b, wr + r, out t, out normal);
        }

        internal override float ClosestDistance(Vector3 p)
        {
            Segment(out Vector3 a, out Vector3 b, out float wr);
            return Math.Max(0f, (p - Physics.ClosestOnSegment(p, a, b)).magnitude - wr);
        }
    }

    public sealed class MeshCollider : Collider
    {
        /// <summary>
        /// Unlike Unity, which bakes the mesh when it is assigned here and ignores later edits to
        /// it until it is reassigned, this stub reads the mesh's current vertices and triangles and
        /// transforms every vertex again on each Cast and ClosestDistance call.
        /// </summary>
        public Mesh sharedMesh { get; set; }

        private Vector3[] WorldVertices()
        {
            Vector3[] v = sharedMesh.VerticesNoCopy;
            var w = new Vector3[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                w[i] = transform.TransformPoint(v[i]);
            }
            return w;
        }

        internal override bool Cast(Vector3 o, Vector3 d, float r, out float t, out Vector3 normal, out int triangle)
        {
            t = float.PositiveInfinity;
            normal = Vector3.zero;
            triangle = -1;
            if (sharedMesh == null)
            {
                return false;
            }
            Vector3[] w = WorldVertices();
            int[] tris = sharedMesh.TrianglesNoCopy;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = w[tris[i]], b = w[tris[i + 1]], c = w[tris[i + 2]];
                Vector3 n = Vector3.Cross(b - a, c - a).normalized;
                float facing = Vector3.Dot(d, n);
                if (facing >= 0f)
                {
                    continue;
                }
                Vector3 offset = n * r;
                if (RayTriangle(o, d, a + offset, b + offset, c + offset, out float tt) && tt < t)
                {
                    t = tt;
                    normal = n;
                    triangle = i / 3;
                }
                if (r > 0f)
                {
                    foreach (var (p, q) in new[] { (a, b), (b, c), (c, a) })
                    {
                        if (Physics.RayCapsule(o, d, p, q, r, out float te, out Vector3 ne) && te < t)
                        {
                            t = te;
                            normal = ne;
                            triangle = i / 3;
                        }
                    }
                }
            }
            return triangle >= 0;
        }

        /// <summary>Möller–Trumbore, both sides.</summary>
        private static bool RayTriangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, out float t)
        {
            t = 0f;
            Vector3 e1 = b - a, e2 = c - a;
            Vector3 p = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, p);
            if (Math.Abs(det) < 1e-12f)
            {
                return false;
            }
            float inv = 1f / det;
            Vector3 s = o - a;
            float u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f)
            {
                return false;
            }
            Vector3 q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(d, q) * inv;
            if (v < 0f || u + v > 1f)
            {
                return false;
            }
            t = Vector3.Dot(e2, q) * inv;
            return t >= 0f;
        }

        internal override float ClosestDistance(Vector3 p)
        {
            if (sharedMesh == null)
            {
                return float.PositiveInfinity;
            }
            Vector3[] w = WorldVertices();
            int[] tris = sharedMesh.TrianglesNoCopy;
            float best = float.PositiveInfinity;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                best = Math.Min(best, (p - Physics.ClosestOnTriangle(p, w[tris[i]], w[tris[i + 1]], w[tris[i + 2]])).magnitude);
            }
            return best;
        }
    }
}
