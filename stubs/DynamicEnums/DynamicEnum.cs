// Part of the replacement for the DynamicEnums library, written from the game's calls.
using System.Numerics;
using System.Reflection;
using Newtonsoft.Json;

namespace DynamicEnums;

/// <summary>
/// An enum-like class whose values are declared at run time and backed by <see cref="BigInteger"/>, so it can
/// hold any number of flags. Each value of a type exists once: combinations made by <see cref="Or{T}"/> and the
/// other operations are cached, so values compare by reference. In JSON a value is written as its
/// <see cref="ToString"/> (a declared name, or flag names joined by " | ") and read back by <see cref="Parse{T}"/>.
/// </summary>
[JsonConverter(typeof(DynamicEnumConverter))]
public abstract class DynamicEnum {

    private static readonly Dictionary<Type, Storage> Storages = new();

    private readonly string name;
    private readonly BigInteger value;

    /// <summary>Subclasses keep a (string, BigInteger) constructor: values are created through it by reflection.</summary>
    protected DynamicEnum(string name, BigInteger value) {
        this.name = name;
        this.value = value;
    }

    /// <summary>True if this value has at least one of the given flags (false for no flags).</summary>
    public bool HasAnyFlags(DynamicEnum flags) => !(this.value & GetValue(flags)).IsZero;

    /// <summary>True if this value has every one of the given flags (true for no flags).</summary>
    public bool HasAllFlags(DynamicEnum flags) {
        var f = GetValue(flags);
        return (this.value & f) == f;
    }

    /// <summary>The declared name, or the declared flags joined by " | ", or the number if flags don't cover it.</summary>
    public override string ToString() => this.name;

    /// <summary>Declares a value with the given name and number.</summary>
    public static T Add<T>(string name, BigInteger value) where T : DynamicEnum {
        var storage = GetStorage(typeof(T));
        lock (storage) {
            if (storage.ByName.ContainsKey(name))
                throw new ArgumentException($"{typeof(T)} already has a value named {name}", nameof(name));
            var ret = (T) Create(typeof(T), name, value);
            storage.Declared.Add(ret);
            storage.ByName.Add(name, ret);
            if (!storage.ByValue.TryGetValue(value, out var existing) || !storage.ByName.ContainsValue(existing))
                storage.ByValue[value] = ret;
            if (value.Sign > 0)
                storage.NextBit = Math.Max(storage.NextBit, (int) value.GetBitLength());
            return ret;
        }
    }

    /// <summary>Declares a flag: its value is the bit just above the highest bit of every value declared so far.</summary>
    public static T AddFlag<T>(string name) where T : DynamicEnum {
        var storage = GetStorage(typeof(T));
        lock (storage)
            return Add<T>(name, BigInteger.One << storage.NextBit);
    }

    /// <summary>Every declared value (not the combinations), in declaration order.</summary>
    public static IEnumerable<T> GetValues<T>() where T : DynamicEnum {
        var storage = GetStorage(typeof(T));
        lock (storage)
            return storage.Declared.Cast<T>().ToArray();
    }

    /// <summary>The number behind a value; null counts as zero.</summary>
    public static BigInteger GetValue(DynamicEnum value) => value?.value ?? BigInteger.Zero;

    /// <summary>The value for a number: the declared one if any, otherwise a (cached) combined value.</summary>
    public static T GetEnumValue<T>(BigInteger value) where T : DynamicEnum => (T) GetEnumValue(typeof(T), value);

    /// <summary>True if the value is one of the declared values (not a combination).</summary>
    public static bool IsDefined(DynamicEnum value) {
        if (value == null)
            return false;
        var storage = GetStorage(value.GetType());
        lock (storage)
            return storage.ByName.TryGetValue(value.name, out var v) && v == value;
    }

    /// <summary>Reads a name, names joined by '|', or an integer. Returns null if a name is unknown.</summary>
    public static T Parse<T>(string strg) where T : DynamicEnum => (T) Parse(typeof(T), strg);

    public static T Or<T>(T left, T right) where T : DynamicEnum => GetEnumValue<T>(GetValue(left) | GetValue(right));
    public static T And<T>(T left, T right) where T : DynamicEnum => GetEnumValue<T>(GetValue(left) & GetValue(right));
    public static T Xor<T>(T left, T right) where T : DynamicEnum => GetEnumValue<T>(GetValue(left) ^ GetValue(right));
    public static T Neg<T>(T value) where T : DynamicEnum => GetEnumValue<T>(~GetValue(value));

    internal static DynamicEnum Parse(Type type, string strg) {
        if (strg == null)
            return null;
        var storage = GetStorage(type);
        var parts = strg.Split('|', StringSplitOptions.TrimEntries);
        var result = BigInteger.Zero;
        foreach (var part in parts) {
            lock (storage) {
                if (storage.ByName.TryGetValue(part, out var v)) {
                    if (parts.Length == 1)
                        return v;
                    result |= v.value;
                    continue;
                }
            }
            if (!BigInteger.TryParse(part, out var number))
                return null;
            result |= number;
        }
        return GetEnumValue(type, result);
    }

    internal static DynamicEnum GetEnumValue(Type type, BigInteger value) {
        var storage = GetStorage(type);
        lock (storage) {
            if (storage.ByValue.TryGetValue(value, out var ret))
                return ret;
            var flags = storage.Declared.Where(d => d.value.Sign > 0 && d.value.IsPowerOfTwo && !(value & d.value).IsZero).ToList();
            var covered = flags.Aggregate(BigInteger.Zero, (a, d) => a | d.value);
            var name = covered == value && flags.Count > 0 ? string.Join(" | ", flags) : value.ToString();
            ret = Create(type, name, value);
            storage.ByValue.Add(value, ret);
            return ret;
        }
    }

    private static DynamicEnum Create(Type type, string name, BigInteger value) =>
        (DynamicEnum) Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, [name, value], null);

    private static Storage GetStorage(Type type) {
        lock (Storages) {
            if (!Storages.TryGetValue(type, out var storage))
                Storages.Add(type, storage = new Storage());
            return storage;
        }
    }

    private class Storage {
        public readonly List<DynamicEnum> Declared = new();
        public readonly Dictionary<string, DynamicEnum> ByName = new();
        public readonly Dictionary<BigInteger, DynamicEnum> ByValue = new();
        public int NextBit;
    }

}
