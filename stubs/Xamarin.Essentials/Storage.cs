// Stands in for Xamarin.Essentials FileSystem, Preferences and SecureStorage, whose netstandard build
// has no platform part. Here the app data folder is LocalApplicationData/MinoVan, or the folder named
// by the MINOVAN_DATA_DIR environment variable; preferences and secure storage are JSON files in it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory
        {
            get
            {
                var directory = Environment.GetEnvironmentVariable("MINOVAN_DATA_DIR");
                if (string.IsNullOrEmpty(directory))
                    directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MinoVan");
                directory = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar);
                Directory.CreateDirectory(directory);
                return directory;
            }
        }
    }

    /// <summary>A string map kept in one JSON file, read and written whole under one lock.</summary>
    static class FileStore
    {
        static readonly object gate = new object();

        public static TResult Use<TResult>(string file, Func<Dictionary<string, string>, TResult> action, bool save)
        {
            lock (gate)
            {
                var path = Path.Combine(FileSystem.AppDataDirectory, file);
                var values = File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
                var result = action(values);
                if (save)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, JsonConvert.SerializeObject(values));
                }
                return result;
            }
        }
    }

    /// <summary>Values per sharedName, each store in Preferences/{sharedName}.json; no sharedName is the default store.</summary>
    public static class Preferences
    {
        static string File(string sharedName) => Path.Combine("Preferences", (sharedName ?? "default") + ".json");

        static T Read<T>(string key, T defaultValue, string sharedName) =>
            FileStore.Use(File(sharedName), v => v.TryGetValue(key, out var s) ? (T)Convert.ChangeType(s, typeof(T), CultureInfo.InvariantCulture) : defaultValue, false);

        // As in Essentials, setting a null string removes the key.
        static void Write(string key, object value, string sharedName) =>
            FileStore.Use(File(sharedName), v =>
            {
                if (value == null) v.Remove(key);
                else v[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
                return true;
            }, true);

        public static bool ContainsKey(string key, string sharedName) => FileStore.Use(File(sharedName), v => v.ContainsKey(key), false);
        public static void Remove(string key, string sharedName) => FileStore.Use(File(sharedName), v => v.Remove(key), true);
        public static void Clear() => FileStore.Use(File(null), v => { v.Clear(); return true; }, true);

        public static string Get(string key, string defaultValue, string sharedName) => Read(key, defaultValue, sharedName);
        public static int Get(string key, int defaultValue, string sharedName) => Read(key, defaultValue, sharedName);
        public static bool Get(string key, bool defaultValue, string sharedName) => Read(key, defaultValue, sharedName);
        public static void Set(string key, string value, string sharedName) => Write(key, value, sharedName);
        public static void Set(string key, int value, string sharedName) => Write(key, value, sharedName);
        public static void Set(string key, bool value, string sharedName) => Write(key, value, sharedName);
    }

    /// <summary>Kept in SecureStorage.json in the app data folder, apart from the preferences.</summary>
    public static class SecureStorage
    {
        const string File = "SecureStorage.json";

        public static Task SetAsync(string key, string value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            FileStore.Use(File, v => v[key] = value, true);
            return Task.CompletedTask;
        }

        public static Task<string> GetAsync(string key) => Task.FromResult(FileStore.Use(File, v => v.TryGetValue(key, out var s) ? s : null, false));
        public static bool Remove(string key) => FileStore.Use(File, v => v.Remove(key), true);
        public static void RemoveAll() => FileStore.Use(File, v => { v.Clear(); return true; }, true);
    }
}
