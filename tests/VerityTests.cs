/*
 * xUnit tests that load the plugin into the stub engine and check its registration, its settings
 * file, the scrap it spawns and the creature that using that scrap brings. Each test starts in the
 * constructor, which empties the shared scene, deletes the settings file and captures console
 * output in log. StartRound loads the plugin and builds a round with one player inside and two AI
 * nodes. UseScrap then presses the scrap to get the one creature, and Run advances time in 0.1 s
 * frames.
 */
using System;
using System.IO;
using System.Linq;
using GameNetcodeStuff;
using LethalLib.Modules;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VerityMod.Tests;

public class VerityTests
{
    /// <summary>
    /// This matches the BepInEx/config/&lt;GUID&gt;.cfg path that the BaseUnityPlugin stub builds.
    /// </summary>
    private const string ConfigPath = "BepInEx/config/com.yourname.veritymod.cfg";
    private readonly StringWriter log = new();
    private readonly PlayerControllerB player;
    private VerityItemScript item;

    public VerityTests()
    {
        // Destroy also removes each object's descendants, and the array is a snapshot, so the loop
        // is unaffected by the removals. The static registries are not cleared, which is why later
        // asserts look only at the last entries or compare counts.
        foreach (Transform transform in Object.FindObjectsOfType<Transform>()) Object.Destroy(transform.gameObject);
        player = new GameObject().AddComponent<PlayerControllerB>();
        Directory.CreateDirectory("BepInEx/config");
        // Each test starts from default settings unless it writes its own file before Load.
        File.Delete(ConfigPath);
        // Both the plugin's logger and the stub's PlayAudibleNoise write to Console, so both end
        // up in log.
        Console.SetOut(log);
    }

    private static void Load() => new GameObject().AddComponent<Plugin>();

    private void StartRound()
    {
        Load();
        player.isInsideFactory = true;
        new GameObject().AddComponent<StartOfRound>().allPlayerScripts = new[] { player };
        GameObject[] nodes = { new(), new() };
        // nodes[1] stays at the origin, where the player stands. The use test expects both the
        // holder and the creature to end up at (30, 0, 0).
        nodes[0].transform.position = new Vector3(30f, 0f, 0f);
        new GameObject().AddComponent<RoundManager>().insideAINodes = nodes;
        item = Object.Instantiate(Plugin.VerityItemData.spawnPrefab).GetComponent<VerityItemScript>();
        item.scrapValue = 42;
        item.Start();
        item.playerHeldBy = player;
    }

    private VerityEnemyScript UseScrap()
    {
        StartRound();
        item.ItemActivate(true);
        // Single throws unless exactly one creature exists.
        return Object.FindObjectsOfType<VerityEnemyScript>().Single();
    }

    private static void Run(VerityEnemyScript enemy, float seconds)
    {
        // Stepping stops once fewer than 0.05 s remain, which absorbs float error: 0.3 s gives
        // exactly three frames. EnemyAI.Update runs DoAIInterval on the first frame and then every
        // 0.2 s, so it runs on frames 1 and 3.
        for (Time.deltaTime = 0.1f; seconds > 0.05f; seconds -= 0.1f)
        {
            Time.time += 0.1f;
            enemy.Update();
        }
    }

    [Fact]
    public void LoadPreparesAndRegistersBothPrefabs()
    {
        Load();
        GameObject prefab = Plugin.VerityItemData.spawnPrefab;
        // The expected message shows the default spawn chance of 75 and three sounds.
        Assert.Contains("VerityMod загружен! Шанс спавна: 75, Звуков: 3", log.ToString());
        Assert.Equal(("PhysicsProp", 6, "Untagged"), (prefab.transform.Find("Model").gameObject.tag, prefab.layer, prefab.transform.Find("ScanNode").gameObject.tag));
        // TakeLast is used because NetworkPrefabs.prefabs keeps entries from earlier tests.
        Assert.Equal(new[] { prefab, Plugin.VerityEnemyData.enemyPrefab }, NetworkPrefabs.prefabs.TakeLast(2));
        Assert.Equal((Plugin.VerityItemData, 75, Levels.LevelTypes.All), Items.scrapItems.Last());
        // Rarity 0 with LevelTypes.None keeps the creature out of normal spawning.
        Assert.Equal((Plugin.VerityEnemyData, 0, Levels.LevelTypes.None, Enemies.SpawnType.Default), Enemies.spawnableEnemies.Last());
    }

    [Fact]
    public void MissingBundleRegistersNothing()
    {
        string bundle = Path.Combine(AppContext.BaseDirectory, "veritybundle");
        int registered = NetworkPrefabs.prefabs.Count;
        // The finally block puts the bundle back even if Load throws, so later tests still find
        // it.
        File.Move(bundle, "away");
        try
        {
            Load();
        }
        finally
        {
            File.Move("away", bundle);
        }
        Assert.Contains("Не удалось загрузить veritybundle!", log.ToString());
        Assert.Equal(registered, NetworkPrefabs.prefabs.Count);
    }

    [Fact]
    public void SettingsAreWrittenWithDefaultsThenRead()
    {
        Load();
        string text = File.ReadAllText(ConfigPath);
        // The ConfigFile stub groups entries by section. This checks General with 75, then Audio
        // with Volume 0.45, MinSoundDelay 2 and a MaxSoundDelay whose default is 4.
        Assert.Matches(@"General\]\s+## Шанс[^\[]+= 75\s+\[Audio[^\[]+Volume = 0.45[^\[]+MinSoundDelay = 2[^\[]+value: 4\nMaxSoundDelay = 4", text);
        File.WriteAllText(ConfigPath, text.Replace("SpawnRarity = 75", "SpawnRarity = 10"));
        // The second Load reads the edited value back through Bind.
        Load();
        Assert.Contains("Шанс спавна: 10", log.ToString());
    }

    [Fact]
    public void SpawnedScrapGetsScanNodeAndAnotherItemsMapDot()
    {
        StartRound();
        Assert.Null(item.radarIcon);
        // Only once another grabbable carries a MapDot does the next round's scrap get one under
        // its own transform.
        new GameObject("MapDot").transform.SetParent(new GameObject().AddComponent<GrabbableObject>().transform);
        StartRound();
        var scan = item.transform.Find("ScanNode").GetComponent<ScanNodeProperties>();
        // The expected subtext comes from scrapValue 42 set in StartRound.
        Assert.Equal(("Verity", "Value: $42", 22, true, 1), (scan.headerText, scan.subText, scan.gameObject.layer, scan.GetComponent<BoxCollider>().isTrigger, item.propColliders.Length));
        Assert.Same(item.transform.Find("MapDot"), item.radarIcon);
    }

    [Fact]
    public void UseMovesHolderAndSpawnsCreatureOnlyIndoorsOnPressWhileHeld()
    {
        StartRound();
        // Neither a non-press, nor use with no holder, nor use outside may move the player or
        // spawn anything.
        item.ItemActivate(true, false);
        item.playerHeldBy = null;
        item.ItemActivate(true);
        item.playerHeldBy = player;
        player.isInsideFactory = false;
        item.ItemActivate(true);
        Assert.Equal((Vector3.zero, 0), (player.transform.position, Object.FindObjectsOfType<VerityEnemyScript>().Length));
        player.isInsideFactory = true;
        item.ItemActivate(true);
        VerityEnemyScript enemy = Object.FindObjectsOfType<VerityEnemyScript>().Single();
        Assert.Equal((new Vector3(30f, 0f, 0f), player, new Vector3(30f, 0f, 0f)), (player.transform.position, enemy.targetPlayer, enemy.transform.position));
        // The used scrap is expected to be gone from the scene.
        Assert.Empty(Object.FindObjectsOfType<VerityItemScript>());
    }

    [Fact]
    public void CreatureChasesItsTargetUntilItDies()
    {
        VerityEnemyScript enemy = UseScrap();
        // No player has client id 99, and the test expects the creature to keep chasing the
        // holder.
        enemy.SetTargetClientRpc(99);
        player.transform.position = new Vector3(1f, 2f, 3f);
        // The third frame runs an interval, which copies the position (1, 2, 3) into the
        // destination.
        Run(enemy, 0.3f);
        Assert.Equal(player.transform.position, enemy.agent.destination);
        player.isPlayerDead = true;
        player.transform.position = Vector3.zero;
        Run(enemy, 0.3f);
        Assert.Equal(new Vector3(1f, 2f, 3f), enemy.agent.destination);
    }

    [Fact]
    public void CreatureSoundsAfterFirstDelayThenPausesOnlyWhileSilent()
    {
        // Equal delays of 3 s make the timing fixed, and a volume of 1.5 is expected to end up as
        // 1.
        File.WriteAllText(ConfigPath, "[Audio]\nVolume = 1.5\nMinSoundDelay = 3\nMaxSoundDelay = 3\n");
        VerityEnemyScript enemy = UseScrap();
        AudioSource voice = enemy.creatureVoice;
        Assert.Equal(1f, voice.volume);
        Run(enemy, 1.4f);
        Assert.DoesNotContain("Noise", log.ToString());
        Run(enemy, 0.2f);
        Run(enemy, voice.clip.length + 2.5f);
        // Exactly one noise is expected at the creature's spot with range 25 once the clip length
        // plus 4.1 s have passed. One more second brings the second noise.
        Assert.Single(log.ToString().Split("Noise at (30, 0, 0), range 25\n").Skip(1));
        Run(enemy, 1f);
        Assert.Equal(3, log.ToString().Split("Noise at").Length);
    }

    [Fact]
    public void CreatureCannotDieAndTouchingDoesNothing()
    {
        VerityEnemyScript enemy = UseScrap();
        // The collider sits on the player's own object, so the touch comes from the target.
        enemy.OnCollideWithPlayer(player.gameObject.AddComponent<BoxCollider>());
        Assert.Equal((false, false), (enemy.enemyType.canDie, player.isPlayerDead));
    }
}
