// Stand-in for the BepInEx mod loader, which can't be had here: the plugin attribute, the base
// class with its Config and Logger, and options read from BepInEx/config/<GUID>.cfg under the
// working folder.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;

namespace BepInEx {
    /// <summary>
    /// The version argument is ignored and no Version property is kept, unlike BepInEx, whose
    /// attribute parses and exposes the version.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute {
        public string GUID { get; }
        public string Name { get; }

        public BepInPlugin(string guid, string name, string version) {
            GUID = guid;
            Name = name;
        }
    }

    public class BaseUnityPlugin : UnityEngine.MonoBehaviour {
        protected ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin() {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }
    }

    public class ManualLogSource {
        readonly string source;

        public ManualLogSource(string source) {
            this.source = source;
        }

        public void LogInfo(object data) => Console.WriteLine($"[Info: {source}] {data}");
    }
}

namespace BepInEx.Configuration {
    public class ConfigFile {
        // The values in the file by section and key, as written there.
        readonly Dictionary<(string, string), string> values = new Dictionary<(string, string), string>();

        public ConfigFile(string path) {
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string rawLine in File.ReadAllLines(path)) {
                string line = rawLine.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line[1..^1].Trim();
                else if (equals > 0 && !line.StartsWith("#")) values[(section, line[..equals].Trim())] = line[(equals + 1)..].Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>
        /// Bind never writes the file back, unlike BepInEx, which by default saves new entries with
        /// their defaults to the config file.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription) {
            T value = defaultValue;
            if (values.TryGetValue((section, key), out string text)) {
                value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
            }
            if (configDescription.AcceptableValues is AcceptableValueRange<T> range) value = range.Clamp(value);
            return new ConfigEntry<T> { Value = value };
        }
    }

    /// <summary>
    /// Setting Value here only stores it, unlike BepInEx, where the setter clamps to the acceptable
    /// values and raises SettingChanged.
    /// </summary>
    public class ConfigEntry<T> {
        public T Value { get; set; }
    }

    public class ConfigDescription {
        public AcceptableValueBase AcceptableValues { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) {
            AcceptableValues = acceptableValues;
        }
    }

    public abstract class AcceptableValueBase {
    }

    public class AcceptableValueRange<T> : AcceptableValueBase {
        readonly T minValue, maxValue;

        public AcceptableValueRange(T minValue, T maxValue) {
            this.minValue = minValue;
            this.maxValue = maxValue;
        }

        // Brings a value outside the range to its nearest bound.
        public T Clamp(T value) {
            if (Comparer<T>.Default.Compare(value, minValue) < 0) return minValue;
            return Comparer<T>.Default.Compare(value, maxValue) > 0 ? maxValue : value;
        }
    }
}
