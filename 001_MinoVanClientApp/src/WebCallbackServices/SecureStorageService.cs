using MinoVan.Client.App.Interfaces;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace MinoVan.Client.App.WebCallbackServices
{
    public class SecureStorageService : ISecureStorageService
    {
        public SecureStorageService()
        {
        }
        
        /// <summary>
        /// Sets the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public async Task<bool> Set(string key, string value)
        {
            try
            {
                // Returns true on success; any storage failure is raised to the caller instead of
                // being reported as false.
                await SecureStorage.SetAsync(key, value);
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public async Task<string> Get(string key)
        {
            try
            {
                // Gives the stored string for the key, or null when nothing is stored under it.
                return await SecureStorage.GetAsync(key);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Removes the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        public bool Remove(string key)
        {
            try
            {
                // Passes on the library's result for whether the key was removed.
                return SecureStorage.Remove(key);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Removes all.
        /// </summary>
        public void RemoveAll()
        {
            // Clears every value this app holds in secure storage, not just the keys set through
            // this service.
            SecureStorage.RemoveAll();
        }
    }
}
