/*
 * Places a single stairs piece of the selected type at the hovered tile with the chosen rotation,
 * one undoable action per click. Update handles rotation, copying an existing stairs piece and
 * placement, all skipped while a text field has focus. CanPlace is the shared check used both
 * before placing and by Draw, which shows a raised, tinted preview when placement is not allowed.
 * Build-mode buttons and copying both set the type, colors and wallpaper that placement and
 * preview read, and UpdateZoomGroup rebuilds the color picker to match.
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

public class StairsTool : Tool
{
    private Direction2 rotation = Direction2.Up;
    private Point hoveredTile;
    private StairsType selectedStairs;
    private Wallpaper copiedWallpaper;
    private int[] selectedColors;
    private Group zoomGroup;

    public StairsTool() : base(TextureHandler.UiTexture[new Point(2, 6)])
    {
    }

    public override void Update(GameTime time)
    {
        base.Update(time);

        this.hoveredTile = this.MousePos.FloorCopy().ToPoint();
        if (!Extensions.IsTextFieldSelected(GameImpl.Instance.UiSystem))
        {
            if (IsRotateCcwPressed)
                this.rotation = this.rotation.RotateCcw(false);
            else if (IsRotateCwPressed)
                this.rotation = this.rotation.RotateCw(false);

            // Copying takes the type, a fresh array of the colors and the wallpaper of the stairs
            // under the cursor.
            if (IsCopyPressed)
            {
                var stairs = SelectedStairs;
                if (stairs != null)
                {
                    this.selectedStairs = stairs.Type;
                    this.selectedColors = stairs.Colors.ToArray();
                    this.copiedWallpaper = stairs.Wallpaper;
                    this.UpdateZoomGroup();
                }
            }

            // Placement happens on the press itself; there is no drag, so the area always comes
            // from the hovered tile and rotation.
            if (Input.IsAnyPressedAvailable(MouseButton.Left, Options.Instance.AButton))
            {
                if (this.selectedStairs != null && this.CanPlace())
                {
                    var action = new UndoableAction();

                    // The colors are copied so the placed stairs do not share the array the picker
                    // edits.
                    var stairs = new Stairs(this.selectedStairs, this.selectedColors.ToArray(), Map, this.hoveredTile, CurrentFloor, this.rotation);
                    if (this.copiedWallpaper != null)
                        stairs.Wallpaper = this.copiedWallpaper;
                    // Adding charges the type's price and undoing refunds it.
                    action.Add(() =>
                    {
                        Map.AddStairs(stairs);
                        Money -= stairs.Type.Price;
                    }, () =>
                    {
                        Map.RemoveStairs(stairs);
                        Money += stairs.Type.Price;
                    });

                    // For each tile the stairs cover, non-ground tiles one floor above are removed
                    // within the same action.
                    foreach (var pos in stairs.Area.GetPoints())
                        RemoveTool.RemoveNonGroundTile(pos, CurrentFloor + 1, action);

                    UndoRedoStack.AddAndExecute(action);

                    // The sound plays only after the action has been added and executed.
                    MlemGame.LoadContent<SoundEffect>("Sounds/PlaceGeneric").Play(0.5f, 0, 0);
                }
            }
        }
    }

    public override void Draw(GameTime time, SpriteBatch batch)
    {
        base.Draw(time, batch);

        if (this.selectedStairs != null)
        {
            float heightOffset = 0;
            Color? drawColor = null;
            // An invalid spot is shown lifted by five tile heights and tinted, rather than hidden.
            if (!this.CanPlace())
            {
                heightOffset = Tile.Height * 5;
                drawColor = ColorHelper.FromHexRgb(0xff7e70);
            }

            // The sprite's facing combines the logical rotation with the camera rotation; the
            // logical rotation is still passed for map logic.
            var drawRotation = this.rotation.RotateBy(Options.Instance.CameraRotation);
            var drawPos = Stairs.GetDrawPos(this.hoveredTile, CurrentFloor, drawRotation);
            var wallpaper = this.copiedWallpaper ?? Wallpaper.Wallpapers["Default"][0];
            this.selectedStairs.Draw(time, batch, Map, this.hoveredTile, CurrentFloor, drawPos, this.rotation, drawRotation, this.selectedColors, wallpaper, 1, heightOffset, drawColor);
        }
    }

    protected override void InitBuildModeUi(Panel content, Panel zoom)
    {
        base.InitBuildModeUi(content, zoom);

        // The first group holds the color picker; the second draws the selected stairs at scale
        // 0.8.
        this.zoomGroup = zoom.AddChild(new Group(Anchor.TopLeft, new(1, 7)));
        zoom.AddChild(new Group(Anchor.AutoCenter, new(1, 50), false))
            .OnDrawn = (e, time, batch, _) => this.selectedStairs?.DrawUi(e, batch, time, Map, this.selectedColors, 0.8f);

        foreach (var stairs in StairsType.Types.Values)
        {
            // One zero color index per color scheme, copied whenever the type is selected so edits
            // never touch the defaults.
            var defaultColors = stairs.ColorSchemes.Select(_ => 0).ToArray();
            content.AddChild(BuildModeButton(Localization.Get(LnCategory.BuildMode, stairs.Name + "Stairs"), _ =>
            {
                this.selectedStairs = stairs;
                this.selectedColors = defaultColors.ToArray();
                this.copiedWallpaper = null;
                this.UpdateZoomGroup();
            }, (e, time, batch, _) => stairs.DrawUi(e, batch, time, Map, defaultColors, 0.3f), stairs.Price, stairs.Icon));
        }
    }

    private void UpdateZoomGroup()
    {
        this.zoomGroup.RemoveChildren();
        this.zoomGroup.AddChild(ColorSelection(this.selectedStairs.ColorSchemes, (i, c) => this.selectedColors[i] = c, (i, c) => this.selectedColors[i] == c));
    }

    /// <summary>
    /// Checks run in order and stop at the first failure: money, a wall across the facing edge,
    /// tiles off the lot, colliding furniture, then existing stairs.
    /// </summary>
    private bool CanPlace()
    {
        if (Money < this.selectedStairs.Price)
            return false;

        // Any wall between the hovered tile and its neighbour in the rotation's direction blocks
        // placement.
        var wall = Map.GetWallBetween<WallLike>(this.hoveredTile, this.hoveredTile + Direction2Helper.Offset(this.rotation), CurrentFloor);
        if (wall != null)
            return false;

        var area = Stairs.GetArea(this.hoveredTile, this.rotation);
        if (!area.GetPoints().All(IsOnLot))
            return false;

        // Only furniture on the current floor counts, and furniture types in the NonColliding
        // category never block.
        if (Map.GetObjects<Furniture>((RectangleF)area).Any(f => f.Floor == CurrentFloor && !f.Type.HasCategory(ObjectCategory.NonColliding)))
            return false;

        if (Map.GetStairs((RectangleF)area).Any(s => s.Floor == CurrentFloor))
            return false;

        return true;
    }
}
