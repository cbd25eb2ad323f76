/*
 * Lets the player paint floor tiles on the current floor. Update records a drag start on press
 * and, on release over a valid cell, turns every cell from GetPlaceArea into one undoable action
 * that swaps the tile, adjusts Money by the price difference and removes furniture that no longer
 * fits. Draw previews that same area with the active tile. GetPlaceArea yields the hovered cell,
 * an affordable drag rectangle, or a flood fill of connected matching tiles. The copy input and
 * the build UI buttons both choose the active tile, and its colors are then picked in the zoom
 * panel.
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
using MLEM.Ui;
using MLEM.Ui.Elements;
using TinyLife.Objects;
using TinyLife.Uis;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Tools;

public class TileTool : Tool
{
    /// <summary>
    /// Tile to place. It is null until a button or the copy input picks one, and while it is null
    /// nothing is placed or previewed.
    /// </summary>
    private Tile activeTile;
    /// <summary>
    /// Cell where the current drag began, or null when no drag is in progress.
    /// </summary>
    private Point? startTile;
    private Point hoveredTile;

    /// <summary>
    /// Holds the color picker for the active tile and is rebuilt by UpdateZoomGroup.
    /// </summary>
    private Group zoomGroup;

    public TileTool() : base(TextureHandler.UiTexture[new Point(4, 1)])
    {
    }

    public override void Update(GameTime time)
    {
        base.Update(time);

        this.hoveredTile = this.MousePos.FloorCopy().ToPoint();

        if (this.activeTile != null)
        {
            var holding = Input.IsAnyDown(MouseButton.Left, Options.Instance.AButton);

            if (this.IsValidPosition(this.hoveredTile))
            {
                // Releasing after a drag has started commits the whole area at once.
                if (this.startTile != null && !holding)
                {
                    var action = new UndoableAction();
                    var anySet = false;
                    foreach (var tile in this.GetPlaceArea())
                    {
                        var oldTile = Map.GetTile(tile, CurrentFloor);
                        // Cells that already hold the active tile are skipped, so they cost
                        // nothing and add no step to the action.
                        if (oldTile != this.activeTile)
                        {
                            // Captured by both closures so that redo and undo keep using the tile
                            // chosen now, even if activeTile changes later.
                            var tileToSet = this.activeTile;
                            action.Add(() =>
                                {
                                    Map.SetTile(tile, CurrentFloor, tileToSet);
                                    // A null old tile counts as price 0. For example, replacing a
                                    // tile priced 10 with one priced 25 changes Money by -15, and
                                    // undo adds the 15 back.
                                    Money += (oldTile?.Price ?? 0) - tileToSet.Price;
                                },
                                () =>
                                {
                                    Map.SetTile(tile, CurrentFloor, oldTile);
                                    Money += tileToSet.Price - (oldTile?.Price ?? 0);
                                });
                            anySet = true;

                            // Furniture removal goes into the same action, so one undo restores
                            // both the tile and the furniture.
                            RemoveTileIncompatibleFurniture(this.activeTile, tile, CurrentFloor, action);
                        }
                    }

                    if (anySet)
                        MlemGame.LoadContent<SoundEffect>("Sounds/PlaceGeneric").Play(.5f, 0, 0);

                    UndoRedoStack.AddAndExecute(action);

                    this.startTile = null;
                }
                else if (this.startTile == null && Input.IsAnyPressedAvailable(MouseButton.Left, Options.Instance.AButton))
                {
                    // A press only records the start; placement waits for the release.
                    this.startTile = this.hoveredTile;
                }
            }
            else if (!holding)
            {
                // Releasing over an invalid cell cancels the drag without placing anything.
                this.startTile = null;
            }
        }

        if (IsCopyPressed && Map.IsInBounds(this.hoveredTile))
        {
            var tile = Map.GetTile(this.hoveredTile, CurrentFloor);
            if (tile is { CanBuy: true })
            {
                this.activeTile = tile;
                this.UpdateZoomGroup();
            }
        }
    }

    public override void Draw(GameTime time, SpriteBatch batch)
    {
        base.Draw(time, batch);

        if (this.activeTile != null && this.IsValidPosition(this.hoveredTile))
        {
            foreach (var pos in this.GetPlaceArea())
            {
                var drawPos = pos.ToVector2().ToScreenPos(CurrentFloor);
                this.activeTile.Draw(time, batch, Map, pos, CurrentFloor, drawPos, 1, 0.1f);
            }
        }
    }

    protected override void InitBuildModeUi(Panel content, Panel zoom)
    {
        base.InitBuildModeUi(content, zoom);

        this.zoomGroup = zoom.AddChild(new Group(Anchor.TopLeft, new(1, 7)));

        zoom.AddChild(new Group(Anchor.AutoCenter, new(1, 50), false)
        {
            OnDrawn = (g, time, batch, _) =>
            {
                if (this.activeTile != null)
                    this.activeTile.DrawUi(g, time, batch, 2);
            }
        });

        // Types are ordered by the price of their first variant. Each button uses the variant
        // whose colors equal the default colors, and Single throws unless exactly one variant
        // matches.
        foreach (var type in Tile.Tiles.Values.OrderBy(t => t[0].GetPrice()))
        {
            var w = type.Single(w => w.Colors.SequenceEqual(type[0].DefaultColors));
            if (w.CanBuy || Debug.ShowNonBuyable)
            {
                content.AddChild(BuildModeButton(Localization.Get(LnCategory.BuildMode, w.BaseName),
                    _ =>
                    {
                        this.activeTile = w;
                        this.UpdateZoomGroup();
                    },
                    (e, time, batch, _) =>
                    {
                        w.DrawUi(e, time, batch, .55f);
                    }, w.Price, w.Icon));
            }
        }
    }

    /// <summary>
    /// The cursor is Disallowed when no tile is chosen or one tile is unaffordable, and Range while
    /// the flood-fill modifier is held.
    /// </summary>
    public override CursorType GetMouseCursor() => this.activeTile != null && Money >= this.activeTile.Price
        ? (Input.IsModifierKeyDown(ModifierKey.Shift) || Input.IsDown(Options.Instance.RightTrigger)
            ? CursorType.Range
            : CursorType.Default)
        : CursorType.Disallowed;

    /// <summary>
    /// Undo and redo are blocked while a drag is in progress.
    /// </summary>
    public override bool CanUndoRedo() => this.startTile == null;

    public override bool ShouldHighlightSelectedObject(object obj) => false;

    /// <summary>
    /// Yields nothing if Money cannot cover a single tile. Otherwise it yields a flood fill when
    /// the modifier is held, the hovered cell alone when there is no drag, or else the drag
    /// rectangle.
    /// </summary>
    private IEnumerable<Point> GetPlaceArea()
    {
        if (Money < this.activeTile.Price)
            yield break;

        // With Shift or the right trigger held, only the flood-fill area, including the hovered
        // tile, is yielded.
        if (Input.IsModifierKeyDown(ModifierKey.Shift) || Input.IsDown(Options.Instance.RightTrigger))
        {
            var tiles = new HashSet<Point>();
            tiles.Add(this.hoveredTile);
            FloodFillTiles(this.hoveredTile, Map.GetTile(this.hoveredTile, CurrentFloor), tiles);

            foreach (var tile in tiles)
                yield return tile;
            yield break;
        }

        if (this.startTile == null)
        {
            yield return this.hoveredTile;
            yield break;
        }

        var totalTiles = 0;
        var (startX, startY) = this.startTile.Value;
        for (var x = Math.Min(startX, this.hoveredTile.X); x <= Math.Max(startX, this.hoveredTile.X); x++)
        {
            for (var y = Math.Min(startY, this.hoveredTile.Y); y <= Math.Max(startY, this.hoveredTile.Y); y++)
            {
                if (!this.IsValidPosition(new(x, y)))
                    continue;

                // Invalid cells are skipped before counting, so they cost nothing. With price 5
                // and Money 12, cells 1 and 2 (totals 5 and 10) are yielded and cell 3 (15) stops
                // the loop, in x-then-y order.
                if (Money < this.activeTile.Price * ++totalTiles)
                    yield break;

                yield return new(x, y);
            }
        }
    }

    /// <summary>
    /// Depth-first recursion adds each unvisited adjacent cell that is valid, has no wall in
    /// between and holds the same tile as the start. A call stops expanding once the set has 2048
    /// cells or more.
    /// </summary>
    private void FloodFillTiles(Point pos, Tile startingTile, ISet<Point> tiles)
    {
        if (tiles.Count >= 2048)
            return;

        foreach (var dir in Direction2Helper.Adjacent)
        {
            var p = pos + dir.Offset();
            if (tiles.Contains(p) || !this.IsValidPosition(p) || Map.GetWallBetween<WallLike>(pos, p, CurrentFloor) != null || Map.GetTile(p, CurrentFloor) != startingTile)
                continue;

            tiles.Add(p);
            FloodFillTiles(p, startingTile, tiles);
        }
    }

    /// <summary>
    /// Picking color c for channel i copies the current colors, replaces entry i, and switches to
    /// the variant of the same base name with exactly that color set. Single throws if no such
    /// variant exists.
    /// </summary>
    private void UpdateZoomGroup()
    {
        this.zoomGroup.RemoveChildren();
        this.zoomGroup.AddChild(ColorSelection(this.activeTile.ColorSchemes,
            (i, c) =>
            {
                var newColors = this.activeTile.Colors.ToArray();
                newColors[i] = c;
                this.activeTile = Tile.Tiles[this.activeTile.BaseName].Single(w => w.Colors.SequenceEqual(newColors));
            }, (i, c) => this.activeTile.Colors[i] == c));
    }

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, furniture is removed in two cases: it is on this
    /// floor and incompatible with the new tile, or it is on the floor below and in the
    /// ObstructedByRoofs category.
    /// </summary>
    public static void RemoveTileIncompatibleFurniture(Tile tile, Point pos, int floor, UndoableAction action)
    {
        var area = new RectangleF(pos.ToVector2(), Vector2.One);
        foreach (var obj in Map.GetObjects<Furniture>(area))
            if (obj.Floor == floor && !FurniturePlacer.IsTileCompatible(obj.Type, tile) ||
                obj.Floor == floor - 1 && obj.Type.HasCategory(ObjectCategory.ObstructedByRoofs))
                RemoveTool.StoreOrRemoveFurniture(obj, action);
    }

    /// <summary>
    /// A position is valid if it is on the lot, the tile is not water placed above floor 0, and no
    /// stairs from the floor below occupy the cell.
    /// </summary>
    private bool IsValidPosition(Point position)
    {
        if (!IsOnLot(position))
            return false;

        if (this.activeTile.Categories.HasFlag(Tile.Category.Water) && CurrentFloor != 0)
            return false;

        foreach (var stair in Map.GetStairs(new(position.ToVector2(), Vector2.One)))
            if (stair.Floor == CurrentFloor - 1)
                return false;

        return true;
    }
}
