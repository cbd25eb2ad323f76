/*
 * Renders one frame of the map in two passes. First, for every room near the view, it builds that
 * room's lightmap, draws the room's walls, stairs, objects, tiles and particles, and blends the
 * lightmap over the screen. Then it builds a shared sun lightmap and draws everything the room
 * pass did not claim, which is tracked in the DrawnInside sets: outside particles, walls, stairs,
 * tiles on other floors, animated ground tiles, objects and roofs. Selection mode skips lighting,
 * particles, outlines and overlays, and colours each item with SelectionHandler.GetObjectColor.
 * Otherwise it finishes with outlines for people and the selected object, then lot, build grid and
 * debug overlays.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Data.Json;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Textures;
using TinyLife.Actions;
using TinyLife.Objects;
using TinyLife.Tools;
using TinyLife.Uis;
using TinyLife.Utilities;

namespace TinyLife.World {
    public partial class Map : JsonTypeSafeGenericDataHolder
    {
        /// <summary>Draws all visible map sections.</summary>
        public void Draw(GameTime time, SpriteBatch batch, bool selectionMode = false, RectangleF? visibleArea = null, Matrix? visibleMatrix = null, RenderTarget2D? lightmap = null, bool ignoreObjectVisibility = false)
        {
            // Render targets are only refreshed for normal drawing; selection-mode calls skip this
            // step.
            if(!selectionMode)
                this.UpdateRenderTargetsIfDirty();

            var lot = GameImpl.Instance.CurrentLot;
            var device = GameImpl.Instance.GraphicsDevice;
            // In selection mode the NoTextureColors effect is paired with the per-item colours
            // from SelectionHandler.GetObjectColor passed to each draw call below.
            var effect = selectionMode ? NoTextureColors : AlphaTest;
            var tool = GameImpl.Instance.CurrentTool;
            var camera = GameImpl.Instance.Camera;

            // Callers may pass their own area, matrix and lightmap; when they are null, the
            // camera's visible rectangle and view matrix and the map's own lightmap are used.
            var matrix = visibleMatrix ?? camera.ViewMatrix;
            var lightmap0 = lightmap ?? this.lightmap;
            var options = Options.Instance;
            var mapSampler = Map.GetMapSampler();

            // These sets are rebuilt on every call. The outside pass further down reads the
            // DrawnInside sets filled by the room pass, so the room pass must run first.
            this.VisibleSections.Clear();
            this.VisibleSectionsExtended.Clear();
            this.DrawnInsideWalls.Clear();
            this.DrawnInsideStairs.Clear();
            this.DrawnInsideObjects.Clear();
            this.DrawnInsideParticles.Clear();
            this.DrawnInsideLights.Clear();
            // Per-frame counters, reset here and incremented as rooms, tiles and objects are
            // drawn.
            Map.DrawnObjects = Map.DrawnWalls = Map.DrawnTiles = Map.DrawnRooms = Map.DrawnLights = 0;

            // Daylight gets full alpha. A positive BrightnessIncrease moves it towards
            // Color.White.Invert() by that fraction, so 0.5 gives the midpoint and 0 leaves it
            // unchanged.
            var daylight = new Color(this.GetDaylight(), 255);
            if(options.BrightnessIncrease > 0f)
                daylight = Color.Lerp(daylight, Color.White.Invert(), options.BrightnessIncrease);

            // Fully roofed rooms clear their lightmap to this colour, which lies 40% of the way
            // from daylight to Color.Black.Invert().
            var insideDarkness = Color.Lerp(daylight, Color.Black.Invert(), 0.4f);

            var visibleWorldArea = visibleArea ?? Map.GetVisibleWorldArea(camera.GetVisibleRectangle());
            // VisibleSections holds the sections found for the visible area with argument 0. The
            // extended set uses argument 2 on the same area, so rooms, lights and objects from
            // neighbouring sections are still considered.
            this.VisibleSections.UnionWith(this.GetSections(visibleWorldArea, 0));
            this.VisibleSectionsExtended.UnionWith(this.GetSections(visibleWorldArea, 2));
            this.UpdateOutsideBatchIfDirty();

            // we do inside drawing outside of the lock so we don't hold it up when drawing
            if(selectionMode)
                batch.Begin(SpriteSortMode.BackToFront, null, mapSampler, Map.DepthStencilState, null, effect, matrix);

            // Each room is reached through an extended section, so a room covering several
            // sections can be visited more than once.
            foreach(var sec in this.VisibleSectionsExtended) {
                foreach(var room in sec.Rooms) {
                    // Rooms are skipped unless one of their covered sections is strictly visible;
                    // only this check runs under AccessLock.
                    lock(this.AccessLock) if(!room.CoveredSections.Overlaps(this.VisibleSections)) continue;

                    // A room above the current floor counts only on a hidden lot. On a hidden lot
                    // a fully roofed room is not visible, but its walls, stairs and tiles are
                    // still drawn if it has openings to outside. For example, a roofed room on
                    // floor 0 of a hidden lot with openings gives isOnCurrentFloor true, isVisible
                    // false and drawSomethingInside true. Its lightmap is cleared to
                    // insideDarkness without lights, and its objects and particles stay hidden.
                    var isLotHidden = Map.IsLotHidden(this.GetLot(room.Center));
                    var isOnCurrentFloor = room.Floor <= options.CurrentFloor || isLotHidden;
                    var isVisible = isOnCurrentFloor && (!isLotHidden || !room.FullyRoofed);
                    var drawSomethingInside = isOnCurrentFloor && (isVisible || room.HasOpeningsToOutside);

                    if(!selectionMode) {
                        if(!Debug.HideInside && drawSomethingInside) {
                            // The shared lightmap is reused for each room. It is cleared and
                            // filled with the room's lights, then composited further down before
                            // the next room overwrites it.
                            using(device.WithRenderTarget(lightmap0)) {
                                device.Clear(room.FullyRoofed ? insideDarkness : daylight);
                                if(isVisible) {
                                    batch.Begin(SpriteSortMode.Deferred, null, SamplerState.LinearClamp, null, null, null, matrix);
                                    foreach(var light in room.GetLights())
                                        Map.DrawLight(time, batch, light);
                                    batch.End();
                                }
                            }
                        }

                        // Lights are recorded even for rooms that draw nothing, so the sun pass
                        // never draws them.
                        this.DrawnInsideLights.UnionWith(room.GetLights());

                        // This batch is begun after the render target scope has ended, so room
                        // contents go to the normal target.
                        if(!Debug.HideInside && drawSomethingInside)
                            batch.Begin(SpriteSortMode.BackToFront, null, mapSampler, Map.DepthStencilState, null, effect, matrix);
                    }

                    foreach(var (wall, index) in room.GetWalls(false)) {
                        // A wall is only recorded as inside, and so skipped by the outside pass,
                        // when this room's side index matches the one GetIndexForCamera returns
                        // for the wall's two positions.
                        if(index == WallLike.GetIndexForCamera(wall.Positions[0], wall.Positions[1])) {
                            this.DrawnInsideWalls.Add(wall);
                            // drawing of walls looking towards the camera is done when drawing walls that aren't in rooms
                            if(!Debug.HideInside && drawSomethingInside)
                                this.DrawWall(time, batch, wall, selectionMode);
                        }
                    }

                    foreach(var stair in room.GetStairs()) {
                        // Stairs and objects are recorded even when not drawn, so the outside pass
                        // cannot draw a room's contents.
                        this.DrawnInsideStairs.Add(stair);
                        if(!Debug.HideInside && drawSomethingInside)
                            stair.Draw(time, batch, selectionMode ? SelectionHandler.GetObjectColor(stair) : null);
                    }

                    foreach(var obj in room.GetObjects<MapObject>()) {
                        this.DrawnInsideObjects.Add(obj);
                        // Objects check isVisible rather than drawSomethingInside, so furniture in
                        // roofed rooms on hidden lots stays hidden even when walls show through
                        // openings.
                        if(!Debug.HideInside && isVisible) {
                            obj.DoDraw(time, batch, selectionMode ? SelectionHandler.GetObjectColor(obj) : null, ignoreObjectVisibility);
                            Map.DrawnObjects++;
                        }
                    }

                    if(!Debug.HideInside && drawSomethingInside) {
                        foreach(var tile in room.Tiles) {
                            var pos = tile.ToVector2().ToScreenPos(room.Floor, true, true, true);
                            this.GetTile(tile, room.Floor)?.Draw(time, batch, this, tile, room.Floor, pos);

                            // The build grid appears only when the grid option is on, a non-play
                            // tool is active, the room is on the current floor and its lot is not
                            // hidden. It is called with false here; the lot-wide grid further down
                            // uses true.
                            if(options.ShowBuildModeGrid && tool != Tool.PlayModeTool && room.Floor == options.CurrentFloor && !isLotHidden)
                                this.DrawBuildModeGrid(batch, tile, room.Floor, false);

                            Map.DrawnTiles++;
                        }
                    }

                    if(!selectionMode) {
                        foreach(var particle in Particle.Particles) {
                            // A particle counts as inside when it is not forced outside, its
                            // position converted to a point is one of the room's tiles, and its
                            // floor rounded down equals the room's floor. For example, floor 0.7
                            // matches a room on floor 0.
                            if(!particle.ForceOutside && room.Tiles.Contains(particle.Position.ToPoint()) && room.Floor == particle.Floor.Floor()) {
                                this.DrawnInsideParticles.Add(particle);
                                if(!Debug.HideInside && isVisible)
                                    particle.Draw(time, batch);
                            }
                        }

                        if(!Debug.HideInside && drawSomethingInside)
                            batch.End();

                        if(!Debug.HideInside && drawSomethingInside) {
                            // Composites this room's lightmap over the screen with Map.LightBlend
                            // and Map.DepthStencilResponse before the next room reuses the target.
                            batch.Begin(SpriteSortMode.Immediate, Map.LightBlend, SamplerState.LinearClamp, Map.DepthStencilResponse);
                            batch.Draw(lightmap0, Vector2.Zero, Color.White);
                            batch.End();
                        }
                    }

                    // Counts every room that passed the visibility check, including rooms that
                    // ended up drawing nothing.
                    ++Map.DrawnRooms;
                }
            }

            if(selectionMode)
                batch.End();

            if(!selectionMode && !Debug.HideOutside) {
                // draw sun light effect
                using(device.WithRenderTarget(lightmap0)) {
                    // The sun lightmap starts as daylight and adds every light in the extended
                    // sections that no room recorded.
                    device.Clear(daylight);

                    batch.Begin(SpriteSortMode.Deferred, null, SamplerState.LinearClamp, null, null, null, matrix);
                    foreach(var sec in this.VisibleSectionsExtended)
                        foreach(var light in sec.Lights)
                            if(!this.DrawnInsideLights.Contains(light))
                                Map.DrawLight(time, batch, light);
                    batch.End();
                }
            }


            // The static outside batch, refreshed by UpdateOutsideBatchIfDirty above, is drawn
            // before the dynamic outside batch and uses the same depth stencil state and matrix.
            if(!Debug.HideOutside && !Debug.HideStatic && !selectionMode)
                GameImpl.Instance.StaticOutsideBatch.Draw(BlendState.AlphaBlend, mapSampler, Map.DepthStencilState, effect: effect, transformationMatrix: matrix);

            batch.Begin(SpriteSortMode.BackToFront, null, mapSampler, Map.DepthStencilState, null, effect, matrix);

            if(!Debug.HideOutside) {

                if(!selectionMode) {
                    foreach(var particle in Particle.Particles) {
                        if(!this.DrawnInsideParticles.Contains(particle)) {
                            // Like the wall, stair and tile checks below, anything above the
                            // current floor is drawn only when its lot is hidden.
                            if(particle.Floor <= options.CurrentFloor || Map.IsLotHidden(this.GetLot(particle.Position.ToPoint()))) {
                                particle.Draw(time, batch);
                            }
                        }
                    }
                }

                foreach(var sec in this.VisibleSections) {
                    foreach(var wallLike in sec.WallLikes) {
                        if(!this.DrawnInsideWalls.Contains(wallLike)) {
                            if(wallLike.Floor <= options.CurrentFloor || Map.IsLotHidden(this.GetLot(wallLike.Positions[0]))) {
                                this.DrawWall(time, batch, wallLike, selectionMode);
                            }
                        }
                    }

                    foreach(var stairs in sec.Stairs) {
                        if(!this.DrawnInsideStairs.Contains(stairs)) {
                            if(stairs.Floor <= options.CurrentFloor || Map.IsLotHidden(this.GetLot(stairs.Position))) {
                                stairs.Draw(time, batch, selectionMode ? SelectionHandler.GetObjectColor(stairs) : null);
                            }
                        }
                    }

                    // For each other floor with tiles in this section, all 8 by 8 positions are
                    // checked. Positions inside a room on that floor are skipped.
                    if(sec.OtherFloorsWithTiles.Count > 0) {
                        foreach(var floor in sec.OtherFloorsWithTiles) {
                            for(var x = 0; x < 8; x++) {
                                for(var y = 0; y < 8; y++) {
                                    var pos = sec.Pos + new Point(x, y);
                                    if(floor <= options.CurrentFloor || Map.IsLotHidden(this.GetLot(pos))) {
                                        if(this.GetRoom(pos, floor) == null) { // we ignore rooms since we already drew them above
                                            var tile = sec.GetTile(pos, floor);
                                            if(tile != null) {
                                                tile.Draw(time, batch, this, pos, floor, pos.ToVector2().ToScreenPos(floor, true, true, true));
                                                Map.DrawnTiles++;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Animated static ground tiles are drawn on floor 0 only at camera scale 1 or
                    // above, or when object visibility is ignored.
                    if(!selectionMode && (camera.Scale >= 1f || ignoreObjectVisibility)) {
                        foreach(var (pos, tile) in sec.AnimatedStaticGroundTiles) {
                            tile.Draw(time, batch, this, pos, 0, pos.ToVector2().ToScreenPos(0f, true, true, true), hasStaticContext: true);
                            Map.DrawnTiles++;
                        }
                    }
                }

                foreach(var sec in this.VisibleSectionsExtended) {
                    // Objects are taken from the extended sections. Those in sections outside
                    // strict view are drawn only if they use Visibility.WhenVisibleExt or object
                    // visibility is ignored.
                    var isVisible = this.VisibleSections.Contains(sec);
                    lock(this.AccessLock) {
                        // Selection mode considers every object in the section, while normal
                        // drawing uses the ObjectsToDraw collection.
                        var objs = selectionMode ? (ICollection<MapObject>) sec.Objects : sec.ObjectsToDraw;
                        if(objs.Count > 0) {
                            foreach(var obj in objs) {
                                if(!this.DrawnInsideObjects.Contains(obj)) { // objects' active rooms aren't reliable in-layering-wise so we check for rendering them inside
                                    if(obj.Floor.Floor() <= options.CurrentFloor || Map.IsLotHidden(obj.CurrentLot)) {
                                        if(isVisible || ignoreObjectVisibility || obj.Visibility == Visibility.WhenVisibleExt) {
                                            obj.DoDraw(time, batch, selectionMode ? SelectionHandler.GetObjectColor(obj) : null, ignoreObjectVisibility);
                                            ++Map.DrawnObjects;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    foreach(var roof in sec.Roofs) {
                        // A roof above the current floor is drawn only when the lot under its
                        // area's centre is hidden.
                        if(roof.Floor > options.CurrentFloor) {
                            if(!Map.IsLotHidden(this.GetLot(roof.Area.Center)))
                                continue;
                        }

                        roof.Type.Draw(time, batch, this, roof.Area, roof.Floor.Value, roof.Rotation, roof.Colors, roof.Wallpaper, 0f, selectionMode ? SelectionHandler.GetObjectColor(roof) : null);
                    }
                }
            }

            batch.End();

            // draw more sun light effects
            if(!selectionMode && !Debug.HideOutside) {
                // Composites the sun lightmap over everything drawn in the outside pass.
                batch.Begin(SpriteSortMode.Immediate, Map.LightBlend, SamplerState.LinearClamp, Map.DepthStencilResponse);
                batch.Draw(lightmap0, Vector2.Zero, Color.White);
                batch.End();
            }

            if(!selectionMode) {
                // People are drawn in plain white into the outline target, then shown through
                // DrawOutlineTarget in yellow. People in fully roofed rooms on hidden lots are
                // left out.
                if(options.HighlightTinies) {
                    using(device.WithRenderTarget(this.outline)) {
                        device.Clear(Color.Transparent);

                        batch.Begin(SpriteSortMode.Deferred, null, mapSampler, null, null, Map.NoTextureColors, matrix);
                        lock(this.AccessLock)
                            foreach(var per in this.InternalPeople)
                                if(per.Intersects(visibleWorldArea) && (!Map.IsLotHidden(per.CurrentLot) || per.CurrentRoom?.FullyRoofed != true))
                                    per.DoDraw(time, batch, Color.White, ignoreObjectVisibility);
                        batch.End();
                    }

                    this.DrawOutlineTarget(batch, mapSampler, camera, 1f, Color.Yellow);
                }

                // The selected object uses the same outline target, which is cleared again, and is
                // shown at half scale and half-transparent white.
                if(Tool.SelectedObject != null && tool.ShouldHighlightSelectedObject(Tool.SelectedObject)) {
                    using(device.WithRenderTarget(this.outline)) {
                        device.Clear(Color.Transparent);

                        batch.Begin(SpriteSortMode.Deferred, null, mapSampler, null, null, Map.NoTextureColors, matrix);
                        Tool.SelectedObject.DoDraw(time, batch, Color.White, ignoreObjectVisibility);
                        batch.End();
                    }

                    this.DrawOutlineTarget(batch, mapSampler, camera, 0.5f, Color.White * 0.5f);
                }
            }

            // stuff like room highlights happen here
            if(!selectionMode) {
                // Overlay batch for lot areas, grids and debug views, drawn after all lighting so
                // none of it is darkened.
                batch.Begin(SpriteSortMode.BackToFront, null, mapSampler, Map.DepthStencilState, null, effect, matrix);
                if(tool != Tool.PlayModeTool) {
                    if(lot != null)
                        batch.DrawIsoArea((RectangleF) lot.Area, 0f, Map.GetLotColor(lot, false), false, (p, f) => Tile.GetDepth(this, p, f, 0.0125f, false));
                }

                // Every lot is outlined in world editing, household selection, or when zoomed out
                // to minimum scale. During household selection, the selected or hovered lot is
                // darkened to 60% with full alpha.
                if(Debug.EditWorld || GameImpl.Instance.Mode == GameImpl.GameMode.SelectHousehold || camera.Scale <= camera.MinScale) {
                    foreach(var iteratedLot in this.lots.Values) {
                        var color = Map.GetLotColor(iteratedLot, GameImpl.Instance.Mode == GameImpl.GameMode.SelectHousehold);
                        if(GameImpl.Instance.Mode == GameImpl.GameMode.SelectHousehold) {
                            if(iteratedLot == MapSelectUi.SelectedLot || (iteratedLot == MapSelectUi.GetHoveredLot() && !GameImpl.Instance.IsCursorOnUi())) {
                                color = new(color * 0.6f, 1f);
                            }
                        }
                        batch.DrawIsoArea((RectangleF) iteratedLot.Area, 0f, color, false, (p, f) => Tile.GetDepth(this, p, f, 0.0125f, false));
                    }
                }

                // The grid is drawn for the current lot's tiles that are not in a room on the
                // current floor; tiles in rooms got their grid during the room pass.
                if(options.ShowBuildModeGrid && tool != Tool.PlayModeTool && lot != null)
                    foreach(var tile in lot.Area.GetPoints())
                        if(this.GetRoom(tile, options.CurrentFloor) == null)
                            this.DrawBuildModeGrid(batch, tile, options.CurrentFloor, true);

                // Outlines each visible 8 by 8 section.
                if(Debug.ShowSections)
                    foreach(var sec in this.VisibleSections)
                        batch.DrawIsoArea(new RectangleF(sec.Pos.X, sec.Pos.Y, 8f, 8f), 0f, Color.Orange, false, (p, f) => Tile.GetDepth(this, p, f, 0.01f, false));

                if(Debug.ShowRoads)
                    foreach(var road in this.roadPoints)
                        batch.Draw(TextureHandler.TileTexture[new(0, 7)], road.ToVector2().ToScreenPos(0f, true, true, true), Color.Yellow * 0.5f, 0f, Vector2.Zero, 1f, SpriteEffects.None, Tile.GetDepth(this, road.ToVector2(), 0f, 0.01f, true));

                if(Debug.ShowExitPoints) {
                    // Each exit point is drawn as a red square at its tile centre, with a smaller
                    // square a quarter tile away in its direction.
                    foreach(var (pos, dir) in this.GetExitPoints()) {
                        var screenPos = pos.ToVector2() + Vector2.One / 2f;
                        batch.Draw(batch.GetBlankTexture(), screenPos.ToScreenPos(0f, false, true, false), null, Color.Red, 0f, Vector2.Zero, 2f, default, 1f);
                        batch.Draw(batch.GetBlankTexture(), (screenPos + dir.Offset().ToVector2() * 0.25f).ToScreenPos(0f, false, true, false), null, Color.Red, 0f, Vector2.Zero, 1f, default, 1f);
                    }
                }

                if(Debug.ShowCollisions) {
                    foreach(var sec in this.VisibleSections) {
                        for(var x = 0; x < 8; x++) {
                            for(var y = 0; y < 8; y++) {
                                var p = sec.Pos + new Point(x, y);
                                // Marks every tile in the visible sections that IsFreeSpot rejects
                                // on the current floor.
                                if(!this.IsFreeSpot(p, options.CurrentFloor)) {
                                    batch.Draw(TextureHandler.TileTexture[new(0, 7)], p.ToVector2().ToScreenPos(options.CurrentFloor, true, true, true), Color.Red * 0.5f, 0f, Vector2.Zero, 1f, SpriteEffects.None, Tile.GetDepth(this, p.ToVector2(), options.CurrentFloor, 0.01f, true));
                                }
                            }
                        }
                    }
                }

                if(Debug.ShowRooms)
                    foreach(var sec in this.VisibleSections)
                        foreach(var room in sec.Rooms)
                            if(room.Floor == options.CurrentFloor) {
                                // Each room's colour comes from its hash code, with alpha forced
                                // to 255 and then halved, so each room gets a different tint.
                                var color = new Color((uint)room.GetHashCode()) { A = 255 } * 0.5f;
                                foreach(var p in room.Tiles)
                                    batch.Draw(TextureHandler.TileTexture[new(0, 7)], p.ToVector2().ToScreenPos(room.Floor, true, true, true), color, 0f, Vector2.Zero, 1f, SpriteEffects.None, Tile.GetDepth(this, p.ToVector2(), room.Floor, 0f, true) + 0.01f);
                            }

                if(Debug.ShowPaths) {
                    foreach(var person in this.GetPeople()) {
                        // Collects pathfinding actions among each current action and the children
                        // GetChildren(true) returns for it.
                        foreach(var path in person.CurrentActions.SelectMany(a => a.GetChildren(true).Append(a)).OfType<PathfindAction>()) {
                            if(path.Path != null) {
                                // The colour is seeded from both the person and the path, so each
                                // path keeps the same tint from frame to frame.
                                var col = new Color((uint)new SeedSource().Add(person).Add(path).Get()) { A = 255 } * 0.5f;
                                foreach(var (partPos, partFloor) in path.Path) {
                                    // FloorCopy rounds each path point down so it marks the tile
                                    // it lies in.
                                    var p = partPos.FloorCopy();
                                    batch.Draw(TextureHandler.TileTexture[new(0, 7)], p.ToScreenPos(partFloor, true, true, true), col, 0f, Vector2.Zero, 1f, SpriteEffects.None, Tile.GetDepth(this, p, partFloor, 0.01f, true));
                                }
                            }
                        }
                    }
                }

                batch.End();
            }
        }
    }
}
