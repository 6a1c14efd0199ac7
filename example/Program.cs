// Plays the host's part for one round; with "outside" the player stands outside the facility.
using System;
using System.Linq;
using GameNetcodeStuff;
using LethalLib.Modules;
using UnityEngine;
using VerityMod;
using Object = UnityEngine.Object;

// AddComponent runs the plugin's Awake at once, so anything it registers exists before
// Items.scrapItems[0] is read below. If that list is empty, the read throws.
new GameObject().AddComponent<Plugin>();
PlayerControllerB player = new GameObject("Player").AddComponent<PlayerControllerB>();
// Pass the argument outside to try the outdoor case. The tests expect no creature then, and the
// enemy != null check makes the loop below skip entirely.
player.isInsideFactory = !args.Contains("outside");
new GameObject().AddComponent<StartOfRound>().allPlayerScripts = new[] { player };
GameObject[] nodes = { new(), new(), new() };
nodes[1].transform.position = new Vector3(40f, 0f, 0f);
nodes[2].transform.position = new Vector3(-25f, 0f, 10f);
new GameObject().AddComponent<RoundManager>().insideAINodes = nodes;
// This second grabbable has a MapDot child, which the tests expect new scrap to copy as its radar
// icon. Without it, the icon prints as none.
new GameObject("MapDot").transform.SetParent(new GameObject().AddComponent<GrabbableObject>().transform);

var item = Object.Instantiate(Items.scrapItems[0].item.spawnPrefab).GetComponent<GrabbableObject>();
item.scrapValue = 64;
// The stub engine never calls Start, so it is called here by hand, after the value is set.
item.Start();
var scan = item.transform.Find("ScanNode").GetComponent<ScanNodeProperties>();
Console.WriteLine($"Scan: {scan.headerText}, {scan.subText}; radar icon: {item.radarIcon?.name ?? "none"}");
item.playerHeldBy = player;
item.ItemActivate(true, true);
var enemy = Object.FindObjectsOfType<VerityEnemyScript>().FirstOrDefault();
Console.WriteLine($"Player at {player.transform.position}; item gone: {!Object.FindObjectsOfType<GrabbableObject>().Contains(item)}");
Console.WriteLine(enemy == null ? "No creature" : $"Creature at {enemy.transform.position}, targets {enemy.targetPlayer.name}");

// 400 frames of 0.05 s cover 20 s. The player moves at 5 s, dies at 12.5 s and jumps to the origin
// at 13 s. The destination is printed at 10 s and 20 s.
Time.deltaTime = 0.05f;
for (int frame = 1; enemy != null && frame <= 400; frame++)
{
    Time.time = frame * 0.05f;
    // This is read before Update so that the line below prints only when a sound starts during
    // this frame.
    bool silent = !enemy.creatureVoice.isPlaying;
    enemy.Update();
    if (silent && enemy.creatureVoice.isPlaying) Console.WriteLine($"{Time.time:F2} s: {enemy.creatureVoice.clip.name}, volume {enemy.creatureVoice.volume}");
    if (frame == 100) player.transform.position = new Vector3(40f, 0f, 15f);
    if (frame == 250) player.isPlayerDead = true;
    if (frame == 260) player.transform.position = Vector3.zero;
    if (frame % 200 == 0) Console.WriteLine($"{Time.time:F2} s: creature heads for {enemy.agent.destination}");
}
