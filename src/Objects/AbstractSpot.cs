using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Misc;

namespace TinyLife.Objects;

/// <summary>
/// An object spot.
/// </summary>
public abstract class AbstractSpot
{
    protected readonly Direction2[] ValidDirections;

    // offset relative to position used to walk to
    protected internal Vector2 Offset;
    // offset relative to position used for drawing people
    protected internal Vector2 VisualOffset;

    public float YOffset { get; internal set; }

    /// <summary>
    /// The id of any group this spot has when used for actions, meaning no two people using the same group can use this spot.
    /// This should only be not zero when the spot is usually used for multiple people, e.g. Bench.
    /// </summary>
    public int Group { get; init; } = 0;

    /// <summary>
    /// The rotation the spot should draw the person at, by default same as the first direction of <see cref="ValidDirections"/>
    /// </summary>
    public Direction2 VisualDirection { get; init; }

    /// <summary>
    /// A spot counts as on the ground only with no height and a visual offset matching the walk
    /// offset within 0.001.
    /// </summary>
    public bool IsOnGround => this.YOffset == 0 && this.VisualOffset.Equals(this.Offset, 0.001f);

    public Func<Furniture, float> DrawLayer = _ => 0;

    protected AbstractSpot(Vector2 offset, Vector2 visualOffset, float yOffset, Direction2[] validDirections)
    {
        this.Offset = offset;
        this.VisualOffset = visualOffset;
        this.YOffset = yOffset;
        // An empty direction list means any adjacent direction, so spots built without directions
        // are still usable.
        this.ValidDirections = validDirections.Length == 0 ? Direction2Helper.Adjacent : validDirections;
        // The visual direction defaults to the first valid direction; initializers may override it
        // afterwards.
        this.VisualDirection = this.ValidDirections.First();
    }

    public IEnumerable<Direction2> GetValidDirections(Direction2 rotation)
    {
        foreach (var dir in this.ValidDirections)
            yield return dir.RotateBy(rotation);
    }

    public Direction2 GetVisualDirection(Direction2 rotation) => this.VisualDirection.RotateBy(rotation);

    public Vector2 GetLocation(Furniture furniture, bool visual = false)
    {
        var offset = visual ? this.VisualOffset : this.Offset;
        // Both offsets are rotated with the furniture's rotation, so the same spot follows the
        // object when it is turned.
        return furniture.Position + furniture.Type.GetRotatedOffset(offset, furniture.Rotation, furniture.Rotation);
    }

    /// <summary>
    /// Groups are bit masks: spots overlap when they share any bit, so group 0 never overlaps
    /// anything.
    /// </summary>
    public bool DoGroupsOverlap(AbstractSpot other)
        => (this.Group & other.Group) != 0;

    /// <summary>
    /// Sorts the draw layers of spots based on the people's depth positions
    /// This is important for spots such as the top bunk bed spots, so that people can be drawn behind/before the bed
    /// </summary>
    public static T[] SortDrawLayers<T>(T[] spots) where T : AbstractSpot
    {
        foreach (var spot in spots)
        {
            // Ground spots keep their original draw layer; only raised spots are reordered by
            // depth.
            if (!spot.IsOnGround)
            {
                // The previous layer function is captured so the depth-based fraction is added on
                // top of it instead of replacing it.
                var old = spot.DrawLayer;
                spot.DrawLayer = f =>
                {
                    var order = 0;
                    // Spots are ranked by the depth of their visual location on each call, so the
                    // order follows camera rotation.
                    foreach (var s in spots.OrderBy(s => f.Map.GetDepth(s.GetLocation(f, true))))
                    {
                        if (spot == s)
                            break;
                        order++;
                    }

                    // each spot contributes to drawing order:
                    // 0 spots: +0 to depth
                    // 1 spot: +0 to depth
                    // 2 spots: +0, +0.5 to depth
                    // 3 spots: +0, +0.33, +0.66 to depth
                    // 4 spots: +0, +0.25, +0.5, +0.75 to depth
                    return (old?.Invoke(f) ?? 0) + (order / (float)spots.Length);
                };
            }
        }

        // The same array is returned with its spots' draw layers changed in place.
        return spots;
    }
}
