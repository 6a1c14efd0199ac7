// Stand-in for LethalLib: each registry records what it is handed in a list that the host reads.
using System.Collections.Generic;
using UnityEngine;

namespace LethalLib.Modules;

public static class Levels
{
    /// <summary>
    /// Only None and All exist here, whereas LethalLib's enum also names each moon as its own flag.
    /// </summary>
    public enum LevelTypes
    {
        None = 0,
        All = -1
    }
}

public static class Items
{
    public static readonly List<(Item item, int rarity, Levels.LevelTypes levels)> scrapItems = new();

    public static void RegisterScrap(Item item, int rarity, Levels.LevelTypes levels) => scrapItems.Add((item, rarity, levels));
}

public static class NetworkPrefabs
{
    public static readonly List<GameObject> prefabs = new();

    public static void RegisterNetworkPrefab(GameObject prefab) => prefabs.Add(prefab);
}

public static class Enemies
{
    public enum SpawnType
    {
        Default
    }

    public static readonly List<(EnemyType, int, Levels.LevelTypes, SpawnType)> spawnableEnemies = new();

    public static void RegisterEnemy(EnemyType enemy, int rarity, Levels.LevelTypes levels, SpawnType spawnType) => spawnableEnemies.Add((enemy, rarity, levels, spawnType));
}
