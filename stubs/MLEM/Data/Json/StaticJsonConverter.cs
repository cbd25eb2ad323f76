// Part of the replacement for the MLEM library, written from the game's calls.
using System.Reflection;
using Newtonsoft.Json;

namespace MLEM.Data.Json;

/// <summary>
/// Writes a registered object as its key in a dictionary of entries, and reads a key back as the entry.
/// An object that isn't registered is written as null; an unknown key reads as null.
/// </summary>
public class StaticJsonConverter<T> : JsonConverter {

    private readonly Dictionary<string, T> entries;
    private readonly Dictionary<T, string> keys = new(ReferenceEqualityComparer.Instance as IEqualityComparer<T>);

    public StaticJsonConverter(Dictionary<string, T> entries) {
        this.entries = entries;
    }

    /// <summary>Uses the dictionary held by the static field or property <paramref name="memberName"/> of <paramref name="type"/>.</summary>
    public StaticJsonConverter(Type type, string memberName) : this(GetEntries(type, memberName)) { }

    public override bool CanConvert(Type objectType) => typeof(T).IsAssignableFrom(objectType);

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
        string name = null;
        lock (this.keys) {
            if (this.keys.Count != this.entries.Count) {
                this.keys.Clear();
                foreach (var (key, entry) in this.entries)
                    this.keys.TryAdd(entry, key);
            }
            if (value is T t)
                this.keys.TryGetValue(t, out name);
        }
        writer.WriteValue(name);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
        return reader.Value is string key && this.entries.TryGetValue(key, out var entry) ? entry : default;
    }

    private static Dictionary<string, T> GetEntries(Type type, string memberName) {
        const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
        var value = type.GetField(memberName, flags)?.GetValue(null) ?? type.GetProperty(memberName, flags)?.GetValue(null);
        return value as Dictionary<string, T> ?? throw new ArgumentException($"{type}.{memberName} is not a static Dictionary<string, {typeof(T).Name}>");
    }

}
