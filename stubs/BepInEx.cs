/*
 * Stand-in for the BepInEx mod loader, which is not served anywhere: the plug-in attribute, the
 * base class that gives a plug-in its log source and settings file, the log source, which writes
 * to standard output, and the settings file under BepInEx/config in the working folder.
 */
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
    public sealed class BepInPlugin : Attribute
    {
        public readonly string GUID, Name;

        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
        }
    }

    /// <summary>
    /// Gives the plug-in a log source named with its name and the settings file
    /// BepInEx/config/(its guid).cfg, both from its BepInPlugin attribute.
    /// </summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected readonly ManualLogSource Logger;
        protected readonly ConfigFile Config;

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
    /// Writes each entry as one line to standard output, with its level and the source's name.
    /// </summary>
    public sealed class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogInfo(object data) => Console.WriteLine("[Info: " + sourceName + "] " + data);
        public void LogWarning(object data) => Console.WriteLine("[Warning: " + sourceName + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    /// <summary>
    /// A settings file of [section] headers and key = value lines. Each Bind takes its value from
    /// the file where the file has it, then writes the file with every setting bound so far.
    /// </summary>
    public sealed class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> read = new Dictionary<string, string>();
        private readonly List<(string section, string text)> bound = new List<(string, string)>();

        public ConfigFile(string path)
        {
            this.path = path;

            if (!File.Exists(path))
                return;

            var section = "";

            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                var equals = line.IndexOf('=');

                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2);
                else if (equals > 0 && !line.StartsWith("#"))
                    read[section + "." + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>
            {
                Value = read.TryGetValue(section + "." + key, out var text)
                    ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                    : defaultValue
            };

            bound.Add((section, "## " + description + "\n" + key + " = " + Convert.ToString(entry.Value, CultureInfo.InvariantCulture) + "\n"));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, string.Join("\n", bound.GroupBy(b => b.section)
                .Select(g => "[" + g.Key + "]\n" + string.Concat(g.Select(b => b.text)))));

            return entry;
        }
    }
}
