// Stand-in for Unity's physics (UnityEngine.PhysicsModule): box colliders, raycasts, trigger contacts and
// rigidbodies that fall under gravity and stop on what lies below them; no other collision response.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // A box of the given size around center, in its transform's space.
    public class Collider : Behaviour
    {
        public Vector3 center, size = new Vector3(1, 1, 1);
        public bool isTrigger;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;

        /// <summary>
        /// Velocity changes at once here, whereas Unity applies an added force at the next physics
        /// step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode) => velocity = velocity + force * Time.fixedDeltaTime;
    }

    public enum ForceMode { Acceleration }

    public enum QueryTriggerInteraction { UseGlobal, Ignore }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
        public Transform transform => collider.transform;
    }

    public static class Physics
    {
        const float Gravity = 9.81f, Skin = 1e-3f;
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        // The nearest enabled collider along the ray; a collider that holds the origin is passed over.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask = -1,
                                   QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            var found = false;
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                // layerMask defaults to -1, every layer, whereas Unity's default,
                // Physics.DefaultRaycastLayers, leaves out the Ignore Raycast layer.
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0 ||
                    c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore)
                    continue;
                var inverse = Quaternion.Inverse(c.transform.rotation);
                var o = inverse * (ray.origin - c.transform.position) - c.center;
                var d = inverse * ray.direction;
                float near = float.NegativeInfinity, far = float.PositiveInfinity;
                for (var i = 0; i < 3; i++)
                {
                    var h = c.size[i] / 2;
                    if (Math.Abs(d[i]) < 1e-6f)
                    {
                        if (Math.Abs(o[i]) > h)
                            far = -1;
                        continue;
                    }
                    float t1 = (-h - o[i]) / d[i], t2 = (h - o[i]) / d[i];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near < -Skin || near > far || near > maxDistance || found && near >= hitInfo.distance)
                    continue;
                near = Math.Max(near, 0);
                hitInfo = new RaycastHit { point = ray.origin + ray.direction * near, distance = near, collider = c };
                found = true;
            }
            return found;
        }

        // One physics step: bodies fall and move, then new and ended trigger contacts are reported to both sides.
        internal static void Simulate()
        {
            var dt = Time.fixedDeltaTime;
            foreach (var body in Object.FindObjectsOfType<Rigidbody>().Where(b => !b.isKinematic))
            {
                var v = body.velocity + Vector3.down * (Gravity * dt);
                var p = body.transform.position;
                p = new Vector3(p.x + v.x * dt, p.y, p.z + v.z * dt);
                if (v.y <= 0 && Raycast(new Ray(p, Vector3.down), out var below, -v.y * dt, -1, QueryTriggerInteraction.Ignore))
                    (p.y, v.y) = (below.point.y, 0);
                else
                    p.y += v.y * dt;
                body.velocity = v;
                body.transform.position = p;
            }

            var colliders = Object.FindObjectsOfType<Collider>().Where(c => c.enabled).ToList();
            var now = new HashSet<(Collider, Collider)>();
            foreach (var a in colliders.Where(c => c.isTrigger))
                foreach (var b in colliders)
                {
                    var pair = a.id < b.id ? (a, b) : (b, a);
                    if (a.gameObject == b.gameObject || !Overlap(a, b) || !now.Add(pair) || touching.Contains(pair))
                        continue;
                    // Any overlap of an enabled trigger with another collider is reported even
                    // with no Rigidbody on either side, whereas Unity sends trigger messages only
                    // when at least one of the pair has a Rigidbody.
                    World.Send(a.gameObject, "OnTriggerEnter", b);
                    World.Send(b.gameObject, "OnTriggerEnter", a);
                }
            // A contact that ends while both colliders are still on and in the live scene is reported as left.
            foreach (var (a, b) in touching.Where(p => !now.Contains(p) && colliders.Contains(p.Item1) && colliders.Contains(p.Item2)))
            {
                World.Send(a.gameObject, "OnTriggerExit", b);
                World.Send(b.gameObject, "OnTriggerExit", a);
            }
            touching = now;
        }

        internal static void Clear() => touching.Clear();

        static bool Overlap(Collider a, Collider b)
        {
            var (aMin, aMax) = Bounds(a);
            var (bMin, bMax) = Bounds(b);
            for (var i = 0; i < 3; i++)
                if (aMin[i] > bMax[i] || bMin[i] > aMax[i])
                    return false;
            return true;
        }

        // The world-axis box around the collider's turned box.
        static (Vector3, Vector3) Bounds(Collider c)
        {
            var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var max = min * -1;
            for (var corner = 0; corner < 8; corner++)
            {
                var local = c.center;
                for (var i = 0; i < 3; i++)
                    local[i] += c.size[i] * (((corner >> i) & 1) - 0.5f);
                var p = c.transform.position + c.transform.rotation * local;
                for (var i = 0; i < 3; i++)
                    (min[i], max[i]) = (Math.Min(min[i], p[i]), Math.Max(max[i], p[i]));
            }
            return (min, max);
        }
    }
}
