/*
 * Stores one square block of the map: a Size-by-Size grid of ground tiles, sparse grids for floors
 * 1 to 4, and serialized lists of walls, stairs, objects and roofs, plus runtime-only sets for
 * rooms, lights and drawing. World tile positions become grid indices by subtracting Pos, the
 * section's corner in tile coordinates. After deserialization, ValidateEarly attaches the map,
 * registers objects and fills empty ground cells. Validate then removes invalid content, rebuilds
 * outdated furniture and moves legacy walls into WallLikes. Upper-floor tile changes, wall updates
 * and object changes call into the owning Map, so Map has to be set by then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MLEM.Data.Json;
using MLEM.Extensions;
using Microsoft.Xna.Framework;
using TinyLife.Objects;
using TinyLife.Utilities;

namespace TinyLife.World;

[DataContract]
public class MapSection : JsonTypeSafeGenericDataHolder {

    public const int Size = 8;
    public const int Bleed = 2;

    [DataMember]
    public readonly Point SectionPos;

    /// <summary>
    /// Corner of this section in tile coordinates: section (2, 3) with Size 8 starts at tile (16,
    /// 24) and covers tiles up to (23, 31).
    /// </summary>
    public Point Pos => this.SectionPos.Multiply(Size);

    /// <summary>
    /// Validate moves every entry of this list into WallLikes, so it is empty afterwards.
    /// </summary>
    [DataMember]
    [Obsolete("Use the new WallLikes instead")]
    internal readonly List<Wall> Walls = new();
    [DataMember]
    internal readonly List<WallLike> WallLikes = new();
    [DataMember]
    internal readonly List<Stairs> Stairs = new();
    [DataMember]
    internal readonly List<MapObject> Objects = new();
    [DataMember]
    internal readonly List<Roof> Roofs = new();

    /// <summary>
    /// Not serialized; RemoveInvalidRooms drops rooms on a given floor that no longer validate.
    /// </summary>
    internal readonly List<Room> Rooms = new();

    internal readonly List<Light> Lights = new();
    internal readonly Dictionary<Point, Tile> AnimatedStaticGroundTiles = new();

    internal readonly HashSet<MapObject> ObjectsToDraw = new();
    /// <summary>
    /// RemoveInvalidRooms removes a dropped room from this set on every section the room covers.
    /// </summary>
    internal readonly HashSet<Room> IntersectingRooms = new();

    internal Map? Map;

    /// <summary>
    /// Ground-floor grid indexed by local x and y; after construction or ValidateEarly every cell
    /// holds a tile.
    /// </summary>
    [DataMember]
    private readonly Tile?[,] tiles;
    /// <summary>
    /// Grids for floors 1 to 4. SetTile creates a floor's grid on its first non-null tile and
    /// removes it once all cells are null, so the keys list only floors that hold tiles.
    /// </summary>
    [DataMember]
    private readonly Dictionary<int, Tile?[,]> otherFloorTiles = new();

    public ICollection<int> OtherFloorsWithTiles => this.otherFloorTiles.Keys;

    /// <summary>
    /// SetTile on floor 0 returns before touching Map, which is why the grass fill here still works
    /// with a null map.
    /// </summary>
    public MapSection(Map? map, Point sectionPos) {
        this.SectionPos = sectionPos;
        this.Map = map;
        this.tiles = new Tile[Size, Size];

        for (var i = 0; i < Size; i++) {
            for (var j = 0; j < Size; j++)
                this.SetTile(this.Pos + new Point(i, j), 0, Tile.Tiles["Grass"][0]);
        }
    }

    public void ValidateEarly(Map map) {
        this.Map = map;

        // Loops over a snapshot so that the loop is not affected if Objects changes while objects
        // are being removed.
        foreach (var obj in this.Objects.ToArray()) {
            obj.Map = map;

            if (obj is Person p)
                map.InternalPeople.Add(p);

            if (obj is IUpdatingObject updating)
                map.UpdatingObjectsToMove.Add((default, updating));

            // TryAdd fails when the id is already registered. The object already in ObjectsById
            // keeps the id, and this one is removed.
            if (!map.ObjectsById.TryAdd(obj.Id, obj)) {
                ProgramConfig.Logger.Warn($"Removing object {obj} from the world because its id {obj.Id} is already used by {map.GetObject<MapObject>(obj.Id)}");
                map.RemoveObject(obj);
            }

            try {
                obj.ValidateEarly();
            } catch (Exception e) {
                ProgramConfig.Logger.Warn($"Removing object {obj} with id {obj.Id} from the world because it caused an exception on early validation", e);
                map.RemoveObject(obj);
            }
        }

        // Fills any empty ground cell with the first grass tile, so GetTile on floor 0 never
        // returns null for this section afterwards.
        for (var i = 0; i < Size; i++) {
            for (var j = 0; j < Size; j++) {
                var pos = this.Pos + new Point(i, j);
                if (this.GetTile(pos, 0) == null)
                    this.SetTile(pos, 0, Tile.Tiles["Grass"][0]);
            }
        }
    }

    /// <summary>
    /// Uses Map with a null-forgiving operator, so ValidateEarly has to run first. Objects whose
    /// Validate returns false or throws are unlinked and removed. Furniture whose class differs
    /// from what its type constructs now is rebuilt with the same colors, map, position, floor and
    /// id. The new object also gets the parent and rotation, and it replaces the old one in the
    /// map.
    /// </summary>
    public void Validate() {
        foreach (var obj in this.Objects.ToArray()) {
            var furn = obj as Furniture;

            bool canRemain;
            try {
                canRemain = obj.Validate();
            } catch (Exception e) {
                ProgramConfig.Logger.Warn($"Validating object {obj} with id {obj.Id} caused an exception", e);

                canRemain = false;
            }

            if (!canRemain) {
                ProgramConfig.Logger.Warn($"Removing invalid object {obj} with id {obj.Id} from the world at {obj.Position}");
                furn?.UnlinkParentsAndChildren();
                this.Map!.RemoveObject(obj);
            } else if (furn != null && furn.Type.GetConstructedType() != furn.GetType()) {
                var newFurn = furn.Type.Construct<Furniture>(furn.Colors, furn.Map, furn.Position, furn.Floor, furn.Id);

                ProgramConfig.Logger.Info($"Updating outdated object type for {furn.Type.Settings.Name} from {furn.GetType()} to {newFurn.GetType()} at {furn.Position}");

                newFurn.SetParent(furn.ParentFurniture, furn.ParentObjectSpot);
                newFurn.Rotation = furn.Rotation;
                this.Map!.RemoveObject(furn);
                this.Map.AddObject(newFurn);
            }
        }

        // The predicate always returns true, so each legacy wall is appended to WallLikes and
        // Walls ends up empty.
        this.Walls.RemoveAll(w => {
            this.WallLikes.Add(w);
            return true;
        });

        // Walls, stairs and roofs that fail their own validation are dropped here.
        this.WallLikes.RemoveAll(w => !w.Validate(this.Map!));
        this.Stairs.RemoveAll(s => !s.Validate(this.Map!));
        this.Roofs.RemoveAll(r => !r.Validate());

        // Discards upper-floor grids outside the 0 to 4 range that SetTile and GetTile accept.
        // ToArray lets the dictionary be changed while the loop runs.
        foreach (var floor in this.otherFloorTiles.Keys.Where(f => f is < 0 or > 4).ToArray())
            this.otherFloorTiles.Remove(floor);
    }

    /// <summary>
    /// For each cell, yields the ground tile first and then one entry for each upper floor with a
    /// tile there. A section with no upper tiles yields 64 entries.
    /// </summary>
    public IEnumerable<(Point Pos, int Floor, Tile Tile)> GetAllTiles() {
        for (var x = 0; x < Size; x++) {
            for (var y = 0; y < Size; y++) {
                var pos = this.Pos + new Point(x, y);
                yield return (pos, 0, this.tiles[x, y]);

                foreach (var (floor, tiles) in this.otherFloorTiles) {
                    if (tiles[x, y] is { } tile)
                        yield return (pos, floor, tile);
                }
            }
        }
    }

    internal IEnumerable<Room> RemoveInvalidRooms(int floor) {
        var removed = new List<Room>();
        // Walks backwards so RemoveAt does not shift rooms that have not been visited yet.
        for (var i = this.Rooms.Count - 1; i >= 0; i--) {
            var room = this.Rooms[i];
            if (room.Floor == floor && !room.Validate()) {
                this.Rooms.RemoveAt(i);

                foreach (var s in room.CoveredSections)
                    s.IntersectingRooms.Remove(room);

                // Each wall of a removed room is notified so it can react to the room being gone.
                foreach (var (wall, _) in room.GetWalls())
                    wall.OnRoomOrCameraRotationChanged(this.Map!);

                removed.Add(room);
            }
        }
        return removed;
    }

    /// <summary>
    /// pos is a world tile position that has to lie in this section. With Pos (16, 24), pos (18,
    /// 25) maps to local (2, 1). Floors outside 0 to 4 throw. Floor 0 rejects null and returns
    /// without validating rooms, while upper floors end with Map.ValidateRooms.
    /// </summary>
    internal void SetTile(Point pos, int floor, Tile? tile) {
        if (floor is < 0 or > 4)
            throw new ArgumentOutOfRangeException(nameof(floor), floor, "Floor out of range");

        var localPos = pos - this.Pos;

        if (floor == 0) {
            this.tiles[localPos.X, localPos.Y] = tile ?? throw new ArgumentException("Cannot set null tile on ground floor", nameof(tile));
            return;
        }

        this.otherFloorTiles.TryGetValue(floor, out var tiles);
        if (tile != null) {
            if (tiles == null) {
                tiles = new Tile[Size, Size];
                this.otherFloorTiles.Add(floor, tiles);
            }

            tiles[localPos.X, localPos.Y] = tile;
        } else if (tiles != null) {
            tiles[localPos.X, localPos.Y] = null;
            // Cast enumerates every cell of the two-dimensional array, so the floor's grid is
            // dropped only when all 64 cells are empty.
            if (tiles.Cast<Tile?>().All(t => t == null))
                this.otherFloorTiles.Remove(floor);
        }
        this.Map!.ValidateRooms(pos, floor);
    }

    /// <summary>
    /// Unlike SetTile, out-of-range floors and upper floors without a grid return null instead of
    /// throwing.
    /// </summary>
    internal Tile? GetTile(Point pos, int floor) {
        if (floor is < 0 or > 4)
            return null;

        var localPos = pos - this.Pos;

        if (floor == 0)
            return this.tiles[localPos.X, localPos.Y];

        if (!this.otherFloorTiles.TryGetValue(floor, out var tiles))
            return null;

        return tiles[localPos.X, localPos.Y];
    }

    /// <summary>
    /// Fails when any wall on the same floor already contains both positions. skipUpdatePasses adds
    /// the wall without calling OnAdded.
    /// </summary>
    internal bool AddWall(WallLike wall, bool skipUpdatePasses = false) {
        if (this.GetWallBetween<WallLike>(wall.Positions[0], wall.Positions[1], wall.Floor) is not null)
            return false;

        this.WallLikes.Add(wall);
        if (!skipUpdatePasses)
            wall.OnAdded(this.Map!);

        return true;
    }

    internal bool RemoveWall(WallLike wall) {
        if (!this.WallLikes.Remove(wall))
            return false;

        wall.OnRemoved(this.Map!);
        return true;
    }

    /// <summary>
    /// Matches any wall on the floor whose Positions contain both points, and returns the first
    /// match of type T. A match of another type does not stop the search.
    /// </summary>
    internal T? GetWallBetween<T>(Point pos, Point secondPos, int floor) where T : WallLike {
        foreach (var wall in this.WallLikes) {
            if (wall.Floor != floor)
                continue;

            if (wall.Positions.Contains(pos) && wall.Positions.Contains(secondPos))
                if (wall is T t)
                    return t;
        }

        return null;
    }

    /// <summary>
    /// Throws when the object's position maps to a different section. Otherwise the object is added
    /// and marked for redrawing.
    /// </summary>
    internal void AddObject(MapObject obj) {
        if (Map.GetSectionPos(obj.Position.ToPoint()) != this.SectionPos)
            throw new ArgumentException($"Cannot add object {obj} at position {obj.Position} to incorrect section at {this.Pos}");

        this.Objects.Add(obj);
        this.Map!.MarkObjectDirtyForDrawing(obj, this);
    }

    /// <summary>
    /// Returns false without notifying the map when the object was not in this section.
    /// </summary>
    internal bool RemoveObject(MapObject obj) {
        if (this.Objects.Remove(obj)) {
            this.Map!.MarkObjectDirtyForDrawing(obj, this, true);
            return true;
        }

        return false;
    }
}
