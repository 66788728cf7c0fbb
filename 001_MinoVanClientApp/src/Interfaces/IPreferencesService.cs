/*
 * Declares key-value preferences in which every read, write, existence check and removal is scoped
 * by a userKey. There are typed overloads for string, int and bool, generic Get and Set forms, and
 * separate accessors for a cached-days value.
 */
namespace MinoVan.Client.App.Interfaces
{
    public interface IPreferencesService
    {
        void Set<T>(string key, T value, string userKey);

        void Set(string key, string value, string userKey);

        void Set(string key, int value, string userKey);

        void SetCachedDays(string key, int value, string userKey);

        void Set(string key, bool value, string userKey);

        T Get<T>(string key, string userKey);

        T Get<T>(string key, T value, string userKey);

        string Get(string key, string defaultValue, string userKey);

        bool Get(string key, bool defaultValue, string userKey);

        int GetCachedDays(string key, string userKey);

        int Get(string key, int defaultValue, string userKey);

        bool ContainsKey(string key, string userKey);

        void RemoveKey(string key, string userKey);

        /// <summary>
        /// This is the only member that takes no userKey, so it is not limited to one user's
        /// entries.
        /// </summary>
        void ClearAll();
    }
}
