// Part of the replacement for the MLEM library, written from the game's calls.
using Microsoft.Xna.Framework;

namespace MLEM.Misc;

/// <summary>An axis-aligned rectangle with float coordinates.</summary>
public struct RectangleF : IEquatable<RectangleF>
{
    public static RectangleF Empty => default;

    public float X;
    public float Y;
    public float Width;
    public float Height;

    public RectangleF(float x, float y, float width, float height)
    {
        this.X = x;
        this.Y = y;
        this.Width = width;
        this.Height = height;
    }

    public RectangleF(Vector2 location, Vector2 size) : this(location.X, location.Y, size.X, size.Y) { }

    public float Left => this.X;
    public float Right => this.X + this.Width;
    public float Top => this.Y;
    public float Bottom => this.Y + this.Height;
    public bool IsEmpty => this.Width <= 0 || this.Height <= 0;
    public Vector2 Center => new(this.X + this.Width / 2, this.Y + this.Height / 2);

    public Vector2 Location {
        get => new(this.X, this.Y);
        set {
            this.X = value.X;
            this.Y = value.Y;
        }
    }

    public Vector2 Size {
        get => new(this.Width, this.Height);
        set {
            this.Width = value.X;
            this.Height = value.Y;
        }
    }

    /// <summary>The smallest rectangle that has both points as corners.</summary>
    public static RectangleF FromCorners(Vector2 corner1, Vector2 corner2)
    {
        var min = Vector2.Min(corner1, corner2);
        var max = Vector2.Max(corner1, corner2);
        return new RectangleF(min, max - min);
    }

    public static RectangleF Union(RectangleF a, RectangleF b)
    {
        var x = Math.Min(a.X, b.X);
        var y = Math.Min(a.Y, b.Y);
        return new RectangleF(x, y, Math.Max(a.Right, b.Right) - x, Math.Max(a.Bottom, b.Bottom) - y);
    }

    /// <summary>The overlap of both rectangles, or <see cref="Empty"/> if they don't overlap.</summary>
    public static RectangleF Intersect(RectangleF a, RectangleF b)
    {
        if (!a.Intersects(b))
            return Empty;
        var x = Math.Max(a.X, b.X);
        var y = Math.Max(a.Y, b.Y);
        return new RectangleF(x, y, Math.Min(a.Right, b.Right) - x, Math.Min(a.Bottom, b.Bottom) - y);
    }

    public bool Contains(float x, float y) => x >= this.X && x < this.Right && y >= this.Y && y < this.Bottom;
    public bool Contains(Vector2 value) => this.Contains(value.X, value.Y);
    public bool Contains(RectangleF value) => value.X >= this.X && value.Right <= this.Right && value.Y >= this.Y && value.Bottom <= this.Bottom;
    public bool Intersects(RectangleF value) => value.X < this.Right && this.X < value.Right && value.Y < this.Bottom && this.Y < value.Bottom;

    /// <summary>Grows this rectangle by the given amounts on each side (mutating).</summary>
    public void Inflate(float horizontalAmount, float verticalAmount)
    {
        this.X -= horizontalAmount;
        this.Y -= verticalAmount;
        this.Width += horizontalAmount * 2;
        this.Height += verticalAmount * 2;
    }

    public void Offset(Vector2 amount)
    {
        this.X += amount.X;
        this.Y += amount.Y;
    }

    public RectangleF OffsetCopy(Vector2 amount) => new(this.X + amount.X, this.Y + amount.Y, this.Width, this.Height);

    /// <summary>A copy shrunk by <paramref name="amount"/> on each side.</summary>
    public RectangleF Shrink(Vector2 amount) => new(this.X + amount.X, this.Y + amount.Y, this.Width - amount.X * 2, this.Height - amount.Y * 2);

    public static implicit operator RectangleF(Rectangle rect) => new(rect.X, rect.Y, rect.Width, rect.Height);

    public static explicit operator Rectangle(RectangleF rect) =>
        new((int)MathF.Floor(rect.X), (int)MathF.Floor(rect.Y), (int)MathF.Floor(rect.Width), (int)MathF.Floor(rect.Height));

    public static bool operator ==(RectangleF a, RectangleF b) => a.Equals(b);
    public static bool operator !=(RectangleF a, RectangleF b) => !a.Equals(b);
    public bool Equals(RectangleF other) => this.X == other.X && this.Y == other.Y && this.Width == other.Width && this.Height == other.Height;
    public override bool Equals(object obj) => obj is RectangleF other && this.Equals(other);
    public override int GetHashCode() => HashCode.Combine(this.X, this.Y, this.Width, this.Height);
    public override string ToString() => $"{{X:{this.X} Y:{this.Y} Width:{this.Width} Height:{this.Height}}}";
}
