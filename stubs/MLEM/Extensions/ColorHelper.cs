// Part of the replacement for the MLEM library, written from the game's calls.
using Microsoft.Xna.Framework;

namespace MLEM.Extensions;

public static class ColorHelper
{
    /// <summary>An opaque color from a 0xRRGGBB value.</summary>
    public static Color FromHexRgb(this int value) => new((value >> 16) & 0xFF, (value >> 8) & 0xFF, value & 0xFF, 255);

    /// <summary>The color with each of R, G and B inverted; alpha is kept.</summary>
    public static Color Invert(this Color color) => new(255 - color.R, 255 - color.G, 255 - color.B, color.A);

    /// <summary>Component-wise product of two colors (including alpha).</summary>
    public static Color Multiply(this Color color, Color other) => new(
        color.R * other.R / 255, color.G * other.G / 255, color.B * other.B / 255, color.A * other.A / 255);
}
