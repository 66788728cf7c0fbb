/*
 * Wraps a MonkeyCache LiteDB barrel in the app data directory, encrypted with a key kept in secure
 * storage. Initialize must run first: it fetches or creates the key, sets the static Barrel
 * options, creates the shared _Barrel and purges expired entries. The static Add, Get and
 * IsExpired methods then add the signed-in user's email to each key, so one key holds a separate
 * value per user. Every operation catches exceptions, logs them and returns a fallback instead of
 * throwing.
 */
using MinoVan.Client.App.Interfaces;
using MonkeyCache;
using MonkeyCache.LiteDB;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace MinoVan.Client.App.Helpers
{
    public class CacheHelper
    {
        /// <summary>
        /// Shared by all members and null until Initialize runs, so earlier calls fail inside their
        /// try blocks and take the logged fallback path.
        /// </summary>
        public static IBarrel _Barrel;

        public async Task Initialize()
        {
            // The key is obtained first so it can be assigned before the barrel is created.
            string encryptionKey = await CacheEncryptionKey();

            Barrel.ApplicationId = "MinoVanCache";
            Barrel.EncryptionKey = encryptionKey;
            Barrel.Upgrade = true;
            _Barrel = Barrel.Create(FileSystem.AppDataDirectory, false);

            clearExpired();
        }

        /// <summary>
        /// Returns the stored key, or on first run makes a random GUID string, stores it and
        /// returns it, so later runs reuse the same key.
        /// </summary>
        private static async Task<string> CacheEncryptionKey()
        {
            ISecureStorageService secureStorageService = DependencyService.Resolve<ISecureStorageService>();
            var encryptionKey = await secureStorageService.Get("CacheEncryptionKey");

            if (encryptionKey == null)
            {
                encryptionKey = Guid.NewGuid().ToString();
                await secureStorageService.Set("CacheEncryptionKey", encryptionKey);
            }

            return encryptionKey;
        }

        public static void Add<T>(string key, T data)
        {
            try
            {
                // Entries expire 60 days after writing, and type names are left out of the JSON,
                // so reads must ask for the concrete type that was stored.
                _Barrel.Add(key + "_" + MinoVanContext.Instance.GetLoginUserEmail, data, TimeSpan.FromDays(60), null, new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.None
                });
            }
            catch (Exception ex)
            {
                ILoggerService _logger = DependencyService.Resolve<ILoggerService>();
                _logger.LogError("Error adding data to cache", ex);
            }
        }

        public static T Get<T>(string key)
        {
            try
            {
                return _Barrel.Get<T>(key + "_" + MinoVanContext.Instance.GetLoginUserEmail, new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.None
                });
            }
            catch (Exception ex)
            {
                ILoggerService _logger = DependencyService.Resolve<ILoggerService>();
                _logger.LogError("Error retrieving data from cache", ex);

                // Gives default(T): null for reference types, zero or false for value types.
                return default;
            }
        }

        public static T Get<T>(string key, T defaultValue)
        {
            try
            {
                var data = _Barrel.Get<T>(key + "_" + MinoVanContext.Instance.GetLoginUserEmail, new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.None
                });
                // For value types data is never null, so defaultValue comes back only when an
                // exception is caught.
                return data != null ? data : defaultValue;
            }
            catch (Exception ex)
            {
                ILoggerService _logger = DependencyService.Resolve<ILoggerService>();
                _logger.LogError("Error getting data from cache", ex);

                return defaultValue;
            }
        }

        public static bool IsExpired(string key)
        {
            try
            {
                return _Barrel.IsExpired(key + "_" + MinoVanContext.Instance.GetLoginUserEmail);
            }
            catch (Exception ex)
            {
                ILoggerService _logger = DependencyService.Resolve<ILoggerService>();
                _logger.LogError("Error checking cache expiry", ex);

                // A failed check reports the entry as expired rather than fresh.
                return true;
            }

        }

        public void ClearAllCacheValues()
        {
            try
            {
                // Empties the whole barrel, every user's entries included, not just the current
                // user's.
                _Barrel.EmptyAll();
            }
            catch (Exception ex)
            {
                ILoggerService _logger = DependencyService.Resolve<ILoggerService>();
                _logger.LogError("Error clearing all cache", ex);
            }
        }

        /// <summary>
        /// Called only from Initialize, so entries past their 60-day expiry are purged each time
        /// the cache is set up.
        /// </summary>
        private void clearExpired()
        {
            try 
            { 
                _Barrel.EmptyExpired(); 
            }
            catch (Exception ex)
            {
                ILoggerService _logger = DependencyService.Resolve<ILoggerService>();
                _logger.LogError("Error clearing cache", ex);
            }
        }
    }
}
