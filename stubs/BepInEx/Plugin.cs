// Stand-in for BepInEx (BaseUnityPlugin, Paths, BepInPlugin, BepInDependency): a plug-in gets its own .cfg file.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx;

public static class Paths
{
    public static string ConfigPath { get; set; } = Path.Combine(Environment.CurrentDirectory, "BepInEx", "config"); // host-facing
}

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin(string GUID, string Name, string Version) : Attribute
{
    public string GUID { get; } = GUID;
    public string Name { get; } = Name;
    public string Version { get; } = Version;
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class BepInDependency(string DependencyGUID) : Attribute
{
    public string DependencyGUID { get; } = DependencyGUID;
}

public abstract class BaseUnityPlugin : MonoBehaviour
{
    protected BaseUnityPlugin()
    {
        // Without a BepInPlugin attribute this stub names the file after the type; BepInEx throws
        // instead.
        string guid = GetType().GetCustomAttribute<BepInPlugin>()?.GUID ?? GetType().FullName;
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, guid + ".cfg"), false);
    }

    public ConfigFile Config { get; }
}
