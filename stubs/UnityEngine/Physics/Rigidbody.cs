// Stand-in for UnityEngine.Rigidbody (engine not available here): velocity moved by Physics.Simulate each fixed step.
namespace UnityEngine
{
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezePosition = 14,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeRotation = 112,
        FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        internal Rigidbody() { Physics.sBodies.Add(this); }
        internal override void ResetCopy() { Physics.sBodies.Add(this); }
        internal override void DestroyComponent() { Physics.sBodies.Remove(this); base.DestroyComponent(); }

        public Vector3 velocity { get; set; }
        // Radians per second, world axes.
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public RigidbodyConstraints constraints { get; set; }

        // Forces are not simulated.
        public void AddForceAtPosition(Vector3 force, Vector3 position) { }
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius) { }
    }
}
