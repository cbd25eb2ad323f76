/*
 * Draws an older kind of fence piece that adds a connector sprite towards each adjacent tile
 * holding a matching fence with no wall in between. Validate and neighbour changes recompute the
 * list of connected directions and mark the object for redrawing. Draw then layers one connector
 * per stored direction over the normal furniture sprite. Until the first recompute the list is
 * null, and only the base sprite is drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Textures;
using TinyLife.World;

namespace TinyLife.Objects;

[Obsolete("Use the new FenceWall system instead")]
public class Fence : Furniture
{
    private readonly Dictionary<Direction2, TextureRegion[]> connectedTextures;
    private Direction2[] connectedDirections;

    public Fence(Guid id, FurnitureType type, int[] colors, Map map, Vector2 pos, float floor) : base(id, type, colors, map, pos, floor)
    {
        // Connector textures are loaded from the type's texture name plus "Connected" and are
        // keyed by direction.
        this.connectedTextures = FurnitureType.GetTextures($"{type.Settings.TextureName}Connected", 1);
    }

    public override void Draw(GameTime time, object batch, Vector2 pos, float floor, Vector2 drawPos,
        Color? overrideColor, Direction2 rotation, int[] colors, float drawScale, bool pivot, ParentInfo parent,
        float depthOffset, List<MLEM.Graphics.StaticSpriteBatch.Item> items)
    {
        base.Draw(time, batch, pos, floor, drawPos, overrideColor, rotation, colors, drawScale, pivot, parent,
            depthOffset, items);
        if (this.connectedDirections != null)
        {
            // The pivot shift applies only to the connector layers, because the base sprite has
            // already been drawn at the unshifted position.
            if (pivot)
                drawPos -= this.Type.GetReferenceTexture(rotation).PivotPixels;
            foreach (var directionBase in this.connectedDirections)
            {
                // Directions are stored in map terms and turned by the camera rotation here, so a
                // camera turn needs no recompute.
                var dir = Direction2Helper.RotateBy(directionBase, Options.Instance.CameraRotation, Direction2.Up);
                var tex = this.connectedTextures[dir];
                // Right and Down connectors get a larger depth offset (0.4) than Up and Left
                // (0.2), and any other direction throws.
                var offsetZ = dir switch
                {
                    Direction2.Up => 0.2f,
                    Direction2.Right => 0.4f,
                    Direction2.Down => 0.4f,
                    Direction2.Left => 0.2f,
                    _ => throw new IndexOutOfRangeException()
                };

                this.Type.DrawLayers(this.Map, pos, floor, batch, drawPos, rotation, tex, colors, drawScale, items, pivot, parent, overrideColor, depthOffset + offsetZ);
            }
        }
    }

    public override bool Validate()
    {
        this.UpdateConnections();
        ProgramConfig.Logger.Debug($"Still using legacy fence {this.Type.Settings.Name} at {this.Position}");
        return base.Validate();
    }

    protected override void OnNeighborChanged(Furniture neighbor)
    {
        this.UpdateConnections();
    }

    /// <summary>
    /// Should this furniture connect to the <paramref name="neighbor"/> furniture?
    /// The basic logic just checks for the same type, but this can be overridden to implement other custom conditions.
    /// </summary>
    protected virtual bool ShouldConnectTo(Furniture neighbor)
    {
        return neighbor.Type == this.Type;
    }

    private void UpdateConnections()
    {
        this.connectedDirections = Direction2Helper.Adjacent.Select(d =>
            {
                var checkPos = this.Position + d.Offset().ToVector2();
                // check for walls in the way of the neighbour direction
                if (this.Map.GetWallBetween<WallLike>(this.Position.ToPoint(), checkPos.ToPoint(), this.Floor.Floor()) != null)
                    return Direction2.None;
                var area = new RectangleF(checkPos, Vector2.Zero);

                // Only furniture on exactly the same floor counts, so a matching piece on another
                // storey does not connect.
                var neighbours = this.Map.GetObjects<Furniture>(area).Where(f => f.Floor == this.Floor);
                if (!neighbours.Any(ShouldConnectTo))
                    return Direction2.None;
                return d;
            })
            .Where(d => d != Direction2.None)
            .ToArray();
        this.Map.MarkObjectDirtyForDrawing(this);
    }
}
