using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Data.Json;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Sound;
using MLEM.Startup;
using Newtonsoft.Json;
using TinyLife.Objects;
using TinyLife.Utilities;

namespace TinyLife.World
{
    /// <summary>
    /// A map that Tiny Life is played upon.
    /// Can contain both basic <see cref="MapObject">objects</see> as well as <see cref="Person">persons</see>.
    /// </summary>
    public partial class Map : JsonTypeSafeGenericDataHolder
    {
        /// <summary>Plays a non-looped sound at the given <see cref="emitter"/>, with options to customize the behaviour</summary>
        /// <param name="sound">The sound to play</param>
        /// <param name="emitter">The emitter to play it at. Also contains the world position and the floor</param>
        /// <param name="volume"></param>
        /// <param name="pitch"></param>
        /// <param name="applyWorldSoundVolume">Whether the sound volume multiplier of the world should be applied to the volume</param>
        /// <returns>The <see cref="SoundEffectInstance"/> of the played sound, or <see langword="null"/> if nothing is being played (because of the volume not being high enough, or any other reason)</returns>
        public SoundEffectInstance PlaySound(SoundEffect sound, MapAudioEmitter emitter, float volume = 1, float pitch = 0, bool loop = false, bool applyWorldSoundVolume = true)
        {
            // Sound plays only on the current map; null is returned otherwise.
            if (!this.IsCurrent)
                return null;

            // apply volume multiplier due to distance/other walls and the settings, and then check if it's too low to fix any weird bugs
            volume *= this.GetSoundVolumeModForPos(emitter.WorldPosition, emitter.Floor);

            if (applyWorldSoundVolume)
                volume *= Options.Instance.WorldSoundVolume;

            // The volume falls to zero or below when distance, walls or settings silence the
            // sound, so no instance is created.
            if (volume <= 0)
                return null;

            var instance = sound.CreateInstance();
            instance.Volume = volume;
            instance.Pitch = pitch;
            instance.IsLooped = loop;

            // Registering with the handler ties the instance to the emitter so its position can be
            // updated later, for example on camera rotation.
            return GameImpl.Instance.SoundEffectInstanceHandler.Add(instance, emitter: emitter);
        }

        /// <summary>Gets the closest valid exit point for the given position as the start</summary>
        public Point GetClosestFreeExitPoint(Vector2 position) => this.GetExitPoints().OrderBy(kv => Vector2.DistanceSquared(position, kv.Point.ToVector2())).Select(kv => kv.Point).FirstOrDefault(p => this.IsFreeSpot(p));

        /// <summary>Gets all valid exit points of this map</summary>
        public IEnumerable<(Point Point, Direction2 Direction)> GetExitPoints()
        {
            foreach (var (edgePos, dir) in this.GetBorderPositions())
            {
                if (this.IsRoad(edgePos))
                {
                    // A road edge slot yields a point three tiles clockwise of it, perpendicular
                    // to the exit direction, paired with the slot's direction.
                    yield return (edgePos + Direction2Helper.RotateCw(dir).Offset().Multiply(3), dir);
                    continue;
                }
                // A non-road slot counts only if its tile is flagged ValidExitPoint and neither
                // point three tiles to either side is road. This keeps plain exits from sitting
                // beside a road exit.
                if (!this.GetTile(edgePos).Categories.HasFlag(Tile.Category.ValidExitPoint) || this.IsRoad(edgePos + Direction2Helper.RotateCcw(dir).Offset().Multiply(3)) || this.IsRoad(edgePos + Direction2Helper.RotateCw(dir).Offset().Multiply(3)))
                    continue;
                yield return (edgePos, dir);
            }
        }

        /// <summary>Gets all walls that intersect the given area</summary>
        public IEnumerable<T> GetWalls<T>(RectangleF area) where T : WallLike
        {
            foreach (var s in this.GetSections(area))
            {
                foreach (var w in s.WallLikes)
                {
                    // Only walls of type T are kept. A wall is yielded once as soon as any of its
                    // positions lies inside the area; the break stops duplicates from its other
                    // positions.
                    if (!(w is T t))
                        continue;

                    for (var i = 0; i < t.Positions.Length; i++)
                    {
                        if (!area.Contains(t.Positions[i].ToVector2()))
                            continue;

                        yield return t;
                        break;
                    }
                }
            }
        }

        /// <summary>Gets all <see cref="Stairs"/> that intersect the given area</summary>
        public IEnumerable<Stairs> GetStairs(RectangleF area)
        {
            foreach (var s in this.GetSections(area))
            {
                foreach (var stair in s.Stairs)
                {
                    if (!area.Intersects((RectangleF) stair.Area))
                        continue;

                    yield return stair;
                }
            }
        }

        /// <summary>Gets all <see cref="Stairs"/> that have this entry position on this floor</summary>
        public IEnumerable<Stairs> GetStairs(Point entryPosition, int floor)
        {
            foreach (var s in this.GetSections(entryPosition))
            {
                foreach (var stair in s.Stairs)
                {
                    // A stair matches when the position is its bottom entry on its own floor, or
                    // its top entry on the floor above it.
                    if ((stair.BottomEntryPosition != entryPosition || stair.Floor != floor) && (stair.TopEntryPosition != entryPosition || stair.Floor + 1 != floor))
                        continue;

                    yield return stair;
                }
            }
        }

        /// <summary>Adds the given <see cref="Stairs"/> instance to this map</summary>
        public void AddStairs(Stairs stairs)
        {
            this.GetSection(stairs.Position).Stairs.Add(stairs);

            // Every tile under the stairs is marked so paths get recomputed over the new
            // connection.
            foreach (var (x, y) in stairs.Area.GetPoints())
                this.MarkDirtyForPathfinding(new Point(x, y), stairs.Floor);
        }

        /// <summary>Removes the given <see cref="Stairs"/> instance from this map</summary>
        public bool RemoveStairs(Stairs stairs)
        {
            // When the stairs were not in their section, nothing is marked dirty.
            if (!this.GetSection(stairs.Position).Stairs.Remove(stairs))
                return false;

            foreach (var (x, y) in stairs.Area.GetPoints())
                this.MarkDirtyForPathfinding(new Point(x, y), stairs.Floor);

            return true;
        }

        /// <summary>Applies the current camera rotation over the given world position</summary>
        /// <param name="worldPos">The normal, not rotated, position</param>
        /// <param name="borderOffset">Whether to set the "border rotation position", e.g. if it's being rotated around an <see cref="Direction2.Up"/> position of the screen, it will place the given world position on the <see cref="Direction2.Right"/> border of the screen.</param>
        /// <param name="cameraRotation">The camera rotation to apply. Keep at <see langword="null"/> to use the current one that is set in the <see cref="Options"/></param>
        public Vector2 ApplyCameraRotation(Vector2 worldPos, bool borderOffset = false, Direction2? cameraRotation = null) => (cameraRotation ?? Options.Instance.CameraRotation) switch
        {
            Direction2.Down => new Vector2(this.Size.X - worldPos.X - (borderOffset ? 1 : 0), this.Size.Y - worldPos.Y - (borderOffset ? 1 : 0)),
            Direction2.Right => new Vector2(this.Size.Y - worldPos.Y - (borderOffset ? 1 : 0), worldPos.X),
            Direction2.Left => new Vector2(worldPos.Y, this.Size.X - worldPos.X - (borderOffset ? 1 : 0)),
            _ => worldPos
        };

        /// <summary>Applies the inverse camera rotation over the given world position. Is basically undoing <see cref="ApplyCameraRotation"/></summary>
        /// <param name="worldPos">The rotated position</param>
        /// <param name="cameraRotation">The camera rotation to apply. Keep at <see langword="null"/> to use the current one that is set in the <see cref="Options"/></param>
        public Vector2 ApplyInverseCameraRotation(Vector2 worldPos, Direction2? cameraRotation = null) => (cameraRotation ?? Options.Instance.CameraRotation) switch
        {
            Direction2.Down => new Vector2(this.Size.X - worldPos.X, this.Size.Y - worldPos.Y),
            Direction2.Right => new Vector2(worldPos.Y, this.Size.Y - worldPos.X),
            Direction2.Left => new Vector2(this.Size.X - worldPos.Y, worldPos.X),
            _ => worldPos
        };

        /// <summary>Called when the camera rotation changes. Re-places all objects in the world.</summary>
        public void OnCameraRotationChanged(Direction2 oldRotation, Direction2 newRotation)
        {
            // Particles are cleared because their positions belong to the old rotation.
            Particle.Clear();
            lock (this.AccessLock)
            {
                var sections = this.sections;
                for (var x = sections.GetLowerBound(0); x <= sections.GetUpperBound(0); x++)
                {
                    for (var y = sections.GetLowerBound(1); y <= sections.GetUpperBound(1); y++)
                    {
                        var section = sections[x, y];
                        foreach (var obj in section.Objects)
                            obj.OnCameraRotationChanged(oldRotation, newRotation);
                        foreach (var wall in section.WallLikes.OfType<Wall>())
                            wall.OnRoomOrCameraRotationChanged(this);
                    }
                }
            }

            // Active emitters are recomputed so positional audio follows the new rotation.
            foreach (var emitter in GameImpl.Instance.SoundEffectInstanceHandler.Select(e => (e.Emitter as MapAudioEmitter)).Where(e => e != null))
                emitter.Position = emitter.WorldPosition.ToSoundPos(emitter.Floor);

            // The static batch is built for one rotation, so it must be rebuilt.
            this.redrawStaticBatch = true;
        }

        /// <summary>Called when the current game map changes.</summary>
        public void OnCurrentGameMapChanged(Map oldMap, Map newMap)
        {
            lock (this.AccessLock)
            {
                var sections = this.sections;
                for (var x = sections.GetLowerBound(0); x <= sections.GetUpperBound(0); x++)
                    for (var y = sections.GetLowerBound(1); y <= sections.GetUpperBound(1); y++)
                        foreach (var obj in sections[x, y].Objects)
                            obj.OnCurrentGameMapChanged(oldMap, newMap);
            }

            // Only the map becoming current drops particles and rebuilds its static batch; every
            // map still notifies its objects.
            if (this == newMap)
            {
                Particle.Clear();
                this.redrawStaticBatch = true;
            }
        }

        /// <summary>Adds a new <see cref="Light"/> to this map</summary>
        public void AddLight(Light light)
        {
            // A light may only be added to its own map, since it is stored by position in this
            // map's sections.
            if (light.Map != this)
                throw new ArgumentException($"Cannot add light {light} to map {this.Info.Name} that is on a different map {light.Map.Info.Name}");

            // The light is stored in the section of its position. RemoveLight looks it up by
            // current position, so moving a light between sections before removing it would miss
            // it.
            this.GetSection(light.Position.ToPoint()).Lights.Add(light);
        }

        /// <summary>Removes the given <see cref="Light"/> from the map</summary>
        public bool RemoveLight(Light light) => this.GetSection(light.Position.ToPoint()).Lights.Remove(light);

        /// <summary>Moves everything in the given area (inside the map) by the <see cref="offset"/></summary>
        /// <param name="offset">The offset</param>
        /// <param name="area">The area to shift</param>
        /// <param name="moveLots">Whether <see cref="Lot">lots</see> that intersect the <see cref="area"/> should be moved by the offset as well. This will remove lots that would be outside the map as a result of the move</param>
        /// <param name="defaultTile">An optional default tile for the <see cref="offset"/> area</param>
        public void MoveEverything(Point offset, Rectangle area, bool moveLots = false, Tile defaultTile = null)
        {
            // Tiles
            var sections = this.GetSections((RectangleF) area).ToArray();
            // Tile writes are queued as closures and only run after every source tile is read.
            // This matters because source and destination can overlap inside the area. Writing in
            // place would let a tile already moved be read again as a source, smearing it along
            // the offset.
            Action setTiles = null;
            for (var x = 0; x < area.Width; x++)
            {
                for (var y = 0; y < area.Height; y++)
                {
                    var pos = area.Location + new Point(x, y);
                    // Ground floor 0 is always visited, plus every extra floor the source section
                    // holds tiles on. A floor that exists only at the destination is not
                    // enumerated, so its tiles there stay as they were.
                    foreach (var floor in this.GetSection(pos - offset).OtherFloorsWithTiles.Prepend(0))
                    {
                        Tile tile;
                        // Destination tiles whose source lies outside the area are filled. Floor 0
                        // gets the default tile, or the first "Grass" variant when none is given.
                        // Upper floors get null. For example, with offset (2,0), the two left-most
                        // columns of the area take these fill tiles.
                        if (!area.Contains(pos - offset))
                        {
                            if (floor != 0)
                                tile = null;
                            else
                                tile = defaultTile ?? Tile.Tiles["Grass"][0];
                        }
                        else
                        {
                            tile = this.GetTile(pos - offset, floor);
                        }

                        // Copied into a fresh local so each queued closure keeps its own position
                        // instead of sharing the loop variable.
                        var pos2 = pos;
                        // updateNeighbors is off because neighbours may still hold pre-move tiles
                        // while the queue runs.
                        setTiles += () => this.SetTile(pos2, floor, tile, updateNeighbors: false);
                    }
                }
            }

            setTiles?.Invoke();

            // WallLikes
            Action setWalls = null;
            // ToArray snapshots the walls first, because RemoveWall and AddWall change the section
            // lists being enumerated.
            foreach (var wall in sections.SelectMany(s => s.WallLikes).ToArray())
            {
                // The wall is removed and rooms it bounded are revalidated at its old positions
                // before it is shifted. This way rooms that depended on it are dropped.
                this.RemoveWall(wall);
                foreach (var p in wall.Positions)
                    this.ValidateRooms(p, wall.Floor);

                for (var i = 0; i < wall.Positions.Length; i++)
                    wall.Positions[i] = wall.Positions[i] + offset;

                var wall2 = wall;
                // A wall is re-added only if every shifted position stays in bounds; otherwise it
                // is left removed. Re-adding is deferred until all walls are removed, so no wall
                // is placed while an old wall still occupies its target.
                if (wall.Positions.All(this.IsInBounds))
                    setWalls += () => this.AddWall(wall2, skipUpdatePasses: true);
            }

            setWalls?.Invoke();

            // Roofs
            Action setRoofs = null;
            foreach (var roof in sections.SelectMany(s => s.Roofs).ToArray())
            {
                this.RemoveRoof(roof);
                roof.Area = roof.Area.OffsetCopy(offset);

                var roof2 = roof;
                // A roof is re-added only if all of its area stays on the map.
                if (roof.Area.GetPoints().All(this.IsInBounds))
                    setRoofs += () => this.AddRoof(roof2);
            }

            setRoofs?.Invoke();

            // Stairs
            Action setStairs = null;
            foreach (var stairs in sections.SelectMany(s => s.Stairs).ToArray())
            {
                this.RemoveStairs(stairs);
                stairs.Position += offset;

                var stairs2 = stairs;
                // Like walls and roofs, stairs that would extend past the map edge are dropped
                // rather than clipped.
                if (stairs.Area.GetPoints().All(this.IsInBounds))
                    setStairs += () => this.AddStairs(stairs2);
            }

            setStairs?.Invoke();

            // Objects
            foreach (var obj in this.GetObjects<MapObject>((RectangleF) area).ToArray())
            {

                // Only the object's position is bounds-checked, not its full footprint. Furniture
                // notifies neighbours so connected pieces can update to the new arrangement.
                if (this.IsInBounds(obj.Position.ToPoint() + offset))
                {
                    obj.Position += offset.ToVector2();
                    if (obj is Furniture f)
                        f.NotifyNeighbors();
                    continue;
                }

                if (obj is Person)
                    obj.Position = Vector2.One / 2; // move people to top left if they would get moved outside the map. They'll likely be moved away automatically, but this also prevents crashing if something isn't handled yet.
                else
                    this.RemoveObject(obj);
            }

            // Lots
            if (moveLots)
            {
                // The lots are snapshotted because RemoveLot changes the collection. Only lots
                // intersecting the area move. A lot whose shifted area leaves the map is removed.
                foreach (var lot in this.lots.Values.ToArray())
                {
                    if (!lot.Area.Intersects(area))
                        continue;

                    lot.Area = lot.Area.OffsetCopy(offset);
                    if (!lot.Area.GetPoints().All(this.IsInBounds))
                        this.RemoveLot(lot);
                }
            }

            // Pathfinding
            for (var x = area.X; x < area.Right; x++)
                for (var y = area.Y; y < area.Bottom; y++)
                {
                    var pos = new Point(x, y);
                    foreach (var floor in this.GetSection(pos).OtherFloorsWithTiles.Prepend(0))
                        this.MarkDirtyForPathfinding(pos, floor);
                }

            this.redrawStaticBatch = true;
        }

        /// <summary>Checks if, given the current walls around the given position, there is a valid room at the given position that should be added. Will delete rooms if it has them stored and they are now invalid.</summary>
        public Room ValidateRooms(Point position, int floor)
        {
            Room room = null;

            // see if there is a valid room on the wall
            var checkedPositions = new HashSet<Point>();
            var intersectingSections = new HashSet<MapSection>();
            // CollectRoomTiles fills the positions and the sections they touch. When it succeeds,
            // the centre is the integer average of all room tiles, and the room is stored in the
            // section of that centre.
            if (this.CollectRoomTiles(position, floor, checkedPositions, intersectingSections))
            {
                var center = new Point((int)checkedPositions.Average(p => p.X), (int)checkedPositions.Average(p => p.Y));

                var section = this.GetSection(center);
                lock (this.AccessLock)
                {
                    // if there is a valid room, create it and add it to the respective storages
                    if (!section.Rooms.Any(r => r.IsSameRoom(checkedPositions, floor)))
                    {
                        room = new Room(this, floor, center, checkedPositions, intersectingSections.ToHashSet());
                        section.Rooms.Add(room);
                        foreach (var s in intersectingSections)
                            s.IntersectingRooms.Add(room);

                        // If room got valid, redraw walls
                        foreach (var (wall, _) in room.GetWalls(false)) {
                            wall.OnRoomOrCameraRotationChanged(this);
                        }

                        // Redraw ground and objects
                        if (room.Floor == 0)
                        {
                            foreach (var pos in room.Tiles)
                                this.MarkGroundTileDirtyForDrawing(pos);
                        }

                        foreach (var obj in room.GetObjects<MapObject>())
                            this.MarkObjectDirtyForDrawing(obj);
                    }
                }
            }

            // check existing rooms for validity
            foreach (var section in this.GetSections(position, 2))
            {
                foreach (var removedRoom in section.RemoveInvalidRooms(floor))
                {
                    // Redraw ground and objects
                    if (removedRoom.Floor == 0)
                    {
                        foreach (var pos in removedRoom.Tiles)
                            this.MarkGroundTileDirtyForDrawing(pos);
                    }

                    foreach (var obj in removedRoom.GetObjects<MapObject>())
                        this.MarkObjectDirtyForDrawing(obj);
                }
            }

            return room;
        }

        /// <summary>Gets all persons on this map that belong to the <see cref="Person.IsRegularVisitor"/> group</summary>
        public IEnumerable<Person> GetRegularVisitors()
        {
            // The people are filtered and collected while the lock is held.
            lock (this.AccessLock)
                return this.InternalPeople.Where(p => p.IsRegularVisitor).ToList();
        }

        /// <summary>
        /// Map-wide employments come with a null lot, followed by each lot type's employments
        /// paired with their lot.
        /// </summary>
        public IEnumerable<(LotEmployment Employment, Lot Lot)> GetAllLotEmployments() => LotEmployment.MapWideEmployments.Select(l => (l, (Lot)null)).Concat(this.GetLots().Where(l => l.Type.Employments != null).SelectMany(l => l.Type.Employments.Select(e => (e, l))));

        /// <summary>Marks the requested <see cref="pos">position</see> as "dirty", which will re-draw it to the ground render target as soon as possible.</summary>
        public void MarkGroundTileDirtyForDrawing(Point pos)
        {
            var sectionPos = Map.GetSectionPos(pos);
            // Dirty tiles are grouped per section, and each section's set is created on first use.
            if (!this.DirtyGroundTilesForDrawing.TryGetValue(sectionPos, out var list))
            {
                list = new HashSet<Point>();
                this.DirtyGroundTilesForDrawing.Add(sectionPos, list);
            }

            list.Add(pos);
        }

        /// <summary>Marks the given <see cref="obj">object</see> as "dirty", which will re-draw it to the ground render target as soon as possible.</summary>
        public void MarkObjectDirtyForDrawing(MapObject obj, MapSection section = null, bool removedFromSection = false)
        {
            section ??= this.GetSection(obj.Position.ToPoint());

            // Static objects that are removed or in the world are queued for ground redraw by id.
            // The force flag is set when removed or not on floor 0.
            if (obj.Visibility == Visibility.Static)
            {
                if (removedFromSection || obj.IsInWorld)
                {
                    if (!this.DirtyGroundObjectsForDrawing.TryGetValue(section.SectionPos, out var list))
                    {
                        list = new HashSet<(Guid id, bool forceDirty)>();
                        this.DirtyGroundObjectsForDrawing.Add(section.SectionPos, list);
                    }

                    list.Add((obj.Id, removedFromSection || !(obj.Floor == 0)));
                }

                // only if floor 0, will be added to the ground after (and always will, even if it gets put on another floor again, as then the static redraw batch will handle it on that floor)
                if (obj.Floor == 0)
                {
                    // Static floor-0 objects are drawn into the ground target, so they leave the
                    // per-frame draw list.
                    section.ObjectsToDraw.Remove(obj);
                    return;
                }
            }

            if (removedFromSection)
            {
                section.ObjectsToDraw.Remove(obj);
                return;
            }

            if (obj.IsInWorld)
                section.ObjectsToDraw.Add(obj);
        }

        /// <summary>Prepares this map for permanent removal. Moves persons to other maps, for example</summary>
        public void PrepareForPermanentRemoval()
        {
            ProgramConfig.Logger.Info($"Preparing map {this.Info.Name} for permanent removal");
            // Living people and stored dead people are relocated. Home map takes priority over
            // employment map, which takes priority over a random other map for regular visitors.
            // Everyone else is prepared for removal with this map.
            foreach (var p in this.GetPeople().Concat(this.GetStoredDeadPeople().Select(s => s.Person)))
            {
                var lotHomeMap = p.HomeLot?.Map;
                if (lotHomeMap != null && lotHomeMap != this)
                {
                    ProgramConfig.Logger.Info($"Moving {p.FullName} back to their home map {lotHomeMap.Info.Name}");
                    p.MoveToMapExitRoad(lotHomeMap, p.Position);
                    continue;
                }

                var lotEmploymentMap = p.LotEmployment?.Map;
                if (lotEmploymentMap != null && lotEmploymentMap != this)
                {
                    ProgramConfig.Logger.Info($"Moving {p.FullName} back to their employment map {lotEmploymentMap.Info.Name}");
                    p.MoveToMapExitRoad(lotEmploymentMap, p.Position);
                    continue;
                }

                if (p.IsRegularVisitor)
                {
                    // A random neighbourhood map other than this one is picked.
                    var map = Map.Random.GetRandomEntry(Neighborhood.Values.Where(n => n != this).ToArray());
                    ProgramConfig.Logger.Info($"Moving {p.FullName} to {map.Info.Name}");
                    p.MoveToMapExitRoad(map, p.Position);
                    continue;
                }

                p.PrepareForPermanentRemoval();
            }
        }

        /// <summary>
        /// The sound is loaded through content by name on every call.
        /// </summary>
        internal SoundEffectInstance PlaySound(string name, Vector2 pos, float floor, float volume = 1, float pitch = 0, bool loop = false, bool applyWorldSoundVolume = true) => this.PlaySound(MlemGame.LoadContent<SoundEffect>(name), pos, floor, volume, pitch, loop, applyWorldSoundVolume);

        internal SoundEffectInstance PlaySound(string name, MapAudioEmitter emitter, float volume = 1, float pitch = 0, bool loop = false, bool applyWorldSoundVolume = true) => this.PlaySound(MlemGame.LoadContent<SoundEffect>(name), emitter, volume, pitch, loop, applyWorldSoundVolume);
    }
}
