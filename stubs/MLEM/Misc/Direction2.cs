// Part of the replacement for the MLEM library, written from the game's calls.
using Microsoft.Xna.Framework;

namespace MLEM.Misc;

/// <summary>A cardinal or diagonal direction. <see cref="None"/> is 0, so an unset value reads as no direction.</summary>
public enum Direction2
{
    None,
    Up,
    Right,
    Down,
    Left,
    UpRight,
    DownRight,
    DownLeft,
    UpLeft
}

public static class Direction2Helper
{
    /// <summary>The four cardinal directions, clockwise from <see cref="Direction2.Up"/>.</summary>
    public static readonly Direction2[] Adjacent = { Direction2.Up, Direction2.Right, Direction2.Down, Direction2.Left };
    /// <summary>All eight directions, clockwise from <see cref="Direction2.Up"/>.</summary>
    public static readonly Direction2[] AllExceptNone = {
        Direction2.Up, Direction2.UpRight, Direction2.Right, Direction2.DownRight,
        Direction2.Down, Direction2.DownLeft, Direction2.Left, Direction2.UpLeft
    };

    // position of each direction in AllExceptNone (45° steps clockwise from Up), -1 for None
    private static int Step(Direction2 dir) => dir == Direction2.None ? -1 : Array.IndexOf(AllExceptNone, dir);

    private static Direction2 FromStep(int step) => AllExceptNone[((step % 8) + 8) % 8];

    public static Point Offset(this Direction2 dir) => dir switch {
        Direction2.Up => new Point(0, -1),
        Direction2.Right => new Point(1, 0),
        Direction2.Down => new Point(0, 1),
        Direction2.Left => new Point(-1, 0),
        Direction2.UpRight => new Point(1, -1),
        Direction2.DownRight => new Point(1, 1),
        Direction2.DownLeft => new Point(-1, 1),
        Direction2.UpLeft => new Point(-1, -1),
        _ => Point.Zero
    };

    public static bool IsDiagonal(this Direction2 dir) => Step(dir) % 2 == 1;

    public static Direction2 Opposite(this Direction2 dir) => dir == Direction2.None ? dir : FromStep(Step(dir) + 4);

    public static Direction2 RotateCw(this Direction2 dir, bool fortyFiveDegrees = false) =>
        dir == Direction2.None ? dir : FromStep(Step(dir) + (fortyFiveDegrees ? 1 : 2));

    public static Direction2 RotateCcw(this Direction2 dir, bool fortyFiveDegrees = false) =>
        dir == Direction2.None ? dir : FromStep(Step(dir) - (fortyFiveDegrees ? 1 : 2));

    /// <summary>Rotates <paramref name="dir"/> by the angle that lies between <paramref name="start"/> and <paramref name="other"/>.</summary>
    public static Direction2 RotateBy(this Direction2 dir, Direction2 other, Direction2 start = Direction2.Up)
    {
        if (dir == Direction2.None || other == Direction2.None || start == Direction2.None)
            return dir;
        return FromStep(Step(dir) + Step(other) - Step(start));
    }

    /// <summary>The cardinal direction of the dominant axis of <paramref name="offset"/>, or <see cref="Direction2.None"/> for a zero vector.</summary>
    public static Direction2 To90Direction(this Vector2 offset)
    {
        if (offset.X == 0 && offset.Y == 0)
            return Direction2.None;
        if (Math.Abs(offset.X) > Math.Abs(offset.Y))
            return offset.X > 0 ? Direction2.Right : Direction2.Left;
        return offset.Y > 0 ? Direction2.Down : Direction2.Up;
    }
}
