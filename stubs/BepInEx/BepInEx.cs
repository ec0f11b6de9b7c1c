/*
 * Stand-in for the BepInEx loader's plug-in side: the plug-in attribute, BaseUnityPlugin with its
 * Logger and Config, Paths, a console log source, and a config file of [Section] / Key = Value
 * lines that writes every bound setting with its default and description.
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
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }

    public static class Paths
    {
        /// <summary>BepInEx/config under the working folder.</summary>
        public static string ConfigPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        readonly string source;
        public ManualLogSource(string sourceName) { source = sourceName; }
        public void LogInfo(object data) => Console.WriteLine("[Info   : " + source + "] " + data);
        public void LogWarning(object data) => Console.WriteLine("[Warning: " + source + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        internal abstract object Clamp(object value);
        internal abstract string Describe();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        readonly T min, max;
        /// <summary>
        /// Unlike BepInEx, whose constructor rejects a minimum above the maximum, this stub takes
        /// any pair unchecked.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) { min = minValue; max = maxValue; }
        internal override object Clamp(object value) => min.CompareTo(value) > 0 ? min : max.CompareTo(value) < 0 ? max : value;
        internal override string Describe() => "From " + ConfigFile.Write(min) + " to " + ConfigFile.Write(max);
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }
    }

    public abstract class ConfigEntryBase
    {
        internal string Section, Key;
        internal ConfigDescription Description;
        internal object Default;
        internal abstract object Boxed { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T value;
        /// <summary>Held inside the setting's acceptable values.</summary>
        public T Value
        {
            get => value;
            // Clamps but raises no change event, unlike BepInEx's ConfigEntry, which raises
            // SettingChanged when the value is set.
            set => this.value = Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
        }
        internal override object Boxed => value;
    }

    public class ConfigFile
    {
        readonly string path;
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        /// <summary>Values read from the file and not bound yet, kept so that writing loses none.</summary>
        readonly Dictionary<(string, string), string> unbound = new Dictionary<(string, string), string>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && line.Contains('='))
                {
                    int i = line.IndexOf('=');
                    unbound[(section, line.Substring(0, i).Trim())] = line.Substring(i + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            var e = new ConfigEntry<T> { Section = section, Key = key, Description = description, Default = defaultValue };
            // Binding the same section and key twice makes a second entry here, whereas BepInEx
            // returns the entry already bound.
            bool found = unbound.Remove((section, key), out var text);
            T v = defaultValue;
            if (found)
            {
                try { v = (T)Read(text, typeof(T)); }
                catch (Exception) { found = false; }
            }
            e.Value = v;
            entries.Add(e);
            // Saves only when the value was missing or unreadable; BepInEx saves after every bind
            // while SaveOnConfigSet is on, which is its default.
            if (!found) Save();
            return e;
        }

        static object Read(string text, Type type) =>
            type.IsEnum ? Enum.Parse(type, text, true)
            : type == typeof(string) ? text
            : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);

        internal static string Write(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);

        void Save()
        {
            var lines = new List<string>();
            foreach (var section in entries.Select(e => e.Section).Concat(unbound.Keys.Select(k => k.Item1)).Distinct())
            {
                lines.Add("[" + section + "]");
                lines.Add("");
                foreach (var e in entries.Where(e => e.Section == section))
                {
                    lines.Add("## " + e.Description.Description);
                    lines.Add("# Setting type: " + e.Default.GetType().Name);
                    lines.Add("# Default value: " + Write(e.Default));
                    if (e.Description.AcceptableValues != null) lines.Add("# Acceptable value range: " + e.Description.AcceptableValues.Describe());
                    lines.Add(e.Key + " = " + Write(e.Boxed));
                    lines.Add("");
                }
                foreach (var kv in unbound.Where(kv => kv.Key.Item1 == section)) { lines.Add(kv.Key.Item2 + " = " + kv.Value); lines.Add(""); }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }
    }
}
