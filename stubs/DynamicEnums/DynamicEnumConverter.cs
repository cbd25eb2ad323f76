// Part of the replacement for the DynamicEnums library, written from the game's calls.
using System.Numerics;
using Newtonsoft.Json;

namespace DynamicEnums;

/// <summary>
/// Writes a <see cref="DynamicEnum"/> as its name string ("Chair", "Chair | Table", "Nothing"), so saves don't
/// depend on declaration order; reads such strings (and plain integers) back into the type being read.
/// </summary>
public class DynamicEnumConverter : JsonConverter {

    public override bool CanConvert(Type objectType) => typeof(DynamicEnum).IsAssignableFrom(objectType);

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
        if (value == null)
            writer.WriteNull();
        else
            writer.WriteValue(value.ToString());
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
        switch (reader.TokenType) {
            case JsonToken.Null:
                return null;
            case JsonToken.Integer:
                return DynamicEnum.GetEnumValue(objectType, reader.Value is BigInteger b ? b : new BigInteger(Convert.ToInt64(reader.Value)));
            case JsonToken.String:
                return DynamicEnum.Parse(objectType, (string) reader.Value) ??
                       throw new JsonSerializationException($"Unknown {objectType.Name} value \"{reader.Value}\" at {reader.Path}");
            default:
                throw new JsonSerializationException($"Unexpected token {reader.TokenType} for {objectType.Name} at {reader.Path}");
        }
    }

}
