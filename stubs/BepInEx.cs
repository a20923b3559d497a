// Stand-in for the BepInEx loader: the plug-in attribute, its base class, a log and a config file.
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
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        protected ConfigFile Config { get; }

        /// <summary>
        /// The config path here is relative to the working directory; BepInEx builds it from its
        /// own config folder.
        /// </summary>
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// This log has only LogInfo; the BepInEx ManualLogSource also has LogWarning, LogError and the
    /// other levels.
    /// </summary>
    public class ManualLogSource
    {
        private readonly string name;
        public ManualLogSource(string name) => this.name = name;
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{name}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        /// <summary>
        /// Value can be set only inside this stub; in BepInEx its setter is public.
        /// </summary>
        public T Value { get; internal set; }
    }

    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<(string, string), string> inFile = new Dictionary<(string, string), string>();
        private readonly List<(string section, string key, string description, object value)> bound = new List<(string, string, string, object)>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains('='))
                {
                    int eq = line.IndexOf('=');
                    inFile[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T> { Value = defaultValue };
            if (inFile.TryGetValue((section, key), out var text))
                entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            bound.Add((section, key, description, entry.Value));
            Save();
            return entry;
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var lines = new List<string>();
            foreach (var group in bound.GroupBy(b => b.section))
            {
                lines.Add($"[{group.Key}]");
                foreach (var b in group) lines.AddRange(new[] { "", $"## {b.description}", $"{b.key} = {b.value}", "" });
            }
            File.WriteAllLines(path, lines);
        }
    }
}
