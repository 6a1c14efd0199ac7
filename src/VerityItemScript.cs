/*
 * Scrap item that, when used inside the facility, teleports its holder to the inside AI node
 * farthest from them. It then asks the server to spawn the chasing enemy at that spot, aimed at
 * that player, and to despawn the item. On Start it rebuilds its scan node with its own header and
 * value. If it has no map dot, it copies one from another grabbable in the scene for the radar.
 */
using GameNetcodeStuff;
using UnityEngine;
using Unity.Netcode;

namespace VerityMod;

public class VerityItemScript : GrabbableObject
{
    public override void Start()
    {
        base.Start();
        
        // Refreshed from all child colliders at this point; the scan node's trigger collider is
        // added below, after this call, so it isn't included.
        propColliders = GetComponentsInChildren<Collider>();

        // 1. УДАЛЯЕМ ОРИГИНАЛЬНЫЙ СКАН-НОД И СОЗДАЕМ НОВЫЙ
        Transform origNode = transform.Find("ScanNode");
        // Object.Destroy takes effect at the end of the frame, so the old and new ScanNode
        // children briefly coexist.
        if (origNode != null) Object.Destroy(origNode.gameObject);

        GameObject customNode = new GameObject("ScanNode");
        customNode.transform.SetParent(transform);
        customNode.transform.localPosition = Vector3.zero;
        customNode.transform.localRotation = Quaternion.identity;
        customNode.layer = 22; // Слой ScanNode

        BoxCollider col = customNode.AddComponent<BoxCollider>();
        col.isTrigger = true;
        col.size = new Vector3(1.2f, 1.2f, 1.2f);

        ScanNodeProperties scanInfo = customNode.AddComponent<ScanNodeProperties>();
        scanInfo.headerText = "Verity";
        // The text is fixed at Start, so it shows scrapValue as set at that moment, e.g. 60 shows
        // as "Value: $60".
        scanInfo.subText = $"Value: ${scrapValue}";
        scanInfo.scrapValue = scrapValue;
        scanInfo.nodeType = 2;
        scanInfo.maxRange = 13; 
        scanInfo.minRange = 1; 
        scanInfo.requiresLineOfSight = true; 
        
        // 2. БЕРЕМ МАРКЕР ДЛЯ КАРТЫ У ДРУГИХ ПРЕДМЕТОВ
        if (transform.Find("MapDot") == null)
        {
            GrabbableObject[] allItems = FindObjectsOfType<GrabbableObject>();
            
            foreach (var item in allItems)
            {
                Transform foundDot = item.transform.Find("MapDot");
                if (foundDot != null)
                {
                    GameObject clonedDot = Object.Instantiate(foundDot.gameObject, transform);
                    clonedDot.name = "MapDot";
                    clonedDot.transform.localPosition = Vector3.zero; // Центрируем под сам объект
                    
                    radarIcon = clonedDot.transform;
                    break; // Нашли один чужой маркер - скопировали и прервали цикл
                }
            }
        }
    }

    public override void ItemActivate(bool used, bool buttonDown = true)
    {
        base.ItemActivate(used, buttonDown);
        // Acts only on a button press, while held, and while the holder is inside the facility.
        if (!buttonDown || playerHeldBy == null) return;
        if (!playerHeldBy.isInsideFactory) return;

        GameObject[] spawnPoints = RoundManager.Instance.insideAINodes;
        if (spawnPoints == null || spawnPoints.Length == 0) return;

        GameObject farthestSpawn = null;
        // Starts below any real distance so the first node always becomes the candidate; with
        // nodes at 10 and 40 units, the 40-unit node wins, and ties keep the earlier node.
        float maxDistance = -1f;

        foreach (var point in spawnPoints)
        {
            float dist = Vector3.Distance(playerHeldBy.transform.position, point.transform.position);
            if (dist > maxDistance)
            {
                maxDistance = dist;
                farthestSpawn = point;
            }
        }

        if (farthestSpawn != null)
        {
            PlayerControllerB player = playerHeldBy;
            Vector3 targetPos = farthestSpawn.transform.position;

            // The teleport runs on the using client before the RPC, and the same position is
            // passed along so the enemy spawns where the player lands.
            player.TeleportPlayer(targetPos, false, 0f, false, true);
            ActivateVerityServerRpc(targetPos, player.playerClientId);
        }
    }

    /// <summary>
    /// Ownership isn't required, so the holding client can call it.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    private void ActivateVerityServerRpc(Vector3 spawnPos, ulong victimClientId)
    {
        if (Plugin.VerityEnemyData != null)
        {
            GameObject enemyObj = RoundManager.Instance.SpawnEnemyGameObject(spawnPos, -1f, 0, Plugin.VerityEnemyData);
            if (enemyObj != null && enemyObj.TryGetComponent(out VerityEnemyScript script))
            {
                // The target is sent as a client id so each client resolves the same player
                // locally.
                script.SetTargetClientRpc(victimClientId);
            }
        }

        // Removes the item through its holder when there is one; otherwise it despawns the network
        // object directly if it is spawned.
        if (playerHeldBy != null) playerHeldBy.DespawnHeldObject();
        else if (NetworkObject != null && NetworkObject.IsSpawned) NetworkObject.Despawn(true);
    }
}
