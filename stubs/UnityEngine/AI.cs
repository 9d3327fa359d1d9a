// Stand-in for Unity's UnityEngine.AI navigation (engine, not rebuilt): there is no nav mesh. Every
// point is on it (SamplePosition returns the point given) and a NavMeshAgent walks in a straight line to
// its destination at its speed, stopping within stoppingDistance; it never meets an off-mesh link.
namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public struct OffMeshLinkData
    {
        public Vector3 endPos { get; set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
    }

    // A MonoBehaviour here (a Behaviour in Unity) so the frame loop moves it in Update.
    public class NavMeshAgent : MonoBehaviour
    {
        public float speed = 3.5f;
        public float stoppingDistance;
        public float radius = 0.5f;
        public bool updateRotation = true;
        [System.NonSerialized] private bool m_HasPath;
        [System.NonSerialized] private Vector3 m_Destination;

        public bool pathPending { get { return false; } }
        public float remainingDistance { get { return m_HasPath ? Vector3.Distance(transform.position, m_Destination) : 0f; } }
        public bool isOnOffMeshLink { get { return false; } }
        public OffMeshLinkData currentOffMeshLinkData { get { return new OffMeshLinkData(); } }

        public bool SetDestination(Vector3 target)
        {
            m_Destination = target;
            m_HasPath = true;
            return true;
        }

        public void CompleteOffMeshLink() { }

        private void Update()
        {
            if (!m_HasPath)
                return;
            Vector3 position = transform.position;
            float step = Mathf.Min(speed * Time.deltaTime, Vector3.Distance(position, m_Destination) - stoppingDistance);
            if (step > 0f)
                transform.position = Vector3.MoveTowards(position, m_Destination, step);
        }
    }
}
