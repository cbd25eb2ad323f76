/*
 * Lets the player drag out a rectangle of tiles on the lot and place one roof of the chosen type
 * over it, replacing any roofs already there. Update tracks the hovered tile, the rotation,
 * copying of an existing roof and the press and release of the left mouse button or A button. The
 * press records one corner, and the release builds a single undoable action. GetCurrentArea turns
 * the two corners into the rectangle that Update, Draw and GetMouseCursor all use, so the preview,
 * the cursor and the placement agree.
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

public class RoofTool : Tool
{
    private Direction2 direction = Direction2.Up;
    /// <summary>
    /// Corner tile recorded when the button is pressed. It is null while no drag is in progress,
    /// which CanUndoRedo relies on.
    /// </summary>
    private Point? firstSelection;
    private Point hoveredTile;
    private RoofType selectedRoof;
    private Wallpaper copiedWallpaper;
    /// <summary>
    /// One color index per color slot of the selected roof type; the color picker writes into it.
    /// </summary>
    private int[] colors;
    private Group zoomGroup;

    public RoofTool() : base(TextureHandler.UiTexture[new Point(7, 1)])
    {
    }

    public override void Update(GameTime time)
    {
        base.Update(time);

        this.hoveredTile = this.MousePos.FloorCopy().ToPoint();
        // Rotation keys are ignored while a text field has focus, so typing does not rotate the
        // preview.
        if (!Extensions.IsTextFieldSelected(GameImpl.Instance.UiSystem))
        {
            if (IsRotateCcwPressed)
                this.direction = this.direction.RotateCcw(false);
            else if (IsRotateCwPressed)
                this.direction = this.direction.RotateCw(false);
        }

        if (IsCopyPressed)
        {
            // Copying takes the type, a fresh array of the colors and the wallpaper of the roof
            // under the cursor, then rebuilds the color picker for that type.
            var roof = SelectedRoof;
            if (roof != null)
            {
                this.selectedRoof = roof.Type;
                this.colors = roof.Colors.ToArray();
                this.copiedWallpaper = roof.Wallpaper;
                this.UpdateZoomGroup();
            }
        }

        // A press starts a drag at the hovered tile. The roof is only built once the button is no
        // longer down, using whatever area GetCurrentArea gives at that moment.
        if (!this.firstSelection.HasValue && Input.IsAnyPressedAvailable(MouseButton.Left, Options.Instance.AButton))
            this.firstSelection = this.hoveredTile;
        else if (this.firstSelection.HasValue && !Input.IsAnyDown(MouseButton.Left, Options.Instance.AButton))
        {
            if (this.selectedRoof != null)
            {
                var area = this.GetCurrentArea();
                var price = this.selectedRoof.GetPrice(area);
                // An empty area (either corner off the lot, or more than 16 tiles on a side) or
                // too little money cancels placement, but the drag is still ended below.
                if (!area.IsEmpty && Money >= price)
                {
                    var action = new UndoableAction();

                    // A roof covering many tiles of the area is met once per tile, so the set
                    // keeps its removal from being added to the action more than once.
                    var toRemove = new HashSet<Roof>();
                    for (var x = area.X; x < area.Right; x++)
                    {
                        for (var y = area.Y; y < area.Bottom; y++)
                        {
                            var roof = Map.GetRoof(new(x, y), CurrentFloor);
                            if (roof != null && !toRemove.Contains(roof))
                            {
                                RemoveTool.RemoveRoof(roof, action, area);
                                toRemove.Add(roof);
                            }
                        }
                    }

                    // The colors are copied again so the placed roof does not share the array the
                    // picker keeps editing.
                    var added = new Roof(this.selectedRoof, area, CurrentFloor, this.direction, this.colors.ToArray());
                    if (this.copiedWallpaper != null)
                        added.Wallpaper = this.copiedWallpaper;
                    // Adding charges the price and undoing refunds it, so money stays consistent
                    // across undo and redo.
                    action.Add(() =>
                    {
                        Map.AddRoof(added);
                        Money -= price;
                    }, () =>
                    {
                        Map.RemoveRoof(added);
                        Money += price;
                    });

                    MlemGame.LoadContent<SoundEffect>("Sounds/RoofPlace").Play(0.5f, 0, 0);

                    // ToArray fixes the list of furniture before the loop adds steps to the
                    // action.
                    foreach (var obj in Map.GetObjects<Furniture>((RectangleF)area).ToArray())
                    {
                        var roofs = obj.GetRoofingInTheWay(obj.Position, obj.Floor.Floor(), obj.Rotation, obj.Type.Settings.DistanceFromObstructions, new[] { added }).ToArray();
                        // When obstructed furniture cannot be stored or removed, the roofs in its
                        // way, possibly including the new one, are removed with a refund instead.
                        if (roofs.Length > 0 && !RemoveTool.StoreOrRemoveFurniture(obj, action))
                        {
                            foreach (var roof in roofs.Distinct())
                            {
                                action.Add(() =>
                                {
                                    Map.RemoveRoof(roof);
                                    Money += roof.GetPrice();
                                }, () =>
                                {
                                    Map.AddRoof(roof);
                                    Money -= roof.GetPrice();
                                });
                            }
                        }
                    }

                    // All removals, the placement and the refunds run and undo together as one
                    // unit.
                    UndoRedoStack.AddAndExecute(action);
                }

                this.firstSelection = null;
            }
        }
    }

    protected override void InitBuildModeUi(Panel content, Panel zoom)
    {
        base.InitBuildModeUi(content, zoom);

        // The first group holds the color picker; the second draws a preview of the selected roof
        // at scale 2.
        this.zoomGroup = zoom.AddChild(new Group(Anchor.TopLeft, Vector2.One));
        zoom.AddChild(new Group(Anchor.AutoCenter, new(1, 50), false))
            .OnDrawn = (e, _, batch, _) => this.selectedRoof?.DrawUi(batch, e, this.colors, 2);

        foreach (var type in RoofType.Types.Values.OrderBy(t => t.Price))
        {
            // Default colors are index 0 for every color slot; selecting a type copies them and
            // drops any copied wallpaper.
            var defaultColors = new int[type.Colors.Length];
            content.AddChild(BuildModeButton(Localization.Get(LnCategory.BuildMode, type.Name), _ =>
            {
                this.selectedRoof = type;
                this.colors = defaultColors.ToArray();
                this.copiedWallpaper = null;
                this.UpdateZoomGroup();
            }, (e, _, batch, _) => type.DrawUi(batch, e, defaultColors, 0.55f), type.Price, type.Icon));
        }
    }

    public override void Draw(GameTime time, SpriteBatch batch)
    {
        base.Draw(time, batch);

        var area = this.GetCurrentArea();
        // The preview appears only when placement would succeed, with the copied wallpaper or the
        // first "Default" one.
        if (!area.IsEmpty && this.selectedRoof != null && Money >= this.selectedRoof.GetPrice(area))
        {
            var wallpaper = this.copiedWallpaper ?? Wallpaper.Wallpapers["Default"][0];
            this.selectedRoof.Draw(time, batch, Map, area, CurrentFloor, this.direction, this.colors, wallpaper);
        }
    }

    public override bool CanUndoRedo()
    {
        // Undo and redo are blocked mid-drag, since the pending area refers to the current map.
        return this.firstSelection == null;
    }

    public override bool ShouldHighlightSelectedObject(object obj)
    {
        return false;
    }

    public override CursorType GetMouseCursor()
    {
        var area = this.GetCurrentArea();
        // With no roof selected the price is null, and a comparison with null is false, so only an
        // empty area is disallowed.
        if (area.IsEmpty || Money < this.selectedRoof?.GetPrice(area))
            return CursorType.Disallowed;

        return CursorType.Default;
    }

    /// <summary>
    /// For corners (3,5) and (1,8) the result spans (1,5) to (3,8): X 1, Y 5, width 3, height 4.
    /// Without a first corner it is just the hovered tile.
    /// </summary>
    private Rectangle GetCurrentArea()
    {
        if (!IsOnLot(this.hoveredTile))
            return Rectangle.Empty;
        if (!this.firstSelection.HasValue)
            return new(this.hoveredTile, new(1));
        if (!IsOnLot(this.firstSelection.Value))
            return Rectangle.Empty;

        var minX = Math.Min(this.firstSelection.Value.X, this.hoveredTile.X);
        var minY = Math.Min(this.firstSelection.Value.Y, this.hoveredTile.Y);

        var maxX = Math.Max(this.firstSelection.Value.X, this.hoveredTile.X);
        var maxY = Math.Max(this.firstSelection.Value.Y, this.hoveredTile.Y);

        var area = new Rectangle(minX, minY, maxX - minX + 1, maxY - minY + 1);
        return (area.Width > 16 || area.Height > 16) ? Rectangle.Empty : area;
    }

    /// <summary>
    /// Needs selectedRoof set. The picker writes a chosen color into slot i and marks the slot's
    /// current color as selected.
    /// </summary>
    private void UpdateZoomGroup()
    {
        this.zoomGroup.RemoveChildren();
        this.zoomGroup.AddChild(ColorSelection(this.selectedRoof.Colors, (i, c) => this.colors[i] = c, (i, c) => this.colors[i] == c));
    }
}
