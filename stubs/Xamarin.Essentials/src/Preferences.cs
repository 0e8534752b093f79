// Stands in for Xamarin.Essentials' Preferences: settings kept in preferences.json in the app's data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The file lies in the app's data folder: BELDAREN_DATA, else BeldaRen under the user's local
    /// application data folder.
    /// </summary>
    public static class Preferences
    {
        static readonly object StoreLock = new object();
        static Dictionary<string, object> store;

        public static string Get(string key, string defaultValue)
        {
            return Get<string>(key, defaultValue);
        }

        public static bool Get(string key, bool defaultValue)
        {
            return Get<bool>(key, defaultValue);
        }

        /// <summary>
        /// Stores the value and writes the file; a null value removes the key.
        /// </summary>
        public static void Set(string key, string value)
        {
            lock (StoreLock)
            {
                var values = Load();
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = value;
                }

                File.WriteAllText(StorePath(), JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }

        static T Get<T>(string key, T defaultValue)
        {
            lock (StoreLock)
            {
                return Load().TryGetValue(key, out var value) && value != null
                    ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture)
                    : defaultValue;
            }
        }

        static Dictionary<string, object> Load()
        {
            if (store == null)
            {
                var path = StorePath();
                store = File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)) ?? new Dictionary<string, object>()
                    : new Dictionary<string, object>();
            }

            return store;
        }

        static string StorePath()
        {
            var folder = Environment.GetEnvironmentVariable("BELDAREN_DATA");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BeldaRen");
            }

            Directory.CreateDirectory(folder);
            return Path.Combine(folder, "preferences.json");
        }
    }
}
