// Stand-in for BepInEx.Configuration (ConfigFile, ConfigEntry<T> …): settings kept in a plain .cfg text file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration;

public sealed record ConfigDefinition(string Section, string Key);

/// <summary>
/// This class is empty here and no entry ever checks it; BepInEx clamps each new value to its
/// acceptable values before storing it.
/// </summary>
public abstract class AcceptableValueBase
{
}

public class ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
{
    public string Description { get; } = description ?? "";
    public AcceptableValueBase AcceptableValues { get; } = acceptableValues;
    public object[] Tags { get; } = tags ?? new object[0];
}

public sealed class SettingChangedEventArgs(ConfigEntryBase changedSetting) : EventArgs
{
    public ConfigEntryBase ChangedSetting { get; } = changedSetting;
}

// Setting types: string, bool, int, float, written in the invariant culture.
public abstract class ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type type, object defaultValue, ConfigDescription description)
{
    public ConfigFile ConfigFile { get; } = file;
    public ConfigDefinition Definition { get; } = definition;
    public ConfigDescription Description { get; } = description ?? new ConfigDescription("");
    public Type SettingType { get; } = type;
    public object DefaultValue { get; } = defaultValue;
    public abstract object BoxedValue { get; set; }

    public string GetSerializedValue() => Write(BoxedValue);

    public void SetSerializedValue(string value)
    {
        if (TryParse(value, out object parsed))
            BoxedValue = parsed;
    }

    // Text that does not parse leaves the value as it is, with a warning.
    internal bool TryParse(string text, out object value)
    {
        value = null;
        try
        {
            value = SettingType == typeof(string) ? text ?? "" : Convert.ChangeType(text?.Trim(), SettingType, CultureInfo.InvariantCulture);
            return true;
        }
        catch (Exception e) when (e is FormatException or OverflowException or InvalidCastException)
        {
            System.Console.Out.WriteLine($"[Warning] Setting {Definition.Section}/{Definition.Key}: cannot read \"{text}\"");
            return false;
        }
    }

    internal static string Write(object value) => value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
}

public sealed class ConfigEntry<T>(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
    : ConfigEntryBase(file, definition, typeof(T), defaultValue, description)
{
    private T value = defaultValue;

    // A different value is saved to the file and raises ConfigFile.SettingChanged.
    public T Value
    {
        get => value;
        set
        {
            if (EqualityComparer<T>.Default.Equals(this.value, value))
                return;
            this.value = value;
            ConfigFile.OnSettingChanged(this);
        }
    }

    public override object BoxedValue { get => Value; set => Value = (T)value; }

    internal void Load(string text)
    {
        if (TryParse(text, out object parsed))
            value = (T)parsed;
    }
}

public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
{
    private readonly OrderedDictionary<ConfigDefinition, ConfigEntryBase> entries = new();
    private readonly Dictionary<ConfigDefinition, string> saved = new(); // read from the file, applied on Bind

    public ConfigFile(string configPath, bool saveOnInit)
    {
        ConfigFilePath = Path.GetFullPath(configPath);
        string section = "";
        foreach (string line in File.Exists(ConfigFilePath) ? File.ReadAllLines(ConfigFilePath) : new string[0])
        {
            string text = line.Trim();
            int eq = text.IndexOf('=');
            if (text.StartsWith("[") && text.EndsWith("]"))
                section = text.Substring(1, text.Length - 2).Trim();
            else if (!text.StartsWith("#") && eq > 0)
                saved[new ConfigDefinition(section, text.Substring(0, eq).Trim())] = text.Substring(eq + 1).Trim();
        }
        if (saveOnInit)
            Save();
    }

    public string ConfigFilePath { get; }

    public event EventHandler<SettingChangedEventArgs> SettingChanged;

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
    {
        var definition = new ConfigDefinition(section, key);
        if (entries.TryGetValue(definition, out ConfigEntryBase existing))
            return (ConfigEntry<T>)existing;
        var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
        entries.Add(definition, entry);
        if (saved.TryGetValue(definition, out string text))
            entry.Load(text);
        // This stub saves on every Bind, while BepInEx does so only when SaveOnConfigSet is true,
        // a switch this class lacks.
        Save();
        return entry;
    }

    // Bound settings only, sections in order of binding.
    public void Save()
    {
        // Unlike BepInEx, this drops values read from the file for keys never bound and writes no
        // header or acceptable-values lines; BepInEx keeps such orphaned values and orders
        // sections by name.
        var text = new StringBuilder();
        foreach (IGrouping<string, ConfigEntryBase> section in entries.Values.GroupBy(e => e.Definition.Section))
        {
            text.AppendLine("[" + section.Key + "]");
            foreach (ConfigEntryBase entry in section)
            {
                string about = entry.Description.Description;
                text.AppendLine().Append(about.Length > 0 ? "## " + about.Replace("\n", "\n## ") + Environment.NewLine : "");
                text.AppendLine("# Setting type: " + entry.SettingType.Name);
                text.AppendLine("# Default value: " + ConfigEntryBase.Write(entry.DefaultValue));
                text.AppendLine(entry.Definition.Key + " = " + entry.GetSerializedValue());
            }
            text.AppendLine();
        }
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
        File.WriteAllText(ConfigFilePath, text.ToString());
    }

    internal void OnSettingChanged(ConfigEntryBase entry)
    {
        Save();
        SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
    }

    public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator() => entries.ToList().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
