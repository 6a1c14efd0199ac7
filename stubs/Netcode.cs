// Stand-in for Unity Netcode: one process is server and client, so an RPC runs where it is called.
using System.Linq;
using UnityEngine;

namespace Unity.Netcode;

public class ClientRpcAttribute : System.Attribute { }

public class ServerRpcAttribute : System.Attribute
{
    public bool RequireOwnership { get; set; } = true;
}

public class NetworkObject : Component
{
    public bool IsSpawned => FindObjectsOfType<NetworkObject>().Contains(this);

    public void Despawn(bool destroy) => Destroy(gameObject);
}

public class NetworkBehaviour : MonoBehaviour
{
    public NetworkObject NetworkObject => GetComponent<NetworkObject>();
}
