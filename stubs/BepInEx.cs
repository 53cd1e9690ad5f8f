// Stand-in for BepInEx, the plugin loader, which no registry serves: the plugin base class with its
// log and config file, the two plugin attributes, and the chainloader's list of loaded plugins.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency(string DependencyGUID) : Attribute;

    public sealed class PluginInfo;

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>The loaded plugins by GUID. Other installed plugins are added here by GUID alone.</summary>
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = [];

        /// <summary>Starts each plugin of the assembly, as the loader does for each one in BepInEx/plugins.</summary>
        public static void Load(Assembly assembly)
        {
            GameObject manager = new("BepInEx_Manager");
            foreach (Type type in assembly.GetTypes().Where(type => type.IsSubclassOf(typeof(BaseUnityPlugin))))
            {
                PluginInfos[type.GetCustomAttribute<BepInPlugin>().GUID] = new PluginInfo();
                manager.AddComponent(type);
            }
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>Writes BepInEx-style lines to the console.</summary>
    public class ManualLogSource(string sourceName)
    {
        public void LogInfo(object data) => Log("Info", data);

        public void LogWarning(object data) => Log("Warning", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{sourceName,10}] {data}");
    }
}

namespace BepInEx.Configuration
{
    /// <summary>A config file in BepInEx's format: "[Section]" lines, then "Key = value" lines.</summary>
    public class ConfigFile
    {
        private readonly Dictionary<string, string> _values = [];

        public ConfigFile(string path)
        {
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path).Select(line => line.Trim()) : Enumerable.Empty<string>())
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (!line.StartsWith("#") && equals > 0)
                {
                    _values[section + "\n" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
        }

        /// <summary>The file's value of the key, or the default when the file lacks it.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => new(_values.TryGetValue(section + "\n" + key, out string text)
                ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue);
    }

    public sealed class ConfigEntry<T>(T value)
    {
        public T Value { get; } = value;
    }
}
