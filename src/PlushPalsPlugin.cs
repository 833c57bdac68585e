/*
 * Loads plushpals.assets from the plugin's folder, loads one pickup clip and one drop clip shared
 * by every plush, and registers five plush scrap items. If the bundle cannot be loaded, it logs an
 * error and registers nothing. A missing model or icon skips only that plush. A sound that fails
 * to load is passed on as null. On destroy the bundle is unloaded with false, which leaves the
 * assets already loaded from it in place.
 */
using System.IO;
using BepInEx;
using UnityEngine;

namespace PlushPals
{
    [BepInPlugin("plushpals", "PlushPals", "0.1.0")]
    [BepInDependency("evaisa.lethallib", "1.2.0")]
    internal sealed class PlushPalsPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Each plush has spawn weight 20 and a scrap value range of 60 to 125, which become the
        /// item's minValue and maxValue.
        /// </summary>
        private static readonly PlushDefinition Frankie = new PlushDefinition("Frankie", "Assets/Models/Frankie.prefab", "Assets/Models/Frankie-Icon.png", 20, (60, 125));
        private static readonly PlushDefinition Redmint = new PlushDefinition("Redmint", "Assets/Models/Redmint.prefab", "Assets/Models/Redmint-Icon.png", 20, (60, 125));
        private static readonly PlushDefinition Alan = new PlushDefinition("Alan", "Assets/Models/Alan.prefab", "Assets/Models/Alan-Icon.png", 20, (60, 125));
        private static readonly PlushDefinition Radiance = new PlushDefinition("Radiance", "Assets/Models/Radiance.prefab", "Assets/Models/Radiance-Icon.png", 20, (60, 125));
        private static readonly PlushDefinition Grooto = new PlushDefinition("Grooto", "Assets/Models/Grooto.prefab", "Assets/Models/Grooto-Icon.png", 20, (60, 125));
        private AssetBundle? bundle;

        private void Awake()
        {
            var path = Path.Combine(Path.GetDirectoryName(Info.Location)!, "plushpals.assets");
            // A missing file and a failed LoadFromFile both leave the bundle null and share the
            // same error path.
            bundle = File.Exists(path) ? AssetBundle.LoadFromFile(path) : null;
            if (bundle == null)
            {
                Logger.LogError("Could not load PlushPals assets from " + path);
                return;
            }

            var sounds = (LoadSound("Assets/Audio/PlushPickup.wav"), LoadSound("Assets/Audio/PlushDrop.wav"));
            Register(Frankie, sounds);
            Register(Redmint, sounds);
            Register(Alan, sounds);
            Register(Radiance, sounds);
            Register(Grooto, sounds);
        }

        private void OnDestroy()
        {
            if (bundle != null) bundle.Unload(false);
        }

        private AudioClip? LoadSound(string path)
        {
            // The null-forgiving bundle relies on this running only after Awake has returned early
            // on a null bundle.
            var sound = bundle!.LoadAsset<AudioClip>(path);
            // LoadAudioData pulls the clip data in now, and the clip is kept only if its state
            // then reads Loaded.
            if (sound != null && sound.LoadAudioData() && sound.loadState == AudioDataLoadState.Loaded) return sound;
            Logger.LogError("Could not load plush audio from " + path);
            return null;
        }

        private void Register(PlushDefinition definition, (AudioClip? pickup, AudioClip? drop) sounds)
        {
            var model = bundle!.LoadAsset<GameObject>(definition.ModelAsset);
            var icon = bundle.LoadAsset<Sprite>(definition.IconAsset);
            // A MeshRenderer is required, inactive children included, because AttachModel builds
            // the bounds starting from the first renderer it finds.
            if (model == null || model.GetComponentInChildren<MeshRenderer>(true) == null || icon == null)
            {
                Logger.LogError($"The {definition.Name} model or icon is missing from the PlushPals asset bundle");
                return;
            }

            PlushScrap.Register(definition, model, icon, sounds);
            Logger.LogInfo("Registered " + definition.Name + " scrap");
        }
    }
}
