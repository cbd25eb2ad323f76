/*
 * Defines spots on furniture that other furniture can be placed into, and factory methods that
 * build spot layouts for tables, counters, bars, shelves, desks and trees. Each spot pairs an
 * offset and height with a predicate over furniture types. Content is found later by searching the
 * map around the parent for objects that name both the parent and this spot. Most factories pass
 * their spots through AbstractSpot.SortDrawLayers before returning them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MLEM.Misc;
using TinyLife.World;

namespace TinyLife.Objects;

/// <summary>
/// Represents a spot on a <see cref="Furniture"/> object that allows for other furniture to be placed on top of it.
/// </summary>
public class ObjectSpot : AbstractSpot
{
    /// <summary>
    /// Type filter for this spot. IsContentAllowed combines it with the content type's own optional
    /// rule.
    /// </summary>
    protected readonly Predicate<FurnitureType> IsFurnitureAllowed;

    public ObjectSpot(Vector2 offset, Predicate<FurnitureType> isFurnitureAllowed, float yOffset = 0, params Direction2[] validDirections)
        : this(offset, offset, isFurnitureAllowed, yOffset, validDirections)
    {
    }

    public ObjectSpot(Vector2 offset, Vector2 visualOffset, Predicate<FurnitureType> isFurnitureAllowed, float yOffset = 0, params Direction2[] validDirections)
        : base(offset, visualOffset, yOffset, validDirections)
    {
        this.IsFurnitureAllowed = isFurnitureAllowed;
    }

    /// <summary>
    /// Finds content by area search rather than a stored list: objects near the parent whose
    /// ParentFurniture and ParentObjectSpot point back here.
    /// </summary>
    public IEnumerable<T> GetContents<T>(Furniture furniture, bool includeGroup = false) where T : Furniture
    {
        var realSize = furniture.Type.GetSize(furniture.Rotation).ToVector2();
        var personArea = new RectangleF(furniture.Position, realSize);
        // Grows the area by one tile on each side, because chair spots sit outside the footprint.
        // For example, TableSpots places them at -0.75 or size - 0.25.
        personArea.Inflate(1, 1);
        // With includeGroup, objects in other spots whose groups DoGroupsOverlap reports as
        // overlapping with this one are also returned.
        return furniture.Map.GetObjects<T>(personArea).Where(f => f.ParentFurniture == furniture && (f.ParentObjectSpot == this || (includeGroup && f.ParentObjectSpot.DoGroupsOverlap(this))));
    }

    /// <summary>
    /// A type that sets no IsAllowedInSpot callback is judged by this spot's predicate alone.
    /// </summary>
    public bool IsContentAllowed(Furniture furniture, FurnitureType content)
        => this.IsFurnitureAllowed(content) && (content.Settings.IsAllowedInSpot?.Invoke((furniture, this)) ?? true);

    /// <summary>
    /// Builds the layout for a size.X by size.Y table. There is a chair spot facing inward on each
    /// edge tile and a small-object spot on each tile. A table of at least 2x2 also gets a centre
    /// spot. A 2x2 table gives 4 + 4 + 4 + 1 = 13 spots.
    /// </summary>
    public static ObjectSpot[] TableSpots(Point size, float tabletopHeight = -10 / 16f, float drawLayer = 1f)
    {
        var spots = new List<ObjectSpot>();

        for (var x = 0; x < size.X; x++)
        {
            // The top row's chairs sit three quarters of a tile above and face down. The bottom
            // row's sit at size.Y - 0.25 and face up.
            spots.Add(new ObjectSpot(new Vector2(x, -0.75f), t => t.HasCategory(ObjectCategory.Chair), 0f, Direction2.Down));
            spots.Add(new ObjectSpot(new Vector2(x, size.Y - 1f / 4f), t => t.HasCategory(ObjectCategory.Chair), 0f, Direction2.Up));
        }

        for (var y = 0; y < size.Y; y++)
        {
            spots.Add(new ObjectSpot(new Vector2(-0.75f, y), t => t.HasCategory(ObjectCategory.Chair), 0f, Direction2.Right));
            spots.Add(new ObjectSpot(new Vector2(size.X - 1f / 4f, y), t => t.HasCategory(ObjectCategory.Chair), 0f, Direction2.Left));
        }

        for (var x = 0; x < size.X; x++)
        for (var y = 0; y < size.Y; y++)
            spots.Add(new ObjectSpot(new Vector2(x, y), t => t.HasCategory(ObjectCategory.SmallObject), tabletopHeight) { DrawLayer = _ => drawLayer });

        // The centre lies between tiles. On a 3x2 table it is at (1, 0.5).
        if (size.X > 1 && size.Y > 1)
            spots.Add(new ObjectSpot(new Vector2((size.X - 1) / 2f, (size.Y - 1) / 2f), t => t.HasCategory(ObjectCategory.SmallObject), tabletopHeight) { DrawLayer = _ => drawLayer });
        return AbstractSpot.SortDrawLayers(spots.ToArray());
    }

    /// <summary>
    /// Returns spots that represent 1 X Tile wide tables with a bench.
    /// </summary>
    public static ObjectSpot[] PicnicTableSpots(Point size, float drawLayer = 1f)
    {
        var spots = new List<ObjectSpot>();

        // There is one spot per column in each gap between rows, at y + 0.5. A size of (1, 3)
        // gives (0, 0.5) and (0, 1.5), and a size.Y of 1 gives no spots.
        for (var x = 0; x < size.X; x++)
        for (var y = 0; y < size.Y - 1; y++)
            spots.Add(new ObjectSpot(new Vector2(x, y + 0.5f), t => t.HasCategory(ObjectCategory.SmallObject), -12f / 16f) { DrawLayer = _ => drawLayer });
        return AbstractSpot.SortDrawLayers(spots.ToArray());
    }

    /// <summary>
    /// Returns a spot for a Counter with Small Objects.
    /// </summary>
    public static ObjectSpot[] CounterSpots(bool stove = false, float yOffset = -13f / 16f, float drawLayer = 2f)
        => new ObjectSpot[]
        {
            new(Vector2.Zero, f => !stove ? f.HasCategory(ObjectCategory.SmallObject | ObjectCategory.CounterObject) : f == FurnitureType.PreparedFood || f == FurnitureType.Pot, yOffset, Direction2.Up, Direction2.Down)
            {
                // With stove set, the spot accepts only prepared food or pots. Otherwise it checks
                // the combined SmallObject and CounterObject categories. The spot accepts both Up
                // and Down.
                DrawLayer = _ => drawLayer,
            },
        };

    /// <summary>
    /// Takes the non-stove counter spot and adds a chair spot three quarters of a tile below it,
    /// facing up.
    /// </summary>
    public static ObjectSpot[] BarSpots(float yOffset = -13f / 16f, float drawLayer = 1f)
        => ObjectSpot.CounterSpots(yOffset: yOffset, drawLayer: drawLayer)
                     .Append(new ObjectSpot(new Vector2(0, 3f / 4f), t => t.HasCategory(ObjectCategory.Chair), 0, Direction2.Up))
                     .ToArray();


    /// <summary>
    /// Returns a spot representing a single shelf.
    /// </summary>
    public static ObjectSpot[] SingleShelfSpots(float height = -13f / 16f, float drawLayer = 1f)
    {
        return new[]
        {
            // small objects
            new ObjectSpot(Vector2.Zero, f => f.HasCategory(ObjectCategory.SmallObject), height, Direction2.Up) { DrawLayer = _ => drawLayer },
        };
    }

    /// <summary>
    /// Returns spots representing shelves that are 2 spots wide (discarding spacing between columns).
    /// </summary>
    public static ObjectSpot[] DoubleShelfSpots(float height = 1f, float drawLayer = 1f)
    {
        // Two small-object spots near the left and right edges (groups 1 and 2) share the shelf
        // with a centred spot for small or large surface objects (group 3). The height is negated
        // into the y offset.
        return ObjectSpot.SortDrawLayers(new[]
        {
            // small objects
            new ObjectSpot(new Vector2(3f / 16f, 0), f => f.HasCategory(ObjectCategory.SmallObject), -height) { Group = 1, DrawLayer = _ => drawLayer },
            new ObjectSpot(new Vector2(13f / 16f, 0), f => f.HasCategory(ObjectCategory.SmallObject), -height) { Group = 2, DrawLayer = _ => drawLayer },

            // large objects
            new ObjectSpot(new Vector2(1 / 2f, 0), f => f.HasCategory(ObjectCategory.SmallObject | ObjectCategory.LargeSurfaceObject), -height, Direction2.Up, Direction2.Down) { Group = 3, DrawLayer = _ => drawLayer },
        });
    }

    /// <summary>
    /// Returns a spot for a Desk with a Chair and Small Objects, as well as a table top height for additional objects like a PC (<see cref="ObjectCategory"/>.<see cref="ObjectCategory.DeskObject"/> is also counted here).
    /// </summary>
    public static ObjectSpot[] DeskSpots(float yOffset = -10f / 16f, bool chairs = true, float drawLayer = 1f)
    {
        // Offsets are given in sixteenths of a tile. Chairs sit 12/16 in front of and behind the
        // desk's middle.
        var spots = new List<ObjectSpot>();
        if (chairs)
        {
            spots.Add(new ObjectSpot(new Vector2(8, 12) / 16f, f => f.HasCategory(ObjectCategory.Chair), 0, Direction2.Up));
            spots.Add(new ObjectSpot(new Vector2(8, -12) / 16f, f => f.HasCategory(ObjectCategory.Chair), 0, Direction2.Down));
        }

        // The main desk spot is centred at 8/16. The two small-object spots at -2/16 and 18/16
        // reach just past the tile's edges.
        spots.Add(new ObjectSpot(new Vector2(8, 0) / 16f, f => f.HasCategory(ObjectCategory.DeskObject | ObjectCategory.LargeSurfaceObject), yOffset, Direction2.Down, Direction2.Up) { DrawLayer = _ => drawLayer });
        // small objects
        spots.Add(new ObjectSpot(new Vector2(-2, 2) / 16f, f => f.HasCategory(ObjectCategory.SmallObject), yOffset, Direction2.Down, Direction2.Up) { DrawLayer = _ => drawLayer });
        spots.Add(new ObjectSpot(new Vector2(18, 2) / 16f, f => f.HasCategory(ObjectCategory.SmallObject), yOffset, Direction2.Down, Direction2.Up) { DrawLayer = _ => drawLayer });
        return AbstractSpot.SortDrawLayers(spots.ToArray());
    }

    /// <summary>
    /// A single spot for TreeDecor, by default two tiles above the base.
    /// </summary>
    public static ObjectSpot[] TreeSpots(float yOffset = -2, float drawLayer = 1f)
        => new ObjectSpot[]
        {
            new(Vector2.Zero, t => t.HasCategory(ObjectCategory.TreeDecor), yOffset)
            {
                DrawLayer = _ => drawLayer,
            },
        };

    /// <summary>
    /// Three small-object spots share one offset. Heights of -6/16, -1 and -26/16 stack upward, and
    /// the draw layers 0, 1 and 2 rise with them.
    /// </summary>
    internal static ObjectSpot[] ThreeLayerShelfSpots(Vector2 offset)
        => new ObjectSpot[]
        {
            new(offset, f => f.HasCategory(ObjectCategory.SmallObject), -6f / 16f)
            {
                DrawLayer = _ => 0,
            },
            new(offset, f => f.HasCategory(ObjectCategory.SmallObject), -1)
            {
                DrawLayer = _ => 1,
            },
            new(offset, f => f.HasCategory(ObjectCategory.SmallObject), -26f / 16f)
            {
                DrawLayer = _ => 2,
            },
        };
}
