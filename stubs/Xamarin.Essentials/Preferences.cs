// Stand-in for Xamarin.Essentials' Preferences (the served package throws off-device): a flat
// string-to-string JSON file, at PHONE_PREFERENCES or under the local application data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Only the string overloads are here, with no shared-name variants and no Clear.
    /// </summary>
    public static class Preferences
    {
        static readonly object gate = new object();

        public static bool ContainsKey(string key)
        {
            lock (gate)
            {
                return Load().ContainsKey(key);
            }
        }

        public static string Get(string key, string defaultValue)
        {
            lock (gate)
            {
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public static void Set(string key, string value)
        {
            lock (gate)
            {
                var values = Load();
                // A null value is stored as null, so the key stays and Get returns null.
                // Xamarin.Essentials removes the key when the value is null.
                values[key] = value;
                Save(values);
            }
        }

        public static void Remove(string key)
        {
            lock (gate)
            {
                var values = Load();
                values.Remove(key);
                Save(values);
            }
        }

        static string FilePath()
        {
            var path = Environment.GetEnvironmentVariable("PHONE_PREFERENCES");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LorviDorTV", "preferences.json");
            }
            return path;
        }

        static Dictionary<string, string> Load()
        {
            var path = FilePath();
            if (!File.Exists(path))
            {
                return new Dictionary<string, string>();
            }
            var text = File.ReadAllText(path);
            if (string.IsNullOrWhiteSpace(text))
            {
                return new Dictionary<string, string>();
            }
            return JsonSerializer.Deserialize<Dictionary<string, string>>(text);
        }

        static void Save(Dictionary<string, string> values)
        {
            var path = FilePath();
            var folder = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(folder);
            File.WriteAllText(path, JsonSerializer.Serialize(values));
        }
    }
}
