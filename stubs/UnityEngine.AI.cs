// Stand-in for Unity's navigation module: the agent only keeps the destination it is given.
namespace UnityEngine.AI;

public class NavMeshAgent : Component
{
    public Vector3 destination;
}
