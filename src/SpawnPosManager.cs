using UnityEngine;

/// <summary>
/// The level's spawn points. Players spawn at a random point of their team's list (team 0 or 1);
/// without teams, bots use the bot list when the level has one (e.g. the tutorial). Otherwise the
/// shared list is used, which defaults to this object's children. NPCs spawn at a random NPC
/// point, or anywhere inside the level bounds when there are none.
/// </summary>
public class SpawnPosManager : MonoBehaviour
{
    public static SpawnPosManager instance;

    [SerializeField]
    private Transform[] spawnPoints;
    [SerializeField]
    private Transform[] team0SpawnPoints;
    [SerializeField]
    private Transform[] team1SpawnPoints;
    [SerializeField]
    private Transform[] botSpawnPoints;
    [SerializeField]
    private Transform[] npcSpawnPoints;

    private void Awake()
    {
        instance = this;

        if (spawnPoints == null || spawnPoints.Length == 0)
        {
            spawnPoints = new Transform[transform.childCount];
            for (int i = 0; i < spawnPoints.Length; i++)
            {
                spawnPoints[i] = transform.GetChild(i);
            }
        }
    }

    /// <param name="a_team">0 or 1, or -1 when teams are off.</param>
    public Vector3 GetRandomSpawnPosition(int a_team, bool a_isBot)
    {
        Transform[] points = a_team == 0 ? team0SpawnPoints : a_team == 1 ? team1SpawnPoints : null;
        if (IsEmpty(points) && a_isBot)
        {
            points = botSpawnPoints;
        }
        if (IsEmpty(points))
        {
            points = spawnPoints;
        }
        if (IsEmpty(points))
        {
            return transform.position;
        }
        return GetRandomPoint(points);
    }

    public Vector3 GetRandomNPCSpawnPosition()
    {
        if (IsEmpty(npcSpawnPoints))
        {
            return BoundsManager.instance != null ? BoundsManager.instance.RandomPos : transform.position;
        }
        return GetRandomPoint(npcSpawnPoints);
    }

    private static bool IsEmpty(Transform[] a_points)
    {
        return a_points == null || a_points.Length == 0;
    }

    private static Vector3 GetRandomPoint(Transform[] a_points)
    {
        return a_points[Random.Range(0, a_points.Length)].position;
    }
}
