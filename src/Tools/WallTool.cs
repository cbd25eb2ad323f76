/*
 * Draws straight lines of walls. The player presses on one grid corner and releases on another in
 * the same row or column, and every segment between them is bought as one undoable action. Update
 * detects press and release from the button state kept between frames, and Draw shows the pending
 * line. The static helpers (bounds checks, BuildWall, IterateWalls) take the corners, a wall
 * constructor and a price, so they create whatever WallLike the delegate returns. BuildWall also
 * queues removal of furniture or stairs that the new walls would block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using MLEM.Input;
using MLEM.Misc;
using MLEM.Startup;
using MLEM.Ui.Elements;
using TinyLife.Objects;
using TinyLife.Uis;
using TinyLife.Utilities;
using TinyLife.World;
using Point = Microsoft.Xna.Framework.Point;

namespace TinyLife.Tools;

public class WallTool : Tool {

    private Point hoveredTile;
    /// <summary>
    /// The corner where the press started; null while no drag is in progress.
    /// </summary>
    private Point? selectedTile;

    /// <summary>
    /// The previous frame's button state, compared with this frame's to find press and release
    /// edges.
    /// </summary>
    private bool wasInteractDown;

    public WallTool() : base(TextureHandler.UiTexture[new Point(2, 1)], false) { }

    public override void Update(GameTime time) {
        base.Update(time);

        // Shifting the mouse by half a tile before flooring snaps to the nearest grid corner:
        // (3.6, 2.2) becomes (4.1, 2.7), then (4, 2).
        var fromTexture = new Vector2(0.5f);
        var mousePos = this.MousePos + fromTexture;
        this.hoveredTile = mousePos.FloorCopy().ToPoint();
        var interactDown = Input.IsAnyDown(MouseButton.Left, Options.Instance.AButton);

        if (IsInBounds(this.hoveredTile, false)) {
            // On release the line is built if valid, and the selection is cleared either way.
            if (this.wasInteractDown && !interactDown) {
                if (IsValidWallSelection(this.hoveredTile, this.selectedTile, false)) {
                    var action = new UndoableAction();
                    
                    // Each segment costs 125, and existing walls may be replaced.
                    BuildWall(action, this.hoveredTile, this.selectedTile, (l, p) => new Wall(l, p), 125, true);

                    UndoRedoStack.AddAndExecute(action);
                }

                this.selectedTile = null;
            } else if (!this.wasInteractDown && interactDown) {
                this.selectedTile = this.hoveredTile;
            }
        } else if (!interactDown) {
            this.selectedTile = null;
        }

        this.wasInteractDown = interactDown;
    }

    public override void Draw(GameTime time, SpriteBatch batch) {
        base.Draw(time, batch);

        if (IsValidWallSelection(this.hoveredTile, this.selectedTile, false)) {
            Extensions.DrawIsoArea(batch, RectangleF.FromCorners(this.hoveredTile.ToVector2(), this.selectedTile.Value.ToVector2()), CurrentFloor, Color.LightGreen);
        }
    }

    public override CursorType GetMouseCursor() {
        // 125 is the same per-segment price that Update passes to BuildWall.
        if (Money < 125) return CursorType.Disallowed;
        return CursorType.Wall;
    }

    /// <summary>
    /// Undo and redo are blocked during a drag, while a start corner is held.
    /// </summary>
    public override bool CanUndoRedo() => this.selectedTile == null;

    public override bool ShouldHighlightSelectedObject(object obj) => false;
    
    /// <summary>
    /// A line needs a start, a different end in the same row or column, and an end in bounds; (2,5)
    /// to (7,5) passes, (2,5) to (7,6) does not. The start corner's own bounds are not checked
    /// here.
    /// </summary>
    internal static bool IsValidWallSelection(Point hoveredTile, Point? selectedTile, bool allowLotBorder) {
        if (!selectedTile.HasValue) return false;
        var tile = selectedTile.Value;
        if (tile == hoveredTile) return false;
        if (tile.X != hoveredTile.X && tile.Y != hoveredTile.Y) return false;
        return IsInBounds(hoveredTile, allowLotBorder);
    }

    /// <summary>
    /// With allowLotBorder the lot edge counts as inside (&gt;= and &lt;=), otherwise only the
    /// strict interior does. World editing or having no current lot allows every position.
    /// </summary>
    internal static bool IsInBounds(Point pos, bool allowLotBorder) {
        if (Debug.EditWorld) return true;

        if (GameImpl.Instance.CurrentLot is not { } lot) return true;
        if (allowLotBorder) {
            return pos.X >= lot.Area.X && pos.Y >= lot.Area.Y && pos.X <= lot.Area.Right && pos.Y <= lot.Area.Bottom;
        } else {
            return pos.X > lot.Area.X && pos.Y > lot.Area.Y && pos.X < lot.Area.Right && pos.Y < lot.Area.Bottom;
        }
    }

    internal static bool IsInBounds(WallLike wall) {
        if (Debug.EditWorld) return true;

        // A fence needs just one of its positions on the lot, while other walls need all of them.
        return wall is FenceWall ? wall.Positions.Any(Tool.IsOnLot) : wall.Positions.All(Tool.IsOnLot);
    }

    /// <summary>
    /// Only queues steps on the action; the caller runs it, as Update does through AddAndExecute.
    /// </summary>
    internal static void BuildWall(UndoableAction action, Point hoveredTile, Point? selectedTile, Func<int, Point[], WallLike> constructor, float price, bool allowReplacing) {
        if (!selectedTile.HasValue) return;
        
        var addedWalls = new List<WallLike>();
        
        // Money changes only when the action runs, so a local budget caps the segments: with 300
        // and a price of 125, two segments are queued and the rest are skipped.
        var moneyLeft = Money;
        
        IterateWalls(selectedTile.Value, hoveredTile, (p, v) => {
            if (moneyLeft < price) return;

            var existing = Map.GetWallBetween<WallLike>(p, v, CurrentFloor);
            // A replaced wall is refunded at its own price going forward and charged again on
            // undo.
            if (existing != null && !allowReplacing) return;

            var wall = constructor.Invoke(CurrentFloor, new[] {p, v});

            action.Add(() => {
                if (existing != null) {
                    Map.RemoveWall(existing);
                    Money += existing.GetPrice();
                }

                Map.AddWall(wall);
                Money -= price;

                // Rooms are revalidated at both of the wall's positions after each change.
                foreach (var pos in wall.Positions) {
                    Map.ValidateRooms(pos, wall.Floor);
                }
            }, () => {
                Map.RemoveWall(wall);
                Money += price;

                if (existing != null) {
                    Map.AddWall(existing);
                    Money -= existing.GetPrice();
                }

                foreach (var pos in wall.Positions) {
                    Map.ValidateRooms(pos, wall.Floor);
                }
            });
            // addedWalls drives the placement sound and the furniture and stairs checks below.
            addedWalls.Add(wall);
            moneyLeft -= price;
        });

        if (addedWalls.Count > 0) {
            MlemGame.LoadContent<SoundEffect>("Sounds/PlaceGeneric").Play(0.5f, 0, 0);
        }

        // The line's rectangle, grown by one tile on every side, is the area searched for
        // furniture and stairs near the new walls.
        var walls = RectangleF.FromCorners(selectedTile.Value.ToVector2(), new Vector2(hoveredTile.X, hoveredTile.Y));
        walls.Inflate(1, 1);
        
        // check for furniture in the way
        foreach (var obj in Map.GetObjects<Furniture>(walls).ToArray()) {
            // Interior walls are tested with the furniture's obstruction distance, fences with
            // zero.
            var objsInWay = obj.GetWallsInTheWay<Wall>(obj.Position, obj.Floor, obj.Rotation, obj.Type.Settings.DistanceFromObstructions, addedWalls).Cast<WallLike>().Concat(
                obj.GetWallsInTheWay<FenceWall>(obj.Position, obj.Floor, obj.Rotation, 0, addedWalls)
            ).ToArray();
            if (objsInWay.Length > 0) {
                // If the furniture cannot be stored or removed, the walls in its way are removed
                // instead, queued after the build steps on the same action.
                if (!RemoveTool.StoreOrRemoveFurniture(obj, action)) {
                    foreach (var wall in objsInWay) {
                        action.Add(() => {
                            Map.RemoveWall(wall);
                            Money += wall.GetPrice();
                        }, () => {
                            Map.AddWall(wall);
                            Money -= wall.GetPrice();
                        });
                        action.AddBothAfter(() => {
                            foreach (var p in wall.Positions) {
                                Map.ValidateRooms(p, wall.Floor);
                            }
                        });
                    }
                }
            }
        }

        // check for any stairs that overlap with walls
        foreach (var stairs in Map.GetStairs(walls).ToArray()) {
            // Stairs on the current floor are removed when a new wall holds both the stairs'
            // position and the tile one step along its rotation.
            if (addedWalls.Any(w => stairs.Floor == CurrentFloor && w.Positions.Contains(stairs.Position) && w.Positions.Contains(stairs.Position + stairs.Rotation.Offset()))) {
                RemoveTool.RemoveStairs(stairs, action);
            }
        }
    }
    
    /// <summary>
    /// A line with equal Y yields segments between (x, y) and (x, y-1) for x from the smaller to
    /// one below the larger X; otherwise it walks Y, pairing (x, y) with (x-1, y). From (2,5) to
    /// (5,5) this gives x = 2, 3, 4, three segments.
    /// </summary>
    internal static void IterateWalls(Point selectedTile, Point hoveredTile, Action<Point, Point> action) {
        var (sx, sy) = selectedTile;
        if (sy == hoveredTile.Y) {
            for (var x = Math.Min(sx, hoveredTile.X); x < Math.Max(sx, hoveredTile.X); x++) {
                action.Invoke(new Point(x, sy), new Point(x, sy - 1));
            }
        } else {
            for (var y = Math.Min(sy, hoveredTile.Y); y < Math.Max(sy, hoveredTile.Y); y++) {
                action.Invoke(new Point(sx, y), new Point(sx - 1, y));
            }
        }
    }
}
