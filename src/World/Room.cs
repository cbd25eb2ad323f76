using System.Collections.Generic;
using System.Linq;
using MLEM.Extensions;
using MLEM.Misc;
using Microsoft.Xna.Framework;
using TinyLife.Objects;

namespace TinyLife.World
{
    public class Room
    {
        public readonly Map Map;
        public readonly int Floor;
        public readonly Point Center;
        public readonly HashSet<Point> Tiles;
        public readonly HashSet<MapSection> CoveredSections;

        private readonly object sectionLock;

        public bool FullyRoofed { get; private set; }
        public bool HasOpeningsToOutside { get; private set; }

        /// <summary>
        /// Shares the map's access lock so section enumeration is guarded the same way as map
        /// edits.
        /// </summary>
        internal Room(Map map, int floor, Point center, HashSet<Point> tiles, HashSet<MapSection> coveredSections)
        {
            this.Map = map;
            this.Floor = floor;
            this.Center = center;
            this.Tiles = tiles;
            this.CoveredSections = coveredSections;

            this.sectionLock = map.AccessLock;
        }

        /// <summary>
        /// Equal when the floor matches and both hold the same tile set; the count check first
        /// avoids the intersection for rooms of different size.
        /// </summary>
        public bool IsSameRoom(ICollection<Point> tiles, int floor)
        {
            if (tiles.Count != this.Tiles.Count || floor != this.Floor)
                return false;
            return this.Tiles.Intersect(tiles).Count() == this.Tiles.Count;
        }

        /// <summary>
        /// Returns false for an enclosure that holds a smaller room or leaks to the outside. Only
        /// on success are FullyRoofed and HasOpeningsToOutside refreshed.
        /// </summary>
        public bool Validate()
        {
            IEnumerable<Room> others;
            // The rooms are copied while the lock is held, so the enumeration below uses that copy.
            lock (this.sectionLock)
                others = this.CoveredSections.SelectMany(s => s.Rooms).ToList();

            // the room can't be valid if there already is a smaller one within this one
            foreach (var other in others)
            {
                // Only smaller rooms on the same floor matter; equal or larger rooms never
                // disqualify this one.
                if (other.Floor != this.Floor || other.Tiles.Count >= this.Tiles.Count)
                    continue;
                foreach (var pos in other.Tiles)
                {
                    if (this.Tiles.Contains(pos))
                        return false;
                }
            }

            // check that all walls in the room are closed off
            foreach (var pos in this.Tiles)
            {
                foreach (var dir in Direction2Helper.Adjacent)
                {
                    var newPos = pos + Direction2Helper.Offset(dir);
                    // Every tile edge leading out of the room must carry a wall, or the area is
                    // not enclosed.
                    if (!this.Tiles.Contains(newPos) && this.Map.GetWallBetween<Wall>(pos, newPos, this.Floor) == null)
                        return false;
                }
            }

            // A tile counts as covered by a roof, a floor tile above, or a fully roofed room on
            // the next floor up, which makes this recurse upward through stacked rooms.
            this.FullyRoofed = this.Tiles.All(p => this.Map.GetRoof(p, this.Floor + 1) != null || this.Map.GetTile(p, this.Floor + 1) != null || (this.Map.GetRoom(p, this.Floor + 1)?.FullyRoofed).GetValueOrDefault(false));
            // The returned side index faces into the room, so 1 - side is the tile beyond the
            // wall; an opening only counts when no room is there.
            this.HasOpeningsToOutside = this.GetWalls(true).Any(kv => kv.Item1.Opening != null && this.Map.GetRoom(kv.Item1.Positions[1 - kv.Item2], this.Floor) == null);
            return true;
        }

        /// <summary>
        /// Gets all walls of this room
        /// </summary>
        /// <param name="borderOnly">Whether to only get walls on the border of the room</param>
        public IEnumerable<(Wall, int)> GetWalls(bool borderOnly = false)
        {
            // The lock is held while the caller iterates, since this is an iterator; long work per
            // item delays other map access.
            lock (this.sectionLock)
            {
                foreach (var section in this.CoveredSections)
                {
                    foreach (var wallLike in section.WallLikes)
                    {
                        if (wallLike.Floor != this.Floor)
                            continue;
                        if (wallLike is not Wall wall)
                            continue;
                        // p1 tests Positions[1] and p2 tests Positions[0]; the returned index
                        // points at the side that lies inside.
                        var p1 = this.Tiles.Contains(wall.Positions[1]);
                        var p2 = this.Tiles.Contains(wall.Positions[0]);
                        if (!borderOnly && p1 && p2)
                        {
                            yield return (wall, 1);
                            yield return (wall, 0);
                        }
                        else if (!p1 && p2)
                        {
                            yield return (wall, 0);
                        }
                        else if (p1 && !p2)
                        {
                            yield return (wall, 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the rooms on the same floor that the given person can reach from this room by walking through an opening in one of its border walls
        /// </summary>
        public IEnumerable<Room> GetConnectedRooms(Person person)
        {
            return this.GetWalls(true)
                .Where(kv => kv.Item1.Opening != null && kv.Item1.Opening.CanWalkThrough(this.Map, kv.Item1, person))
                .Select(kv => this.Map.GetRoom(kv.Item1.Positions[1 - kv.Item2], this.Floor))
                .Where(r => r != null && r != this)
                .Distinct();
        }

        /// <summary>
        /// Gets references to all staircases in this specific room
        /// </summary>
        public IEnumerable<Stairs> GetStairs()
        {
            lock (this.sectionLock)
            {
                foreach (var section in this.CoveredSections)
                {
                    foreach (var furniture in section.Stairs)
                    {
                        if (furniture.Floor != this.Floor)
                            continue;
                        if (!this.Tiles.Contains(furniture.Position))
                            continue;
                        yield return furniture;
                    }
                }
            }
        }

        /// <summary>
        /// Gets references to all objects in this specific room
        /// </summary>
        public IEnumerable<T> GetObjects<T>() where T : MapObject
        {
            lock (this.sectionLock)
            {
                foreach (var section in this.CoveredSections)
                {
                    foreach (var obj in section.Objects)
                    {
                        if (obj is not T asT)
                            continue;
                        // Objects may sit on fractional floors, so the floor is rounded down
                        // before comparing.
                        if (obj.Floor.Floor() != this.Floor)
                            continue;
                        if (!this.Tiles.Contains(obj.Position.ToPoint()))
                            continue;
                        yield return asT;
                    }
                }
            }
        }

        /// <summary>
        /// Gets references to all lights in this specific room
        /// </summary>
        public IEnumerable<Light> GetLights()
        {
            lock (this.sectionLock)
            {
                foreach (var section in this.CoveredSections)
                {
                    foreach (var light in section.Lights)
                    {
                        if (light.Floor != this.Floor)
                            continue;
                        if (!this.Tiles.Contains(light.Position.ToPoint()))
                            continue;
                        yield return light;
                    }
                }
            }
        }

        /// <summary>
        /// Gets a decorative rating for this room, summing up the decorative rating of all items within this room
        /// </summary>
        public int GetDecorativeRating()
        {
            float value = 0;

            // Each inward wall face still on the default wallpaper costs a quarter point, so four
            // bare faces subtract one.
            foreach (var (wall, side) in this.GetWalls(false))
            {
                if (wall.Wallpapers[side].BaseName == "Default")
                    value -= 0.25f;
            }

            foreach (var obj in this.GetObjects<Furniture>())
                value += obj.GetDecorativeRating(this);

            // Rounded down, so small negative totals become -1.
            return value.Floor();
        }
    }
}
