using Newtonsoft.Json;
using System;
using System.Linq;
using System.Reflection;

namespace CalvoDor2.Core.Helpers
{
    /// <summary>
    /// Writes an enum by member name and reads it back by name, ignoring case. A name the enum
    /// does not have, or a missing value, reads as the enum's default instead of throwing, so an
    /// unknown message type from the web app is skipped rather than failing the whole message.
    /// </summary>
    public class StringToEnumConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (Nullable.GetUnderlyingType(objectType) ?? objectType).IsEnum;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var enumType = Nullable.GetUnderlyingType(objectType) ?? objectType;
            if (reader.TokenType == JsonToken.String)
            {
                try
                {
                    return Enum.Parse(enumType, (string)reader.Value, true);
                }
                catch (ArgumentException)
                {
                }
            }
            else if (reader.TokenType == JsonToken.Integer)
            {
                return Enum.ToObject(enumType, reader.Value);
            }

            return Activator.CreateInstance(enumType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Where two names share a value, the one declared first is written.
            var field = value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => f.GetValue(null).Equals(value));
            writer.WriteValue(field?.Name ?? value.ToString());
        }
    }
}
