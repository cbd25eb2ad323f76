// Part of the replacement for the MLEM library, written from the game's calls.
namespace MLEM.Extensions;

public static class CollectionExtensions
{
    /// <summary>
    /// Every combination of indices that picks one entry out of each inner collection, with the last index changing fastest.
    /// No collections give one empty combination; an empty inner collection gives none.
    /// </summary>
    public static IEnumerable<IEnumerable<int>> IndexCombinations<T>(this IEnumerable<IEnumerable<T>> things)
    {
        var counts = things.Select(t => t.Count()).ToArray();
        if (counts.Any(c => c <= 0))
            yield break;
        var current = new int[counts.Length];
        while (true) {
            yield return (int[])current.Clone();
            var i = counts.Length - 1;
            while (i >= 0 && ++current[i] >= counts[i]) {
                current[i] = 0;
                i--;
            }
            if (i < 0)
                yield break;
        }
    }
}
