// Stands in for the BepInEx mod loader's config file: a small working replacement that reads
// "[Section]" and "Key = Value" lines and writes every bound setting back with its description.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public ConfigEntry(T value)
        {
            Value = value;
        }

        /// <summary>
        /// Value has only a getter in this stub, unlike BepInEx's ConfigEntry, whose Value can also
        /// be set while the game runs.
        /// </summary>
        public T Value { get; }
    }

    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<(string Section, string Key), string> values = new Dictionary<(string, string), string>();
        private readonly List<(string Section, string Key, string Description, string Value)> bound = new List<(string, string, string, string)>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path))
                return;

            string section = "";
            foreach (string line in File.ReadLines(path).Select(l => l.Trim()))
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && line.Contains('='))
                    values[(section, line.Substring(0, line.IndexOf('=')).Trim())] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
            T value = defaultValue;
            if (values.TryGetValue((section, key), out string text))
            {
                try
                {
                    value = (T)converter.ConvertFromInvariantString(text);
                }
                catch (Exception)
                {
                    // A value that can't be read keeps the default.
                }
            }

            // Binding the same section and key twice adds a second entry here, whereas BepInEx
            // hands back the entry already bound.
            bound.Add((section, key, description, converter.ConvertToInvariantString(value)));
            Save();
            return new ConfigEntry<T>(value);
        }

        private void Save()
        {
            List<string> lines = new List<string>();
            foreach (var group in bound.GroupBy(entry => entry.Section))
            {
                lines.Add("[" + group.Key + "]");
                lines.Add("");
                foreach (var entry in group)
                {
                    lines.Add("## " + entry.Description);
                    lines.Add(entry.Key + " = " + entry.Value);
                    lines.Add("");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }
    }
}
