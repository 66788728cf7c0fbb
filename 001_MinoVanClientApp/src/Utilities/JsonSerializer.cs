/*
 * Wraps Newtonsoft.Json with camel-case property names and a fixed second-precision date format.
 * Serialize uses the runtime type of obj, so a null obj throws, and it converts dates to UTC
 * before formatting them. Deserialize sets the same format but not the UTC handling.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MinoVan.Client.App.Utilities
{
    public class JsonSerializer
    {
        public static string Serialize<T>(T obj)
        {
            JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings();
            jsonSerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            jsonSerializerSettings.DateFormatString = "yyyy-MM-ddTHH:mm:ssZ";
            jsonSerializerSettings.DateTimeZoneHandling = DateTimeZoneHandling.Utc;

            return JsonConvert.SerializeObject(obj, obj.GetType(), Formatting.None, jsonSerializerSettings);
        }

        public static T Deserialize<T>(string json)
        {
            JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings();
            jsonSerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            jsonSerializerSettings.DateFormatString = "yyyy-MM-ddTHH:mm:ssZ";

            return JsonConvert.DeserializeObject<T>(json, jsonSerializerSettings);
        }
    }
}
