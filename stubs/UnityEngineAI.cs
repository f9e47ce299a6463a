// Stand-in for Unity's navigation: a NavMesh of walkable boxes, and agents that do not move.
namespace UnityEngine.AI;

/// <summary>
/// Carries only position; Unity's NavMeshHit also reports distance, normal, mask and a hit flag.
/// </summary>
public struct NavMeshHit
{
    public Vector3 position;
}

public static class NavMesh
{
    public const int AllAreas = -1;
    private static readonly List<(Vector3 Min, Vector3 Max, int Area)> _boxes = new();

    public static void AddWalkableBox(Vector3 min, Vector3 max, int area) => _boxes.Add((min, max, area));

    public static void RemoveAllNavMeshData() => _boxes.Clear();

    public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
    {
        hit = default;
        bool found = false;
        float bestDistance = maxDistance * maxDistance;
        foreach ((Vector3 min, Vector3 max, int area) in _boxes)
        {
            Vector3 point = new(Math.Clamp(sourcePosition.x, min.x, max.x), Math.Clamp(sourcePosition.y, min.y, max.y), Math.Clamp(sourcePosition.z, min.z, max.z));
            float distance = (point - sourcePosition).sqrMagnitude;
            if ((areaMask & (1 << area)) != 0 && distance <= bestDistance)
                (bestDistance, hit.position, found) = (distance, point, true);
        }
        return found;
    }
}

public sealed class NavMeshAgent : Component
{
    public float acceleration { get; set; }
    public float angularSpeed { get; set; }
    public int areaMask { get; set; } = NavMesh.AllAreas;
    /// <summary>
    /// Setting destination directly skips the isOnNavMesh check; in Unity the setter has the same
    /// effect as SetDestination.
    /// </summary>
    public Vector3 destination { get; set; }
    /// <summary>
    /// Samples the object's current position against the boxes on every read, ignoring areaMask; in
    /// Unity this flag tracks whether the engine has bound the agent to the NavMesh.
    /// </summary>
    public bool isOnNavMesh => NavMesh.SamplePosition(transform.position, out _, 0.1f, NavMesh.AllAreas);

    public bool SetDestination(Vector3 target)
    {
        if (!isOnNavMesh)
            return false;
        // Only stores the target, and the agent never moves; Unity also plans a path there and
        // moves the agent along it.
        destination = target;
        return true;
    }
}
