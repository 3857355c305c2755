// Stand-in for the BepInEx mod loader: plugin attributes, paths, the loaded-plugin table and a
// config file that keeps every bound setting with its section, description and default.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace BepInEx
{
    public class BaseUnityPlugin : MonoBehaviour { }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public string DependencyGUID;
        public DependencyFlags Flags;
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { this.DependencyGUID = DependencyGUID; this.Flags = Flags; }
    }

    public class PluginInfo
    {
        public BaseUnityPlugin Instance;
    }

    public static class Paths
    {
        /// <summary>
        /// Here this is a settable field with a relative default; in BepInEx it is a read-only
        /// property that the loader sets at startup.
        /// </summary>
        public static string ConfigPath = Path.Combine("BepInEx", "config");
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        public string Section, Key, Description;
        public object DefaultValue;
        internal abstract object BoxedValue { get; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        public T Value { get; set; }
        internal override object BoxedValue => Value;
    }

    public class ConfigFile
    {
        public string ConfigFilePath { get; }
        private readonly Dictionary<(string, string), string> stored = new Dictionary<(string, string), string>();
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        /// <summary>A '\' in the path separates folders, as on the host's system.</summary>
        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = Path.GetFullPath(configPath.Replace('\\', Path.DirectorySeparatorChar));
            if (File.Exists(ConfigFilePath))
            {
                string section = "";
                foreach (var raw in File.ReadAllLines(ConfigFilePath))
                {
                    var line = raw.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                    else if (!line.StartsWith("#") && line.Contains("="))
                        stored[(section, line.Substring(0, line.IndexOf('=')).Trim())] = line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // Each call adds a new entry, even for a key already bound, whereas BepInEx returns
            // the existing entry for the same section and key.
            var entry = new ConfigEntry<T> { Section = section, Key = key, Description = description, DefaultValue = defaultValue, Value = defaultValue };
            if (stored.TryGetValue((section, key), out var text))
            {
                // Only a FormatException is ignored here, so text that overflows T throws out of
                // Bind; BepInEx logs any unreadable value and keeps the default.
                try { entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (FormatException) { }
            }
            entries.Add(entry);
            Save();
            return entry;
        }

        private static string Write(object value) =>
            value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            using (var writer = new StreamWriter(ConfigFilePath))
                foreach (var group in entries.GroupBy(e => e.Section))
                {
                    writer.WriteLine($"[{group.Key}]");
                    foreach (var e in group)
                    {
                        writer.WriteLine();
                        writer.WriteLine($"## {e.Description}");
                        writer.WriteLine($"# Default value: {Write(e.DefaultValue)}");
                        writer.WriteLine($"{e.Key} = {Write(e.BoxedValue)}");
                    }
                    writer.WriteLine();
                }
        }
    }
}
