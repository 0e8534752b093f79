using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Torronix.GDSP.NAMS.Contract.Converters
{
    /// <summary>
    /// A base converter that deserializes either a single T or a list of T, choosing the concrete
    /// type from the object's property names.
    /// </summary>
    public abstract class JsonConverterBase<T> : JsonConverter
    {
        /// <summary>
        /// Custom json deserializer that will cater for all converter requests.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="objectType"></param>
        /// <param name="existingValue"></param>
        /// <param name="serializer"></param>
        /// <returns><code>null</code>, <code>IList&lt;T&gt;</code>, <code>T</code></returns>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            // A JSON null maps to a null value or a null list, not an empty list.
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // Any generic enumerable target, such as List<T>, is read as a JSON array. Non-object
            // elements are skipped silently.
            if (objectType.IsGenericType && typeof(IEnumerable).IsAssignableFrom(objectType.GetGenericTypeDefinition()))
            {
                var jArray = JArray.Load(reader);
                var items = new List<T>();
                foreach (var item in jArray.OfType<JObject>())
                {
                    var memberNames = GetMemberNames(item);
                    var value = Deserialize(item, memberNames);
                    // Deserialize may return null, so the list can contain null entries for
                    // unrecognised shapes.
                    items.Add(value);
                }

                return items;
            }

            var jObject = JObject.Load(reader);
            return Deserialize(jObject, GetMemberNames(jObject));
        }

        /// <summary>
        /// Implement this method to deserialize the concrete types of <code>T</code>.
        /// </summary>
        /// <param name="jObject">JSON object deserializer</param>
        /// <param name="memberNames">JSON property list from request</param>
        /// <returns>New instance of interface</returns>
        protected abstract T Deserialize(JObject jObject, List<string> memberNames);

        protected List<string> GetMemberNames(JObject jObject)
        {
            // Names are lower-cased and de-duplicated, so callers must compare against lower-case
            // keys. For example, "SerialNumber" becomes "serialnumber".
            return jObject.Properties().Select(x => x.Name.ToLowerInvariant()).Distinct().ToList();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Serializes through the default serializer. A converter on the declared type could
            // route back here recursively.
            serializer.Serialize(writer, value);
        }

        public override bool CanConvert(Type objectType)
        {
            // Matches T itself and any subtype of it.
            return typeof(T).IsAssignableFrom(objectType);
        }
    }
}
