// Stand-in for the BepInEx loader's configuration files (BepInEx.Configuration: ConfigFile, ConfigEntry, descriptions).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Logging;

namespace BepInEx.Configuration;

public abstract class AcceptableValueBase
{
    internal abstract object Clamp(object value);
    internal abstract string ToDescriptionString();
}

public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    /// <summary>
    /// There is no check here that the minimum lies below the maximum, while BepInEx throws an
    /// ArgumentException when it does not.
    /// </summary>
    public AcceptableValueRange(T minValue, T maxValue)
    {
        MinValue = minValue;
        MaxValue = maxValue;
    }

    public T MinValue { get; }
    public T MaxValue { get; }

    internal override object Clamp(object value)
    {
        var typed = (T)value;
        if (typed.CompareTo(MinValue) < 0) { return MinValue; }
        return typed.CompareTo(MaxValue) > 0 ? MaxValue : typed;
    }

    internal override string ToDescriptionString() =>
        $"# Acceptable value range: From {ConfigFile.Write(MinValue)} to {ConfigFile.Write(MaxValue)}";
}

public class ConfigDescription
{
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
    {
        // A null description becomes empty here, while BepInEx throws an ArgumentNullException.
        Description = description ?? "";
        AcceptableValues = acceptableValues;
        Tags = tags ?? Array.Empty<object>();
    }

    public string Description { get; }
    public AcceptableValueBase AcceptableValues { get; }
    public object[] Tags { get; }
}

internal interface IConfigLine
{
    Type SettingType { get; }
    object Default { get; }
    object Boxed { get; }
    ConfigDescription Description { get; }
    void Take(string text);
}

public sealed class ConfigEntry<T> : IConfigLine
{
    private readonly ConfigFile file;
    private T value;

    /// <summary>
    /// There is no check here that the acceptable values are for type T, while BepInEx throws an
    /// ArgumentException when they are for another type.
    /// </summary>
    internal ConfigEntry(ConfigFile file, T defaultValue, ConfigDescription description)
    {
        this.file = file;
        DefaultValue = defaultValue;
        Description = description;
        value = Clamp(defaultValue);
    }

    internal T DefaultValue { get; }
    internal ConfigDescription Description { get; }

    public T Value
    {
        get => value;
        // No SettingChanged event is raised here, unlike the BepInEx ConfigEntry, which raises one
        // when the value changes.
        set
        {
            var clamped = Clamp(value);
            if (EqualityComparer<T>.Default.Equals(clamped, this.value)) { return; }
            this.value = clamped;
            file.Save();
        }
    }

    // Sets the value read from the file, without saving.
    internal void Load(T loaded) => value = Clamp(loaded);

    private T Clamp(T raw) => Description?.AcceptableValues is { } range ? (T)range.Clamp(raw) : raw;

    Type IConfigLine.SettingType => typeof(T);
    object IConfigLine.Default => DefaultValue;
    object IConfigLine.Boxed => value;
    ConfigDescription IConfigLine.Description => Description;
    void IConfigLine.Take(string text) => Load((T)ConfigFile.Read(text, typeof(T)));
}

public class ConfigFile
{
    private static readonly ManualLogSource Log = new("BepInEx");
    private readonly string path;
    private readonly Dictionary<(string section, string key), IConfigLine> entries = new();
    // Values read from the file whose settings are not bound (yet); they are written back unchanged.
    private readonly Dictionary<(string section, string key), string> unbound;

    public ConfigFile(string configPath)
    {
        path = configPath;
        unbound = ReadFile(path);
    }

    private static Dictionary<(string section, string key), string> ReadFile(string path)
    {
        var values = new Dictionary<(string section, string key), string>();
        if (!File.Exists(path)) { return values; }
        var section = "";
        foreach (var raw in File.ReadAllLines(path))
        {
            var line = raw.Trim();
            if (line.Length == 0 || line.StartsWith('#')) { continue; }
            if (line.StartsWith('[') && line.EndsWith(']')) { section = line[1..^1].Trim(); continue; }
            var equals = line.IndexOf('=');
            if (equals <= 0) { continue; }
            values[(section, line[..equals].Trim())] = line[(equals + 1)..].Trim();
        }
        return values;
    }

    /// <summary>Host hook for the Jotunn stand-in: the values of another process's file (a server's) for the bound
    /// entries whose tags pass, in force from now on and not saved here.</summary>
    public void Receive(string otherPath, Func<object[], bool> synced)
    {
        foreach (var (at, text) in ReadFile(otherPath))
        {
            if (!entries.TryGetValue(at, out var entry) || !synced(entry.Description?.Tags ?? Array.Empty<object>())) { continue; }
            try { entry.Take(text); }
            catch (Exception) { Log.LogWarning($"{Path.GetFileName(otherPath)}: [{at.section}] {at.key} = {text} is not a {entry.SettingType.Name}"); }
        }
    }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
        Bind(section, key, defaultValue, new ConfigDescription(description));

    /// <summary>
    /// Any type is accepted here and read through Convert.ChangeType, while the BepInEx Bind throws
    /// for types its converter does not support and for section or key names holding characters it
    /// forbids.
    /// </summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
    {
        if (entries.TryGetValue((section, key), out var known)) { return (ConfigEntry<T>)known; }
        var entry = new ConfigEntry<T>(this, defaultValue, configDescription);
        if (unbound.Remove((section, key), out var text))
        {
            try { entry.Load((T)Read(text, typeof(T))); }
            catch (Exception) { Log.LogWarning($"{Path.GetFileName(path)}: [{section}] {key} = {text} is not a {typeof(T).Name}; the default is used"); }
        }
        entries[(section, key)] = entry;
        Save();
        return entry;
    }

    internal void Save()
    {
        var text = new StringBuilder();
        var keys = entries.Keys.Concat(unbound.Keys).ToList();
        foreach (var section in keys.Select(k => k.section).Distinct().OrderBy(s => s, StringComparer.Ordinal))
        {
            text.Append('[').Append(section).Append("]\n");
            foreach (var key in keys.Where(k => k.section == section).Select(k => k.key).OrderBy(k => k, StringComparer.Ordinal))
            {
                text.Append('\n');
                if (!entries.TryGetValue((section, key), out var entry)) { text.Append(key).Append(" = ").Append(unbound[(section, key)]).Append('\n'); continue; }
                var description = entry.Description?.Description ?? "";
                if (description.Length > 0) { foreach (var line in description.Split('\n')) { text.Append("## ").Append(line.TrimEnd('\r')).Append('\n'); } }
                text.Append("# Setting type: ").Append(entry.SettingType.Name).Append('\n');
                text.Append("# Default value: ").Append(Write(entry.Default)).Append('\n');
                if (entry.Description?.AcceptableValues is { } range) { text.Append(range.ToDescriptionString()).Append('\n'); }
                text.Append(key).Append(" = ").Append(Write(entry.Boxed)).Append('\n');
            }
            text.Append('\n');
        }
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text.ToString());
    }

    internal static string Write(object value) => value switch
    {
        null => "",
        bool flag => flag ? "true" : "false",
        IFormattable formattable and not Enum => formattable.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString(),
    };

    internal static object Read(string text, Type type)
    {
        if (type == typeof(string)) { return text; }
        if (type.IsEnum) { return Enum.Parse(type, text, true); }
        if (type == typeof(bool)) { return bool.Parse(text); }
        return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }
}
