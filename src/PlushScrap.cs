/*
 * Builds one plush as a networked scrap item at runtime and registers it with LethalLib on all
 * level types. Register creates the Item asset and a network prefab, then attaches the model. The
 * model's combined renderer bounds size both a box collider and a scan node. It adds a spatial
 * audio source plus a child source holding the pickup clip. PlushProp and PlushCarryPose are then
 * linked to each other.
 */
using LethalLib.Modules;
using UnityEngine;

namespace PlushPals;

internal readonly struct PlushDefinition
{
    internal string Name { get; }
    internal string ModelAsset { get; }
    internal string IconAsset { get; }
    internal int SpawnWeight { get; }
    /// <summary>
    /// Value holds the Min and Max scrap value that CreateItem copies into the item.
    /// </summary>
    internal (int Min, int Max) Value { get; }

    internal PlushDefinition(string name, string modelAsset, string iconAsset, int spawnWeight, (int, int) value)
    {
        Name = name;
        ModelAsset = modelAsset;
        IconAsset = iconAsset;
        SpawnWeight = spawnWeight;
        Value = value;
    }
}

internal static class PlushScrap
{
    internal static void Register(PlushDefinition definition, GameObject model, Sprite icon, (AudioClip? pickup, AudioClip? drop) sounds)
    {
        var item = CreateItem(definition, icon, sounds.drop);
        // The prefab takes the item's name, "PlushPals." plus the plush name, so each plush gets
        // its own prefab name.
        var prefab = NetworkPrefabs.CreateNetworkPrefab(item.name);
        prefab.layer = LayerMask.NameToLayer("Props");
        prefab.tag = "PhysicsProp";
        // DontDestroyWithOwner keeps a spawned plush when the client that owns it disconnects.
        prefab.GetComponent<Unity.Netcode.NetworkObject>().DontDestroyWithOwner = true;
        item.spawnPrefab = prefab;

        var (visual, bounds) = AttachModel(prefab.transform, model);
        var collider = prefab.AddComponent<BoxCollider>();
        collider.center = bounds.center;
        collider.size = bounds.size;

        var audio = prefab.AddComponent<AudioSource>();
        audio.playOnAwake = false;
        audio.spatialBlend = 1f;
        // The child source keeps the default spatial blend, unlike the 3D source above. PlushProp
        // uses its clip for squeezes and as the equip sound.
        var squeezeSound = new GameObject("SqueezeAudio");
        squeezeSound.transform.SetParent(prefab.transform, false);
        var localAudio = squeezeSound.AddComponent<AudioSource>();
        localAudio.playOnAwake = false;
        localAudio.clip = sounds.pickup;

        var plush = prefab.AddComponent<PlushProp>();
        plush.grabbable = true;
        plush.grabbableToEnemies = true;
        plush.isInFactory = true;
        plush.itemProperties = item;
        var pose = prefab.AddComponent<PlushCarryPose>();
        // This must follow AttachModel, because Initialize records the model's current localScale
        // as the rest scale.
        pose.Initialize(plush, visual);
        plush.Initialize(pose, audio, localAudio);
        AttachScanNode(prefab.transform, bounds, definition.Name);
        Items.RegisterScrap(item, definition.SpawnWeight, Levels.LevelTypes.All);
    }

    private static Item CreateItem(PlushDefinition definition, Sprite icon, AudioClip? drop)
    {
        var item = ScriptableObject.CreateInstance<Item>();
        item.name = "PlushPals." + definition.Name;
        item.itemName = definition.Name;
        item.itemIcon = icon;
        item.dropSFX = drop;
        item.isScrap = true;
        item.requiresBattery = false;
        item.automaticallySetUsingPower = false;
        item.syncUseFunction = false;
        (item.minValue, item.maxValue) = definition.Value;
        item.weight = 1f;
        item.canBeGrabbedBeforeGameStart = true;
        item.itemSpawnsOnGround = true;
        item.restingRotation = Vector3.zero;
        // An empty spawnPositionTypes list is set rather than leaving the field unset.
        item.spawnPositionTypes = new System.Collections.Generic.List<ItemGroup>();
        return item;
    }

    private static (Transform visual, Bounds bounds) AttachModel(Transform parent, GameObject model)
    {
        var instance = Object.Instantiate(model, parent, false);
        var renderers = instance.GetComponentsInChildren<MeshRenderer>(true);
        PlushMaterials.Apply(renderers);
        // renderers[0] needs at least one MeshRenderer, which the plugin checks before calling
        // Register. Every renderer is then folded into one box.
        var bounds = renderers[0].bounds;
        foreach (var renderer in renderers) bounds.Encapsulate(renderer.bounds);
        // Only the centre is moved into the parent's local space. The size keeps the world-space
        // extent.
        bounds.center = parent.InverseTransformPoint(bounds.center);
        return (instance.transform, bounds);
    }

    private static void AttachScanNode(Transform parent, Bounds bounds, string name)
    {
        // The scan node gets a box matching the model bounds, centred on the model, on the
        // ScanNode layer.
        var node = new GameObject("ScanNode") { layer = LayerMask.NameToLayer("ScanNode") };
        node.transform.SetParent(parent, false);
        node.transform.localPosition = bounds.center;
        var scanCollider = node.AddComponent<BoxCollider>();
        scanCollider.size = bounds.size;
        var properties = node.AddComponent<ScanNodeProperties>();
        properties.headerText = name;
        properties.subText = "Value: ";
        properties.nodeType = 2;
        properties.creatureScanID = -1;
        // The scan node shows from 1 to 13 units away and only with line of sight.
        properties.minRange = 1;
        properties.maxRange = 13;
        properties.requiresLineOfSight = true;
    }
}
