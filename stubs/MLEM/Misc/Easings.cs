// Part of the replacement for the MLEM library, written from the game's calls.
namespace MLEM.Misc;

/// <summary>Easing functions that map a progress of 0..1 to an output that starts at 0 and ends at 1, plus combinators.</summary>
public static class Easings
{
    public delegate float Easing(float percentage);

    private const float BackC1 = 1.70158F;
    private const float BackC3 = BackC1 + 1;

    public static readonly Easing One = p => 1;
    public static readonly Easing InSine = p => 1 - MathF.Cos(p * MathF.PI / 2);
    public static readonly Easing OutSine = p => MathF.Sin(p * MathF.PI / 2);
    public static readonly Easing InOutSine = p => -(MathF.Cos(p * MathF.PI) - 1) / 2;
    public static readonly Easing OutQuad = p => 1 - (1 - p) * (1 - p);
    public static readonly Easing OutExpo = p => p >= 1 ? 1 : 1 - MathF.Pow(2, -10 * p);
    public static readonly Easing InBack = p => BackC3 * p * p * p - BackC1 * p * p;
    public static readonly Easing OutBack = p => 1 + BackC3 * MathF.Pow(p - 1, 3) + BackC1 * MathF.Pow(p - 1, 2);

    /// <summary>Maps the output range 0..1 of <paramref name="e"/> to <paramref name="start"/>..<paramref name="end"/>.</summary>
    public static Easing ScaleOutput(this Easing e, float start, float end) => p => start + e(p) * (end - start);

    /// <summary>Plays the input backwards: the output goes from e(1) to e(0).</summary>
    public static Easing ReverseInput(this Easing e) => p => e(1 - p);

    /// <summary>Flips the output: 1 - e(p).</summary>
    public static Easing ReverseOutput(this Easing e) => p => 1 - e(p);

    /// <summary>Plays <paramref name="e"/> forwards over the first half and backwards over the second half.</summary>
    public static Easing AndReverse(this Easing e) => p => p <= 0.5F ? e(p * 2) : e(2 - p * 2);

    /// <summary>Plays <paramref name="e"/> over the first half and <paramref name="other"/> over the second half.</summary>
    public static Easing AndThen(this Easing e, Easing other) => p => p <= 0.5F ? e(p * 2) : other((p - 0.5F) * 2);
}
