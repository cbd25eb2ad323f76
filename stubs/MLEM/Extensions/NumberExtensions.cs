// Part of the replacement for the MLEM library, written from the game's calls.
using Microsoft.Xna.Framework;

namespace MLEM.Extensions;

public static class NumberExtensions
{
    public static int Floor(this float f) => (int)MathF.Floor(f);

    public static int Ceil(this float f) => (int)MathF.Ceiling(f);

    public static Vector2 FloorCopy(this Vector2 v) => new(MathF.Floor(v.X), MathF.Floor(v.Y));

    public static Vector3 FloorCopy(this Vector3 v) => new(MathF.Floor(v.X), MathF.Floor(v.Y), MathF.Floor(v.Z));

    /// <summary>Both coordinates multiplied by <paramref name="f"/>, truncated to ints.</summary>
    public static Point Multiply(this Point p, float f) => new((int)(p.X * f), (int)(p.Y * f));

    /// <summary>Both coordinates divided by <paramref name="f"/>, truncated to ints.</summary>
    public static Point Divide(this Point p, float f) => new((int)(p.X / f), (int)(p.Y / f));

    public static Rectangle OffsetCopy(this Rectangle r, Point offset) => new(r.X + offset.X, r.Y + offset.Y, r.Width, r.Height);

    /// <summary>Every integer point inside the rectangle (column by column).</summary>
    public static IEnumerable<Point> GetPoints(this Rectangle r)
    {
        for (var x = r.Left; x < r.Right; x++) {
            for (var y = r.Top; y < r.Bottom; y++)
                yield return new Point(x, y);
        }
    }

    /// <summary>Whether the two values differ by at most <paramref name="tolerance"/>.</summary>
    public static bool Equals(this float f, float other, float tolerance) => Math.Abs(f - other) <= tolerance;

    /// <summary>Whether both coordinates differ by at most <paramref name="tolerance"/>.</summary>
    public static bool Equals(this Vector2 v, Vector2 other, float tolerance) =>
        Math.Abs(v.X - other.X) <= tolerance && Math.Abs(v.Y - other.Y) <= tolerance;
}
