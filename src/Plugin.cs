/*
 * Loads an asset bundle named veritybundle from the plugin's own folder at startup and pulls the
 * item, the enemy and every audio clip out of it. It then attaches the item and enemy behaviour
 * components to their prefabs and registers both with LethalLib. The config entries bound here are
 * read later by the enemy component for its volume and sound delays, so Awake must run before any
 * enemy spawns. Scrap rarity comes from config, while the enemy gets zero rarity and no level
 * types, so the shown code brings it into a round only through the item's activation.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using LethalLib.Modules;
using UnityEngine;
using System.IO;
using System.Reflection;
using static LethalLib.Modules.Items;
using static LethalLib.Modules.Levels;
using static LethalLib.Modules.NetworkPrefabs;
using static LethalLib.Modules.Enemies;

namespace VerityMod;

[BepInPlugin(ModGUID, ModName, ModVersion)]
[BepInDependency("evaisa.lethallib")]
public class Plugin : BaseUnityPlugin
{
    /// <summary>
    /// Plugin identity passed to BepInPlugin; the GUID is the key BepInEx and other plugins use to
    /// refer to this one.
    /// </summary>
    public const string ModGUID = "com.yourname.veritymod";
    public const string ModName = "VerityMod";
    public const string ModVersion = "1.0.0";

    public static ManualLogSource Log;
    /// <summary>
    /// Assigned in Awake only after the bundle loads, so these stay null if loading fails; the
    /// item's server RPC checks the enemy type for null before spawning.
    /// </summary>
    public static Item VerityItemData;
    public static EnemyType VerityEnemyData;
    /// <summary>
    /// Every AudioClip in the bundle, not a named subset, becomes the enemy's sound pool.
    /// </summary>
    public static AudioClip[] LoadedSounds;

    // Конфиги
    public static ConfigEntry<int> ConfigSpawnRarity;
    public static ConfigEntry<float> ConfigSoundVolume;
    /// <summary>
    /// Min and max are passed straight to Random.Range for the pause between enemy sounds, e.g. 2
    /// and 4 give a pause anywhere from 2 to 4 seconds.
    /// </summary>
    public static ConfigEntry<float> ConfigMinDelay;
    public static ConfigEntry<float> ConfigMaxDelay;

    private void Awake()
    {
        Log = Logger;

        // Регистрация конфигов
        ConfigSpawnRarity = Config.Bind("General", "SpawnRarity", 75, "Шанс спавна Verity на планетах (0 = отключить, 75 = средне, 200+ = очень часто)");
        // Stored as entered; the enemy clamps it to 0..1 when applying it.
        ConfigSoundVolume = Config.Bind("Audio", "Volume", 0.45f, "Громкость звуков преследующего Verity (от 0.1 до 1.0)");
        ConfigMinDelay = Config.Bind("Audio", "MinSoundDelay", 2f, "Минимальная пауза между звуками (в секундах)");
        ConfigMaxDelay = Config.Bind("Audio", "MaxSoundDelay", 4f, "Максимальная пауза между звуками (в секундах)");

        // The bundle must sit next to the plugin DLL, because the path is built from the executing
        // assembly's location.
        string folderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        string bundlePath = Path.Combine(folderPath, "veritybundle");
        AssetBundle bundle = AssetBundle.LoadFromFile(bundlePath);

        if (bundle == null)
        {
            Log.LogError("Не удалось загрузить veritybundle!");
            return;
        }
        
        VerityItemData = bundle.LoadAsset<Item>("VerityItem");
        VerityEnemyData = bundle.LoadAsset<EnemyType>("VerityEnemy");
        LoadedSounds = bundle.LoadAllAssets<AudioClip>();
        GameObject itemPrefab = VerityItemData.spawnPrefab;

        // The root and its direct children, except the scan and map-dot nodes, are retagged and
        // moved to layer 6; the loop walks only immediate children, not deeper descendants.
        itemPrefab.tag = "PhysicsProp";
        itemPrefab.layer = 6;

        foreach (Transform child in itemPrefab.transform)
        {
            if (child.name != "ScanNode" && child.name != "MapDot")
            {
                child.gameObject.tag = "PhysicsProp";
                child.gameObject.layer = 6;
            }
        }

        // Components are added to the prefab before network registration, so every spawned copy
        // carries them with these fields preset.
        VerityItemScript itemScript = itemPrefab.AddComponent<VerityItemScript>();
        itemScript.itemProperties = VerityItemData;
        itemScript.grabbable = true;
        itemScript.grabbableToEnemies = true;
        // Uses the first MeshRenderer found on the prefab or its children.
        itemScript.mainObjectRenderer = itemPrefab.GetComponentInChildren<MeshRenderer>();

        VerityEnemyScript enemyScript = VerityEnemyData.enemyPrefab.AddComponent<VerityEnemyScript>();
        enemyScript.enemyType = VerityEnemyData;
        enemyScript.creatureVoice = VerityEnemyData.enemyPrefab.GetComponent<AudioSource>();
        enemyScript.agent = VerityEnemyData.enemyPrefab.GetComponent<UnityEngine.AI.NavMeshAgent>();
        enemyScript.annoyingSounds = LoadedSounds;

        // Both prefabs are registered as network prefabs so Netcode can spawn them on clients.
        NetworkPrefabs.RegisterNetworkPrefab(itemPrefab);
        
        // Rarity is read from config once here, so a changed value applies on the next load.
        LethalLib.Modules.Items.RegisterScrap(VerityItemData, ConfigSpawnRarity.Value, Levels.LevelTypes.All);

        NetworkPrefabs.RegisterNetworkPrefab(VerityEnemyData.enemyPrefab);
        RegisterEnemy(
            VerityEnemyData,
            0,
            Levels.LevelTypes.None,
            SpawnType.Default
        );

        Log.LogInfo($"VerityMod загружен! Шанс спавна: {ConfigSpawnRarity.Value}, Звуков: {LoadedSounds.Length}");
    }
}
