// Stand-in for Unity's physics (engine, not rebuilt): colliders and bodies hold their settings; queries
// hit nothing and no trigger or collision message is raised by itself (the host calls OnTriggerEnter etc.).
// Host-only (not Unity's API): Physics.hostQuery, when the host (a test or the start) sets it, answers every
// query below with the hits it decides: (origin, radius (0 for a ray), normalised direction, max distance
// (0 for an overlap), layer mask, trigger rule) → hits with collider, point and distance. Null (the default,
// and again after EngineHost.Reset) → queries hit nothing. The single-hit forms return the nearest hit.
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
        public float radius = 0.5f;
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

        public delegate RaycastHit[] Query(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction);

        public static Query hostQuery;

        static Physics()
        {
            EngineHost.Resetting += () => hostQuery = null;
        }

        static RaycastHit[] Ask(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            return hostQuery?.Invoke(origin, radius, direction.normalized, maxDistance, layerMask, triggers) ?? new RaycastHit[0];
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
            return Ask(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction).Length > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Nearest(Ask(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Ask(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Nearest(Ask(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Ask(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return System.Array.ConvertAll(Ask(position, radius, Vector3.zero, 0f, layerMask, queryTriggerInteraction), h => h.collider);
        }
    }
}
