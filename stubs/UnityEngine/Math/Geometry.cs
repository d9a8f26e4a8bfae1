// Stand-in for UnityEngine.Rect, Bounds, Ray and Plane (engine not available here): plain geometry with Unity's semantics.
namespace UnityEngine
{
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public Vector2 size { get => new Vector2(width, height); set { width = value.x; height = value.y; } }
    }

    // Axis-aligned box kept as centre and extents (half size), as Unity keeps it.
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

        public Vector3 size { get => extents * 2f; set => extents = value * 0.5f; }
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            // Halves first, so that a box from float.MinValue to float.MaxValue does not overflow.
            extents = max * 0.5f - min * 0.5f;
            center = min * 0.5f + max * 0.5f;
        }

        public bool Contains(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
        }

        public void Encapsulate(Vector3 point) { SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point)); }

        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.min);
            Encapsulate(bounds.max);
        }
    }

    public struct Ray
    {
        Vector3 mDirection;

        // The direction is kept normalized.
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; mDirection = direction.normalized; }

        public Vector3 origin { get; set; }
        public Vector3 direction { get => mDirection; set => mDirection = value.normalized; }
        public Vector3 GetPoint(float distance) => origin + mDirection * distance;
    }

    // The points p with Dot(normal, p) + distance == 0.
    public struct Plane
    {
        public Vector3 normal;
        public float distance;

        public Plane(Vector3 inNormal, float d) { normal = inNormal.normalized; distance = d; }

        // True when the ray meets the plane in front of its origin; enter is the distance along the ray.
        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, normal);
            float toPlane = -Vector3.Dot(ray.origin, normal) - distance;
            if (Mathf.Approximately(along, 0f))
            {
                enter = 0f;
                return false;
            }
            enter = toPlane / along;
            return enter > 0f;
        }
    }
}
