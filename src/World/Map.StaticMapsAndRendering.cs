/*
 * Handles the static side of a map: upgrading a played map to a newer template, resizing its
 * section grid, stripping it down to template form, and building derived data such as pathfinding
 * nodes, roads, rooms and the cached outside sprite batch. UpdateFromStatic runs in a fixed order:
 * remove old static content, resize, move lots, add missing lots, copy new statics and tiles,
 * reassign employments, then rebuild roads, rooms and pathfinding. AccessLock guards sections and
 * lots, and pathfindingLock guards the node cache. RenderTargetsDirty and redrawStaticBatch are
 * set by the update methods and cleared by the draw methods that consume them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Data.Json;
using MLEM.Extensions;
using MLEM.Graphics;
using MLEM.Misc;
using TinyLife.Objects;
using TinyLife.Utilities;

namespace TinyLife.World {
    public partial class Map : JsonTypeSafeGenericDataHolder {

        /// <summary>Updates this map from the provided static version, upgrades changes where possible.</summary>
        internal void UpdateFromStatic(Map template, Action<string> setState, Action<float> setProgress) {
            ProgramConfig.Logger.Info($"Updating map with version {this.StaticVersion} to version {template.StaticVersion}");
            setState("RemovingOldStuff");
            setProgress(0);
            float progress = 0;

            // Both lazy enumerators hold AccessLock while running, so they are copied to arrays
            // first; this releases the lock and lets the loops below remove entries from the
            // sections they came from.
            var oldObjects = this.GetStaticObjects().ToArray();
            var oldWalls = this.GetStaticWalls().ToArray();
            foreach(var obj in oldObjects) {
                obj.RemoveAndUnlink();
                progress++;
                // Progress counts objects and walls together, so both loops share one fraction;
                // when both arrays are empty neither loop runs and nothing divides by zero.
                setProgress(progress / (oldObjects.Length + oldWalls.Length));
            }
            foreach(var wall in oldWalls) {
                this.RemoveWall(wall);
                progress++;
                setProgress(progress / (oldObjects.Length + oldWalls.Length));
            }

            setState("ChangingSize");
            setProgress(1);
            // After this call the two maps share a section size, and the tile loop further down
            // relies on that for its progress total.
            if(this.SizeInSections != template.SizeInSections)
                this.ChangeSize(template.SizeInSections);

            setState("UpdatingLots");
            setProgress(0);
            float progressLots = 0;
            // New lots are collected as delegates and created only after existing lots have been
            // moved, so that their areas are checked against the final positions of the old lots.
            Action regenerateMissing = null;
            var lotsWithChangedSize = new List<(Lot lot, Point change)>();
            foreach(var updateLot in template.GetLots()) {
                var currLot = this.GetLot(updateLot.Id);

                // add new lots
                if(currLot == null) {
                    // currLot and updateLot are declared inside the loop, so each delegate
                    // captures the values from its own iteration.
                    regenerateMissing += () => {
                        currLot = this.AddLot(updateLot.Area);
                        currLot.Import(updateLot.Export(), updateLot.Name, true, true);
                        if(updateLot.Household != null)
                            this.AddHousehold(currLot).Import(updateLot.Household.Export(), false);
                    };
                } else if(currLot.Area != updateLot.Area) {
                    // update size of lots
                    // change the lot size after all others, to make room
                    lotsWithChangedSize.Add((currLot, updateLot.Area.Location - currLot.Area.Location));
                }

                progressLots++;
                // This division only happens inside the loop, so a template with no lots never
                // divides by zero.
                setProgress(progressLots / template.lots.Count);
            }

            // move overlapping lots away, apply size change
            while(lotsWithChangedSize.Count > 0) {
                // Greedy choice: the pending lot whose shifted area would overlap the fewest other
                // lots of this map is moved first. Each pass removes one entry, so the loop runs
                // exactly once per changed lot.
                var choice = lotsWithChangedSize.MinBy(kv => this.lots.Values.Count(l => l != kv.lot && l.Area.Intersects(kv.lot.Area.OffsetCopy(kv.change))));
                var lot = choice.lot;
                var updatedOffset = choice.change;
                // The move uses the lot's area before it is shifted, so the content sitting on the
                // old area is the content that gets moved.
                this.MoveEverything(updatedOffset, lot.Area); // move all objects back by that offset
                lot.Area = lot.Area.OffsetCopy(updatedOffset);
                // Tuple equality matches the chosen entry by lot and offset, which removes exactly
                // the pair that was just applied.
                lotsWithChangedSize.Remove((lot, updatedOffset));
            }

            // regenerate missing lots
            regenerateMissing?.Invoke();

            setState("AddingNewStuff");
            setProgress(0);
            float progressObjects = 0;
            var newStatics = template.GetStaticObjects().ToArray();
            var newWalls = template.GetStaticWalls().ToArray();
            foreach(var newObj in newStatics) {
                // Objects are matched by id. A clash keeps the existing object and logs a warning
                // instead of replacing it.
                var existing = this.GetObject<MapObject>(newObj.Id);
                if(existing == null) {
                    // actually add new object
                    newObj.Map = this;
                    // The template's own instance is reassigned to this map and added here.
                    this.AddObject(newObj);
                } else
                    ProgramConfig.Logger.Warn($"Not adding static object {newObj} with id {newObj.Id} because {existing} already has the same id");
                progressObjects++;
                // The total also counts every tile of the map, because the section loop below
                // advances the same counter once per tile.
                setProgress(progressObjects / (newStatics.Length + newWalls.Length + this.Size.X * this.Size.Y));
            }
            foreach(var newWall in newWalls) {
                this.AddWall(newWall);
                progressObjects++;
                setProgress(progressObjects / (newStatics.Length + newWalls.Length + this.Size.X * this.Size.Y));
            }

            // The template's sections are read under its own lock, independent of this map's lock.
            lock(template.AccessLock) {
                foreach(var section in template.sections) {
                    // Each section covers 8 by 8 tiles, matching Size being SizeInSections times
                    // 8.
                    for(int x = 0; x < 8; x++) {
                        for(int y = 0; y < 8; y++) {
                            var pos = section.Pos + new Point(x, y);
                            // add tiles outside of lots
                            if(this.GetLot(pos) == null) {
                                // Floor 0 is always copied, along with every other floor the
                                // section reports as having tiles.
                                foreach(var floor in section.OtherFloorsWithTiles.Prepend(0))
                                    this.SetTile(pos, floor, section.GetTile(pos, floor));
                            }

                            progressObjects++;
                            setProgress(progressObjects / (newStatics.Length + newWalls.Length + this.Size.X * this.Size.Y));
                        }
                    }
                }
            }

            // A template employment's person is moved over only when this map has the same
            // employment on a lot with the same id and that slot is empty. With no match,
            // FirstOrDefault gives a null employment and nothing happens.
            foreach(var (newEmployment, newLot) in template.GetAllLotEmployments()) {
                var currPerson = newEmployment.GetCurrentPerson(template, newLot);
                if(currPerson == null)
                    continue;

                var (existEmployment, lot) = this.GetAllLotEmployments().FirstOrDefault(e => e.Employment == newEmployment && e.Lot?.Id == newLot?.Id);
                if(existEmployment != null && existEmployment.GetCurrentPerson(this, lot) == null) {
                    // move person to new position
                    currPerson.ClearAllActions();
                    // Actions are cleared first, so the person does not continue tasks tied to an
                    // earlier position.
                    existEmployment.SetCurrentPerson(this, lot, currPerson, false);
                }
            }

            // The version is recorded before the derived data below is rebuilt from the new
            // layout.
            this.StaticVersion = template.StaticVersion;

            setState("GeneratingRoads");
            this.GenerateRoads(setProgress);

            setState("UpdatingRooms");
            this.SetUpRooms(setProgress);

            if(!ProgramConfig.SkipPreloads) {
                setState("PreGeneratingPathfinding");
                this.PreGeneratePathfindingNodes(setProgress);
            }

            // These flags make the next draw recreate the render targets and fully redraw the
            // static outside batch.
            this.RenderTargetsDirty = true;
            this.redrawStaticBatch = true;

            ProgramConfig.Logger.Info("Done updating map");
        }

        /// <summary>
        /// Shrinking clears every section that falls outside the new bounds before the grid is
        /// rebuilt. For example, going from 4x4 to 3x5 empties the sections with x equal to 3,
        /// keeps the old sections 0..2 by 0..3, and creates new ones for y equal to 4.
        /// </summary>
        internal void ChangeSize(Point sizeInSections) {
            lock(this.AccessLock) {
                if(this.sections != null) {
                    foreach(var section in this.sections) {
                        // remove map content we're going to lose
                        if(section.SectionPos.X >= sizeInSections.X || section.SectionPos.Y >= sizeInSections.Y) {
                            foreach(var lot in this.lots.Values.ToArray()) {
                                // A section spans 8 tiles in each direction from section.Pos. Any
                                // lot touching a removed section is deleted entirely, even if most
                                // of its area stays inside the new bounds.
                                if(lot.Area.Intersects(new Rectangle(section.Pos, new Point(8)))) {
                                    this.RemoveLot(lot);
                                }
                            }

                            // The array copy is needed because RemoveObject changes the collection
                            // being looped over.
                            foreach(var o in section.Objects.ToArray()) {
                                // move people inside, but remove everything else
                                if(o is Person)
                                    o.Position = Vector2.One / 2;
                                else
                                    this.RemoveObject(o);
                            }
                            foreach(var wall in section.WallLikes.ToArray())
                                section.RemoveWall(wall);
                        }
                    }
                }

                var oldSize = this.SizeInSections;
                var oldSections = this.sections;

                this.SizeInSections = sizeInSections;
                this.Size = sizeInSections.Multiply(8);
                // The reciprocal of the screen Y of the far corner of the map on floor 0,
                // recomputed whenever the map size changes.
                this.depthSizeMultiplier = 1 / this.Size.ToVector2().ToScreenPos(0).Y;
                this.sections = new MapSection[sizeInSections.X, sizeInSections.Y];
                for(int x = 0; x < sizeInSections.X; x++) {
                    for(int y = 0; y < sizeInSections.Y; y++) {
                        // Old sections are reused wherever they fit in both the old and new
                        // bounds, so their content survives resizing.
                        if(oldSections != null && x < oldSize.X && y < oldSize.Y)
                            this.sections[x, y] = oldSections[x, y];
                        else
                            this.sections[x, y] = new MapSection(this, new Point(x, y));
                    }
                }
            }

            // The whole node cache is thrown away, because nodes near the old edges hold
            // connections and costs that no longer match the new grid.
            lock(this.pathfindingLock)
                this.pathfindingNodes = new Dictionary<(Point pos, int floor), PathfindingNode>();

            this.RenderTargetsDirty = true;
            this.redrawStaticBatch = true;
        }

        /// <summary>Reinitializes this map, ready to be used in a template with <see cref="Info"/>.</summary>
        internal void MakeStatic() {
            // Converts a played map into template form: visitors are removed, every object is
            // reset to static or removed, and walls are flagged static only when they lie fully
            // outside lots. Household money, descriptions and lot names are normalized as well.
            lock(this.AccessLock) {
                // remove non-static visitors
                foreach(var person in this.GetRegularVisitors().ToArray()) {
                    // Visitors are prepared for permanent removal before they leave the map,
                    // rather than simply being removed.
                    person.PrepareForPermanentRemoval();
                    this.RemoveObject(person);
                }

                foreach(var section in this.sections) {
                    foreach(var obj in section.Objects.ToArray()) {
                        // Objects whose reset returns false cannot be kept in the template and are
                        // removed.
                        if(!obj.ResetToStatic(true, Info.Custom))
                            this.RemoveObject(obj);
                    }

                    foreach(var wall in section.WallLikes) {
                        // A wall counts as static only if every one of its positions lies outside
                        // any lot; for example, a wall with one end on a lot stays non-static.
                        wall.IsStatic = wall.Positions.All(p => this.GetLot(p) == null);
                    }
                }

                // Stored dead people are reset the same way as live objects, though nothing here
                // removes them.
                foreach(var (_, deadMP) in this.GetStoredDeadPeople())
                    deadMP.ResetToStatic(true, Info.Custom);
                this.adoptableChildren.Clear();

                foreach(var household in this.GetHouseholds()) {
                    household.Money = Household.ToDefaultMoney(household.Money);
                    if(!Info.Custom) {
                        household.Description = null;
                    }
                }

                // Outside custom maps, lot names are reduced to slugs and household descriptions
                // were cleared above.
                if(!Info.Custom) {
                    foreach(var lot in this.GetLots()) {
                        lot.Name = lot.Name.Slugify();
                    }
                }
            }
        }

        /// <summary>Gets the volume modifier of the sound at the given world position.<br/>
        /// This only takes into account if the positions are inside hidden rooms, in which the sound will be played at a lower volume.</summary>
        internal float GetSoundVolumeModForPos(Vector2 worldPos, float floor) {
            // Squared distances skip the square root: a sound 25 units from the camera gives 625,
            // which is over 400, so it is muted. Within 20 units it continues to the room check.
            if(Vector2.DistanceSquared(GameImpl.Instance.Camera.LookingPosition.ToWorldPos(floor), worldPos) > 20 * 20)
                return 0;

            // The fractional floor is rounded down to find the room, so 1.7 looks up floor 1.
            var room = this.GetRoom(worldPos.ToPoint(), floor.Floor());
            // Sounds inside rooms on hidden lots play at 0.15 volume, and all other sounds within
            // range play at full volume.
            if(room != null && Map.IsLotHidden(this.GetLot(room.Center)))
                return 0.15f;

            return 1;
        }

        /// <summary>Sets the render targets in this batch to the current size, if they are outdated.<br/>
        /// This is a draw method.</summary>
        private void UpdateRenderTargetsIfDirty() {
            if(!this.RenderTargetsDirty)
                return;
            // The flag is cleared before the targets are rebuilt, so each dirty state triggers
            // exactly one recreation.
            this.RenderTargetsDirty = false;

            var device = GameImpl.Instance.GraphicsDevice;
            var w = device.Viewport.Width;
            var h = device.Viewport.Height;

            // Old targets are disposed before being replaced, so their GPU resources are freed.
            // PreserveContents keeps a target's pixels when other render targets are bound in
            // between.
            this.lightmap?.Dispose();
            this.lightmap = new RenderTarget2D(device, w, h, false, default, default, 0, RenderTargetUsage.PreserveContents);
            this.outline?.Dispose();
            this.outline = new RenderTarget2D(device, w, h, false, default, default, 0, RenderTargetUsage.PreserveContents);
        }

        /// <summary>Validates the rooms at the positions of each wall.</summary>
        private void SetUpRooms(Action<float> setProgress) {
            // Rooms are validated at the tile positions of every wall on that wall's floor, and
            // progress moves forward once per section.
            setProgress(0);
            float progress = 0;

            foreach(var section in this.sections) {
                foreach(var wall in section.WallLikes) {
                    foreach(var pos in wall.Positions) {
                        this.ValidateRooms(pos, wall.Floor);
                    }
                }
                progress++;
                setProgress(progress / this.sections.Length);
            }
        }

        /// <summary>
        /// Only floor 0 is preloaded. Each cached node is removed first, so GetPathfindingNode
        /// builds a fresh one instead of returning the stale entry.
        /// </summary>
        private void PreGeneratePathfindingNodes(Action<float> setProgress) {
            setProgress(0);
            float progress = 0;
            for(int x = 0; x < this.Size.X; x++) {
                for(int y = 0; y < this.Size.Y; y++) {
                    // remove pathfinding node if it already exists
                    var point = new Point(x, y);
                    lock(this.pathfindingLock)
                        this.pathfindingNodes.Remove((point, 0));

                    this.GetPathfindingNode(point, 0);
                    progress++;
                    setProgress(progress / (this.Size.X * this.Size.Y));
                }
            }
        }

        private PathfindingNode GetPathfindingNode(Point pos, int floor) {
            // Out-of-bounds positions have no node; callers receive null.
            if(!this.IsInBounds(pos))
                return null;

            PathfindingNode node;
            lock(this.pathfindingLock)
                this.pathfindingNodes.TryGetValue((pos, floor), out node);

            if(node == null) {
                // create node, if not existing

                var isFree = Person.IsFreeSpot(this, pos, floor);

                var connections = new Dictionary<(Point pos, int floor), Predicate<MapObject>>();
                // all relative connections
                foreach(var dir in MLEM.Misc.Direction2Helper.AllExceptNone) {
                    // Every direction helper offset is added as a neighbour, including positions
                    // outside the map; each gets its own walkability predicate.
                    var other = pos + dir.Offset();
                    connections.Add((other, floor), GetCanWalkBetween(this, pos, other, floor));
                }

                // stairs
                foreach(var stairs in this.GetStairs(pos, floor)) {
                    // From the bottom entry a stair connects to the top entry one floor up; from
                    // any other position it connects down to the bottom entry on the stair's
                    // floor.
                    var other = pos == stairs.BottomEntryPosition ? (stairs.TopEntryPosition, stairs.Floor + 1) : (stairs.BottomEntryPosition, stairs.Floor);
                    // Stairs accept everything except people younger than adults.
                    connections.Add(other, o => !(o is Person p && p.Age < AgeGroup.Adult));
                }

                // The cost starts at the tile's modifier, or 1 with no tile, then adds each
                // object's modifier and doubles on lots. For example, 1 plus 0.5 on a lot gives 3.
                var cost = this.GetTile(pos, floor)?.PathCostModifier ?? 1;
                foreach(var obj in this.GetObjects<MapObject>(new RectangleF(pos.X, pos.Y, 1, 1))) {
                    cost += obj.GetPathCostModifier(pos);
                }
                if(this.GetLot(pos) != null)
                    cost *= 2;

                // Subscribers can change the connections, cost and free flag by reference before
                // the node is built.
                this.OnPathfindingNodeConstruct?.Invoke(pos, floor, connections, ref cost, ref isFree);
                node = new PathfindingNode(connections, cost, isFree);

                lock(this.pathfindingLock)
                    this.pathfindingNodes[(pos, floor)] = node;
            }

            return node;
        }

        private void GenerateRoads(Action<float> setProgress) {
            setProgress(0);
            // Road points are cleared first, so only the road centers found in this scan remain.
            this.roadPoints.Clear();
            float progress = 0;
            for(int x = 0; x < this.Size.X; x++) {
                for(int y = 0; y < this.Size.Y; y++) {
                    var pos = new Point(x, y);
                    if(IsRoadCenter(pos))
                        this.AddRoad(pos);

                    progress++;
                    setProgress(progress / (this.Size.X * this.Size.Y));
                }
            }
        }

        private IEnumerable<Furniture> GetStaticObjects() {
            // The lock stays held across yields until enumeration ends or the enumerator is
            // disposed, which is why callers copy the results into an array right away.
            lock(this.AccessLock) {
                for(int x = this.sections.GetLowerBound(0); x <= this.sections.GetUpperBound(0); x++) {
                    for(int y = this.sections.GetLowerBound(1); y <= this.sections.GetUpperBound(1); y++) {
                        var section = this.sections[x, y];
                        // Only furniture is returned; other object types are never treated as
                        // static here.
                        foreach(var obj in  section.Objects.OfType<Furniture>()) {
                            if(obj.IsStatic)
                                yield return obj;
                        }
                    }
                }
            }
        }

        private IEnumerable<WallLike> GetStaticWalls() {
            lock(this.AccessLock) {
                for(int x = this.sections.GetLowerBound(0); x <= this.sections.GetUpperBound(0); x++) {
                    for(int y = this.sections.GetLowerBound(1); y <= this.sections.GetUpperBound(1); y++) {
                        var section = this.sections[x, y];
                        foreach(var obj in section.WallLikes) {
                            if(obj.IsStatic)
                                yield return obj;
                        }
                    }
                }
            }
        }

        /// <summary>Updates the static batch if it is dirty.<br/>
        /// This is a draw method.</summary>
        private void UpdateOutsideBatchIfDirty() {
            // Nothing is rebuilt unless a tile or object was marked dirty or a full redraw was
            // requested.
            if(this.DirtyGroundTilesForDrawing.Count <= 0 && this.DirtyGroundObjectsForDrawing.Count <= 0 && !this.redrawStaticBatch)
                return;

            var batch = GameImpl.Instance.StaticOutsideBatch;
            var dir = Options.Instance.CameraRotation;
            // Outer edges are drawn along the map side nearest the camera: for Down or Left
            // rotation the edge is at x equal to 0, otherwise at Size.X minus 1, and the same rule
            // applies to y.
            var maxX = dir is Direction2.Down or Direction2.Left ? 0 : this.Size.X - 1;
            var maxY = dir is Direction2.Right or Direction2.Down ? 0 : this.Size.Y - 1;

            batch.BeginBatch(SpriteSortMode.FrontToBack);

            // A full redraw marks every tile and every object dirty and clears the batch, so the
            // incremental path below rebuilds everything.
            if(this.redrawStaticBatch) {
                // redraw full outside batch
                this.DirtyGroundTilesForDrawing.Clear();
                foreach(var p in new Rectangle(Point.Zero, this.Size).GetPoints()) {
                    this.MarkGroundTileDirtyForDrawing(p);
                }

                lock(this.AccessLock) {
                    this.DirtyGroundObjectsForDrawing.Clear();
                    foreach(var section in this.sections) {
                        foreach(var obj in section.Objects) {
                            this.MarkObjectDirtyForDrawing(obj, section, false);
                        }
                    }
                }

                batch.ClearBatch();
                this.redrawStaticBatch = false;
            }

            var updating = new List<Task>();
            var batchLock = new object();
            // Only visible sections are processed. Dirty entries for hidden sections stay queued
            // until those sections become visible.
            foreach(var section in this.VisibleSections) {
                // Each section's dirty set is removed before its task starts, so every entry is
                // handled by exactly one task.
                if(this.DirtyGroundObjectsForDrawing.Remove(section.SectionPos, out var objects)) {
                    updating.Add(Task.Run(() => {
                        foreach(var (id, shadowOnly) in objects) {
                            // remove any already existing object draws
                            List<StaticSpriteBatch.Item> items;
                            // The batch and the item dictionaries are shared by all tasks, so
                            // batchLock serializes every access to them.
                            lock(batchLock) {
                                if(!this.staticObjectItems.TryGetValue(id, out items))
                                    this.staticObjectItems.Add(id, items = new List<StaticSpriteBatch.Item>());
                                else {
                                    foreach(var item in items)
                                        batch.Remove(item);
                                    items.Clear();
                                }
                            }

                            // only re-draw if we haven't deleted the object completely
                            if(!shadowOnly) {
                                var obj = this.GetObject<MapObject>(id);
                                // Objects in a room are left out of the static batch.
                                if(obj != null && obj.CurrentRoom == null) {
                                    lock(batchLock)
                                        obj.DoDraw(null, batch, null, true, items);
                                }
                            }
                        }
                    }));
                }

                if(this.DirtyGroundTilesForDrawing.Remove(section.SectionPos, out var tiles)) {
                    updating.Add(Task.Run(() => {
                        foreach(var pos in tiles) {
                            // remove any already existing tile draws
                            List<StaticSpriteBatch.Item> items;
                            lock(batchLock) {
                                if(!this.staticTileItems.TryGetValue(pos, out items))
                                    this.staticTileItems.Add(pos, items = new List<StaticSpriteBatch.Item>());
                                else {
                                    foreach(var item in items)
                                        batch.Remove(item);
                                    items.Clear();
                                }
                            }

                            // remove from animated static tiles
                            section.AnimatedStaticGroundTiles.Remove(pos);

                            // re-draw if not part of a room (as rooms are redrawn if they're invalidated)
                            if(this.GetRoom(pos, 0) == null) {
                                var asVector = pos.ToVector2();
                                var drawPos = asVector.ToScreenPos(0, true, true, true);
                                var tile = this.GetTile(pos, 0);
                                bool addedToSet;
                                lock(batchLock)
                                    addedToSet = tile.Draw(null, batch, this, pos, 0, drawPos, 1, 0, items);
                                // A tile that did not add itself to the static items is recorded
                                // as animated for the section instead.
                                if(!addedToSet)
                                    section.AnimatedStaticGroundTiles.Add(pos, tile);

                                var depth = Tile.GetDepth(this, asVector, 0, 0.01f);

                                // The camera being vertical or not selects one of two edge sprites
                                // for each side.
                                var vert = dir.IsVertical() ? 1 : 0;
                                // left edge
                                if(pos.X == maxX) {
                                    var edge = TextureHandler.TileTexture[new Point(2 + vert, 2)];
                                    lock(batchLock)
                                        items.Add(batch.Add(edge.Texture, drawPos, edge.Area, Color.White, 0, Vector2.Zero, 1, 0, depth));
                                }
                                // right edge
                                if(pos.Y == maxY) {
                                    var edge = TextureHandler.TileTexture[new Point(3 - vert, 2)];
                                    lock(batchLock)
                                        items.Add(batch.Add(edge.Texture, drawPos, edge.Area, Color.White, 0, Vector2.Zero, 1, 0, depth));
                                }
                            }
                        }
                    }));
                }
            }

            // All tasks must finish adding sprites before the batch is ended.
            Task.WaitAll(updating.ToArray());

            batch.EndBatch();
        }

        /// <summary>Draws the given wall, at the <paramref name="time"/> time,
        /// onto the <paramref name="batch"/>, possibly in <paramref name="selectionMode"/>.<br/>
        /// This is a draw method.</summary>
        private void DrawWall(GameTime time, SpriteBatch batch, WallLike wall, bool selectionMode)
        {
            // The draw position comes from the wall's first two positions and its floor. Selection
            // mode passes a highlight color, otherwise null, and every drawn wall adds one to the
            // DrawnWalls counter.
            wall.Draw(this, time, batch, WallLike.GetDrawPos(wall.Positions[0], wall.Positions[1], wall.Floor), selectionMode ? SelectionHandler.GetObjectColor(wall) : null, true, true);
            Map.DrawnWalls++;
        }
    }
}
