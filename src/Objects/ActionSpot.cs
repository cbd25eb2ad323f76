/*
 * ActionSpot adds map queries and preset layouts to the base spot. GetFreeDirections first calls
 * GetOccupants, under the map's access lock, to rule out a spot another person holds. It then
 * tests each rotated valid direction for a free, walkable neighbouring tile. The static factories
 * build spot arrays for beds, cribs, benches, chairs, picnic tables, sinks and full grids. They
 * set DrawLayer delegates, Group bits and category restrictions through object initializers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Misc;
using TinyLife.World;

namespace TinyLife.Objects;

public class ActionSpot : AbstractSpot
{
    /// <summary>
    /// If set, only adds this spot if the category matches.
    /// Useful for tables, where we layout a lot of spots by default, but only want to show chairs when there is a chair next to it.
    /// </summary>
    public ObjectCategory? CategoryRestriction;

    /// <summary>
    /// Uses the walk offset as the visual offset too, with a height offset of 0.
    /// </summary>
    public ActionSpot(Vector2 offset, params Direction2[] validDirections) : this(offset, 0, validDirections) { }

    /// <summary>
    /// Passes the same offset twice, so the visual offset matches the walk offset.
    /// </summary>
    public ActionSpot(Vector2 offset, float yOffset, params Direction2[] validDirections) : this(offset, offset, yOffset, validDirections) { }

    public ActionSpot(Vector2 offset, Vector2 visualOffset, float yOffset, params Direction2[] validDirections) : base(offset, visualOffset, yOffset, validDirections) { }

    /// <summary>
    /// This is a lazy iterator: neither the occupancy check nor the tile checks run until a caller
    /// enumerates it. The spot tile is the walk location truncated by ToPoint. Each valid direction
    /// is rotated by the furniture's rotation, and the neighbour tile one step that way must be
    /// free and reachable from the spot tile. Both checks use the furniture's floor rounded by
    /// Floor().
    /// </summary>
    public IEnumerable<Direction2> GetFreeDirections(Furniture furniture, Person person)
    {
        // if any other person is already occupying this spot, it is not free
        if (this.GetOccupants(furniture, false, true).Any(p => p != person))
            yield break;

        var pos = this.GetLocation(furniture, false).ToPoint();
        foreach (var dir in this.GetValidDirections(furniture.Rotation))
        {
            var to = pos + dir.Offset();
            if (furniture.Map.IsFreeSpot(to, furniture.Floor.Floor()) && furniture.Map.CanWalkBetween(person, pos, furniture.Floor.Floor(), to, furniture.Floor.Floor()))
                yield return dir;
        }
    }

    /// <summary>
    /// Passes visualOnly and includeGroup unchanged to each person's IsOccupying. GetFreeDirections
    /// passes includeGroup as true, so people using a spot in the same group also block this spot.
    /// </summary>
    public IEnumerable<Person> GetOccupants(Furniture furniture, bool visualOnly = false, bool includeGroup = false)
    {
        // People are filtered under the map's access lock, and the result is collected before
        // the lock is released.
        lock (furniture.Map.AccessLock)
            return furniture.Map.InternalPeople.Where(p => p.IsOccupying(furniture, this, visualOnly, includeGroup)).ToList();
    }

    #region Predefined Lists

    /// <summary>
    /// DoGroupsOverlap tests the bitwise AND of two groups. All three single-bed spots share group
    /// 1, so any one of them blocks the other two. On a double bed the left sit and sleep spots use
    /// group 1 and the right ones use group 2. Since 1 &amp; 2 is 0, the two sides never block each
    /// other. Sleep height offsets work out to -7/8/2 = -0.4375 for a single bed and -12/16/2 =
    /// -0.375 for a double bed.
    /// </summary>
    public static ActionSpot[] BedSpots(bool single = false, float sleepDrawLayer = 3, float sitDrawLayer = 4)
    {
        if (single)
            return new[]
            {
                // left
                new ActionSpot(new Vector2(0f, 1f), new Vector2(-0.1875f, 0.8125f), -0.1875f, Direction2.Left)
                {
                    CategoryRestriction = ObjectCategory.Chair | ObjectCategory.BabySittable,
                    DrawLayer = _ => sitDrawLayer,
                    Group = 1
                },
                // right
                new ActionSpot(new Vector2(0f, 1f), new Vector2(0.0625f, 0.9375f), -0.3125f, Direction2.Right)
                {
                    CategoryRestriction = ObjectCategory.Chair | ObjectCategory.BabySittable,
                    DrawLayer = _ => sitDrawLayer,
                    Group = 1
                },
                // sleep on top
                new ActionSpot(new Vector2(0f, 1f), new Vector2(0, 0.75f), -7/8f / 2f, Direction2.Left, Direction2.Right)
                {
                    CategoryRestriction = ObjectCategory.SingleBed,
                    DrawLayer = _ => sleepDrawLayer,
                    Group = 1
                },
            };
        else
            return new[]
            {
                // left
                new ActionSpot(new Vector2(0f, 1f), -0.125f, Direction2.Left)
                {
                    CategoryRestriction = ObjectCategory.Chair | ObjectCategory.BabySittable,
                    DrawLayer = _ => sitDrawLayer,
                    Group = 1
                },
                // right
                new ActionSpot(new Vector2(1, 1f), -0.125f, Direction2.Right)
                {
                    CategoryRestriction = ObjectCategory.Chair | ObjectCategory.BabySittable,
                    DrawLayer = _ => sitDrawLayer,
                    Group = 2
                },
                // sleep on top
                new ActionSpot(new Vector2(0, 1f), new Vector2(0.25f, 0.75f), -12/16f / 2f, Direction2.Left)
                {
                    CategoryRestriction = ObjectCategory.DoubleBed,
                    DrawLayer = _ => sleepDrawLayer,
                    Group = 1
                },
                new ActionSpot(new Vector2(1, 1f), new Vector2(0.875f, 0.75f), -12/16f / 2f, Direction2.Right)
                {
                    CategoryRestriction = ObjectCategory.DoubleBed,
                    DrawLayer = _ => sleepDrawLayer,
                    Group = 2
                }
            };
    }

    /// <summary>
    /// The crib's only spot can be reached from the left or the right. VisualDirection is set to Up
    /// instead of taking its default, the first valid direction (Left). The height offset is
    /// -4/16/2 = -0.125.
    /// </summary>
    public static ActionSpot[] CribSpots(float drawLayer = 3) => new[]
    {
        new ActionSpot(new Vector2(0, 0.5f), new Vector2(0f, 0.625f), -4/16f / 2f, Direction2.Left, Direction2.Right)
        {
            VisualDirection = Direction2.Up,
            DrawLayer = _ => drawLayer
        }
    };

    /// <summary>
    /// Three-seater walk x offsets are 0.5, 1.0 and 1.5, and their visual x offsets are shifted
    /// right to 0.5625, 1.25 and 1.875. Only the outer seats also accept the Left or Right side.
    /// Neither layout sets Group, so all seats keep group 0 and DoGroupsOverlap never reports an
    /// overlap between them.
    /// </summary>
    public static ActionSpot[] BenchSpots(bool threeSeater = false, float drawLayer = 2)
    {
        if (threeSeater)
            return new[]
            {
                new ActionSpot(new Vector2(1 / 8f * 4, 0), new Vector2(1 / 8f * 4 + 1 / 16f, -2 / 16f / 2f), 0, Direction2.Up, Direction2.Left) { DrawLayer = _ => drawLayer },
                new ActionSpot(new Vector2(1 / 8f * 8, 0), new Vector2(1 / 8f * 8 + 4 / 16f, -2 / 16f / 2f), 0, Direction2.Up) { DrawLayer = _ => drawLayer },
                new ActionSpot(new Vector2(1 / 8f * 12, 0), new Vector2(1 / 8f *12 + 6 / 16f, -2 / 16f / 2f), 0, Direction2.Up, Direction2.Right) { DrawLayer = _ => drawLayer },
            };
        // Two-seater walk offsets are x = 0 and 13/16 = 0.8125, with visual x at 0.25 and 0.9375.
        // Every visual y is -2/16/2 = -0.0625.
        return new[]
        {
            new ActionSpot(Vector2.Zero, new Vector2(4 / 16f, -2 / 16f / 2f), 0, Direction2.Up, Direction2.Left){ DrawLayer = _ => drawLayer },
            new ActionSpot(new Vector2(1 / 16f * 13, 0), new Vector2(1 / 16f * 13 + 2 / 16f, -2 / 16f / 2f), 0, Direction2.Up, Direction2.Right){ DrawLayer = _ => drawLayer },
        };
    }

    /// <summary>
    /// A single seat at the origin that can be approached from every adjacent direction, with a
    /// height offset of -0.125.
    /// </summary>
    public static ActionSpot[] ChairSpots(float drawLayer = 1) => new[]
    {
        new ActionSpot(Vector2.Zero, -4/16f / 2f, Direction2Helper.Adjacent)
        {
            DrawLayer = _ => drawLayer
        },
    };

    /// <summary>
    /// For each column x, adds a chair-restricted spot on row 0 and another on row size.Y - 1, then
    /// a table-restricted spot on every tile. For example, size (2,3) gives 4 bench spots plus 6
    /// grid spots, 10 in all. The last row's layer is 1 minus the first row's, so exactly one of
    /// the two rows gets layer 1.
    /// </summary>
    public static ActionSpot[] PicnicTableSpots(Point size) => Enumerable.Range(0, size.X).SelectMany(x => new[]
    {
        new ActionSpot(new Vector2(x, 0), -4/16f / 2f, Direction2.Down, Direction2.Up) { DrawLayer = GetPicnicBenchDrawLayer, CategoryRestriction = ObjectCategory.Chair },
        new ActionSpot(new Vector2(x, size.Y - 1), -4/16f / 2f, Direction2.Up, Direction2.Down) { DrawLayer = f => 1 - GetPicnicBenchDrawLayer(f), CategoryRestriction = ObjectCategory.Chair },
    }).Concat(AllSpots(size, ObjectCategory.Table)).ToArray();
    /// <summary>
    /// One spot approached from Up, drawn left of its walk point and raised by -12/16 = -0.75.
    /// </summary>
    public static ActionSpot[] SinkSpots() => new[]
    {
        new ActionSpot(Vector2.Zero, new Vector2(-0.1875f, 1/16f), -12/16f, Direction2.Up),
    };

    /// <summary>
    /// Fills x-major: (0,0), (0,1), ... then (1,0). Each spot passes no directions, so the base
    /// constructor substitutes Direction2Helper.Adjacent. A size of 0 on either axis returns an
    /// empty array.
    /// </summary>
    public static ActionSpot[] AllSpots(Point size, ObjectCategory? categoryRestriction = null)
    {
        var spots = new List<ActionSpot>();
        for (var x = 0; x < size.X; x++)
        for (var y = 0; y < size.Y; y++)
            spots.Add(new ActionSpot(new Vector2(x, y)) { CategoryRestriction = categoryRestriction });
        return spots.ToArray();
    }
    #endregion

    /// <summary>
    /// Returns 0 or 1. For Up-rotated furniture it is 1 when the camera faces Right or Down; for
    /// any other rotation it is 1 when the camera faces Up or Right. For example, Left rotation
    /// with a Down camera gives 0.
    /// </summary>
    public static float GetPicnicBenchDrawLayer(Furniture furniture)
        => furniture.Rotation == Direction2.Up
            ? Options.Instance.CameraRotation is Direction2.Right or Direction2.Down ? 1 : 0
            : Options.Instance.CameraRotation is Direction2.Up or Direction2.Right ? 1 : 0;
}
