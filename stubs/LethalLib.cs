// Stand-in for the LethalLib library's network prefabs and scrap registry.
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace LethalLib.Modules;

public static class NetworkPrefabs
{
    public static GameObject CreateNetworkPrefab(string name)
    {
        var prefab = new GameObject(name);
        prefab.AddComponent<NetworkObject>();
        return prefab;
    }
}

public static class Items
{
    // Every registration, where the game's part reads it.
    public static readonly List<(Item item, int rarity, Levels.LevelTypes levelTypes)> scrapItems = new();

    public static void RegisterScrap(Item spawnableItem, int rarity, Levels.LevelTypes levelFlags) =>
        scrapItems.Add((spawnableItem, rarity, levelFlags));
}

public static class Levels
{
    [System.Flags]
    public enum LevelTypes { All = -1 }
}
