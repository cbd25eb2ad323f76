using System.Linq;
using Microsoft.Xna.Framework;
using TinyLife.Objects;

namespace TinyLife.World;

public partial class Lot
{
    /// <summary>
    /// Returns the front door of this lot: a <see cref="Door"/> on the ground floor that leads from a room inside this lot to the outside.
    /// Of several such doors, the one whose outside tile is closest to a road is chosen.
    /// The returned position is the center of the tile in front of the door, outside.
    /// If this lot has no such door, the returned door is null.
    /// </summary>
    public (WallLike door, Vector2 pos) GetFrontDoor()
    {
        var roads = this.Map.GetRoads().ToList();
        WallLike bestDoor = null;
        var bestPos = Point.Zero;
        var bestDistance = float.MaxValue;
        foreach (var wall in this.GetWalls<WallLike>())
        {
            if (wall.Floor != 0 || wall.Opening is not Door)
                continue;
            for (var side = 0; side < 2; side++)
            {
                var inside = wall.Positions[side];
                var outside = wall.Positions[1 - side];
                if (!this.Area.Contains(inside) || this.Map.GetRoom(inside, 0) == null || this.Map.GetRoom(outside, 0) != null)
                    continue;
                var distance = roads.Count > 0 ? roads.Min(r => Vector2.DistanceSquared(r.ToVector2(), outside.ToVector2())) : 0;
                if (distance < bestDistance)
                {
                    bestDoor = wall;
                    bestPos = outside;
                    bestDistance = distance;
                }
            }
        }
        return (bestDoor, bestDoor != null ? bestPos.ToVector2() + Vector2.One / 2 : Vector2.Zero);
    }
}
