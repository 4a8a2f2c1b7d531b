// Stand-in for the Xam.Plugins.Settings package (key/value app settings), which is not served
// here: the values are kept in settings.json in the app's data folder
// (Environment.SpecialFolder.LocalApplicationData), so they outlast a restart of the app.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Only string values are covered, whereas the package's ISettings also has typed overloads
    /// (bool, int, DateTime and others) and an optional file name on each method.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool AddOrUpdateValue(string key, string value);
        bool Contains(string key);
        void Remove(string key);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();

        class FileSettings : ISettings
        {
            static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "settings.json");

            Dictionary<string, string> Load()
            {
                return File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
            }

            public string GetValueOrDefault(string key, string defaultValue)
            {
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
            }

            public bool AddOrUpdateValue(string key, string value)
            {
                var values = Load();
                values[key] = value;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
                return true;
            }

            public bool Contains(string key) => Load().ContainsKey(key);

            public void Remove(string key)
            {
                var values = Load();
                if (values.Remove(key))
                    File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
            }
        }
    }
}
