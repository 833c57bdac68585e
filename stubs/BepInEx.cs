// Stand-in for the BepInEx mod loader's plug-in base class, its attributes and its log.
using System;
using System.Reflection;
using UnityEngine;

namespace BepInEx;

public abstract class BaseUnityPlugin : MonoBehaviour
{
    protected BaseUnityPlugin()
    {
        Info = new PluginInfo { Location = GetType().Assembly.Location };
        Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
    }

    public PluginInfo Info { get; }
    protected ManualLogSource Logger { get; }
}

public sealed class PluginInfo
{
    public string Location { get; internal set; }
}

public sealed class BepInPlugin : Attribute
{
    public BepInPlugin(string GUID, string Name, string Version) => this.Name = Name;

    public string Name { get; }
}

public sealed class BepInDependency : Attribute
{
    public BepInDependency(string DependencyGUID, string MinimumVersion) { }
}

public sealed class ManualLogSource
{
    private readonly string sourceName;

    public ManualLogSource(string sourceName) => this.sourceName = sourceName;

    /// <summary>
    /// Writes straight to the console in this stub, while BepInEx hands each log entry to its
    /// registered listeners.
    /// </summary>
    public void LogInfo(object data) => Console.WriteLine($"[Info   :{sourceName}] {data}");
    public void LogError(object data) => Console.WriteLine($"[Error  :{sourceName}] {data}");
}
