// Stand-in for UnityEngine.Physics, RaycastHit and QueryTriggerInteraction (engine not available here): queries over the
// live enabled colliders, and the fixed-step move of rigid bodies. Colliders and bodies are kept in registries from
// when they are made (AddComponent, Instantiate) until destroyed.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct RaycastHit
    {
        internal Collider mCollider;

        public Collider collider => mCollider;
        public float distance { get; set; }
        public Vector3 normal { get; set; }
        public Vector3 point { get; set; }
    }

    public static class Physics
    {
        internal static readonly List<Collider> sColliders = new List<Collider>();
        internal static readonly List<Rigidbody> sBodies = new List<Rigidbody>();

        static bool InScene(Component c) { return c.mGameObject.activeInHierarchy && c.mGameObject.InScene; }

        // Colliders in the scene on an active object, enabled, and on a layer in the mask. No collider here is a trigger.
        static IEnumerable<Collider> Live(int layerMask)
        {
            foreach (Collider c in sColliders)
                if (c.enabled && InScene(c) && ((1 << c.mGameObject.mLayer) & layerMask) != 0)
                    yield return c;
        }

        // Every hit along the ray, in no particular order; never null.
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Live(layerMask))
                if (c.Raycast(ray, out RaycastHit hit, maxDistance))
                    hits.Add(hit);
            return hits.ToArray();
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layermask, QueryTriggerInteraction queryTriggerInteraction)
            => RaycastAll(new Ray(origin, direction), maxDistance, layermask, queryTriggerInteraction);

        // Colliders touching or inside the sphere; never null.
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            List<Collider> result = new List<Collider>();
            foreach (Collider c in Live(layerMask))
                if (c.Overlaps(position, radius))
                    result.Add(c);
            return result.ToArray();
        }

        // One fixed step, run by the frame driver after the FixedUpdate callbacks: each awake body moves by its velocity,
        // except along frozen axes. Velocity is kept as it is (no gravity, no drag, no collision response).
        internal static void Simulate(float dt)
        {
            foreach (Rigidbody body in sBodies)
            {
                if (body.isKinematic || !InScene(body))
                    continue;
                RigidbodyConstraints k = body.constraints;
                Vector3 v = body.velocity;
                if ((k & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
                if ((k & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
                if ((k & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
                if (v.sqrMagnitude > 0f)
                    body.transform.position += v * dt;
                Vector3 w = body.angularVelocity;
                if ((k & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
                if ((k & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
                if ((k & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;
                if (w.sqrMagnitude > 0f)
                    body.transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * body.transform.rotation;
            }
        }
    }
}
