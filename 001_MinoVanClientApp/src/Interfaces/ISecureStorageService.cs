/*
 * Declares asynchronous get and set of string values by key, plus synchronous removal of one key
 * or of all keys.
 */
using System.Threading.Tasks;

namespace MinoVan.Client.App.Interfaces
{
    public interface ISecureStorageService
    {
        Task<string> Get(string key);

        Task<bool> Set(string key, string value);

        bool Remove(string key);

        void RemoveAll();
    }
}
