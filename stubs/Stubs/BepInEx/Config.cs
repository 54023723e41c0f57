// Stand-in for BepInEx 5's configuration (the mod loader can't be had here): a config file read at
// start and written back with every bound entry under its section, with ranges that clamp.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        readonly string path;
        readonly Dictionary<(string, string), string> found = new();
        readonly List<ConfigEntryBase> entries = new();

        /// <summary>Reads "Key = Value" lines under "[Section]" headers; comments start with #.</summary>
        public ConfigFile(string configPath, bool saveOnInit)
        {
            path = configPath;
            var section = "";
            if (File.Exists(path))
            {
                foreach (var raw in File.ReadAllLines(path))
                {
                    var line = raw.Trim();
                    var eq = line.IndexOf('=');
                    if (line.StartsWith('[') && line.EndsWith(']'))
                        section = line[1..^1].Trim();
                    else if (!line.StartsWith('#') && eq > 0)
                        found[(section, line[..eq].Trim())] = line[(eq + 1)..].Trim();
                }
            }
            if (saveOnInit)
                Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            // Each call makes a new entry, so binding one section and key twice gives two entries
            // and both are saved; BepInEx returns the entry already bound for that key.
            var entry = new ConfigEntry<T>(section, key, defaultValue, configDescription ?? new ConfigDescription(""));
            if (found.TryGetValue((section, key), out var text))
            {
                try
                {
                    entry.Value = (T)Parse(text, typeof(T));
                }
                catch (Exception)
                {
                    // An unreadable value keeps the default.
                }
            }
            entries.Add(entry);
            Save();
            return entry;
        }

        static object Parse(string text, Type type) =>
            type.IsEnum ? Enum.Parse(type, text, true) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);

        internal static string Write(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);

        /// <summary>
        /// Only bound entries are written, so values in the file that no Bind has claimed are lost
        /// on save; BepInEx keeps such orphaned values and writes them back.
        /// </summary>
        void Save()
        {
            var text = new StringBuilder();
            foreach (var group in entries.GroupBy(e => e.Section))
            {
                text.AppendLine($"[{group.Key}]").AppendLine();
                foreach (var e in group)
                {
                    text.AppendLine("## " + e.Description.Description);
                    text.AppendLine("# Setting type: " + e.SettingType.Name);
                    text.AppendLine("# Default value: " + Write(e.DefaultValue));
                    if (e.Description.AcceptableValues != null)
                        text.AppendLine("# " + e.Description.AcceptableValues.ToDescriptionString());
                    else if (e.SettingType.IsEnum)
                        text.AppendLine("# Acceptable values: " + string.Join(", ", Enum.GetNames(e.SettingType)));
                    text.AppendLine($"{e.Key} = {Write(e.BoxedValue)}").AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, text.ToString());
        }
    }

    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// Any pair of bounds is accepted here; BepInEx throws when the minimum exceeds the
        /// maximum.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;

        public override string ToDescriptionString() =>
            $"Acceptable value range: From {ConfigFile.Write(MinValue)} to {ConfigFile.Write(MaxValue)}";
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; protected init; }
        public string Key { get; protected init; }
        public ConfigDescription Description { get; protected init; }
        public abstract Type SettingType { get; }
        public abstract object DefaultValue { get; }
        public abstract object BoxedValue { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T value;

        internal ConfigEntry(string section, string key, T defaultValue, ConfigDescription description)
        {
            Section = section;
            Key = key;
            Description = description;
            Default = defaultValue;
            Value = defaultValue;
        }

        T Default { get; }
        public override Type SettingType => typeof(T);
        public override object DefaultValue => Default;
        public override object BoxedValue => value;

        /// <summary>A value outside the entry's acceptable range is clamped into it.</summary>
        public T Value
        {
            get => value;
            // Setting the value raises no SettingChanged event and saves nothing, whereas
            // BepInEx's entry does both when the value changes.
            set => this.value = Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
        }
    }
}
