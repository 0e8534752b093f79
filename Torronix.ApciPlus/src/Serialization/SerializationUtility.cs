/*
 * Turns objects into bytes and back for the exchange with the online storage server: UTF-8 JSON,
 * where values declared as an interface or base type carry their type name so that they come back
 * as the same classes.
 */
namespace Torronix.ApciPlus.Serialization
{
    using System.Text;
    using Newtonsoft.Json;

    internal static class SerializationUtility
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto
        };

        public static byte[] BinaryFromObject(object value)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, Settings));
        }

        public static T BuildObjectFromBinary<T>(byte[] binary)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(binary), Settings);
        }
    }
}
