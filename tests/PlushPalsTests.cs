/*
 * Starts the plush scrap plug-in inside the engine stubs and checks what it registers, logs, plays
 * and moves. Most tests begin with Load, which clears the captured console and the LethalLib scrap
 * list, writes the chosen bundle listing beside the test assembly, and puts the shipped listing
 * back afterwards. Hold builds a player and equips one registered plush, Frame runs a single
 * LateUpdate with a set frame time, and Lines picks matching lines out of the captured output. The
 * model test skips Load and reads the last registered item instead, because the console, the
 * static list and the bundle file are shared by every test.
 */
using System.IO;
using System.Linq;
using GameNetcodeStuff;
using LethalLib.Modules;
using UnityEngine;
using Xunit;

namespace PlushPals.Tests;

// One class, so the tests run in turn: they share the console, the registry and the bundle file.
public sealed class PlushPalsTests
{
    /// <summary>
    /// Shipped is read once, before any test rewrites the file, so Load can always put the full
    /// listing back.
    /// </summary>
    private static readonly string BundlePath = Path.Combine(System.AppContext.BaseDirectory, "plushpals.assets");
    private static readonly string Shipped = File.ReadAllText(BundlePath);
    /// <summary>
    /// xUnit builds a new instance for every test, so each one gets an empty writer, and the
    /// constructor points the console at it.
    /// </summary>
    private readonly StringWriter log = new();

    public PlushPalsTests() => System.Console.SetOut(log);

    [Fact]
    public void LoadingThePluginRegistersFivePlushes()
    {
        Load(Shipped);
        // The source name in the prefix comes from the BepInPlugin attribute through the logger
        // stub, so this also checks the plug-in's declared name.
        Assert.Equal(5, Lines("[Info   :PlushPals] Registered").Length);
        Assert.Equal(new[] { "Frankie", "Redmint", "Alan", "Radiance", "Grooto" }, Names());
        foreach (var (item, rarity, levelTypes) in Items.scrapItems)
        {
            Assert.Equal((20, Levels.LevelTypes.All, 60, 125, "PlushDrop"), (rarity, levelTypes, item.minValue, item.maxValue, item.dropSFX.name));
            var prefab = item.spawnPrefab;
            // Layer 6 is "Props" in the stub's LayerMask table.
            Assert.Equal((6, "PhysicsProp", true), (prefab.layer, prefab.tag, prefab.GetComponent<Unity.Netcode.NetworkObject>().DontDestroyWithOwner));
        }
    }

    [Fact]
    public void MissingAssetsAreLoggedAndSkipped()
    {
        // With the file deleted, LoadFromFile returns null, and the plug-in must log one error and
        // register nothing.
        Load(null);
        Assert.Single(Lines("[Error  :PlushPals] Could not load PlushPals assets"));
        Assert.Empty(Items.scrapItems);
        // Blanking these names makes LoadAsset return null for Alan's model, Grooto's icon and the
        // drop sound. The two plushes are left out, the other three still register without a drop
        // sound, and each missing asset gives one error line.
        Load(Shipped.Replace("Alan.prefab", "").Replace("Grooto-Icon.png", "").Replace("PlushDrop.wav", ""));
        Assert.Equal(new[] { "Frankie", "Redmint", "Radiance" }, Names());
        Assert.Equal(3, Lines("Error").Length);
        Assert.All(Items.scrapItems, scrap => Assert.Null(scrap.item.dropSFX));
    }

    [Fact]
    public void AModelOfTwoRenderersApartSharesOneHdrpCopyAndIsCovered()
    {
        var source = new Material(Shader.Find("Standard"));
        source.SetColor("_Color", new Color(1f, 0.5f, 0.2f, 1f));
        var model = new GameObject("Model");
        foreach (var x in new[] { 2f, 4f })
        {
            var part = new GameObject("Part").AddComponent<MeshRenderer>();
            part.sharedMaterials = new[] { source };
            part.transform.SetParent(model.transform, false);
            part.transform.localPosition = new Vector3(x, 0f, 0f);
        }

        PlushScrap.Register(new PlushDefinition("Twin", "", "", 1, (1, 2)), model, new Sprite(), (null!, null));
        var prefab = Items.scrapItems.Last().item.spawnPrefab;
        // Distinct().Single() requires both renderers to end up sharing one converted material,
        // not one copy each.
        var copy = prefab.GetComponentsInChildren<MeshRenderer>(true).Select(renderer => renderer.sharedMaterials[0]).Distinct().Single();
        Assert.Equal(("HDRP/Lit", source.GetColor("_Color")), (copy.shader.name, copy.GetColor("_BaseColor")));
        var colliders = prefab.GetComponentsInChildren<BoxCollider>(true);
        // Each part is the unit cube of the stub's Renderer.bounds, so the box runs along x from
        // 1.5 to 4.5 (centre 3, width 3), with height and depth 1.
        Assert.Equal((new Vector3(3f, 0f, 0f), new Vector3(3f, 1f, 1f)), (colliders[0].center, colliders[0].size));
        Assert.Equal((colliders[0].center, colliders[0].size), (colliders[1].transform.localPosition, colliders[1].size));

        var lit = Shader.Find("HDRP/Lit");
        // With HDRP/Lit gone, Shader.Find returns null and Apply must leave the source material in
        // place. The shader is added back before the assertion, so a failing assertion cannot
        // leave it missing for later tests.
        Shader.InBuild.Remove(lit);
        PlushMaterials.Apply(model.GetComponentsInChildren<MeshRenderer>(true));
        Shader.InBuild.Add(lit);
        Assert.Same(source, model.GetComponentInChildren<MeshRenderer>(true).sharedMaterials[0]);
    }

    [Fact]
    public void PickingUpPlaysThePickupSoundWhereTheHolderHearsIt()
    {
        Load(Shipped);
        // For the local holder the pickup sound is expected on the player's ItemAudio, and for the
        // remote one on an object named PlushPals.Redmint. The remote press must print nothing,
        // since only two lines are expected.
        Hold(0, local: true);
        Hold(1, local: false).ItemActivate(true);
        Assert.Equal(new[] { "ItemAudio plays PlushPickup at pitch 1.00", "PlushPals.Redmint plays PlushPickup at pitch 1.00" }, Lines(" plays "));
        // With PlushPickup.wav removed from the listing, equipping and pressing must print no
        // sound line at all.
        Load(Shipped.Replace("PlushPickup.wav", ""));
        Hold(0, local: true).ItemActivate(true);
        Assert.Empty(Lines(" plays "));
    }

    [Fact]
    public void OnlyTheLocalHolderSqueezesOnPressAndThePitchNeverRepeats()
    {
        Load(Shipped);
        var plush = Hold(0, local: true);
        // A release (buttonDown false) must not squeeze, which is why 100 presses must give
        // exactly 100 lines.
        plush.ItemActivate(true, buttonDown: false);
        for (var i = 0; i < 100; i++) plush.ItemActivate(true);
        // The pitch is printed with two decimals, so the last four characters read like "0.94".
        var pitches = Lines("SqueezeAudio").Select(line => line[^4..]).ToArray();
        Assert.Equal(100, pitches.Length);
        // All seven pitches, 0.06 apart from 0.82 to 1.18, must appear, and Zip pairs each pitch
        // with the next so that no two presses in a row share one.
        Assert.Equal(new[] { "0.82", "0.88", "0.94", "1.00", "1.06", "1.12", "1.18" }, pitches.Distinct().Order());
        Assert.DoesNotContain(pitches.Zip(pitches.Skip(1)), pair => pair.First == pair.Second);
    }

    [Fact]
    public void TheCarriedPlushFacesTheViewerSquashesAndRestsOnceWhenPocketed()
    {
        Load(Shipped);
        var plush = Hold(0, local: true);
        var visual = plush.gameObject.GetComponentInChildren<MeshRenderer>(true).transform;
        Frame(plush, 0.02f);
        // The hand is at (0, 1.2, 0.5), so the visual must sit 0.045 above it and 0.08 further
        // ahead, facing -z back at the player.
        Assert.Equal("(0.000, 1.245, 0.580) (0.000, 0.000, -1.000)", $"{visual.position} {visual.forward}");
        // The head now stands 2 m up and level with the hand in z, yet the facing must stay level
        // at -z.
        plush.playerHeldBy.gameplayCamera.transform.localPosition = new Vector3(0f, 2f, 0.5f);
        Frame(plush, 0.02f);
        Assert.Equal("(0.000, 0.000, -1.000)", $"{visual.forward}");
        plush.ItemActivate(true);
        // Two 0.065 s frames after a press (0.13 s in) must give the squashed scale below, and a
        // further 0.1 s must restore exactly one.
        Frame(plush, 0.065f);
        Frame(plush, 0.065f);
        Assert.Equal("(0.955, 0.970, 1.020)", $"{visual.localScale}");
        Frame(plush, 0.1f);
        Assert.Equal(Vector3.one, visual.localScale);
        // Once pocketed, one frame must reset the visual to the local origin facing +z. After that
        // it is left alone, so a position set by hand survives the next frame.
        plush.isPocketed = true;
        Frame(plush, 0.02f);
        Assert.Equal("(0.000, 0.000, 0.000) (0.000, 0.000, 1.000)", $"{visual.localPosition} {visual.forward}");
        visual.localPosition = Vector3.one;
        Frame(plush, 0.02f);
        Assert.Equal(Vector3.one, visual.localPosition);
    }

    [Fact]
    public void DroppingMidFallLetsTheDropSoundPlayOnLanding()
    {
        Load(Shipped);
        var plush = Hold(0, local: true);
        (plush.hasHitGround, plush.fallTime) = (true, 0.5f);
        plush.DiscardItem();
        Assert.False(plush.hasHitGround);
        (plush.hasHitGround, plush.fallTime) = (true, 1f);
        plush.DiscardItem();
        Assert.True(plush.hasHitGround);
    }

    [Fact]
    public void QuittingUnloadsTheBundle()
    {
        var loader = Load(Shipped);
        var loaded = AssetBundle.GetAllLoadedAssetBundles().Count();
        // Destroy runs OnDestroy on the loader's components, which must unload exactly the one
        // bundle the plug-in loaded.
        Object.Destroy(loader);
        Assert.Equal(loaded - 1, AssetBundle.GetAllLoadedAssetBundles().Count());
    }

    // Starts the plug-in as the loader does, with the given bundle beside it, or none.
    private GameObject Load(string? bundle)
    {
        log.GetStringBuilder().Clear();
        Items.scrapItems.Clear();
        if (bundle == null) File.Delete(BundlePath);
        else File.WriteAllText(BundlePath, bundle);
        try
        {
            // The stub's AddComponent runs Awake at once, so the plug-in has finished loading when
            // this returns.
            return new GameObject("BepInEx").AddComponent<PlushPalsPlugin>().gameObject;
        }
        finally
        {
            // Runs even if Awake throws, so later tests always find the shipped listing.
            File.WriteAllText(BundlePath, Shipped);
        }
    }

    // A player at the origin facing +z, head 1.6 m up, holds the plush in a hand 1.2 m up and 0.5 m ahead.
    private static PlushProp Hold(int index, bool local)
    {
        // The registered prefab itself is equipped, not an instance of it.
        var plush = Items.scrapItems[index].item.spawnPrefab.GetComponent<PlushProp>();
        var player = new GameObject("Player").AddComponent<PlayerControllerB>();
        // One flag sets ownership of both player and plush, so a local holder also owns the item.
        player.IsOwner = plush.IsOwner = local;
        player.itemAudio = new GameObject("ItemAudio").AddComponent<AudioSource>();
        player.gameplayCamera = new GameObject("Head").AddComponent<Camera>();
        player.gameplayCamera.transform.localPosition = new Vector3(0f, 1.6f, 0f);
        plush.parentObject = new GameObject("Hand").transform;
        plush.parentObject.localPosition = new Vector3(0f, 1.2f, 0.5f);
        (plush.isHeld, plush.playerHeldBy) = (true, player);
        plush.EquipItem();
        return plush;
    }

    private static void Frame(PlushProp plush, float seconds)
    {
        // LateUpdate is sent only to the components on the plush's own object, not to its
        // children.
        Time.deltaTime = seconds;
        plush.gameObject.SendMessage("LateUpdate");
    }

    private static string[] Names() => Items.scrapItems.Select(scrap => scrap.item.itemName).ToArray();

    /// <summary>
    /// TrimEnd strips the carriage return that Console.WriteLine leaves before the newline where
    /// the line ending is "\r\n".
    /// </summary>
    private string[] Lines(string part) => log.ToString().Split('\n').Where(line => line.Contains(part)).Select(line => line.TrimEnd()).ToArray();
}
