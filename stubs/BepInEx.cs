// Stand-in for the mod loader (BepInEx): only the members that the plug-in calls. It is not the
// loader, but its settings file is real: it is read when the plug-in is created and written with
// every entry that the plug-in binds, so that a user can edit it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
  /// <summary>
  /// Name and Version are dropped here, while BepInEx keeps them on the attribute.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class BepInPlugin : Attribute
  {
    public string GUID { get; }

    public BepInPlugin(string GUID, string Name, string Version)
    {
      this.GUID = GUID;
    }
  }

  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public class BepInProcess : Attribute
  {
    /// <summary>
    /// ProcessName is ignored here; BepInEx loads the plug-in only in a process of that name.
    /// </summary>
    public BepInProcess(string ProcessName)
    {
    }
  }

  public abstract class BaseUnityPlugin : MonoBehaviour
  {
    /// <summary>
    /// The plug-in's settings, in BepInEx/config/GUID.cfg under the working directory.
    /// </summary>
    public ConfigFile Config { get; }

    protected BaseUnityPlugin()
    {
      string guid = GetType().GetCustomAttribute<BepInPlugin>().GUID;
      Config = new ConfigFile(Path.Combine("BepInEx", "config", guid + ".cfg"));
    }
  }
}

namespace BepInEx.Configuration
{
  public class ConfigFile
  {
    readonly string m_path;
    // What the file held when it was opened, by section and key, so that saved values win.
    readonly Dictionary<(string, string), string> m_saved = new Dictionary<(string, string), string>();
    readonly List<ConfigEntryBase> m_entries = new List<ConfigEntryBase>();

    public ConfigFile(string path)
    {
      m_path = path;
      if (!File.Exists(path))
        return;

      string section = "";
      foreach (string line in File.ReadAllLines(path).Select(line => line.Trim()))
      {
        int equals = line.IndexOf('=');
        if (line.StartsWith("[") && line.EndsWith("]"))
          section = line.Substring(1, line.Length - 2);
        else if (!line.StartsWith("#") && equals > 0)
          m_saved[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
      }
    }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
    {
      return Bind(section, key, defaultValue, new ConfigDescription(description));
    }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
    {
      T value = m_saved.TryGetValue((section, key), out string saved)
        ? (T)Convert.ChangeType(saved, typeof(T), CultureInfo.InvariantCulture)
        : defaultValue;
      if (configDescription.AcceptableValues != null)
        value = (T)configDescription.AcceptableValues.Clamp(value);

      ConfigEntry<T> entry = new ConfigEntry<T>(section, key, configDescription) { Value = value };
      m_entries.Add(entry);
      Save();
      return entry;
    }

    void Save()
    {
      StringBuilder text = new StringBuilder();
      foreach (IGrouping<string, ConfigEntryBase> section in m_entries.GroupBy(entry => entry.Section))
      {
        text.AppendLine($"[{section.Key}]");
        foreach (ConfigEntryBase entry in section)
        {
          string value = Convert.ToString(entry.BoxedValue, CultureInfo.InvariantCulture).ToLowerInvariant();
          // Each entry gets only its description line here; BepInEx also writes comment lines
          // giving the setting's type and default value.
          text.AppendLine().AppendLine("## " + entry.Description.Description).AppendLine($"{entry.Key} = {value}");
        }
        text.AppendLine();
      }

      Directory.CreateDirectory(Path.GetDirectoryName(m_path));
      File.WriteAllText(m_path, text.ToString());
    }
  }

  public abstract class ConfigEntryBase
  {
    public string Section { get; }
    public string Key { get; }
    public ConfigDescription Description { get; }
    public abstract object BoxedValue { get; }

    protected ConfigEntryBase(string section, string key, ConfigDescription description)
    {
      Section = section;
      Key = key;
      Description = description;
    }
  }

  public class ConfigEntry<T> : ConfigEntryBase
  {
    /// <summary>
    /// Setting Value only stores it in this stub, whereas in BepInEx the setter clamps to the
    /// acceptable values, raises SettingChanged and by default saves the file.
    /// </summary>
    public T Value { get; set; }
    public override object BoxedValue => Value;

    public ConfigEntry(string section, string key, ConfigDescription description) : base(section, key, description)
    {
    }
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

  public abstract class AcceptableValueBase
  {
    public abstract object Clamp(object value);
  }

  public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
  {
    readonly T m_min;
    readonly T m_max;

    public AcceptableValueRange(T minValue, T maxValue)
    {
      m_min = minValue;
      m_max = maxValue;
    }

    public override object Clamp(object value)
    {
      T held = (T)value;
      return held.CompareTo(m_min) < 0 ? m_min : held.CompareTo(m_max) > 0 ? m_max : held;
    }
  }
}
