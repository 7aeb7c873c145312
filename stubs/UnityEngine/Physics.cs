// Stand-in for the Unity engine's physics: colliders and rigidbodies as data, ray casts against
// box colliders, and a fixed step that only applies gravity and velocity (no collisions).
namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum PhysicMaterialCombine { Average, Multiply, Minimum, Maximum }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public PhysicMaterial material { get; set; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
    }

    public class CapsuleCollider : Collider
    {
    }

    public class PhysicMaterial : Object
    {
        public PhysicMaterial(string name) { this.name = name; }
        private PhysicMaterial() { }

        public float bounciness { get; set; }
        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public PhysicMaterialCombine bounceCombine { get; set; }
    }

    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        // Nearest entry into an enabled, non-trigger box collider of an active object, within
        // maxDistance. A ray that starts inside a box does not hit it. The layer mask is ignored.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude == 0f) return false;
            float best = float.PositiveInfinity;
            foreach (var box in Object.LiveOf<BoxCollider>())
            {
                if (!box.enabled || ReferenceEquals(box.gameObject, null) || !box.gameObject.activeInHierarchy) continue;
                var toLocal = box.transform.worldToLocalMatrix;
                // The map is linear, so the ray parameter stays the world distance.
                Vector3 o = toLocal.MultiplyPoint3x4(origin), d = toLocal.MultiplyVector(dir);
                Vector3 half = box.size * 0.5f;
                half = new Vector3(System.Math.Abs(half.x), System.Math.Abs(half.y), System.Math.Abs(half.z));
                if (Enter(o - box.center, d, half, out float t) && t <= maxDistance && t < best) best = t;
            }
            if (float.IsPositiveInfinity(best)) return false;
            hitInfo = new RaycastHit { point = origin + dir * best, distance = best };
            return true;
        }

        // Slab test against the box -half..half: the distance at which the ray enters it.
        private static bool Enter(Vector3 o, Vector3 d, Vector3 half, out float tEnter)
        {
            tEnter = float.NegativeInfinity;
            float tExit = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z;
                float di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                float hi = i == 0 ? half.x : i == 1 ? half.y : half.z;
                if (System.Math.Abs(di) < 1e-12f)
                {
                    if (oi < -hi || oi > hi) return false;
                    continue;
                }
                float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tEnter) tEnter = t1;
                if (t2 < tExit) tExit = t2;
            }
            return tEnter >= 0f && tEnter <= tExit;
        }

        // host: one fixed step: each active, non-kinematic rigidbody falls and moves by its velocity.
        public static void Simulate(float dt)
        {
            foreach (var rb in Object.LiveOf<Rigidbody>())
            {
                if (rb.isKinematic || ReferenceEquals(rb.gameObject, null) || !rb.gameObject.activeInHierarchy) continue;
                var v = rb.velocity;
                v.y -= 9.81f * dt;
                rb.velocity = v;
                rb.transform.position = rb.transform.position + v * dt;
            }
        }
    }
}
