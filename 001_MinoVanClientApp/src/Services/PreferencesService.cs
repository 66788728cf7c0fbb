using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Helpers;
using Xamarin.Essentials;

namespace MinoVan.Client.App.Services
{
    /// <summary>
    /// Stores settings in a per-user shared container named "MinoVan_" plus the user key.
    /// </summary>
    public class PreferencesService : IPreferencesService
    {
        #region Public Methods

        /// <summary>
        /// Stores any value as a JSON string, so it has to be read back through one of the
        /// Get&lt;T&gt; overloads.
        /// </summary>
        public void Set<T>(string key, T value, string userKey)
        {
            var serializedValue = PreferencesJsonSerializer.Serialize(value);
            Preferences.Set(key, serializedValue, $"MinoVan_{userKey}");
        }

        public T Get<T>(string key, string userKey)
        {
            var serializedValue = Preferences.Get(key, "", $"MinoVan_{userKey}");

            // A missing key reads as the empty fallback, so the result is default(T), for example
            // null for a class or 0 for an int.
            if (string.IsNullOrEmpty(serializedValue))
                return default(T);

            return PreferencesJsonSerializer.Deserialize<T>(serializedValue);
        }

        public T Get<T>(string key, T value, string userKey)
        {
           
            // The fallback is serialized too, so a missing key deserializes back into the supplied
            // value instead of default(T).
            var serializedDefault = PreferencesJsonSerializer.Serialize(value);
            var serializedValue = Preferences.Get(key, serializedDefault, $"MinoVan_{userKey}");

            // Reached only when the stored string, or the serialized fallback, is empty.
            if (string.IsNullOrEmpty(serializedValue))
                return default(T);

            return PreferencesJsonSerializer.Deserialize<T>(serializedValue);
        }


        public void Set(string key, string value, string userKey)
        {
            Preferences.Set(key, value, $"MinoVan_{userKey}");
        }

        public void Set(string key, int value, string userKey)
        {
            Preferences.Set(key, value, $"MinoVan_{userKey}");
        }

        /// <summary>
        /// Writes exactly like the int Set overload; GetCachedDays reads the value back.
        /// </summary>
        public void SetCachedDays(string key, int value, string userKey)
        {
            Preferences.Set(key, value, $"MinoVan_{userKey}");
        }

        public void Set(string key, bool value, string userKey)
        {
            Preferences.Set(key, value, $"MinoVan_{userKey}");
        }

        public string Get(string key, string defaultValue, string userKey)
        {
            return Preferences.Get(key, defaultValue, $"MinoVan_{userKey}");
        }

        public bool Get(string key, bool defaultValue, string userKey)
        {
            return Preferences.Get(key, defaultValue, $"MinoVan_{userKey}");
        }

        public int Get(string key, int defaultValue, string userKey)
        {
            return Preferences.Get(key, defaultValue, $"MinoVan_{userKey}");
        }

        public int GetCachedDays(string key, string userKey)
        {
            // When nothing is stored for the user, the cache lifetime is one day.
            var defaultValue = 1;
            return Preferences.Get(key, defaultValue, $"MinoVan_{userKey}");
        }
        public bool ContainsKey(string key, string userKey)
        {
            // Like every method here, the lookup is limited to the given user's container, so the
            // same key stored under another user is not seen.
            return Preferences.ContainsKey(key, $"MinoVan_{userKey}");
        }

        public void RemoveKey(string key, string userKey)
        {
            Preferences.Remove(key, $"MinoVan_{userKey}");
        }
        public void ClearAll()
        {
            // Unlike every other method here, this passes no container name.
            Preferences.Clear();
        }
        #endregion
    }
}
