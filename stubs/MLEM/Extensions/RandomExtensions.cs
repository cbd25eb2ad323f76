// Part of the replacement for the MLEM library, written from the game's calls.
namespace MLEM.Extensions;

// There is deliberately no `params T[]` overload of GetRandomEntry: it would capture calls with a list,
// binding T to the list type and returning the whole list.
public static class RandomExtensions
{
    /// <summary>A float in [0, <paramref name="max"/>).</summary>
    public static float NextSingle(this Random random, float max) => random.NextSingle() * max;

    /// <summary>A float in [<paramref name="min"/>, <paramref name="max"/>).</summary>
    public static float NextSingle(this Random random, float min, float max) => min + random.NextSingle() * (max - min);

    public static T GetRandomEntry<T>(this Random random, IList<T> entries) => entries[random.Next(entries.Count)];

    public static T GetRandomEntry<T>(this Random random, IEnumerable<T> entries) => random.GetRandomEntry((IList<T>)entries.ToList());

    /// <summary>An entry chosen with a probability proportional to its weight.</summary>
    public static T GetRandomWeightedEntry<T>(this Random random, IEnumerable<T> entries, Func<T, float> weightFunc) =>
        PickWeighted(entries as IList<T> ?? entries.ToList(), weightFunc, random.NextSingle());

    // picks the entry whose slice of the weight total holds value * total (value in [0, 1))
    internal static T PickWeighted<T>(IList<T> entries, Func<T, float> weightFunc, float value)
    {
        var weights = new float[entries.Count];
        var total = 0F;
        for (var i = 0; i < entries.Count; i++)
            total += weights[i] = Math.Max(0, weightFunc(entries[i]));
        var goal = value * total;
        var current = 0F;
        for (var i = 0; i < entries.Count; i++) {
            current += weights[i];
            if (goal < current)
                return entries[i];
        }
        // all weights zero (or rounding at the very end): the last entry with weight, else the last entry
        for (var i = entries.Count - 1; i >= 0; i--) {
            if (weights[i] > 0)
                return entries[i];
        }
        return entries[entries.Count - 1];
    }
}
