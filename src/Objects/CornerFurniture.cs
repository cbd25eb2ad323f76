using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Textures;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Objects;

/// <summary>
/// Furniture that can adjust its appearance slightly based on the neighbors of it, to form neat corners.
/// </summary>
public class CornerFurniture : Furniture
{
    private readonly Dictionary<Direction2, TextureRegion[]> cornerTextures;
    private Direction2 cornerType;

    public CornerFurniture(Guid id, FurnitureType type, int[] colors, Map map, Vector2 pos, float floor) : base(id, type, colors, map, pos, floor)
    {
        // Corner textures are loaded under the base texture name plus "Corner", with one layer per
        // colour map entry.
        this.cornerTextures = FurnitureType.GetTextures($"{type.Settings.TextureName}Corner", type.Settings.ColorMap.Length);
    }

    /// <summary>
    /// Should this furniture connect to the <paramref name="neighbor"/> furniture?
    /// The basic logic just checks for the same type, but this can be overridden to implement other custom conditions.
    /// </summary>
    protected virtual bool ShouldConnectTo(Furniture neighbor)
    {
        return neighbor.Type == this.Type;
    }

    /// <summary>
    /// Get the final corner status, based on the rotations of all adjacent neighbors that should connect
    /// </summary>
    protected virtual Direction2 GetCornerStatus(Dictionary<Direction2, Direction2> neighborRotations)
    {
        // Needs a vertical run above or below and a horizontal run to one side; the result picks
        // which of the four corner textures to use, and the Up check comes first.
        if (neighborRotations[Direction2.Up].IsVertical())
        {
            if (neighborRotations[Direction2.Left].IsHorizontal())
                return Direction2.Up;

            if (neighborRotations[Direction2.Right].IsHorizontal())
                return Direction2.Right;
        }
        else if (neighborRotations[Direction2.Down].IsVertical())
        {
            if (neighborRotations[Direction2.Left].IsHorizontal())
                return Direction2.Left;

            if (neighborRotations[Direction2.Right].IsHorizontal())
                return Direction2.Down;
        }

        return Direction2.None;
    }

    public override void Draw(GameTime time, object batch, Vector2 pos, float floor, Vector2 drawPos, Color? overrideColor,
        Direction2 rotation, int[] colors, float drawScale, bool pivot, ParentInfo parent, float depthOffset,
        List<MLEM.Graphics.StaticSpriteBatch.Item> items)
    {
        // Corner texture keys are world directions, so they are turned by the camera rotation;
        // without a corner the normal texture for the object's own rotation is used.
        var cornerTex = this.cornerType == Direction2.None
            ? this.Type.Textures[rotation]
            : this.cornerTextures[Direction2Helper.RotateBy(this.cornerType, Options.Instance.CameraRotation,
                Direction2.Up)];

        this.Type.DrawLayers(this.Map, pos, floor, batch, drawPos, rotation, cornerTex, colors, drawScale, items, pivot, parent, overrideColor, depthOffset);

        if (CanBeDirty && Dirty)
            this.Type.DrawDirtyOverlay(this.Map, pos, floor, batch, drawPos, rotation, drawScale, items, overrideColor, pivot, parent, depthOffset);
    }

    protected override void OnNeighborChanged(Furniture neighbor)
    {
        this.UpdateCornerStatus();
    }

    public override bool Validate()
    {
        this.UpdateCornerStatus();
        return base.Validate();
    }

    private void UpdateCornerStatus()
    {
        // A wall between the tiles blocks a connection, so pieces either side of a wall never form
        // a corner.
        var neighborRotations = Direction2Helper.Adjacent.ToDictionary(d => d, d =>
        {
            var checkPos = this.Position + d.Offset().ToVector2();
            // check for walls in the way of the neighbour direction
            if (this.Map.GetWallBetween<WallLike>(this.Position.ToPoint(), checkPos.ToPoint(), this.Floor.Floor()) != null)
                return Direction2.None;
            // A zero-size area at the neighbour tile finds the objects at that position; only the
            // first connecting one is used.
            var area = new RectangleF(checkPos, Vector2.Zero);

            var neighbours = this.Map.GetObjects<Furniture>(area);
            var neighbor = neighbours.FirstOrDefault(ShouldConnectTo);
            return neighbor?.Rotation ?? Direction2.None;
        });

        this.cornerType = this.GetCornerStatus(neighborRotations);
        // The cached cornerType only shows after a redraw, so the object is marked for redrawing
        // each time it changes.
        this.Map.MarkObjectDirtyForDrawing(this);
    }

    /// <summary>
    /// Counter that only extends left and right and not up and down, while also being compatible with stoves and vise versa
    /// </summary>
    public class Counter : CornerFurniture
    {
        public Counter(Guid id, FurnitureType type, int[] colors, Map map, Vector2 pos, float floor) : base(id, type, colors, map, pos, floor)
        {
        }

        protected override bool ShouldConnectTo(Furniture neighbor)
        {
            // Stoves count as counters, so a row of counters can turn a corner around a stove.
            return neighbor.Type.HasCategory(ObjectCategory.Counter) || neighbor.Type.HasCategory(ObjectCategory.Stove);
        }

        protected override Direction2 GetCornerStatus(Dictionary<Direction2, Direction2> neighborRotations)
        {
            // A corner forms only when the neighbours above or below face the side neighbour and
            // that side neighbour faces back; the check above wins over the one below.
            return neighborRotations[Direction2.Up] switch
            {
                Direction2.Right when neighborRotations[Direction2.Right] == Direction2.Up => Direction2.Right,
                Direction2.Left when neighborRotations[Direction2.Left] == Direction2.Up => Direction2.Up,
                _ => neighborRotations[Direction2.Down] switch
                {
                    Direction2.Right when neighborRotations[Direction2.Right] == Direction2.Down => Direction2.Down,
                    Direction2.Left when neighborRotations[Direction2.Left] == Direction2.Down => Direction2.Left,
                    _ => Direction2.None
                }
            };
        }
    }
}
