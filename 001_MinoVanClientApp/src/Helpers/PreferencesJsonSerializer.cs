/*
 * Converts values to and from compact JSON, using the same settings in both directions: ISO 8601
 * dates and no embedded type names.
 */
using Newtonsoft.Json;

namespace MinoVan.Client.App.Helpers
{
    public static class PreferencesJsonSerializer
    {
        public static string Serialize<T>(T obj)
        {
            var settings = new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                TypeNameHandling = TypeNameHandling.None
            };

            // Serializes by the runtime type, so properties of a derived type are written too; a
            // null obj throws here.
            string json = JsonConvert.SerializeObject(obj, obj.GetType(), Formatting.None, settings);

            return json;
        }

        public static T Deserialize<T>(string json)
        {
            var settings = new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                TypeNameHandling = TypeNameHandling.None
            };

            T result = JsonConvert.DeserializeObject<T>(json, settings);

            return result;
        }
    }
}
