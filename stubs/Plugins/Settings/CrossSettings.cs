// Stands in for Xam.Plugins.Settings: CrossSettings.Current, values kept in a JSON file (ACE_SETTINGS, else <app data>/Ace/settings.json).
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    internal class FileSettings : ISettings
    {
        private readonly object _lock = new object();

        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            lock (_lock)
            {
                // Reads the whole file on each get and rewrites it on each set, where the plugin
                // uses the platform's preferences store; the lock guards only this process.
                var token = Load()[key];
                return token == null ? defaultValue : token.ToObject<T>();
            }
        }

        public void AddOrUpdateValue<T>(string key, T value)
        {
            lock (_lock)
            {
                var values = Load();
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = JToken.FromObject(value);
                }
                var path = FilePath();
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, values.ToString(Formatting.Indented));
            }
        }

        private static JObject Load()
        {
            var path = FilePath();
            return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        private static string FilePath()
        {
            var path = Environment.GetEnvironmentVariable("ACE_SETTINGS");
            if (!string.IsNullOrEmpty(path))
            {
                return Path.GetFullPath(path);
            }
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(string.IsNullOrEmpty(folder) ? Path.GetTempPath() : folder, "Ace", "settings.json");
        }
    }
}
