// Part of the replacement for the MLEM library, written from the game's calls.
namespace MLEM.Misc;

/// <summary>Space on the four sides of something, as used by UI padding.</summary>
public struct Padding : IEquatable<Padding>
{
    public static Padding Empty => default;

    public float Left;
    public float Right;
    public float Top;
    public float Bottom;

    public Padding(float left, float right, float top, float bottom)
    {
        this.Left = left;
        this.Right = right;
        this.Top = top;
        this.Bottom = bottom;
    }

    public Padding(float horizontal, float vertical) : this(horizontal, horizontal, vertical, vertical) { }

    public Padding(float all) : this(all, all, all, all) { }

    /// <summary>Left plus right.</summary>
    public float Width => this.Left + this.Right;
    /// <summary>Top plus bottom.</summary>
    public float Height => this.Top + this.Bottom;

    public static Padding operator +(Padding a, Padding b) => new(a.Left + b.Left, a.Right + b.Right, a.Top + b.Top, a.Bottom + b.Bottom);
    public static Padding operator -(Padding a, Padding b) => new(a.Left - b.Left, a.Right - b.Right, a.Top - b.Top, a.Bottom - b.Bottom);
    public static Padding operator *(Padding p, float scale) => new(p.Left * scale, p.Right * scale, p.Top * scale, p.Bottom * scale);
    public static bool operator ==(Padding a, Padding b) => a.Equals(b);
    public static bool operator !=(Padding a, Padding b) => !a.Equals(b);

    public bool Equals(Padding other) => this.Left == other.Left && this.Right == other.Right && this.Top == other.Top && this.Bottom == other.Bottom;
    public override bool Equals(object obj) => obj is Padding other && this.Equals(other);
    public override int GetHashCode() => HashCode.Combine(this.Left, this.Right, this.Top, this.Bottom);
    public override string ToString() => $"{{Left:{this.Left} Right:{this.Right} Top:{this.Top} Bottom:{this.Bottom}}}";
}
