using System;
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Briralix
{
    /// <summary>
    /// Writes a dictionary keyed by a byte-backed enum with each key as its number ("0", "1", ...)
    /// rather than its name. Reading accepts numbers or names and fills the existing dictionary,
    /// so default entries missing from the file are kept.
    /// </summary>
    public class ByteEnumConverter<T> : JsonConverter where T : struct, Enum
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(IDictionary).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            foreach (DictionaryEntry entry in (IDictionary)value)
            {
                writer.WritePropertyName(Convert.ToByte(entry.Key).ToString());
                serializer.Serialize(writer, entry.Value);
            }
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return existingValue;
            }

            var dictionary = (IDictionary)(existingValue ?? Activator.CreateInstance(objectType));
            var valueType = objectType.GetGenericArguments()[1];
            foreach (JProperty property in JObject.Load(reader).Properties())
            {
                dictionary[Enum.Parse<T>(property.Name)] = property.Value.ToObject(valueType, serializer);
            }
            return dictionary;
        }
    }
}
