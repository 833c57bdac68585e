// Stand-in for the Unity engine: its maths (+z forward, +y up), GameObject with its components and
// children, the transform hierarchy, and the assets src/ uses. The console stands in for the sound
// device, and a bundle file is a placeholder: a plain list of the asset paths it holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine;

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
    internal Vector3(N.Vector3 v) : this(v.X, v.Y, v.Z) { }

    public static Vector3 zero => default;
    public static Vector3 one => new Vector3(1f, 1f, 1f);
    public static Vector3 up => new Vector3(0f, 1f, 0f);
    public static Vector3 forward => new Vector3(0f, 0f, 1f);
    public float sqrMagnitude => N.Vector3.Dot(this, this);

    public static implicit operator N.Vector3(Vector3 v) => new N.Vector3(v.x, v.y, v.z);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3((N.Vector3)a + b);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3((N.Vector3)a - b);
    public static Vector3 operator -(Vector3 a) => new Vector3(-(N.Vector3)a);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3((N.Vector3)a * d);
    public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3((N.Vector3)a * b);
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => new Vector3(N.Vector3.Lerp(a, b, Math.Clamp(t, 0f, 1f)));

    /// <summary>
    /// A zero plane normal gives NaN components here, whereas Unity returns the vector unchanged.
    /// </summary>
    public static Vector3 ProjectOnPlane(Vector3 vector, Vector3 planeNormal) =>
        vector - planeNormal * (N.Vector3.Dot(vector, planeNormal) / planeNormal.sqrMagnitude);

    public override string ToString() => $"({x:F3}, {y:F3}, {z:F3})";
}

public struct Quaternion
{
    private N.Quaternion value;

    private Quaternion(N.Quaternion value) => this.value = value;

    public static Quaternion identity => new Quaternion(N.Quaternion.Identity);

    // Numerics' world matrix looks down -z, hence the negated forward.
    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards) =>
        new Quaternion(N.Quaternion.CreateFromRotationMatrix(N.Matrix4x4.CreateWorld(default, -(N.Vector3)forward, upwards)));

    public static Quaternion Inverse(Quaternion rotation) => new Quaternion(N.Quaternion.Inverse(rotation.value));
    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.value * b.value);
    public static Vector3 operator *(Quaternion rotation, Vector3 point) => new Vector3(N.Vector3.Transform(point, rotation.value));
}

public struct Bounds
{
    public Bounds(Vector3 center, Vector3 size) => (this.center, this.size) = (center, size);

    public Vector3 center { get; set; }
    public Vector3 size { get; set; }
    private N.Vector3 Min => center - size * 0.5f;
    private N.Vector3 Max => center + size * 0.5f;

    public void Encapsulate(Bounds bounds)
    {
        var (min, max) = (N.Vector3.Min(Min, bounds.Min), N.Vector3.Max(Max, bounds.Max));
        (center, size) = (new Vector3((min + max) * 0.5f), new Vector3(max - min));
    }
}

public static class Mathf
{
    public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);

    public static float SmoothStep(float from, float to, float t)
    {
        t = Math.Clamp(t, 0f, 1f);
        return Lerp(from, to, t * t * (3f - 2f * t));
    }
}

public static class Random
{
    private static readonly System.Random Source = new();

    public static int Range(int minInclusive, int maxExclusive) => Source.Next(minInclusive, maxExclusive);
}

public static class Time
{
    /// <summary>
    /// Settable so a caller can step frames by hand; Unity's Time.deltaTime is read-only and set by
    /// the engine every frame.
    /// </summary>
    public static float deltaTime { get; set; }
}

public class Object
{
    public string name { get; set; }

    /// <summary>
    /// Unlike Unity, the copy keeps the original's name with no "(Clone)" suffix, and no Awake runs
    /// on it.
    /// </summary>
    public static GameObject Instantiate(GameObject original, Transform parent, bool instantiateInWorldSpace)
    {
        var copy = original.Copy();
        copy.transform.SetParent(parent, instantiateInWorldSpace);
        return copy;
    }

    /// <summary>
    /// Only runs OnDestroy at once on the object's components and its children's, and the object
    /// stays usable; Unity also removes the object, after the current frame's updates.
    /// </summary>
    public static void Destroy(GameObject obj)
    {
        foreach (var component in obj.GetComponentsInChildren<Component>(true)) Call(component, "OnDestroy");
    }

    // The engine calls message methods such as Awake by name, whatever their access.
    internal static void Call(object target, string method) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(target, null);
}

public sealed class GameObject : Object
{
    private readonly List<Component> components = new();

    public GameObject(string name)
    {
        this.name = name;
        transform = new Transform { gameObject = this };
        components.Add(transform);
    }

    public Transform transform { get; }
    public int layer { get; set; }
    public string tag { get; set; }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    /// <summary>
    /// Calls Awake but not OnEnable, which Unity also runs when it adds a component to an active
    /// object.
    /// </summary>
    public Component AddComponent(Type componentType)
    {
        var component = (Component)Activator.CreateInstance(componentType);
        component.gameObject = this;
        components.Add(component);
        Call(component, "Awake");
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

    public T[] GetComponentsInChildren<T>(bool includeInactive) => components.OfType<T>()
        .Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();

    /// <summary>
    /// A name that no component defines does nothing here, where Unity logs an error by default.
    /// </summary>
    public void SendMessage(string methodName)
    {
        foreach (var component in components.ToArray()) Call(component, methodName);
    }

    internal GameObject Copy()
    {
        var copy = new GameObject(name) { layer = layer, tag = tag };
        copy.transform.SetLocalPositionAndRotation(transform.localPosition, transform.localRotation);
        copy.transform.localScale = transform.localScale;
        // Components are shallow clones, so a field that points into the original hierarchy still
        // points there; Unity's Instantiate remaps such references to the copies.
        foreach (var component in components.Where(component => !(component is Transform))) copy.components.Add(component.CopyTo(copy));
        foreach (var child in transform.children) child.gameObject.Copy().transform.SetParent(copy.transform, false);
        return copy;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    internal Component CopyTo(GameObject owner)
    {
        var copy = (Component)MemberwiseClone();
        copy.gameObject = owner;
        return copy;
    }
}

public class MonoBehaviour : Component { }

public sealed class Transform : Component
{
    internal readonly List<Transform> children = new();

    public Transform parent { get; private set; }
    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;
    public Vector3 position => parent == null ? localPosition : parent.TransformPoint(localPosition);
    public Quaternion rotation => parent == null ? localRotation : parent.rotation * localRotation;
    public Vector3 forward => rotation * Vector3.forward;

    public void SetParent(Transform newParent, bool worldPositionStays)
    {
        var (worldPosition, worldRotation) = (position, rotation);
        parent?.children.Remove(this);
        parent = newParent;
        parent?.children.Add(this);
        // World scale is not kept here; Unity also adjusts localScale when worldPositionStays is
        // true.
        if (worldPositionStays) SetPositionAndRotation(worldPosition, worldRotation);
    }

    public void SetPositionAndRotation(Vector3 worldPosition, Quaternion worldRotation)
    {
        localPosition = parent == null ? worldPosition : parent.InverseTransformPoint(worldPosition);
        localRotation = parent == null ? worldRotation : Quaternion.Inverse(parent.rotation) * worldRotation;
    }

    public void SetLocalPositionAndRotation(Vector3 newPosition, Quaternion newRotation) =>
        (localPosition, localRotation) = (newPosition, newRotation);

    public Vector3 TransformPoint(Vector3 point)
    {
        var inParent = localPosition + localRotation * Vector3.Scale(localScale, point);
        return parent == null ? inParent : parent.TransformPoint(inParent);
    }

    public Vector3 InverseTransformPoint(Vector3 point)
    {
        var inParent = parent == null ? point : parent.InverseTransformPoint(point);
        return new Vector3((N.Vector3)(Quaternion.Inverse(localRotation) * (inParent - localPosition)) / localScale);
    }
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
}

public static class LayerMask
{
    // The engine's built-in layers, then the ones the code names.
    private static readonly string[] Layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "Props", "ScanNode" };

    public static int NameToLayer(string layerName) => Array.IndexOf(Layers, layerName);
}

public sealed class SerializeField : Attribute { }

public sealed class DefaultExecutionOrder : Attribute
{
    public DefaultExecutionOrder(int order) { }
}

public struct Color
{
    public float r, g, b, a;

    public Color(float r, float g, float b, float a) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
}

public class Texture : Object { }

public sealed class Sprite : Object { }

public sealed class Shader : Object
{
    // The shaders the game's build holds. A test may change it.
    public static readonly List<Shader> InBuild = new() { new Shader { name = "HDRP/Lit" }, new Shader { name = "Standard" } };

    /// <summary>
    /// Always true in this stub; Unity reports false for a shader the graphics device cannot run.
    /// </summary>
    public bool isSupported => true;

    public static Shader Find(string name) => InBuild.FirstOrDefault(shader => shader.name == name);
}

public class Material : Object
{
    private readonly Dictionary<string, object> properties = new();

    public Material(Shader shader) => this.shader = shader;

    public Shader shader { get; }

    public void SetTexture(string name, Texture value) => properties[name] = value;
    public void SetColor(string name, Color value) => properties[name] = value;
    public void SetFloat(string name, float value) => properties[name] = value;
    public Texture GetTexture(string name) => Get<Texture>(name);
    public Color GetColor(string name) => Get<Color>(name);

    private T Get<T>(string name) => properties.TryGetValue(name, out var value) ? (T)value : default;
}

public class Renderer : Component
{
    private Material[] materials = { };

    // The getter returns a copy, as the engine's does.
    public Material[] sharedMaterials { get => (Material[])materials.Clone(); set => materials = value; }

    // The world-space box around the placeholder mesh, a unit cube at the renderer's origin.
    public Bounds bounds
    {
        get
        {
            var box = new Bounds(transform.position, Vector3.zero);
            for (var i = 0; i < 8; i++)
                box.Encapsulate(new Bounds(transform.TransformPoint(new Vector3((i & 1) - 0.5f, (i >> 1 & 1) - 0.5f, (i >> 2 & 1) - 0.5f)), default));
            return box;
        }
    }
}

public sealed class MeshRenderer : Renderer { }

public sealed class BoxCollider : Component
{
    public Vector3 center { get; set; }
    public Vector3 size { get; set; }
}

public sealed class Camera : Component { }

public enum AudioDataLoadState { Unloaded, Loaded }

public sealed class AudioClip : Object
{
    public AudioDataLoadState loadState { get; private set; }

    public bool LoadAudioData()
    {
        loadState = AudioDataLoadState.Loaded;
        return true;
    }
}

public sealed class AudioSource : Component
{
    /// <summary>
    /// Starts false here, while Unity gives a newly added AudioSource playOnAwake set to true.
    /// </summary>
    public bool playOnAwake { get; set; }
    public float spatialBlend { get; set; }
    public AudioClip clip { get; set; }
    public float pitch { get; set; } = 1f;

    public void Play() => PlayOneShot(clip);

    public void PlayOneShot(AudioClip sound)
    {
        if (sound != null) Console.WriteLine($"{gameObject.name} plays {sound.name} at pitch {pitch:F2}");
    }
}

public sealed class AssetBundle : Object
{
    private static readonly List<AssetBundle> Loaded = new();
    private HashSet<string> assetPaths;

    public static AssetBundle LoadFromFile(string path)
    {
        if (!File.Exists(path)) return null;
        var bundle = new AssetBundle { name = Path.GetFileName(path), assetPaths = new HashSet<string>(File.ReadAllLines(path)) };
        // Loading the same file twice adds a second bundle here; Unity refuses it with an error
        // and returns null.
        Loaded.Add(bundle);
        return bundle;
    }

    public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => Loaded.ToArray();

    /// <summary>
    /// The argument is ignored: Unity, given true, also destroys the assets loaded from the bundle.
    /// </summary>
    public void Unload(bool unloadAllLoadedObjects) => Loaded.Remove(this);

    // A blank placeholder named after the file, or null for a missing path or a type of another kind.
    public T LoadAsset<T>(string name) where T : Object
    {
        // Each call builds a new object, whereas Unity hands back the asset it has already loaded.
        if (!assetPaths.Contains(name)) return null;
        var file = Path.GetFileNameWithoutExtension(name);
        Object asset = Path.GetExtension(name) switch
        {
            ".prefab" => Model(file),
            ".png" => new Sprite { name = file },
            ".wav" => new AudioClip { name = file },
            _ => null,
        };
        return asset as T;
    }

    private static GameObject Model(string name)
    {
        var model = new GameObject(name);
        var material = new Material(Shader.Find("Standard")) { name = name };
        material.SetTexture("_MainTex", new Texture { name = name });
        material.SetColor("_Color", new Color(1f, 1f, 1f, 1f));
        model.AddComponent<MeshRenderer>().sharedMaterials = new[] { material };
        return model;
    }
}
