// Stand-in for BepInEx (BepInEx, BepInEx.Configuration, BepInEx.Logging, BepInEx.Bootstrap): plug-in
// attributes, a config file written to and read from disk, and logging to standard output. Chainloader.Load
// is the stand-in's own way to load one plug-in type as BepInEx does.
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
    /// <summary>
    /// Imitates BepInEx's plug-in attributes, config and logging. A plug-in's constructor reads its
    /// attribute to name its logger and to open GUID.cfg under Paths.ConfigPath. Bind takes the
    /// saved text for its key, or the default, clamps the value and rewrites the whole file.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID)
        {
            this.DependencyGUID = DependencyGUID;
        }

        public string DependencyGUID { get; }
    }

    public static class Paths
    {
        // The folder that holds the plug-ins' config files; the host sets it.
        public static string ConfigPath { get; set; } = "";
    }

    // The plug-in's logger and its config file, named after its GUID, are made when it is created.
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), true);
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Bootstrap
{
    // Stand-in only: loads one plug-in type as BepInEx's chainloader does, on a manager object.
    public static class Chainloader
    {
        private static readonly ManualLogSource log = new ManualLogSource("BepInEx");

        public static BaseUnityPlugin Load(Type pluginType)
        {
            BepInPlugin info = pluginType.GetCustomAttribute<BepInPlugin>() ?? throw new ArgumentException($"{pluginType} has no BepInPlugin attribute.");
            log.LogInfo($"Loading [{info.Name} {info.Version}]");
            var manager = new GameObject("BepInEx_Manager");
            return (BaseUnityPlugin)typeof(GameObject).GetMethod(nameof(GameObject.AddComponent)).MakeGenericMethod(pluginType).Invoke(manager, null);
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        internal abstract object Clamp(object value);
        internal abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// There is no check here that the minimum is below the maximum; BepInEx throws
        /// ArgumentException when it is not.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        internal override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;

        internal override string ToDescriptionString() => $"# Acceptable value range: From {ConfigFile.Write(MinValue)} to {ConfigFile.Write(MaxValue)}";
    }

    public abstract class ConfigEntryBase
    {
        internal string Section;
        internal string Key;
        internal ConfigDescription Description;
        internal object Default;

        internal abstract object Boxed { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        // A value outside the acceptable range is clamped into it.
        public T Value
        {
            get => value;
            // A value set here is not saved; BepInEx writes the file on each change while
            // SaveOnConfigSet is on, which is its default.
            set => this.value = Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
        }

        internal override object Boxed => value;
    }

    // A .cfg text file of [Section] headers and "Key = Value" lines, each entry under its description,
    // default and acceptable range as comments. A saved value is kept over the default.
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<(string, string), string> saved = new Dictionary<(string, string), string>();
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        /// <summary>
        /// saveOnInit is ignored, so nothing is written until the first Bind; BepInEx saves a
        /// missing file at once when saveOnInit is true.
        /// </summary>
        public ConfigFile(string configPath, bool saveOnInit)
        {
            path = configPath;
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path).Select(line => line.Trim()) : Enumerable.Empty<string>())
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2);
                }
                else if (!line.StartsWith("#") && equals > 0)
                {
                    saved[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            // Binding the same section and key again adds a second entry and writes the key twice;
            // BepInEx returns the entry that is already bound.
            var entry = new ConfigEntry<T> { Section = section, Key = key, Description = configDescription ?? new ConfigDescription(""), Default = defaultValue };
            entry.Value = saved.TryGetValue((section, key), out string text) && TryRead(text, out T value) ? value : defaultValue;
            entries.Add(entry);
            Save();
            return entry;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            var lines = new List<string>();
            foreach (IGrouping<string, ConfigEntryBase> section in entries.GroupBy(entry => entry.Section))
            {
                lines.Add($"[{section.Key}]");
                lines.Add("");
                foreach (ConfigEntryBase entry in section)
                {
                    lines.Add($"## {entry.Description.Description}");
                    lines.Add($"# Setting type: {entry.Default.GetType().Name}");
                    lines.Add($"# Default value: {Write(entry.Default)}");
                    if (entry.Description.AcceptableValues != null)
                    {
                        lines.Add(entry.Description.AcceptableValues.ToDescriptionString());
                    }
                    lines.Add($"{entry.Key} = {Write(entry.Boxed)}");
                    lines.Add("");
                }
            }
            File.WriteAllLines(path, lines);
        }

        internal static string Write(object value) => value is bool flag ? (flag ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

        private static bool TryRead<T>(string text, out T value)
        {
            try
            {
                value = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), text, true) : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception exception) when (exception is FormatException || exception is ArgumentException || exception is OverflowException)
            {
                value = default;
                return false;
            }
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);

        private void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{sourceName,10}] {data}");
    }
}
