// Stand-in for the host game's own classes, doing their work in one round.
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;

public class Item : Object
{
    public GameObject spawnPrefab;
}

public class EnemyType : Object
{
    public GameObject enemyPrefab;
    public bool canDie = true;
}

public class ScanNodeProperties : MonoBehaviour
{
    public string headerText, subText;
    public int scrapValue, nodeType, maxRange, minRange;
    public bool requiresLineOfSight;
}

public class GrabbableObject : NetworkBehaviour
{
    public Item itemProperties;
    public bool grabbable, grabbableToEnemies;
    public MeshRenderer mainObjectRenderer;
    public Collider[] propColliders;
    public int scrapValue;
    public Transform radarIcon;
    public PlayerControllerB playerHeldBy;

    public virtual void Start() { }

    public virtual void ItemActivate(bool used, bool buttonDown = true) { }
}

public class EnemyAI : NetworkBehaviour
{
    public EnemyType enemyType;
    public AudioSource creatureVoice;
    public NavMeshAgent agent;
    public PlayerControllerB targetPlayer;
    public float AIIntervalTime = 0.2f;
    private float untilInterval;

    public virtual void Start() { }

    public virtual void Update()
    {
        untilInterval -= Time.deltaTime;
        if (untilInterval > 0f) return;
        untilInterval = AIIntervalTime;
        DoAIInterval();
    }

    public virtual void DoAIInterval() { }

    public void SetDestinationToPosition(Vector3 position, bool checkForPath) => agent.destination = position;

    public virtual void OnCollideWithPlayer(Collider other) { }
}

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance;
    public PlayerControllerB[] allPlayerScripts;

    private void Awake() => Instance = this;
}

public class RoundManager : NetworkBehaviour
{
    public static RoundManager Instance;
    public GameObject[] insideAINodes;

    private void Awake() => Instance = this;

    public GameObject SpawnEnemyGameObject(Vector3 spawnPosition, float yRotation, int enemyNumber, EnemyType enemyType)
    {
        GameObject enemy = Instantiate(enemyType.enemyPrefab);
        enemy.transform.position = spawnPosition;
        // Start runs at once here, whereas Unity calls it just before the object's first Update.
        enemy.GetComponent<EnemyAI>().Start();
        return enemy;
    }

    /// <summary>
    /// This stub only prints, whereas the game's method also alerts enemies within range.
    /// </summary>
    public void PlayAudibleNoise(Vector3 position, float range, float loudness, int timesPlayed, bool insideShip, int noiseID) => System.Console.WriteLine($"Noise at {position}, range {range}");
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public ulong playerClientId;
        public bool isPlayerDead, isInsideFactory;

        /// <summary>
        /// Only the position changes here, and the rotation and flags are ignored, unlike the game,
        /// which can also turn the player.
        /// </summary>
        public void TeleportPlayer(Vector3 position, bool withRotation, float rotation, bool allowInteract, bool enableController) => transform.position = position;

        public void DespawnHeldObject()
        {
            foreach (GrabbableObject item in FindObjectsOfType<GrabbableObject>())
            {
                if (item.playerHeldBy == this) Destroy(item.gameObject);
            }
        }
    }
}
