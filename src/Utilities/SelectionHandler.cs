using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Ui.Elements;
using TinyLife.Objects;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Utilities;

/// <summary>
/// Used to determine selected objects in an area along the cursor position.
/// <br/>
/// This is done by having a "masked" version of the game, which only shows object/wall bounds.
/// Each object then also has a color component equal to their hash code, which means that rgb (1,0,0) would be the object with hash code 1.
/// We then render the map from the current camera's position with these object colors/masks and a specific, scaled down area,
///  which then means that an image is drawn in which each map object/wall is represented by their respective epxected color.
/// <br/>
/// This allows us to check the color of the pixel(s) of the mouse cursor position, which then allows us to figure out which object and/or wall we are hovering over.
/// </summary>
internal class SelectionHandler
{
    /// <summary>
    /// How big these pixel masks of objects/walls are rendered. Example: 0.1 would mean that every 10 "real" pixels are 1 in the render target.
    /// <br/>
    /// The smaller this value is, the faster selecting objects is and the less GPU memory the <see cref="RenderTarget"/> needs, but the less accurate this will be.
    /// </summary>
    private const float Scale = 0.1f;

    private readonly GameImpl game;
    private Tooltip? objectTooltip; 

    /// <summary>Which object in the current map is selected, if any.</summary>
    public MapObject? SelectedObject { get; private set; }
    /// <summary>Which wall in the current map is selected, if any.</summary>
    public WallLike? SelectedWall { get; private set; }
    /// <summary>Which roof in the current map is selected, if any.</summary>
    public Roof? SelectedRoof { get; private set; }
    /// <summary>Which stairs in the current map are selected, if any.</summary>
    public Stairs? SelectedStairs { get; private set; }

    public RenderTarget2D RenderTarget { get; private set; }

    private readonly Color[] pixelColor = new Color[1];

    public SelectionHandler(GameImpl game)
    {
        this.game = game;
        this.UpdateRenderTarget();
    }

    ~SelectionHandler() => this.RenderTarget?.Dispose();

    /// <summary>
    /// Updates the currently selected object(/wall/roof).
    /// </summary>
    /// <param name="time">Current game time.</param>
    /// <param name="batch">Sprite batch to use for rendering.</param>
    public void Draw(GameTime time, SpriteBatch batch)
    {
        // The cursor pixel is scaled by the same factor as the render target, so a 1x1 rectangle
        // at cursor times Scale reads exactly the one mask pixel under the mouse.
        var cursorPos = GameImpl.Instance.CursorPosition;
        var cursorRect = new Rectangle(cursorPos.ToPoint().Multiply(Scale), new Point(1));
        // Right and Bottom are exclusive, so a cursor on the last scaled row or column is also
        // treated as outside; any miss clears every selection and removes the tooltip.
        if (GameImpl.Instance.IsCursorOnUi() || cursorRect.X < 0 || cursorRect.Y < 0 ||
            cursorRect.Right >= this.RenderTarget.Width || cursorRect.Bottom >= this.RenderTarget.Height)
        {
            this.SelectedWall = null;
            this.SelectedRoof = null;
            this.SelectedStairs = null;
            this.SelectedObject = null;
            this.objectTooltip?.Remove();
            this.objectTooltip = null;
            return;
        }

        var camRect = this.game.Camera.GetVisibleRectangle();
        // Only an 8x8 world area around the cursor is drawn, which keeps the mask pass cheap;
        // objects outside it can never be hit.
        camRect.Size = new Vector2(8).ToScreenPos();
        // Centres that small area on the cursor, converting the screen-space cursor into camera
        // space by dividing by the camera scale.
        camRect.Location += cursorPos / this.game.Camera.ActualScale - camRect.Size / 2f;

        using (this.game.GraphicsDevice.WithRenderTarget(this.RenderTarget))
        {
            // Clearing to transparent means a pixel with no object keeps alpha 0, which never
            // equals an object color since those always have alpha 255.
            this.game.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer | ClearOptions.Stencil, Color.Transparent, 0, 0);
            this.game.CurrentMap.Draw(time, batch, true, Map.GetVisibleWorldArea(camRect));
        }

        // Reads back just the single pixel under the cursor into pixelColor, which MatchesPixel
        // then compares against.
        this.RenderTarget.GetData(0, cursorRect, this.pixelColor, 0, 1);

        // update map object
        var worldPos = (this.game.Camera.ToWorldPos(cursorPos)).ToWorldPos(Options.Instance.CurrentFloor, true);
        var tileRect = new RectangleF(worldPos, Vector2.Zero);
        // Candidates are gathered from an 8-unit margin around the cursor tile in each direction,
        // so tall objects drawn above their tile can still match.
        tileRect.Inflate(8, 8);
        var perspectiveObj = this.game.CurrentMap.GetObjects<MapObject>(tileRect).FirstOrDefault(this.MatchesPixel);
        // Tooltip work happens only when the hovered object changes, so an unchanged selection
        // keeps its existing tooltip.
        if (this.SelectedObject != perspectiveObj)
        {
            this.objectTooltip?.Remove();
            this.objectTooltip = null;
            if (perspectiveObj != null)
            {
                // A tooltip is only kept if GetHoverInfo added children; objects with no hover
                // info show nothing.
                var tooltip = new Tooltip((string)null);
                perspectiveObj.GetHoverInfo(tooltip);
                if (tooltip.GetChildren().Any())
                {
                    this.objectTooltip = tooltip;
                    this.objectTooltip.Display(GameImpl.Instance.UiSystem, "ObjectTooltip");
                    // Keeps the tooltip following the cursor on every UI update.
                    this.objectTooltip.OnUpdated += (_, _) => this.objectTooltip.SnapPosition = this.game.CursorPosition;
                }
            }

            this.SelectedObject = perspectiveObj;
        }

        // update wall
        this.SelectedWall = this.game.CurrentMap.GetWalls<WallLike>(tileRect).FirstOrDefault(this.MatchesPixel);

        // update roof
        this.SelectedRoof = this.game.CurrentMap.GetRoofs(tileRect).FirstOrDefault(this.MatchesPixel);

        // update stairs
        this.SelectedStairs = this.game.CurrentMap.GetStairs(tileRect).FirstOrDefault(this.MatchesPixel);
    }

    public void UpdateRenderTarget()
    {
        var device = this.game.GraphicsDevice;
        // Must be called again when the viewport size changes, or the cursor bounds check and
        // pixel lookup use stale dimensions. At Scale 0.1 a 1920x1080 viewport gives a 192x108
        // target.
        this.RenderTarget?.Dispose();
        this.RenderTarget = new RenderTarget2D(device,
            (int)(device.Viewport.Width * Scale), (int)(device.Viewport.Height * Scale),
            false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
    }

    private bool MatchesPixel(object? o) => GetObjectColor(o) == this.pixelColor[0];

    /// <summary>
    /// Packs the hash code into the color channels with alpha forced to 255. Two objects with equal
    /// low bits collide and the first match wins.
    /// </summary>
    public static Color GetObjectColor(object? obj) => new((uint)obj.GetHashCode()) { A = 255 };
}
