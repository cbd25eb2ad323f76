using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using MLEM.Data.Json;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Startup;
using TinyLife.Objects;
using TinyLife.Utilities;

namespace TinyLife.World {
    /// <summary>
    /// Contains all the information of a map, including lots, roads, sections, etc.
    /// </summary>
    public partial class Map : JsonTypeSafeGenericDataHolder {

        /// <summary>
        /// Gets the depth of a certain position
        /// </summary>
        public float GetDepth(Vector2 worldPos, float floor = 0, float offset = 0, bool center = true, bool borderOffset = false, bool applyCameraRotation = true) {
            // Screen-space Y plus the caller's offset, scaled by depthSizeMultiplier, gives the
            // base depth, so positions lower on screen get a larger value.
            float depth = (worldPos.ToScreenPos(0, center, applyCameraRotation, borderOffset).Y + offset) * this.depthSizeMultiplier;
            // Scaling by 0.2 * (floor + 1) gives higher floors a larger depth. For example, floor
            // 0 scales by 0.2 and floor 2 scales by 0.6.
            depth *= 0.2f * (floor+1);
            // This maps the value into a band that starts at 0.05 and takes 90% of the scaled
            // depth. A scaled depth of 0.5 gives 0.05 + 0.45 = 0.5.
            return 0.05f + depth * 0.9f;
        }

        /// <summary>
        /// Gets whether the given position is in the map bounds
        /// </summary>
        public bool IsInBounds(Point pos) {
            return pos.X >= 0 && pos.Y >= 0 && pos.X < this.Size.X && pos.Y < this.Size.Y;
        }

        /// <summary>
        /// Adds a road to the road register. Road registry allows to us check whether a tile is a road or not (without casting it) and which roads are the closest roads to a position
        /// </summary>
        public void AddRoad(Point pos) {
            this.roadPoints.Add(pos);
        }

        /// <summary>
        /// Returns whether the given point is a road
        /// </summary>
        public bool IsRoad(Point pos) {
            return this.roadPoints.Contains(pos);
        }

        /// <summary>
        /// Gets the roads that are closest around the given position, within the given radius (by default, all roads of the map)
        /// </summary>
        public IEnumerable<Point> GetClosestRoads(Point pos, int radius = int.MaxValue / 2) {
            // The box is 2 * radius + 1 tiles wide and centered on pos. Results are sorted nearest
            // first.
            var area = new Rectangle(pos, new Point(1));
            area.Inflate(radius, radius);
            return this.roadPoints.Where(r => area.Contains(r)).OrderBy(r => Vector2.DistanceSquared(pos.ToVector2(), r.ToVector2()));
        }

        /// <summary>
        /// Returns all roads on the map
        /// </summary>
        public IEnumerable<Point> GetRoads() {
            foreach (var r in this.roadPoints)
                yield return r;
        }




        /// <summary>
        /// Gets the closest roadside position around the given road and position that is walkable and not another road
        /// </summary>
        public Point? GetClosestRoadsidePosition(Point road, Vector2 pos) {
            // Candidates are the tiles three steps from the road in each adjacent direction. A
            // candidate must not itself be a road and must be a free spot on floor 0, and the one
            // nearest pos is chosen. The result is null if none qualify.
            return Direction2Helper.Adjacent.Select(d => road + Direction2Helper.Offset(d).Multiply(3)).Where(p => !this.IsRoad(p) && this.IsFreeSpot(p, 0)).OrderBy(p => Vector2.DistanceSquared(p.ToVector2(), pos)).Cast<Point?>().FirstOrDefault();
        }

        /// <summary>
        /// Gets all tiles around the given position
        /// </summary>
        public IEnumerable<Point> GetTilesAround(Vector2 pos, float floor, int radius, bool hasToBeOnLot = false, bool sameRoom = false, bool hasToBeNonnull = true, Predicate<Point> valid = null) {
            for (var x = -radius; x <= radius; x++) {
                for (var y = -radius; y <= radius; y++) {
                    var p = pos.ToPoint() + new Point(x, y);
                    // The floor is floored once for tile and room checks. Filters are tested in
                    // order, with the bounds check first, so later lookups never see out-of-map
                    // points.
                    if (this.IsInBounds(p) && (valid == null || valid(p)) && (!hasToBeNonnull || this.GetTile(p, floor.Floor()) != null) && (!hasToBeOnLot || this.GetLot(p) != null) && (!sameRoom || this.GetRoom(p, floor.Floor()) == this.GetRoom(pos.ToPoint(), floor.Floor())))
                        yield return p;
                }
            }
        }

        /// <summary>
        /// Gets the closest empty tile around the given position, that doesn't contain any objects but the people those objects are associated with
        /// </summary>
        public Point? GetClosestEmptyTile(Vector2 pos, float floor, int radius = 2, bool ignorePeople = true, bool hasToBeOnLot = false, bool sameRoom = false, bool hasToBeNonnull = true) {
            return this.GetTilesAround(pos, floor, radius, hasToBeOnLot, sameRoom, hasToBeNonnull, p => {
                // Each tile is probed with its central half-tile square (0.25 to 0.75), so objects
                // that only touch a tile edge do not count.
                var objs = this.GetObjects<MapObject>(new RectangleF(p.ToVector2()+new Vector2(0.25f, 0.25f), Vector2.One / 2));
                // With ignorePeople set, a tile that holds only people still counts as empty.
                return ignorePeople ? objs.All(o => o is Person) : !objs.Any();
            }).OrderBy(p => Vector2.DistanceSquared(p.ToVector2() + Vector2.One / 2, pos)).Cast<Point?>().FirstOrDefault();
        }

        /// <summary>
        /// Gets a random tile around the given position
        /// </summary>
        public Point? GetRandomTile(Random random, Vector2 pos, int floor, int radius = 32, bool hasToBeOnLot = false, bool sameRoom = false, bool hasToBeNonnull = true, Predicate<Point> valid = null) {
            // The radius defaults to 32, which materializes up to 65 × 65 candidate points.
            var all = this.GetTilesAround(pos, floor, radius, hasToBeOnLot, sameRoom, hasToBeNonnull, valid).ToList();
            if (all.Count > 0)
                return random.GetRandomEntry(all);
            return null;
        }

        /// <summary>
        /// Returns whether the given position is inside of a perfect square of road
        /// </summary>
        private bool IsRoadCenter(Point pos) {
            for (var i = -2; i <= 2; i++) {
                for (var j = -2; j <= 2; j++) {
                    var p = pos + new Point(i, j);
                    // Out-of-bounds neighbors are skipped, so tiles at the map edge can count as
                    // road centers.
                    if (this.IsInBounds(p) && !this.GetTile(p, 0).Categories.HasFlag(Tile.Category.Road))
                        return false;
                }
            }
            return true;
        }








        /// <summary>
        /// Validates the sections, including their lots and households, which means just updating references. We don't actually initialize stuff as we have to trigger on and off switches saved in other regions like the warmth map!
        /// </summary>
        public void ValidateEarly(PerSaveOptions.MapInfo info, Dictionary<string, Map> neighborhood, Action<string> setState, Action<float> setProgress) {
            this.Info = info;
            this.Neighborhood = neighborhood;
            setState("InitializingSections");
            setProgress(0);
            // Progress is measured against the full section count, so it reaches 1 after the last
            // section.
            lock (this.AccessLock) {
                var p = 0F;
                foreach (var s in this.sections) {
                    s.ValidateEarly(this);
                    ++p;
                    setProgress(p / (this.SizeInSections.X * this.SizeInSections.Y));
                }
            }
        }

        /// <summary>
        /// Validates the given map and it's sections (as well as lots)
        /// </summary>
        /// <param name="localize">Whether to call <see cref="Localization.Get(string)"/> on lots and other stuff to make them a local name</param>
        public void Validate(bool localize, Action<string> setState, Action<float> setProgress) {
            setState("GeneratingRoads");
            this.GenerateRoads(setProgress);
            setState("ValidatingLots");
            setProgress(0);
            var p = 0F;
            // Lots are validated before households, mail and people, and sections and rooms are
            // set up only after all of those.
            foreach (var l in this.lots.Values) {
                l.Validate(this);
                ++p;
                setProgress(p / this.lots.Count);
            }
            foreach (var lt in LotType.Types.Values) {
                if (lt != LotType.GenericPublicLot && this.lots.Values.All(l => l.Type != lt))
                    ProgramConfig.Logger.Debug("There are no lots using the lot type " + lt.Name);
            }
            setState("ValidatingMisc");
            // Entries that fail validation are removed from the map entirely, not just skipped.
            this.households.RemoveAll(h => !h.Validate(this));
            this.MailToSend.RemoveAll(m => !m.Validate(this));
            this.DeadPeople.RemoveWhere(p => !p.SetMapAndValidate(this));
            this.adoptableChildren.RemoveAll(p => !p.SetMapAndValidate(this));
            lock (this.AccessLock) {
                setState("ValidatingSections");
                setProgress(0);
                p = 0;
                foreach (var s in this.sections) {
                    s.Validate();
                    ++p;
                    setProgress(p / (this.SizeInSections.X * this.SizeInSections.Y));
                }
                setState("UpdatingRooms");
                this.SetUpRooms(setProgress);
            }
            // Custom maps keep their stored names, and only bundled maps get localized names.
            if (localize && !Info.Custom) {
                setState("SettingLocalizedNames");
                foreach (var lot in this.GetLots())
                    lot.Name = Localization.Get(LnCategory.Names, lot.Name);
                // A household description comes from the localization key of its name followed by
                // "Description".
                foreach (var h in this.GetHouseholds())
                    h.Description = Localization.Get(LnCategory.Names, h.Name + "Description");
                foreach (var person in this.GetPeople().Concat(this.GetStoredDeadPeople().Select(s => s.Person)))
                    person.Localize();
            }
        }

        /// <summary>
        /// Validates the given map and it's sections (as well as lots)
        /// </summary>
        public void PostValidate(Action<string> setState, Action<float> setProgress) {
            // Preloading pathfinding nodes can be turned off. Nodes are then produced on demand
            // through GetPathfindingNode.
            if (!ProgramConfig.SkipPreloads) {
                setState("PreGeneratingPathfinding");
                this.PreGeneratePathfindingNodes(setProgress);
            }
            // Event subscribers are notified only after validation and the optional preload, and
            // then the render targets are marked for redraw.
            Map.OnEventsAttachable?.Invoke(this);
            this.RenderTargetsDirty = true;
            this.redrawStaticBatch = true;
        }

        /// <summary>
        /// Gets the room at this position, if present
        /// </summary>
        public Room GetRoom(Point pos, int floor = 0) {
            foreach (var room in this.GetSection(pos).IntersectingRooms) {
                if (room.Floor == floor && room.Tiles.Contains(pos))
                    return room;
            }
            return null;
        }






        #region lot stuff

        /// <summary>
        /// Gets the committed lot with the given id, if present
        /// </summary>
        public Lot GetLot(Guid id) {
            this.lots.TryGetValue(id, out var lot);
            return lot;
        }

        /// <summary>
        /// Gets the committed lot at the given position, if present
        /// </summary>
        public Lot GetLot(Point pos) {
            // This is a linear scan, and the first lot whose area contains pos wins.
            foreach (var lot in this.lots.Values) {
                if (lot.Area.Contains(pos))
                    return lot;
            }
            return null;
        }

        /// <summary>
        /// Adds a new lot with the given area
        /// </summary>
        public Lot AddLot(Rectangle area) {
            var lot = new Lot(this, area);
            this.AddLot(lot);
            return lot;
        }

        /// <summary>
        /// Adds a new lot with the given area
        /// </summary>
        public void AddLot(Lot lot) {
            this.lots.Add(lot.Id, lot);
        }

        /// <summary>
        /// Removes any references to the given lot and any object associated to it
        /// </summary>
        public void RemoveLot(Lot lot) {
            // Each member is fully removed from the map and from the household before the lot is
            // dropped.
            if (lot.Household != null) {
                foreach (var p in lot.Household.Members) {
                    p.PrepareForPermanentRemoval();
                    p.Map.RemoveObject(p);
                    lot.Household.Remove(p, true);
                }
            }
            // Any job on this lot is cleared of its current person.
            if (lot.Type.Employments != null) {
                foreach (var jobs in lot.Type.Employments)
                    jobs.SetCurrentPerson(this, lot, null, true);
            }
            this.lots.Remove(lot.Id);
        }

        /// <summary>
        /// Gets all committed lots
        /// </summary>
        public IEnumerable<Lot> GetLots() {
            foreach (var lot in this.lots.Values)
                yield return lot;
        }

        #endregion






        #region walls

        /// <summary>
        /// Adds a new wall. With <paramref name="skipUpdatePasses"/>, the wall's <see cref="WallLike.OnAdded"/> passes (pathfinding, neighbors) are left to the caller.
        /// </summary>
        public bool AddWall(WallLike wall, bool skipUpdatePasses = false) {
            // A wall is stored in the section of its first position.
            return this.GetSection(wall.Positions[0])!.AddWall(wall, skipUpdatePasses);
        }

        /// <summary>
        /// Removes the given wall
        /// </summary>
        public bool RemoveWall(WallLike wall) {
            // A wall is stored under one section, but that may not be the first position's
            // section, so each position's section is tried until one removes it.
            foreach (var p in wall.Positions) {
                if (this.GetSection(p)!.RemoveWall(wall))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the wall between the two positions on the given floor, if any
        /// </summary>
        public T GetWallBetween<T>(Point pos, Point secondPos, int floor) where T : WallLike {
            // Both positions may fall in different sections, so every section in their bounding
            // box is searched.
            foreach (var section in this.GetSections(RectangleF.FromCorners(pos.ToVector2(), secondPos.ToVector2()), 0)) {
                var wall = section.GetWallBetween<T>(pos, secondPos, floor);
                if (wall != null)
                    return wall;
            }
            return null;
        }

        #endregion







        #region tiles and room

        /// <summary>
        /// Gets the tile at the given pos and floor, if any
        /// </summary>
        public Tile GetTile(Point pos, int floor = 0) {
            return this.GetSection(pos)!.GetTile(pos, floor);
        }

        /// <summary>
        /// Sets the tile at the given pos and floor. With <paramref name="updateNeighbors"/> unset, the neighboring tiles are not notified.
        /// </summary>
        public void SetTile(Point pos, int floor, Tile tile, bool updateNeighbors = true) {
            // Changing a tile refreshes ground drawing (floor 0 only), pathfinding and rooms.
            // Neighbors in all eight directions are then notified so that they can adapt.
            this.GetSection(pos)!.SetTile(pos, floor, tile);
            if (floor == 0)
                this.MarkGroundTileDirtyForDrawing(pos);
            this.MarkDirtyForPathfinding(pos, floor);
            this.ValidateRooms(pos, floor);
            if (!updateNeighbors)
                return;
            foreach (var d in Direction2Helper.AllExceptNone) {
                var t = pos + Direction2Helper.Offset(d);
                if (this.IsInBounds(t))
                    this.GetTile(t, floor)?.OnNeighborChanged(this, t, pos, floor);
            }
        }

        #endregion










        #region roof
        
        /// <summary>
        /// Adds a roof to the given section
        /// </summary>
        public void AddRoof(Roof roof) {
            var section = this.GetSection(roof.Area.Center);
            section.Roofs.Add(roof);
            // A roof changes the rooms on the floor below it and the pathfinding on its own floor.
            // Roof.Floor must have a value here.
            section.Map.ValidateRooms(roof.Area.Center, roof.Floor.Value - 1);
            foreach (var p in roof.Area.GetPoints())
                this.MarkDirtyForPathfinding(p, roof.Floor.Value);
        }

        /// <summary>
        /// Gets the roof at the given position, if any
        /// </summary>
        public Roof GetRoof(Point pos, int floor) {
            // Roofs are stored in the section of their center, so nearby sections within 2 are
            // searched as well.
            foreach (var section in this.GetSections(pos, 2)) {
                foreach (var roof in section.Roofs) {
                    if (roof.Floor == floor && roof.Area.Contains(pos))
                        return roof;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets all roofs that intersect the area
        /// </summary>
        public IEnumerable<Roof> GetRoofs(RectangleF area) {
            foreach (var section in this.GetSections(area, 2)) {
                foreach (var roof in section.Roofs) {
                    if (((RectangleF) roof.Area).Intersects(area))
                        yield return roof;
                }
            }
        }

        /// <summary>
        /// Removes the given roof from the section
        /// </summary>
        public void RemoveRoof(Roof roof) {
            // The section is found from the area center, the same way AddRoof placed it, so the
            // area must not change while the roof is on the map.
            var section = this.GetSection(roof.Area.Center);
            section.Roofs.Remove(roof);
            section.Map.ValidateRooms(roof.Area.Center, roof.Floor.Value - 1);
            foreach (var p in roof.Area.GetPoints())
                this.MarkDirtyForPathfinding(p, roof.Floor.Value);
        }

        #endregion







        #region objects

        /// <summary>
        /// Gets all objects that intersect with the given area
        /// </summary>
        public IEnumerable<T> GetObjects<T>(RectangleF area) where T : MapObject {
            foreach (var section in this.GetSections(area, 1)) {
                foreach (var obj in section.Objects) {
                    if (obj is T t && obj.Intersects(area))
                        yield return t;
                }
            }
        }

        /// <summary>
        /// Gets the object of type <typeparamref name="T"/> with the given ID from <see cref="ObjectsById"/>
        /// </summary>
        public T GetObject<T>(Guid id) where T : MapObject {
            // An empty id always resolves to null without taking the lock.
            if (id == Guid.Empty)
                return null;
            lock (this.AccessLock) {
                return this.ObjectsById.TryGetValue(id, out var obj) ? obj as T : null;
            }
        }

        /// <summary>
        /// Adds an object to the map, using <see cref="MapObject.Position"/> to determine the position on the map.
        /// </summary>
        public void AddObject(MapObject obj) {
            // Objects must already have their Map set to this map. Objects belonging to another
            // map are rejected.
            if (obj.Map != this)
                throw new ArgumentException($"Cannot add object {obj} to map {this.Info.Name} that is on a different map {obj.Map.Info.Name}");
            lock (this.AccessLock) {
                // Ids must be unique per map. A duplicate throws before the object is put into any
                // list or section.
                if (!this.ObjectsById.TryAdd(obj.Id, obj))
                    throw new ArgumentException($"Cannot add object {obj} because its id {obj.Id} is already used by {this.GetObject<MapObject>(obj.Id)} on map {this.Info.Name}");
                if (obj is Person p)
                    this.InternalPeople.Add(p);
                if (obj is IUpdatingObject u)
                    this.UpdatingObjectsToMove.Add((null, u));
            }
            // The section is looked up outside the lock and then the lock is taken again.
            // Registration by id, people and updating lists always happens before the section
            // insert, and OnAdded and OnObjectAdded run only after both steps.
            var section = this.GetSection(obj.Position.ToPoint())!;
            lock (this.AccessLock) {
                section.AddObject(obj);
            }
            obj.OnAdded();
            this.OnObjectAdded?.Invoke(obj);
        }

        /// <summary>
        /// Removes the given object
        /// </summary>
        public void RemoveObject(MapObject obj) {
            MapSection section;
            lock (this.AccessLock) {
                // Removing an object that is not registered by id throws. Once this succeeds, the
                // object has left ObjectsById even if the section removal further down throws.
                if (!this.ObjectsById.Remove(obj.Id))
                    throw new InvalidOperationException($"Cannot remove object {obj} that isn't on map {this.Info.Name}");
                if (obj is Person p)
                    this.InternalPeople.Remove(p);
                if (obj is IUpdatingObject u) {
                    // An updating object may sit in the pending move list, one UpdatingObjects
                    // list and any staggered groups. It is cleared from all of them so it is never
                    // updated after removal.
                    this.UpdatingObjectsToMove.RemoveWhere(kv => u == kv.obj);
                    foreach (var l in this.UpdatingObjects.Values) {
                        // The loop stops at the first list that held the object, so this assumes
                        // an object is in at most one of these lists.
                        if (l.Remove(u))
                            break;
                    }
                    // A staggered group is dropped only when this removal leaves it empty. Groups
                    // that did not contain the object are kept.
                    this.StaggeredUpdates.RemoveAll(s => s.objects.Remove(u) && s.objects.Count <= 0);
                }
            }
            // The section is found from the current position. If the object's position no longer
            // maps to the section holding it, the removal throws.
            section = this.GetSection(obj.Position.ToPoint())!;
            lock (this.AccessLock) {
                if (!section.RemoveObject(obj))
                    throw new InvalidOperationException($"Cannot remove object {obj} that isn't in section at {section.SectionPos} on map {this.Info.Name}");
            }
            obj.OnRemoved();
            this.OnObjectRemoved?.Invoke(obj);
        }

        /// <summary>
        /// Gets all people currently in the map
        /// </summary>
        public IEnumerable<Person> GetPeople() {
            lock (this.AccessLock) {
                foreach (var p in this.InternalPeople)
                    yield return p;
            }
        }

        #endregion







        #region households

        /// <summary>
        /// Gets the household this person is a member of, if any
        /// </summary>
        public Household GetHousehold(Person person) {
            foreach (var h in this.households) {
                if (h.HasMember(person.Id))
                    return h;
            }
            return null;
        }

        /// <summary>
        /// Gets the household on that lot, if any
        /// </summary>
        public Household GetHousehold(Lot lot) {
            foreach (var h in this.households) {
                if (h.Lot == lot)
                    return h;
            }
            return null;
        }

        /// <summary>
        /// Adds a new household on the given lot
        /// </summary>
        public Household AddHousehold(Lot lot) {
            var household = new Household(this, lot);
            this.households.Add(household);
            return household;
        }

        /// <summary>
        /// Removes the given household and all members
        /// </summary>
        public void RemoveHousehold(Household household) {
            this.households.Remove(household);
        }

        /// <summary>
        /// Gets all committed households of the map.
        /// </summary>
        public IEnumerable<Household> GetHouseholds() {
            foreach (var h in this.households)
                yield return h;
        }

        #endregion







        #region sections


        /// <summary>
        /// Gets the section at the given position
        /// </summary>
        public MapSection GetSection(Point pos) {
            var (sX, sY) = Map.GetSectionPos(pos);
            // Clamping means positions outside the map resolve to the nearest edge section instead
            // of throwing. GetTile and SetTile inherit this behavior for out-of-bounds points.
            sX = MathHelper.Clamp(sX, 0, this.SizeInSections.X - 1);
            sY = MathHelper.Clamp(sY, 0, this.SizeInSections.Y - 1);
            lock (this.AccessLock) {
                return this.sections[sX, sY];
            }
        }

        /// <summary>
        /// Gets all sections that intersect with the given point plus the radius
        /// </summary>
        public IEnumerable<MapSection> GetSections(Point point, int radiusIncrease = 0) => this.GetSections((RectangleF)new Rectangle(point, Point.Zero), radiusIncrease);

        /// <summary>
        /// Gets all sections that intersect with the given area plus radius
        /// </summary>
        public IEnumerable<MapSection> GetSections(RectangleF area, int radiusIncrease = 0) {
            // The area is floored at its top-left and ceiled at its bottom-right, then widened by
            // radiusIncrease sections and clamped to the grid. Objects overlapping a section
            // boundary are therefore still found.
            var (tlX, tlY) = Map.GetSectionPos(new Point(area.Left.Floor(), area.Top.Floor()));
            tlX = Math.Max(tlX - radiusIncrease, 0);
            tlY = Math.Max(tlY - radiusIncrease, 0);
            var (brX, brY) = Map.GetSectionPos(new Point(area.Right.Ceil(), area.Bottom.Ceil()));
            brX = Math.Min(brX + radiusIncrease, this.SizeInSections.X - 1);
            brY = Math.Min(brY + radiusIncrease, this.SizeInSections.Y - 1);
            for (var x = tlX; x <= brX; x++) {
                for (var y = tlY; y <= brY; y++) {
                    // The lock is taken per yielded section, not across the whole enumeration, so
                    // it is not held while the caller handles each section.
                    lock (this.AccessLock) {
                        yield return this.sections[x, y];
                    }
                }
            }
        }

        #endregion







        #region pathfinding

        /// <summary>
        /// Marks the specific node around the given position dirty, meaning that it will be regenerated
        /// </summary>
        public void MarkDirtyForPathfinding(Point pos, int floor) {
            // Removing cached nodes marks them for regeneration. The neighbors are dropped too,
            // because their links into this tile depend on it.
            lock (this.pathfindingLock) {
                this.pathfindingNodes.Remove((pos, floor));
            }
            foreach (var d in Direction2Helper.AllExceptNone) {
                var t = pos + Direction2Helper.Offset(d);
                if (this.IsInBounds(t)) {
                    lock (this.pathfindingLock) {
                        this.pathfindingNodes.Remove((t, floor));
                    }
                }
            }
        }

        /// <summary>
        /// Gets the path cost from a to b on the specified floor for the object
        /// </summary>
        public float GetPathCost(MapObject obj, Point currPos, int currFloor, Point nextPos, int nextFloor) {
            var node = this.GetPathfindingNode(currPos, currFloor);
            // If there is no node, the target is not a neighbor, or the neighbor's predicate
            // rejects this object, the cost is infinite. CanWalkBetween relies on that as its "not
            // walkable" signal.
            if (node == null || !node.NextPositions.TryGetValue((nextPos, nextFloor), out var b) || !b(obj))
                return float.PositiveInfinity;
            // A straight step on a shared row or column costs only the current node's cost.
            if (currPos.X == nextPos.X || currPos.Y == nextPos.Y)
                return node.Cost;
            // A diagonal step also pays for the two orthogonal tiles it cuts past, at a quarter
            // each. For example, node 1 with both corners 2 costs 1 + (2 + 2) / 4 = 2. These two
            // lookups dereference Cost without a null check, so this path assumes both corner
            // nodes exist.
            var left = this.GetPathfindingNode(new Point(currPos.X, nextPos.Y), currFloor).Cost;
            var right = this.GetPathfindingNode(new Point(nextPos.X, currPos.Y), currFloor).Cost;
            return node.Cost + (left + right) / 4;
        }

        /// <summary>
        /// Gets whether the given person can walk a path from <paramref name="currPos"/> to <paramref name="nextPos"/>
        /// </summary>
        public bool CanWalkBetween(Person person, Point currPos, int currFloor, Point nextPos, int nextFloor) {
            return this.GetPathCost(person, currPos, currFloor, nextPos, nextFloor) < float.PositiveInfinity;
        }

        /// <summary>
        /// Gets whether the given position is a free spot
        /// </summary>
        public bool IsFreeSpot(Point pos, int floor = 0) {
            var node = this.GetPathfindingNode(pos, floor);
            return node != null && node.IsFreeSpot;
        }

        #endregion







        /// <summary>
        /// Gets all dead people that are inside of a grave
        /// </summary>
        public IEnumerable<(Gravestone Obj, Person Person)> GetStoredDeadPeople() {
            lock (this.AccessLock) {
                // Graves in household furniture storage are included as well as placed ones. The
                // result is collected before the lock is released.
                return this.sections.Cast<MapSection>().SelectMany(s => s.Objects).Concat(this.households.SelectMany(h => h.FurnitureStorage))
                    .OfType<Gravestone>().Where(g => g.DeadPerson != null).Select(g => (g, g.DeadPerson)).ToList();
            }
        }

        /// <summary>
        /// Plays a sound at a specific position on the map using a static emitter
        /// </summary>
        public SoundEffectInstance PlaySound(SoundEffect sound, Vector2 pos, float floor, float volume = 1, float pitch = 0, bool loop = false, bool applyWorldSoundVolume = true) {
            return this.PlaySound(sound, new MapAudioEmitter(pos, floor), volume, pitch, loop, applyWorldSoundVolume);
        }

    }

}
