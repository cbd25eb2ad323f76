/*
 * A fence segment placed like a wall, drawn through its FenceType with a pole flag for each side.
 * Validate and neighbour changes recompute both flags from the fences and walls around the
 * segment. Whenever a flag changes, the surrounding walls are notified so their own flags are
 * re-evaluated in turn.
 */
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using TinyLife.World;

namespace TinyLife.Objects;

public class FenceWall : WallLike
{
    [DataMember]
    public readonly FenceType Type;
    [DataMember]
    public readonly int[] Colors;

    /// <summary>
    /// Both flags start false and only UpdateConnections sets them, so poles appear once the
    /// segment is validated.
    /// </summary>
    private bool hasPoleNeg, hasPolePos;

    public FenceWall(FenceType type, int[] colors, int floor, params Point[] positions) : base(floor, positions)
    {
        this.Type = type;
        this.Colors = colors;
    }

    public override void Draw(Map map, GameTime time, SpriteBatch batch, Vector2 drawPos, Color? overrideColor = null,
        bool drawOpening = true, bool isInWorld = true)
    {
        var vertical = IsVerticalForCamera(IsVertical(Positions[0], Positions[1]));
        this.Type.Draw(time, batch, map, Positions[0], Positions[1], this.Floor, drawPos, vertical, 1, this.hasPoleNeg, this.hasPolePos, this.Colors, Options.Instance.CameraRotation, overrideColor);

        base.Draw(map, time, batch, drawPos, overrideColor, drawOpening, isInWorld);
    }

    public override bool Validate(Map map)
    {
        if (base.Validate(map) && this.Type != null)
        {
            this.UpdateConnections(map);
            return true;
        }

        return false;
    }

    public override float GetPrice() => base.GetPrice() + this.Type.Price;

    protected override void OnNeighborChanged(Map map, WallLike neighbor)
    {
        this.UpdateConnections(map);
    }

    private void UpdateConnections(Map map)
    {
        var newNeg = this.ShouldHavePole(map, true);
        var newPos = this.ShouldHavePole(map, false);

        // Neighbours are notified only on an actual change, so chained re-evaluation stops once
        // every flag is settled.
        if (this.hasPoleNeg != newNeg || this.hasPolePos != newPos)
        {
            this.hasPoleNeg = newNeg;
            this.hasPolePos = newPos;
            this.NotifyNeighbors(map);
        }
    }

    private bool ShouldHavePole(Map map, bool negative)
    {
        var vertical = IsVertical(Positions[0], Positions[1]);
        // Both end points shift one tile in the direction set by vertical and negative. The
        // shifted segment, and the spans from each end to its shifted point, are then checked for
        // walls.
        var offset = (vertical ? new Point(0, 1) : new Point(1, 0)).Multiply(negative ? -1 : 1);

        if (map.GetWallBetween<FenceWall>(Positions[0] + offset, Positions[1] + offset, this.Floor) is { } neighborWall)
        {
            if (negative ? neighborWall.hasPolePos : neighborWall.hasPoleNeg)
                return false;
        }

        var wallAtCorner1 = map.GetWallBetween<WallLike>(Positions[0], Positions[0] + offset, this.Floor);
        var wallAtCorner2 = map.GetWallBetween<WallLike>(Positions[1], Positions[1] + offset, this.Floor);

        // Plain walls at both spans suppress the pole, and so does any neighbouring fence that
        // already holds a pole on the matching side.
        if (wallAtCorner1 is World.Wall && wallAtCorner2 is World.Wall)
            return false;

        if (wallAtCorner1 is FenceWall fw1)
        {
            if (negative != vertical ? fw1.hasPolePos : fw1.hasPoleNeg)
                return false;
        }

        if (wallAtCorner2 is FenceWall fw2)
        {
            if (negative == vertical ? fw2.hasPoleNeg : fw2.hasPolePos)
                return false;
        }

        return true;
    }
}
