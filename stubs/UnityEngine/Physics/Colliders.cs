// Stand-in for UnityEngine.Collider, BoxCollider, CapsuleCollider and PhysicMaterial (engine not available here):
// shapes placed by their transform, answering ray and overlap queries in world space.
namespace UnityEngine
{
    public enum PhysicMaterialCombine { Average = 0, Multiply = 1, Minimum = 2, Maximum = 3 }

    public class PhysicMaterial : Object
    {
        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public PhysicMaterialCombine frictionCombine { get; set; }
    }

    public abstract class Collider : Component
    {
        internal Collider() { Physics.sColliders.Add(this); }
        internal override void ResetCopy() { Physics.sColliders.Add(this); }
        internal override void DestroyComponent() { Physics.sColliders.Remove(this); base.DestroyComponent(); }

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Stored and returned as given. Reading it never duplicates a shared material, which
        /// Unity's material property does. This stub has no sharedMaterial property.
        /// </summary>
        public PhysicMaterial material { get; set; }

        // World-space axis-aligned box around the shape.
        public abstract Bounds bounds { get; }

        // Nearest hit within maxDistance; a ray starting inside the shape does not hit it.
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!enabled || !gameObject.activeInHierarchy || !Intersect(ray, out float t, out Vector3 normal) || t < 0f || t > maxDistance)
                return false;
            hitInfo = new RaycastHit { mCollider = this, distance = t, point = ray.GetPoint(t), normal = normal };
            return true;
        }

        internal abstract bool Intersect(Ray ray, out float t, out Vector3 normal);
        internal abstract bool Overlaps(Vector3 position, float radius);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        // World centre, the three world axes of the box (unit length) and the half size along each; scale and rotation
        // of the transform included. A flat side keeps a direction: across the other two. False if degenerate.
        bool World(out Vector3 c, out Vector3[] u, out float[] half)
        {
            c = transform.TransformPoint(center);
            Vector3 e = size * 0.5f;
            u = new[] {
                transform.TransformPoint(center + new Vector3(e.x, 0f, 0f)) - c,
                transform.TransformPoint(center + new Vector3(0f, e.y, 0f)) - c,
                transform.TransformPoint(center + new Vector3(0f, 0f, e.z)) - c };
            half = new float[3];
            for (int i = 0; i < 3; ++i)
                half[i] = u[i].magnitude;
            Vector3[] axes = (Vector3[])u.Clone();
            for (int i = 0; i < 3; ++i)
            {
                u[i] = half[i] > 0f ? axes[i] / half[i] : Vector3.Cross(axes[(i + 1) % 3], axes[(i + 2) % 3]).normalized;
                if (u[i].sqrMagnitude == 0f)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Computed from the shape even when the collider is disabled or its object is inactive, as
        /// the capsule's bounds are too; Unity reports an empty box in those cases.
        /// </summary>
        public override Bounds bounds
        {
            get
            {
                World(out Vector3 c, out Vector3[] u, out float[] h);
                Vector3 ext = Vector3.zero;
                for (int i = 0; i < 3; ++i)
                    ext += new Vector3(Mathf.Abs(u[i].x), Mathf.Abs(u[i].y), Mathf.Abs(u[i].z)) * h[i];
                return new Bounds(c, ext * 2f);
            }
        }

        // Slab test along each box axis.
        internal override bool Intersect(Ray ray, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            if (!World(out Vector3 c, out Vector3[] u, out float[] half))
                return false;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            Vector3 p = c - ray.origin;
            for (int i = 0; i < 3; ++i)
            {
                float e = Vector3.Dot(u[i], p), f = Vector3.Dot(u[i], ray.direction);
                if (Mathf.Abs(f) > 1e-9f)
                {
                    float t1 = (e + half[i]) / f, t2 = (e - half[i]) / f;
                    if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                    if (t1 > tMin) { tMin = t1; normal = f > 0f ? -u[i] : u[i]; }
                    if (t2 < tMax) tMax = t2;
                    if (tMin > tMax) return false;
                }
                else if (Mathf.Abs(e) > half[i])
                    return false;
            }
            t = tMin;
            return tMax >= 0f && !float.IsInfinity(tMin);
        }

        internal override bool Overlaps(Vector3 position, float radius)
        {
            if (!World(out Vector3 c, out Vector3[] u, out float[] half))
                return false;
            float outside = 0f;
            for (int i = 0; i < 3; ++i)
            {
                float e = Mathf.Abs(Vector3.Dot(position - c, u[i])) - half[i];
                if (e > 0f)
                    outside += e * e;
            }
            return outside <= radius * radius;
        }
    }

    // A capsule along the local Y axis.
    public class CapsuleCollider : Collider
    {
        /// <summary>
        /// There is no direction property, so the capsule axis cannot be switched to local X or Z
        /// as Unity's CapsuleCollider allows; the default Y axis is the only one.
        /// </summary>
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;

        // World segment end points and radius: height follows the Y scale, radius the larger of the X and Z scales.
        void World(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 c = transform.TransformPoint(center);
            Vector3 up = transform.TransformPoint(center + Vector3.up) - c;
            float sy = up.magnitude;
            float sxz = Mathf.Max((transform.TransformPoint(center + Vector3.right) - c).magnitude,
                (transform.TransformPoint(center + Vector3.forward) - c).magnitude);
            r = radius * sxz;
            float half = Mathf.Max(height * 0.5f * sy - r, 0f);
            Vector3 dir = sy > 0f ? up / sy : Vector3.up;
            a = c - dir * half;
            b = c + dir * half;
        }

        public override Bounds bounds
        {
            get
            {
                World(out Vector3 a, out Vector3 b, out float r);
                Bounds result = new Bounds(a, Vector3.one * (2f * r));
                result.Encapsulate(new Bounds(b, Vector3.one * (2f * r)));
                return result;
            }
        }

        static Vector3 Closest(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len = ab.sqrMagnitude;
            return len == 0f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
        }

        internal override bool Intersect(Ray ray, out float t, out Vector3 normal)
        {
            World(out Vector3 a, out Vector3 b, out float r);
            t = float.PositiveInfinity;
            Vector3 o = ray.origin, d = ray.direction, ab = b - a;
            float len = ab.magnitude;
            Vector3 axis = len > 0f ? ab / len : Vector3.up;
            // Side of the cylinder: the part of the ray across the axis.
            Vector3 ao = o - a;
            Vector3 dp = d - axis * Vector3.Dot(d, axis), op = ao - axis * Vector3.Dot(ao, axis);
            float qa = dp.sqrMagnitude, qb = 2f * Vector3.Dot(dp, op), qc = op.sqrMagnitude - r * r;
            if (qa > 1e-12f)
            {
                float disc = qb * qb - 4f * qa * qc;
                if (disc >= 0f)
                {
                    float s = (-qb - Mathf.Sqrt(disc)) / (2f * qa);
                    float along = Vector3.Dot(ao + d * s, axis);
                    if (s >= 0f && along >= 0f && along <= len)
                        t = s;
                }
            }
            // The two end spheres.
            foreach (Vector3 cap in new[] { a, b })
            {
                Vector3 oc = o - cap;
                float hb = Vector3.Dot(oc, d), hc = oc.sqrMagnitude - r * r, h = hb * hb - hc;
                if (h >= 0f)
                {
                    float s = -hb - Mathf.Sqrt(h);
                    if (s >= 0f && s < t)
                        t = s;
                }
            }
            if (float.IsInfinity(t) || Overlaps(o, 0f))
            {
                normal = Vector3.zero;
                return false;
            }
            Vector3 hit = o + d * t;
            normal = (hit - Closest(a, b, hit)).normalized;
            return true;
        }

        internal override bool Overlaps(Vector3 position, float r2)
        {
            World(out Vector3 a, out Vector3 b, out float r);
            float reach = r + r2;
            return (position - Closest(a, b, position)).sqrMagnitude <= reach * reach;
        }
    }
}
