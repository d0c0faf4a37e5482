/*
 * Stand-in for the BepInEx plug-in host (BepInEx, BepInEx.Configuration, BepInEx.Logging), which
 * no package registry serves. A plug-in gets its Logger and a ConfigFile named after its GUID
 * under Paths.ConfigPath. The config file is really written and read back: Bind takes the value
 * on disk or the default and saves, setting Value saves, and Reload reads the file again; both
 * raise SettingChanged when a value changes. Acceptable values are only written as a comment.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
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
    public class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }

        [Flags]
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
    }

    public static class Paths
    {
        /// <summary>The host may point this elsewhere before it creates a plug-in.</summary>
        public static string ConfigPath { get; set; } = Path.Combine(Environment.CurrentDirectory, "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            // A class without BepInPlugin fails here with a NullReferenceException; BepInEx
            // refuses such a class with an InvalidOperationException naming it.
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public enum LogLevel { Error = 2, Warning = 4, Info = 16 }

    public class LogEventArgs : EventArgs
    {
        public LogEventArgs(object data, LogLevel level)
        {
            Data = data;
            Level = level;
        }

        public object Data { get; }
        public LogLevel Level { get; }
    }

    /// <summary>Writes to the console and raises LogEvent for each line.</summary>
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }
        public event EventHandler<LogEventArgs> LogEvent;

        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogError(object data) => Log(LogLevel.Error, data);

        private void Log(LogLevel level, object data)
        {
            Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
            LogEvent?.Invoke(this, new LogEventArgs(data, level));
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        private Dictionary<string, string> _onDisk = new Dictionary<string, string>();

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            Directory.CreateDirectory(Path.GetDirectoryName(configPath));
            ReadFile();
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            // An existing entry of another type does not match this test, so a second entry with
            // the same section and key is added; BepInEx casts the existing entry and throws
            // instead.
            if (_entries.FirstOrDefault(e => e.Section == section && e.Key == key) is ConfigEntry<T> existing) return existing;
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            if (_onDisk.TryGetValue(section + "\n" + key, out string text)) entry.SetSerializedValue(text);
            _entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>
        /// BepInEx also raises ConfigFile.ConfigReloaded after reading; this stub has no such
        /// event.
        /// </summary>
        public void Reload()
        {
            ReadFile();
            foreach (ConfigEntryBase entry in _entries)
                if (_onDisk.TryGetValue(entry.Section + "\n" + entry.Key, out string text))
                    entry.SetSerializedValue(text);
        }

        /// <summary>
        /// Only bound entries are written, so keys read from disk that nothing has bound are
        /// dropped from the file; BepInEx keeps them and writes them back.
        /// </summary>
        public void Save()
        {
            var sb = new StringBuilder();
            foreach (IGrouping<string, ConfigEntryBase> section in _entries.GroupBy(e => e.Section))
            {
                sb.Append('[').Append(section.Key).Append("]\n\n");
                foreach (ConfigEntryBase entry in section)
                {
                    // BepInEx also writes a header naming the plug-in and a "# Setting type:" line
                    // for each entry; this stub writes neither.
                    sb.Append("## ").Append(entry.Description.Description).Append('\n');
                    sb.Append("# Default value: ").Append(entry.DefaultText).Append('\n');
                    if (entry.Description.AcceptableValues != null)
                        sb.Append("# Acceptable values: ").Append(entry.Description.AcceptableValues).Append('\n');
                    sb.Append(entry.Key).Append(" = ").Append(entry.GetSerializedValue()).Append("\n\n");
                }
            }
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }

        private void ReadFile()
        {
            var values = new Dictionary<string, string>();
            if (File.Exists(ConfigFilePath))
            {
                string section = "";
                foreach (string raw in File.ReadAllLines(ConfigFilePath))
                {
                    string line = raw.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                    else if (!line.StartsWith("#") && line.Contains('='))
                    {
                        int eq = line.IndexOf('=');
                        values[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                    }
                }
            }
            _onDisk = values;
        }
    }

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
    }

    public class AcceptableValueList<T> : AcceptableValueBase
    {
        public AcceptableValueList(params T[] acceptableValues)
        {
            AcceptableValues = acceptableValues;
        }

        public T[] AcceptableValues { get; }

        public override string ToString() => string.Join(", ", AcceptableValues);
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, string section, string key, ConfigDescription description)
        {
            ConfigFile = configFile;
            Section = section;
            Key = key;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public ConfigDescription Description { get; }
        internal abstract string DefaultText { get; }

        internal abstract string GetSerializedValue();

        /// <summary>Takes a value read from the file; text that does not convert is ignored.</summary>
        internal abstract void SetSerializedValue(string text);

        protected static string Serialize(object value)
            => value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly T _default;
        private T _value;

        internal ConfigEntry(ConfigFile configFile, string section, string key, T defaultValue, ConfigDescription description)
            : base(configFile, section, key, description)
        {
            _default = defaultValue;
            _value = defaultValue;
        }

        public event EventHandler SettingChanged;

        public T Value
        {
            get => _value;
            set
            {
                if (!Change(value)) return;
                ConfigFile.Save();
            }
        }

        internal override string DefaultText => Serialize(_default);

        internal override string GetSerializedValue() => Serialize(_value);

        internal override void SetSerializedValue(string text)
        {
            // Text that does not convert is dropped without a word here; BepInEx logs a warning
            // naming the setting.
            try
            {
                Change((T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture));
            }
            catch (FormatException)
            {
            }
        }

        private bool Change(T value)
        {
            if (EqualityComparer<T>.Default.Equals(_value, value)) return false;
            _value = value;
            SettingChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }
    }
}
