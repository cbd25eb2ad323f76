// Part of the replacement for the MLEM library, written from the game's calls.
namespace MLEM.Misc;

/// <summary>
/// A deterministic seed built from values that are added one after another: the same values in the same order
/// always give the same seed, in every run.
/// </summary>
public readonly struct SeedSource
{
    private readonly int value;

    private SeedSource(int value)
    {
        this.value = value;
    }

    public SeedSource Add(int value) => new(Mix(this.value * 31 + value));

    public SeedSource Add(float value) => this.Add(BitConverter.SingleToInt32Bits(value));

    public SeedSource Add(string value)
    {
        // string.GetHashCode is randomized per process, so hash the characters ourselves
        var ret = this.Add(value?.Length ?? -1);
        if (value != null) {
            foreach (var c in value)
                ret = ret.Add(c);
        }
        return ret;
    }

    public SeedSource Add(Guid value)
    {
        var ret = this;
        var bytes = value.ToByteArray();
        for (var i = 0; i < bytes.Length; i += 4)
            ret = ret.Add(BitConverter.ToInt32(bytes, i));
        return ret;
    }

    /// <summary>Adds an object through its own hash code (strings and Guids are hashed by content).</summary>
    public SeedSource Add(object value) => value switch {
        null => this.Add(0),
        string s => this.Add(s),
        Guid g => this.Add(g),
        int i => this.Add(i),
        float f => this.Add(f),
        _ => this.Add(value.GetHashCode())
    };

    /// <summary>A new source derived from this one, for a second independent value from the same inputs.</summary>
    public SeedSource Rotate() => new(Mix(this.value ^ unchecked((int)0x9E3779B9)));

    public int Get() => this.value;

    public Random Random() => new(this.value);

    // murmur3 finalizer
    internal static int Mix(int v)
    {
        unchecked {
            var h = (uint)v;
            h ^= h >> 16;
            h *= 0x85EBCA6B;
            h ^= h >> 13;
            h *= 0xC2B2AE35;
            h ^= h >> 16;
            return (int)h;
        }
    }
}

/// <summary>Single random values taken from a <see cref="SeedSource"/>, without creating a <see cref="System.Random"/>.</summary>
public static class SingleRandom
{
    /// <summary>A float in [0, 1) determined by <paramref name="source"/>.</summary>
    public static float Single(SeedSource source) => (SeedSource.Mix(source.Get()) & 0xFFFFFF) / (float)(1 << 24);

    /// <summary>A float in [<paramref name="min"/>, <paramref name="max"/>) determined by <paramref name="source"/>.</summary>
    public static float Single(float min, float max, SeedSource source) => min + Single(source) * (max - min);

    /// <summary>An entry chosen with a probability proportional to its weight, determined by <paramref name="source"/>.</summary>
    public static T GetRandomWeightedEntry<T>(IList<T> entries, Func<T, float> weightFunc, SeedSource source) =>
        Extensions.RandomExtensions.PickWeighted(entries, weightFunc, Single(source));
}
