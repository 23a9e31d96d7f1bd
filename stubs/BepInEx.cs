// Stand-in for the mod loader (BepInEx): the plug-in attribute, the plug-in base class with its log, which
// prints each line with its level and source, and its config, kept in BepInEx/config/<guid>.cfg of the
// working folder: values in the file are read at start, and the file is written when an entry is bound or set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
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
        /// <summary>
        /// The version argument is ignored here; BepInEx parses it into the plug-in's Version.
        /// </summary>
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string source;
        public ManualLogSource(string source) { this.source = source; }
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogDebug(object data) => Log("Debug", data);
        /// <summary>
        /// Prints straight to the console; BepInEx passes each line to its log listeners.
        /// </summary>
        private void Log(string level, object data) => Console.WriteLine("[" + level + ":" + source + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> inFile = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                int eq = line.IndexOf('=');
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (!line.StartsWith("#") && eq > 0) inFile[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        /// <summary>
        /// Binding the same section and key twice adds a second entry in this stub, where BepInEx
        /// returns the entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            entries.Add(entry);
            if (inFile.TryGetValue(section + "." + key, out string text)) entry.SetSerializedValue(text);
            else Save();
            return entry;
        }

        // The stand-in's own call: sets a value while the game runs, as a configuration manager does.
        public void Set(string key, string value) => entries.First(e => e.Key == key).SetSerializedValue(value);

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, entries.GroupBy(e => e.Section).SelectMany(s => new[] { "[" + s.Key + "]" }
                .Concat(s.SelectMany(e => new[] { "", "## " + e.Description, e.Key + " = " + e.GetSerializedValue() })).Append("")));
        }
    }

    public abstract class ConfigEntryBase
    {
        internal readonly ConfigFile file;
        internal readonly string Section, Key, Description;

        protected ConfigEntryBase(ConfigFile file, string section, string key, string description)
        {
            this.file = file; Section = section; Key = key; Description = description;
        }

        public abstract string GetSerializedValue();
        public abstract void SetSerializedValue(string value);
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, string description)
            : base(file, section, key, description) { value = defaultValue; }

        public T Value
        {
            get => value;
            set { this.value = value; file.Save(); }
        }

        public override string GetSerializedValue() =>
            value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

        /// <summary>
        /// Text that does not convert throws here; BepInEx logs a warning and keeps the old value.
        /// </summary>
        public override void SetSerializedValue(string text) => Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
    }
}
