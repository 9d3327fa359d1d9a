// Stand-in for Unity's physics (engine, not rebuilt): colliders and bodies hold their settings; queries answer
// from the scene's live sphere colliders (every enabled SphereCollider of an active object on a layer in the
// mask, its radius scaled by the object's scale x; colliders hold no trigger flag, so the trigger rule is not
// consulted): hit where the ray or swept sphere passes within it, at the distance along the direction of its
// nearest approach (0 for an overlap); one the query starts in counts for the sweeps and overlaps, not for
// rays and the single sphere cast, as in Unity; the single-hit forms return the nearest hit. No trigger or
// collision message is raised by itself (the host calls OnTriggerEnter etc.).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    [System.Flags]
    public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class SphereCollider : Collider
    {
        internal static readonly List<SphereCollider> s_all = new List<SphereCollider>(); // every one made: the queries walk these, not the whole scene
        public float radius = 0.5f;

        internal SphereCollider() => s_all.Add(this);
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool freezeRotation;
        public RigidbodyConstraints constraints;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        static RaycastHit[] Ask(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, bool starting = false)
        {
            direction = direction.normalized;
            var hits = new List<RaycastHit>();
            SphereCollider.s_all.RemoveAll(c => c.m_destroyed);
            foreach (var body in SphereCollider.s_all)
            {
                if (!body.enabled || !body.m_go.IsLive) continue;
                Vector3 to = body.transform.position - origin;
                float along = Mathf.Clamp(Vector3.Dot(to, direction), 0f, maxDistance), reach = radius + body.radius * body.transform.lossyScale.x;
                if ((layerMask & 1 << body.m_go.layer) == 0 || (to - direction * along).magnitude > reach || !starting && to.magnitude <= reach) continue;
                hits.Add(new RaycastHit { collider = body, point = origin + direction * along, distance = along });
            }
            return hits.ToArray();
        }

        static bool Nearest(RaycastHit[] hits, out RaycastHit hitInfo)
        {
            hitInfo = default;
            for (int i = 0; i < hits.Length; i++)
            {
                if (i == 0 || hits[i].distance < hitInfo.distance) hitInfo = hits[i];
            }
            return hits.Length > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Ask(origin, 0f, direction, maxDistance, layerMask).Length > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Nearest(Ask(origin, 0f, direction, maxDistance, layerMask), out hitInfo);
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Ask(origin, 0f, direction, maxDistance, layerMask);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Nearest(Ask(origin, radius, direction, maxDistance, layerMask), out hitInfo);
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Ask(origin, radius, direction, maxDistance, layerMask, true);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return System.Array.ConvertAll(Ask(position, radius, Vector3.zero, 0f, layerMask, true), h => h.collider);
        }
    }
}
