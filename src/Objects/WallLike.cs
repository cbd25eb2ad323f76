/*
 * Base for objects that sit on the edge between two adjacent tiles on one floor and may carry an
 * Opening. Most geometry helpers choose which of the two tiles, and which side of it, to use from
 * the current camera rotation, so the same object draws and sorts differently under each rotation.
 * Adding or removing one marks both tiles dirty for pathfinding and informs nearby objects on the
 * same floor. Changing the opening revalidates rooms on both tiles.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using MLEM.Data.Json;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;
using MLEM.Misc;
using Newtonsoft.Json.Linq;
using TinyLife.Actions;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Objects;

[DataContract]
public abstract class WallLike : JsonTypeSafeGenericDataHolder
{
    [DataMember] public readonly Point[] Positions;
    [DataMember] public readonly int Floor;

    [DataMember(EmitDefaultValue = false)] public bool IsStatic = false;

    [DataMember] public Opening Opening { get; private set; }

    public WallLike(int floor, params Point[] positions)
    {
        if (positions.Length != 2)
            throw new ArgumentException($"Cannot create a wall with {positions.Length} positions");

        // The Manhattan distance must be exactly 1. For example, (2,3) and (2,4) pass, while the
        // diagonal pair (2,3) and (3,4) gives 2 and throws.
        if (Math.Abs(positions[1].X - positions[0].X) + Math.Abs(positions[1].Y - positions[0].Y) != 1)
            throw new ArgumentException(
                $"Cannot create a wall with two positions {positions[0]} and {positions[1]} that aren't adjacent");

        this.Positions = positions;
        this.Floor = floor;
    }

    public virtual void Draw(Map map, GameTime time, SpriteBatch batch, Vector2 drawPos, Color? overrideColor = null, bool drawOpening = true, bool isInWorld = true)
    {
        if (this.Opening != null & drawOpening)
        {
            var vertical = IsVerticalForCamera(IsVertical(this.Positions[0], this.Positions[1]));

            this.Opening.Draw(time, batch, map, this, drawPos, vertical, 1, overrideColor);
        }
    }

    public virtual float GetPrice()
    {
        return this.Opening?.GetPrice() ?? 0;
    }

    public virtual bool Validate(Map map)
    {
        if (this.Opening != null && !this.Opening.Validate(this, map))
            this.SetOpening(map, null);

        return true;
    }

    public virtual void OnAdded(Map map)
    {
        foreach (var pos in this.Positions)
            map.MarkDirtyForPathfinding(pos, this.Floor);

        this.NotifyNeighbors(map);
    }

    public virtual void OnRemoved(Map map)
    {
        foreach (var pos in this.Positions)
            map.MarkDirtyForPathfinding(pos, this.Floor);

        this.NotifyNeighbors(map);
    }

    public ActionInfo GetFreeActionSpotInfo(Map map, Person person)
    {
        // The tile whose centre is nearest the person is tried first. For example, a person at
        // (3.2,5.5) is 0.09 squared from (3.5,5.5) and 1.69 from (4.5,5.5), so tile (3,5) is tried
        // before tile (4,5).
        foreach (var pos in this.Positions.OrderBy(p => Vector2.DistanceSquared(p.ToVector2() + Vector2.One / 2f, person.Position)))
        {
            if (map.IsFreeSpot(pos, this.Floor))
                return new ActionInfo(person, map.Info.Name, pos.ToVector2() + Vector2.One / 2f, this.Floor, Guid.Empty, -1, this.Positions);
        }

        return null;
    }

    public void SetOpening(Map map, Opening opening)
    {
        this.Opening = opening;
        foreach (var pos in this.Positions)
        {
            map.ValidateRooms(pos, this.Floor);
            map.MarkDirtyForPathfinding(pos, this.Floor);
        }
    }

    public void NotifyNeighbors(Map map)
    {
        // The rectangle covers both tiles and is then grown by one tile on every side, so objects
        // touching either end are found.
        var rect = RectangleF.Union(new RectangleF(this.Positions[0].ToVector2(), Vector2.One), new RectangleF(this.Positions[1].ToVector2(), Vector2.One));
        rect.Inflate(1, 1);
        foreach (var wall in map.GetWalls<WallLike>(rect))
            if (wall.Floor == this.Floor)
                wall.OnNeighborChanged(map, this);
    }

    protected virtual void OnNeighborChanged(Map map, WallLike neighbor) { }

    public static float GetDepth(Map map, Point pos1, Point pos2, int floor, float offset = 0)
    {
        return map.GetDepth(GetCenterBottomPos(pos1, pos2), floor, offset);
    }

    public static int GetIndexForCamera(Point pos1, Point pos2)
    {
        // gt is true when pos1 lies after pos2 on an axis. The method returns 0 or 1, selecting
        // the tile that represents the object under the current rotation.
        var gt = pos1.X > pos2.X || pos1.Y > pos2.Y;
        var camera = Options.Instance.CameraRotation;
        // For example, with the camera facing Down and pos1 (2,0), pos2 (3,0), both sides of this
        // test are true, so the second formula compares gt false with false and returns 0,
        // selecting pos1.
        if (IsVertical(pos1, pos2) != (camera == Direction2.Down))
            return (gt != (camera is Direction2.Up or Direction2.Right)) ? 1 : 0;

        return (gt != (camera is Direction2.Up or Direction2.Left)) ? 1 : 0;
    }

    public static Point GetPositionForCamera(Point pos1, Point pos2)
    {
        return GetIndexForCamera(pos1, pos2) == 0 ? pos1 : pos2;
    }

    public static Vector2 GetCenterBottomPos(Point pos1, Point pos2)
    {
        var pos = GetPositionForCamera(pos1, pos2).ToVector2();
        // These offsets choose which edge of the selected tile the object lies on for each
        // rotation, and the 0.5 centres it along that edge.
        var (x, y) = Options.Instance.CameraRotation switch
        {
            Direction2.Down => (1, 1),
            Direction2.Left => (1, 0),
            Direction2.Right => (0, 1),
            _ => (0, 0),
        };

        return pos + (IsVertical(pos1, pos2) ? new Vector2(x, 0.5f) : new Vector2(0.5f, y));
    }

    public static bool IsVerticalForCamera(bool vertical)
    {
        // Turning the camera Left or Right swaps which orientation appears vertical on screen.
        return (Options.Instance.CameraRotation is Direction2.Right or Direction2.Left) != vertical;
    }

    /// <summary>
    /// Equal Y means the tiles lie side by side along X, so the shared edge runs along Y.
    /// </summary>
    public static bool IsVertical(Point pos1, Point pos2) => pos1.Y == pos2.Y;

    internal static Vector2 GetDrawPos(Point pos1, Point pos2, int floor) =>
        GetPositionForCamera(pos1, pos2).ToVector2().ToScreenPos(floor, true, true);
}
