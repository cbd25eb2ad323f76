// Part of the replacement for the MLEM library, written from the game's calls.
using Newtonsoft.Json;

namespace MLEM.Data.Json;

/// <summary>
/// Holds a value together with its type, so that it reads back as the same type: a <see cref="JsonTypeSafeWrapper{T}"/>
/// serialized where a <see cref="JsonTypeSafeWrapper"/> is declared gets a "$type" (see <see cref="JsonTypeSafeGenericDataHolder"/>).
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public abstract class JsonTypeSafeWrapper {

    public abstract object Value { get; }

    /// <summary>Wraps the value in a <see cref="JsonTypeSafeWrapper{T}"/> of its runtime type.</summary>
    public static JsonTypeSafeWrapper Of(object value) {
        return (JsonTypeSafeWrapper) Activator.CreateInstance(typeof(JsonTypeSafeWrapper<>).MakeGenericType(value.GetType()), value);
    }

}

[JsonObject(MemberSerialization.OptIn)]
public class JsonTypeSafeWrapper<T> : JsonTypeSafeWrapper {

    [JsonProperty("Value")]
    private readonly T value;

    public override object Value => this.value;

    public JsonTypeSafeWrapper(T value) {
        this.value = value;
    }

}
