// Stands in for MonkeyCache and MonkeyCache.LiteDB (a key/value cache with expiry), which no registry
// serves here. Entries are stored as JSON in a LiteDB file (the real LiteDB package), Barrel.db in
// the given directory, encrypted with EncryptionKey when one is set.
using System;
using System.IO;
using LiteDB;
using Newtonsoft.Json;

namespace MonkeyCache
{
    public interface IBarrel
    {
        void Add<T>(string key, T data, TimeSpan expireIn, string eTag = null, JsonSerializerSettings jsonSerializationSettings = null);
        T Get<T>(string key, JsonSerializerSettings jsonSerializationSettings = null);
        bool IsExpired(string key);
        void EmptyAll();
        void EmptyExpired();
    }
}

namespace MonkeyCache.LiteDB
{
    public class Banana
    {
        public string Id { get; set; }
        public string ETag { get; set; }
        public DateTime ExpirationDate { get; set; }
        public string Contents { get; set; }
    }

    public class Barrel : IBarrel
    {
        static Barrel instance;
        static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            TypeNameHandling = TypeNameHandling.All,
        };

        readonly ILiteCollection<Banana> col;

        public static string ApplicationId { get; set; }
        public static string EncryptionKey { get; set; }
        public static bool Upgrade { get; set; }

        /// <summary>A new barrel on cacheDirectory (default: LocalApplicationData/ApplicationId), or with cache the one shared barrel.</summary>
        public static IBarrel Create(string cacheDirectory, bool cache = false) =>
            cache ? instance ?? (instance = new Barrel(cacheDirectory)) : new Barrel(cacheDirectory);

        Barrel(string cacheDirectory)
        {
            var directory = string.IsNullOrEmpty(cacheDirectory)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ApplicationId)
                : cacheDirectory;
            Directory.CreateDirectory(directory);
            var connection = $"Filename={Path.Combine(directory, "Barrel.db")}";
            if (!string.IsNullOrWhiteSpace(EncryptionKey)) connection += $"; Password={EncryptionKey}";
            if (Upgrade) connection += "; Upgrade=true";
            col = new LiteDatabase(connection).GetCollection<Banana>();
        }

        public void Add<T>(string key, T data, TimeSpan expireIn, string eTag = null, JsonSerializerSettings jsonSerializationSettings = null)
        {
            if (string.IsNullOrWhiteSpace(key)) throw new ArgumentException("Key can not be null or empty.", nameof(key));
            if (data == null) throw new ArgumentNullException(nameof(data), "Data can not be null.");
            var contents = typeof(T) == typeof(string) ? (string)(object)data : JsonConvert.SerializeObject(data, jsonSerializationSettings ?? jsonSettings);
            col.Upsert(new Banana { Id = key, ETag = eTag, ExpirationDate = DateTime.UtcNow.Add(expireIn), Contents = contents });
        }

        /// <summary>The stored value even when expired; default(T) for a missing key.</summary>
        public T Get<T>(string key, JsonSerializerSettings jsonSerializationSettings = null)
        {
            if (string.IsNullOrWhiteSpace(key)) throw new ArgumentException("Key can not be null or empty.", nameof(key));
            var entry = col.FindById(key);
            if (entry == null) return default;
            if (typeof(T) == typeof(string)) return (T)(object)entry.Contents;
            return JsonConvert.DeserializeObject<T>(entry.Contents, jsonSerializationSettings ?? jsonSettings);
        }

        public bool IsExpired(string key)
        {
            var entry = col.FindById(key);
            return entry == null || DateTime.UtcNow > entry.ExpirationDate.ToUniversalTime();
        }

        public void EmptyAll() => col.DeleteAll();

        public void EmptyExpired()
        {
            var now = DateTime.UtcNow;
            col.DeleteMany(b => b.ExpirationDate < now);
        }
    }
}
