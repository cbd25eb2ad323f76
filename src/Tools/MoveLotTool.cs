/*
 * Lets the player pick up the whole current lot, carry it under the mouse, rotate it in quarter
 * turns and set it down again. On the first update with the cursor off the UI, the lot is exported
 * into movingLot and the live lot is cleared. From then on, Update moves the exported copy so its
 * centre follows the mouse, and Draw renders it tinted wherever it would leave the lot. A click
 * puts it back at the new offset, and closing the tool puts it back where it was. Move and Rotate
 * change the exported data in place, while mouseOffset and rotation record the total shift and
 * turn applied so far.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using MLEM.Input;
using MLEM.Misc;
using MLEM.Startup;
using TinyLife.Objects;
using TinyLife.Uis;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Tools {
    public class MoveLotTool : Tool {
        /// <summary>
        /// Exported copy of the lot being carried; null while nothing is held, which also
        /// re-enables game mode switching and undo/redo.
        /// </summary>
        private ExportedLot movingLot;
        /// <summary>
        /// Net orientation after the quarter turns so far; it starts at Right, and each Rotate call
        /// advances it one step with RotateCw.
        /// </summary>
        private Direction2 rotation;
        /// <summary>
        /// Total tile shift already applied to the exported contents by Move. The exported Area
        /// itself is never moved, so anything that works with Area.Location (tile drawing, Rotate's
        /// pivot) must add this offset.
        /// </summary>
        private Point mouseOffset;

        public MoveLotTool() : base(TextureHandler.UiTexture[11, 1], true) { }

        public override void Opened() {
            base.Opened();
            this.movingLot = null;
            this.rotation = Direction2.Right;
            this.mouseOffset = Point.Zero;
        }

        public override void Closed() {
            base.Closed();

            if (this.movingLot != null) {
                // Each Rotate is a clockwise quarter turn, so turning on until rotation is back to
                // Right restores the lot's original orientation, for example two more turns after
                // two.
                while (this.rotation != Direction2.Right) {
                    Rotate(this.movingLot, this.mouseOffset);
                    this.rotation = this.rotation.RotateCw();
                }

                // Puts the lot back at its starting place: the negated accumulated offset is
                // passed, where a successful placement passes the offset itself.
                GameImpl.Instance.CurrentLot.AddFromExported(this.movingLot, Point.Zero - this.mouseOffset, Point.Zero);
            }
        }

        public override void Update(GameTime time) {
            base.Update(time);

            if (this.movingLot == null && !GameImpl.Instance.IsCursorOnUi()) {
                var lot = GameImpl.Instance.CurrentLot;
                // Export happens before Clear so the carried copy holds everything the lot had;
                // after this the live lot is empty until AddFromExported restores it.
                this.movingLot = lot.Export();
                lot.Clear(true, false);
            }

            if (this.movingLot != null) {
                if (IsRotateCcwPressed) {
                    // A counter-clockwise turn is done as three clockwise turns, so Rotate only
                    // needs one direction.
                    for (var i = 0; i < 3; i++) {
                        Rotate(this.movingLot, this.mouseOffset);
                        this.rotation = this.rotation.RotateCw();
                    }
                }
                else if (IsRotateCwPressed) {
                    Rotate(this.movingLot, this.mouseOffset);
                    this.rotation = this.rotation.RotateCw();
                }

                // Offset that puts the centre of the lot's original area under the mouse tile.
                // Example: area at (10,10), size 6x4, mouse at (20,15) gives (20-10-3, 15-10-2) =
                // (7,3).
                var newOffset = this.MousePos.ToPoint() - this.movingLot.Area.Location - this.movingLot.Area.Size.Divide(2);
                // Only the difference from the previous offset is applied, because Move shifts the
                // already shifted contents; this keeps mouseOffset equal to the total shift.
                Move(this.movingLot, newOffset - this.mouseOffset);
                this.mouseOffset = newOffset;

                if (Input.IsAnyPressedAvailable(MouseButton.Left, Options.Instance.AButton)) {
                    if (this.CanPlaceAllHere()) {
                        GameImpl.Instance.CurrentLot.AddFromExported(this.movingLot, Point.Zero, this.mouseOffset);
                        this.movingLot = null;
                        // The undo/redo history is cleared after the lot is placed.
                        UndoRedoStack.Clear();

                        MlemGame.LoadContent<SoundEffect>("Sounds/PlaceGeneric").Play(0.5f, 0, 0);
                        GameImpl.Instance.CurrentTool = MoveTool;
                    }
                }
            }
        }

        public override void Draw(GameTime time, SpriteBatch batch) {
            base.Draw(time, batch);

            if (this.movingLot != null) {
                Draw(this.movingLot, this.mouseOffset, time, batch, true);
            }
        }

        public override bool CanSwitchGameModes() {
            return this.movingLot == null;
        }

        public override bool CanUndoRedo() {
            return this.movingLot == null;
        }

        public override bool ShouldHighlightSelectedObject(object obj) {
            return false;
        }

        public override CursorType GetMouseCursor() {
            // Shows a disallowed cursor while any part of the carried lot would fall outside the
            // lot.
            return this.CanPlaceAllHere() ? CursorType.Default : CursorType.Disallowed;
        }

        private bool CanPlaceAllHere() {
            // Walls use WallTool's bounds check; furniture, roofs and stairs need every covered
            // tile to pass IsOnLot.
            return this.movingLot.Furniture.All(CanPlaceHere) && this.movingLot.WallLikes.All(WallTool.IsInBounds) &&
                   this.movingLot.Roofs.All(CanPlaceHere) && this.movingLot.Stairs.All(CanPlaceHere);
        }

        /// <summary>
        /// Shifts every piece of the exported lot by offset in place, but not lot.Area or the tile
        /// arrays, which callers place by adding the offset themselves. A zero offset returns at
        /// once.
        /// </summary>
        internal static void Move(ExportedLot lot, Point offset) {
            if (offset != Point.Zero) {
                foreach (var furniture in lot.Furniture) {
                    furniture.Position += offset.ToVector2();
                }

                foreach (var wall in lot.WallLikes) {
                    for (var i = 0; i < wall.Positions.Length; i++) {
                        wall.Positions[i] += offset;
                    }
                }

                foreach (var roof in lot.Roofs) {
                    roof.Area = roof.Area.OffsetCopy(offset);
                }

                foreach (var stairs in lot.Stairs) {
                    stairs.Position += offset;
                }
            }
        }

        /// <summary>
        /// Renders an exported lot whose contents are already shifted by offset. With checkValid,
        /// pieces that would fall off the lot get the error tint, and tiles off the lot are
        /// skipped.
        /// </summary>
        internal static void Draw(ExportedLot lot, Point offset, GameTime time, SpriteBatch batch, bool checkValid) {
            var errorColor = ColorHelper.FromHexRgb(0xFF7E70);

            foreach (var furniture in lot.Furniture) {
                var newColor = checkValid && !CanPlaceHere(furniture) ? errorColor : default(Color?);
                var screenPos = furniture.Position.ToScreenPos(furniture.Floor, false, true, false) -
                                furniture.Type.GetRotatedOffset(Vector2.Zero, furniture.VisualRotation, Options.Instance.CameraRotation)
                                    .ToScreenPos(0, false, false, false);

                var wall = furniture.Type.HasCategory(ObjectCategory.WallHanging) &&
                           furniture.Type.HasCategory(ObjectCategory.NonColliding)
                    ? lot.WallLikes.OfType<Wall>().FirstOrDefault(w => w.Floor == furniture.Floor &&
                                                                       w.Positions.Contains(
                                                                           furniture.Position.ToPoint()) &&
                                                                       w.Positions.Contains(
                                                                           furniture.Position.ToPoint() +
                                                                           furniture.Rotation.Opposite().Offset()))
                    : null;

                var roof = furniture.Type.HasCategory(ObjectCategory.RoofAttached)
                    ? lot.Roofs.FirstOrDefault(r => r.Area.Contains(furniture.Position.ToPoint()) &&
                                                    r.Floor == furniture.Floor)
                    : null;

                var parentFurniture = furniture.ParentFurnitureId != Guid.Empty
                    ? lot.Furniture.FirstOrDefault(f => f.Id == furniture.ParentFurnitureId)
                    : null;

                // Parent priority: the parent furniture with its object spot, then a containing
                // roof on the same floor, then a wall holding both the furniture's tile and the
                // tile behind it, else no parent.
                var parent = parentFurniture != null
                    ? new ParentInfo(parentFurniture,
                        parentFurniture.Type.Settings.ObjectSpots[furniture.ParentObjectSpotId])
                    : roof != null
                        ? new ParentInfo(roof)
                        : wall != null
                            ? new ParentInfo(wall)
                            : default;

                furniture.Draw(time, batch, furniture.Position, furniture.Floor, screenPos, newColor,
                    furniture.VisualRotation, furniture.Colors, 1, true, parent, 0, null);
            }

            foreach (var wallLike in lot.WallLikes) {
                var position =
                    WallLike.GetPositionForCamera(wallLike.Positions[0], wallLike.Positions[1]).ToVector2()
                        .ToScreenPos(wallLike.Floor, true, true, true);
                var newColor = checkValid && !WallTool.IsInBounds(wallLike) ? errorColor : default(Color?);

                wallLike.Draw(Map, time, batch, position, newColor, true, false);
            }

            foreach (var roof in lot.Roofs) {
                var newColor = checkValid && !CanPlaceHere(roof) ? errorColor : default(Color?);

                roof.Type.Draw(time, batch, Map, roof.Area,
                    roof.Floor.Value, roof.Rotation, roof.Colors, roof.Wallpaper, 0, newColor);
            }

            foreach (var stairs in lot.Stairs) {
                stairs.Draw(time, batch, checkValid && !CanPlaceHere(stairs) ? errorColor : default(Color?));
            }

            for (var x = 0; x < lot.Area.Width; x++) {
                for (var y = 0; y < lot.Area.Height; y++) {
                    var tile = lot.Area.Location + new Point(x, y) + offset;

                    // Without checkValid, every tile of the area is drawn even where it leaves the
                    // lot.
                    if (!checkValid || IsOnLot(tile)) {
                        lot.Tiles[x, y].Draw(time, batch, Map, tile, 0, tile.ToVector2().ToScreenPos(0, true, true, true),
                            1, 0.01f, null, false);

                        // Upper floor tile grids may hold null entries, which are skipped.
                        foreach (var (floor, tiles) in lot.OtherFloorTiles) {
                            tiles[x, y]?.Draw(time, batch, Map, tile, floor,
                                tile.ToVector2().ToScreenPos(floor, true, true, true), 1, 0.01f, null, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns the whole exported lot a quarter turn clockwise about the top-left corner of its
        /// shifted area (mid). A tile at (x,y) relative to mid goes to (H-y-1, x), where H is the
        /// old height, and width and height swap. Example with a 6x4 area: (0,0) goes to (3,0), and
        /// (5,3) goes to (0,5) in the new 4x6 area.
        /// </summary>
        private static void Rotate(ExportedLot lot, Point offset) {
            var oldArea = lot.Area;
            var mid = oldArea.Location + offset;

            foreach (var furniture in lot.Furniture) {
                var (x, y) = furniture.Position - mid.ToVector2();
                // The furniture's footprint height along y is subtracted so its far edge becomes
                // the new near edge, not just its anchor tile. The rotation is then snapped to one
                // the type supports through GetBestRotation.
                furniture.Position = mid.ToVector2() +
                                      new Vector2(oldArea.Height - y - furniture.Type.GetSize(furniture.Rotation).Y +
                                                   1, x);
                furniture.Rotation = furniture.Type.GetBestRotation(furniture.Rotation.RotateCw());
            }

            foreach (var wall in lot.WallLikes) {
                for (var i = 0; i < wall.Positions.Length; i++) {
                    var (x, y) = wall.Positions[i] - mid;
                    wall.Positions[i] = mid + new Point(oldArea.Height - y - 1, x);
                }
            }

            foreach (var roof in lot.Roofs) {
                var (x, y) = roof.Area.Location - mid;
                var (width, height) = roof.Area.Size;
                // The roof's old bottom edge becomes its new left edge, so the new x is
                // H-y-height, and its width and height swap.
                roof.Area = new Rectangle(mid + new Point(oldArea.Height - y - height, x), new Point(height, width));
                roof.Rotation = roof.Rotation.RotateCw();
            }

            foreach (var stairs in lot.Stairs) {
                var (x, y) = stairs.Position - mid;
                stairs.Position = mid + new Point(oldArea.Height - y - 1, x);
                stairs.Rotation = stairs.Rotation.RotateCw();
            }

            var newTiles = new Tile[oldArea.Height, oldArea.Width];
            var newTilesOtherFloors = new System.Collections.Generic.Dictionary<int, Tile[,]>();

            for (var x = 0; x < oldArea.Height; x++) {
                for (var y = 0; y < oldArea.Width; y++) {
                    // Inverse of the point mapping: new cell (nx,ny) reads old cell (ny, H-nx-1),
                    // so each new cell is filled exactly once without needing a temporary copy of
                    // the old grid.
                    newTiles[x, y] = lot.Tiles[y, oldArea.Height - x - 1];

                    foreach (var (floor, tiles) in lot.OtherFloorTiles) {
                        // Grids for other floors are created on first use with the rotated [H, W]
                        // size; a floor with no tiles in its grid still gets a new grid.
                        if (!newTilesOtherFloors.TryGetValue(floor, out var newFloorTiles))
                            newTilesOtherFloors.Add(floor, newFloorTiles = new Tile[oldArea.Height, oldArea.Width]);

                        newFloorTiles[x, y] = tiles[y, oldArea.Height - x - 1];
                    }
                }
            }

            lot.Tiles = newTiles;
            lot.OtherFloorTiles = newTilesOtherFloors;
            // Location stays, so mid is the same for the next turn and the lot turns about a fixed
            // corner; only width and height swap.
            lot.Area = new Rectangle(oldArea.X, oldArea.Y, oldArea.Height, oldArea.Width);
        }

        private static bool CanPlaceHere(Furniture furniture) {
            var size = furniture.Type.GetSize(furniture.Rotation);
            // Furniture can be placed only if every tile its rotated footprint covers is on the
            // lot.
            foreach (var pos in FurnitureType.GetCoveredTiles(furniture.Position, size).GetPoints())
                if (!IsOnLot(pos))
                    return false;
            return true;
        }

        private static bool CanPlaceHere(Roof roof) {
            foreach (var point in roof.Area.GetPoints()) {
                if (!IsOnLot(point))
                    return false;
            }

            return true;
        }

        private static bool CanPlaceHere(Stairs stairs) {
            foreach (var point in stairs.Area.GetPoints()) {
                if (!IsOnLot(point))
                    return false;
            }

            return true;
        }
    }
}
