// Part of the replacement for the MLEM library, written from the game's calls.
using System.Runtime.Serialization;
using MLEM.Misc;
using Newtonsoft.Json;

namespace MLEM.Data.Json;

/// <summary>
/// A data holder whose values survive a JSON round trip with their types: they are stored as a
/// <c>Dictionary&lt;string, JsonTypeSafeWrapper&gt;</c> in the JSON property "Data", each value with its "$type",
/// whatever the serializer's own type name handling. Setting a key to its type's default value removes it.
/// The class itself is no data contract, so the members of a derived class without one are written as usual.
/// </summary>
public class JsonTypeSafeGenericDataHolder : IGenericDataHolder {

    [DataMember]
    [JsonProperty("Data", ItemTypeNameHandling = TypeNameHandling.Auto, NullValueHandling = NullValueHandling.Ignore)]
    private Dictionary<string, JsonTypeSafeWrapper> data;

    public void SetData<T>(string key, T data) {
        if (data == null || EqualityComparer<T>.Default.Equals(data, default)) {
            this.data?.Remove(key);
        } else {
            this.data ??= new Dictionary<string, JsonTypeSafeWrapper>();
            this.data[key] = JsonTypeSafeWrapper.Of(data);
        }
    }

    /// <summary>The value stored under the key, or the type's default if there is none (or it has another type).</summary>
    public T GetData<T>(string key) {
        return this.data != null && this.data.TryGetValue(key, out var wrapper) && wrapper?.Value is T ret ? ret : default;
    }

    public IEnumerable<string> GetDataKeys() {
        return this.data?.Keys ?? Enumerable.Empty<string>();
    }

}
