// The host's part: the mod loader starts the plug-in, then the game lets players grab, squeeze, carry and drop two plushes.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using BepInEx;
using GameNetcodeStuff;
using LethalLib.Modules;
using UnityEngine;

var plugins = args.Length > 0 ? args[0] : AppContext.BaseDirectory;
var loader = new GameObject("BepInEx");
// A context of its own, so the DLL comes from the plugins folder.
var assembly = new AssemblyLoadContext("plugins").LoadFromAssemblyPath(Path.GetFullPath(Path.Combine(plugins, "PlushPals.dll")));
foreach (var type in assembly.GetTypes().Where(type => type.IsSubclassOf(typeof(BaseUnityPlugin)) && type.IsDefined(typeof(BepInPlugin))))
    loader.AddComponent(type);
if (Items.scrapItems.Count == 0)
{
    Console.WriteLine("No scrap was registered.");
    return;
}

foreach (var (item, rarity, _) in Items.scrapItems)
    Console.WriteLine($"{item.itemName}: weight {rarity}, value {item.minValue} to {item.maxValue}, collider {item.spawnPrefab.GetComponent<BoxCollider>().size}");
var plush = Grab(0, local: true);
Frames(1, "held");
for (var squeeze = 0; squeeze < 3; squeeze++)
{
    plush.ItemActivate(true, true);
    Frames(3, "squeezed 60 ms ago");
}
plush.playerHeldBy.gameplayCamera.transform.localPosition = new Vector3(1f, 1.6f, 0f);
Frames(1, "head moved right");
plush.isPocketed = true;
Frames(1, "pocketed");
(plush.isHeld, plush.isPocketed, plush.hasHitGround, plush.fallTime) = (false, false, true, 0.5f);
plush.DiscardItem();
Console.WriteLine($"Dropped while falling, hasHitGround: {plush.hasHitGround}");
plush = Grab(1, local: false);
plush.ItemActivate(true, true);
Frames(3, "squeezed by its holder, who is not the local player");

Console.WriteLine("Bundles: " + string.Join(", ", AssetBundle.GetAllLoadedAssetBundles().Select(bundle => bundle.name)));
UnityEngine.Object.Destroy(loader);
Console.WriteLine("Bundles after quitting: " + AssetBundle.GetAllLoadedAssetBundles().Count());

// A player at the origin facing +z, head 1.6 m up, grabs the plush into a hand 1.2 m up and 0.5 m ahead.
GrabbableObject Grab(int index, bool local)
{
    var grabbed = Items.scrapItems[index].item.spawnPrefab.GetComponent<GrabbableObject>();
    Console.WriteLine($"{(local ? "The local" : "Another")} player grabs {grabbed.itemProperties.itemName}:");
    var player = new GameObject("Player").AddComponent<PlayerControllerB>();
    player.IsOwner = grabbed.IsOwner = local;
    player.itemAudio = new GameObject("PlayerItemAudio").AddComponent<AudioSource>();
    player.gameplayCamera = new GameObject("Head").AddComponent<Camera>();
    player.gameplayCamera.transform.localPosition = new Vector3(0f, 1.6f, 0f);
    grabbed.parentObject = new GameObject("Hand").transform;
    grabbed.parentObject.localPosition = new Vector3(0f, 1.2f, 0.5f);
    (grabbed.isHeld, grabbed.playerHeldBy) = (true, player);
    grabbed.EquipItem();
    return grabbed;
}

// Runs frames of 20 ms as the engine does.
void Frames(int count, string state)
{
    Time.deltaTime = 0.02f;
    for (var frame = 0; frame < count; frame++) plush.gameObject.SendMessage("LateUpdate");
    var visual = plush.gameObject.GetComponentInChildren<MeshRenderer>(true).transform;
    Console.WriteLine($"  {state}: at {visual.position}, facing {visual.forward}, scale {visual.localScale}");
}
