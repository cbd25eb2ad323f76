/*
 * Paints a chosen wallpaper onto the roof, the stairs or the wall sides under the cursor. Each
 * click builds one undoable action, and every change in it charges the new wallpaper's price and
 * refunds the old one's. Update handles copying a wallpaper from a hovered wall and applying the
 * selection. Draw previews the wallpaper on its target. InitBuildModeUi lists one default-colored
 * variant per wallpaper type, and UpdateZoomGroup swaps the selection between color variants of
 * that type.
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
using MLEM.Ui;
using MLEM.Ui.Elements;
using TinyLife.Objects;
using TinyLife.Uis;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Tools;

public partial class WallpaperTool : Tool {

    /// <summary>
    /// The floored mouse tile, used for the on-lot check when no wall is hovered.
    /// </summary>
    private Point hoveredPos;

    /// <summary>
    /// Stays null until a wallpaper is picked or copied; Update does nothing else until then.
    /// </summary>
    private Wallpaper selectedWallpaper;
    private Group zoomGroup;

    public WallpaperTool() : base(TextureHandler.UiTexture[new Point(5, 1)], false) { }

    public override void Update(GameTime time) {
        base.Update(time);

        // Copying takes the wallpaper from the hovered wall's side that faces the camera.
        if (SelectedWall is Wall hoveredWall && Tool.IsCopyPressed) {
            this.selectedWallpaper = hoveredWall.Wallpapers[WallLike.GetIndexForCamera(hoveredWall.Positions[0], hoveredWall.Positions[1])];
            this.UpdateZoomGroup();
        }

        if (this.selectedWallpaper == null) return;

        this.hoveredPos = this.MousePos.FloorCopy().ToPoint();

        // This runs on every frame the button is held, but unchanged targets are skipped, so only
        // frames that change something record an action.
        if (Input.IsAnyDown(MouseButton.Left, Options.Instance.AButton) && this.GetMouseCursor() != CursorType.Disallowed) {
            var undo = new UndoableAction(false);
            var anyChanged = false;
            // Copied into a local so the delegates keep the wallpaper chosen at click time.
            var newWallpaper = selectedWallpaper;

            // Only one kind of target is painted per action: a roof first, then stairs that take
            // wallpaper, then walls.
            if (SelectedRoof is Roof roof) {
                var oldWallpaper = roof.Wallpaper;

                if (oldWallpaper != newWallpaper) {
                    undo.Add(() => {
                        roof.Wallpaper = newWallpaper;
                        // Refund the old price and charge the new one: old 20 and new 50 changes
                        // Money by -30, and undo gives back 30.
                        Money += oldWallpaper.Price - newWallpaper.Price;
                    }, () => {
                        roof.Wallpaper = oldWallpaper;
                        Money += newWallpaper.Price - oldWallpaper.Price;
                    });
                    anyChanged = true;
                }
            } else if (SelectedStairs is Stairs stairs && stairs.Type.HasWallpaper) {
                var oldWallpaper = stairs.Wallpaper;

                if (oldWallpaper != newWallpaper) {
                    undo.Add(() => {
                        stairs.Wallpaper = newWallpaper;
                        Money += oldWallpaper.Price - newWallpaper.Price;
                    }, () => {
                        stairs.Wallpaper = oldWallpaper;
                        Money += newWallpaper.Price - oldWallpaper.Price;
                    });
                    anyChanged = true;
                }
            } else {
                foreach (var (wall, side) in this.GetSelectedWalls()) {
                    var oldWallpaper = wall.Wallpapers[side];
                    if (oldWallpaper != newWallpaper) {
                        undo.Add(() => {
                            wall.Wallpapers[side] = newWallpaper;
                            Money += oldWallpaper.Price - newWallpaper.Price;
                        }, () => {
                            wall.Wallpapers[side] = oldWallpaper;
                            Money += newWallpaper.Price - oldWallpaper.Price;
                        });
                        anyChanged = true;
                    }
                }
            }

            // The sound and the history entry appear only when something actually changed.
            if (anyChanged) {
                MlemGame.LoadContent<SoundEffect>("Sounds/PlaceGeneric").Play(0.5f, 0, 0);
                UndoRedoStack.AddAndExecute(undo);
            }
        }
    }

    public override void Draw(GameTime time, SpriteBatch batch) {
        base.Draw(time, batch);

        if (SelectedRoof is Roof roof) {
            roof.Type.Draw(time, batch, Map, roof.Area, roof.Floor.Value, roof.Rotation, roof.Colors, this.selectedWallpaper, 0.01f);
        } else if (SelectedStairs is Stairs stairs) {
            var drawRotation = stairs.Rotation.RotateBy(Options.Instance.CameraRotation);
            stairs.Type.Draw(time, batch, Map, stairs.Position, stairs.Floor, Stairs.GetDrawPos(stairs.Position, stairs.Floor, drawRotation), stairs.Rotation, drawRotation, stairs.Colors, this.selectedWallpaper, 1f, 0.5f);
        } else if (this.selectedWallpaper != null) {
            foreach (var (wall, side) in this.GetSelectedWalls()) {
                // Only the side facing the camera is previewed.
                if (side == WallLike.GetIndexForCamera(wall.Positions[0], wall.Positions[1])) {
                    var pos = wall.Positions[side].ToVector2();
                    var vert = WallLike.IsVerticalForCamera(WallLike.IsVertical(wall.Positions[0], wall.Positions[1]));
                    this.selectedWallpaper.Draw(time, batch, Map, wall.Positions[0], wall.Positions[1], wall.Floor, Extensions.ToScreenPos(pos, wall.Floor, true, true, true), wall.GetDisplayMode(), wall.IsDown(), vert, 1f, wall.Floor == 0, 0.01f);
                }
            }
        }
    }

    protected override void InitBuildModeUi(Panel content, Panel zoom) {
        base.InitBuildModeUi(content, zoom);

        // Holds the color pickers for the selection; UpdateZoomGroup rebuilds it.
        this.zoomGroup = zoom.AddChild(new Group(Anchor.TopLeft, new Vector2(1, 7), true));

        // Draws a larger preview of the selected wallpaper beside the pickers.
        var sidePanel = zoom.AddChild(new Group(Anchor.AutoCenter, new Vector2(1, 50), false) {
            OnDrawn = (g, time, batch, alpha) => {
                if (this.selectedWallpaper != null) {
                    this.selectedWallpaper.DrawUi(g, batch, time, Map, 1.25f);
                }
            }
        });

        // Types are ordered by their first variant's price. Each button uses the variant whose
        // colors equal the default colors, and Single throws unless exactly one matches.
        foreach (var type in Wallpaper.Wallpapers.Values.OrderBy(w => w[0].GetPrice())) {
            var wallpaper = type.Single(w => w.Colors.SequenceEqual(type[0].DefaultColors));

            content.AddChild(BuildModeButton(Localization.Get(LnCategory.BuildMode, wallpaper.BaseName), _ => {
                this.selectedWallpaper = wallpaper;
                this.UpdateZoomGroup();
            }, (e, time, batch, alpha) => wallpaper.DrawUi(e, batch, time, Map, 0.4f), wallpaper.Price, wallpaper.Icon));
        }
    }

    public override CursorType GetMouseCursor() {
        // Painting requires a selection, enough money for its price, and a target on the lot: the
        // hovered wall's first position, or else the hovered tile.
        if (this.selectedWallpaper != null && Money >= this.selectedWallpaper.Price && IsOnLot(SelectedWall?.Positions[0] ?? this.hoveredPos)) {
            // Holding Shift or the right trigger shows the range cursor.
            return !Input.IsModifierKeyDown(ModifierKey.Shift) && !Input.IsDown(Options.Instance.RightTrigger) ? CursorType.Default : CursorType.Range;
        }
        return CursorType.Disallowed;
    }

    public override bool ShouldHighlightSelectedObject(object obj) => false;

    /// <summary>
    /// Needs a selected wallpaper, since its color schemes fill the pickers.
    /// </summary>
    private void UpdateZoomGroup() {
        this.zoomGroup.RemoveChildren();
        _ = this.zoomGroup.AddChild(Tool.ColorSelection(this.selectedWallpaper.ColorSchemes, (i, c) => {
            var newColors = this.selectedWallpaper.Colors.ToArray();
            newColors[i] = c;
            // Picking color c for slot i copies the current colors, replaces slot i and looks up
            // the variant with exactly those colors: [0, 3] with 5 in slot 1 selects the [0, 5]
            // variant.
            this.selectedWallpaper = Wallpaper.Wallpapers[this.selectedWallpaper.BaseName].Single(w => w.Colors.SequenceEqual(newColors));
        }, (i, c) => this.selectedWallpaper.Colors[i] == c));
    }
}
