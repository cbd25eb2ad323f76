// Part of the replacement for the MLEM library, written from the game's calls.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Misc;

namespace MLEM.Textures;

/// <summary>
/// A texture region cut into nine parts: the corners keep their size, the edges stretch along one axis and the
/// centre stretches along both when it is drawn into a rectangle.
/// </summary>
public class NinePatch
{
    public TextureRegion Region { get; }
    /// <summary>The size of the border on each side, in source pixels.</summary>
    public Padding Padding { get; }
    /// <summary>The nine source rectangles, row by row from the top left.</summary>
    public Rectangle[] SourceRectangles { get; }

    public NinePatch(TextureRegion texture, Padding padding)
    {
        this.Region = texture;
        this.Padding = padding;
        this.SourceRectangles = Split(texture.Area, padding);
    }

    /// <summary>
    /// A nine-patch whose border is <paramref name="padding"/> on every side: a fraction of the region's width and height when
    /// <paramref name="paddingPercent"/> is true (the default), otherwise a number of pixels.
    /// </summary>
    public NinePatch(TextureRegion texture, float padding, bool paddingPercent = true) : this(texture, paddingPercent
        ? new Padding(padding * texture.Width, padding * texture.Width, padding * texture.Height, padding * texture.Height)
        : new Padding(padding)) { }

    public NinePatch(Texture2D texture, Padding padding) : this(new TextureRegion(texture), padding) { }

    /// <summary>The nine destination rectangles for drawing into <paramref name="area"/>, row by row; the border is scaled by <paramref name="patchScale"/>.</summary>
    public RectangleF[] CreateRectangles(RectangleF area, float patchScale = 1)
    {
        var p = this.Padding * patchScale;
        // if the area is smaller than both borders together, the borders share what there is
        var l = p.Width > area.Width && p.Width > 0 ? area.Width * p.Left / p.Width : p.Left;
        var r = p.Width > area.Width && p.Width > 0 ? area.Width - l : p.Right;
        var t = p.Height > area.Height && p.Height > 0 ? area.Height * p.Top / p.Height : p.Top;
        var b = p.Height > area.Height && p.Height > 0 ? area.Height - t : p.Bottom;
        float[] xs = {area.X, area.X + l, area.Right - r, area.Right};
        float[] ys = {area.Y, area.Y + t, area.Bottom - b, area.Bottom};
        var ret = new RectangleF[9];
        for (var y = 0; y < 3; y++) {
            for (var x = 0; x < 3; x++)
                ret[y * 3 + x] = new RectangleF(xs[x], ys[y], xs[x + 1] - xs[x], ys[y + 1] - ys[y]);
        }
        return ret;
    }

    private static Rectangle[] Split(Rectangle area, Padding padding)
    {
        int l = (int)MathF.Round(padding.Left), r = (int)MathF.Round(padding.Right);
        int t = (int)MathF.Round(padding.Top), b = (int)MathF.Round(padding.Bottom);
        int[] xs = {area.X, area.X + l, area.Right - r, area.Right};
        int[] ys = {area.Y, area.Y + t, area.Bottom - b, area.Bottom};
        var ret = new Rectangle[9];
        for (var y = 0; y < 3; y++) {
            for (var x = 0; x < 3; x++)
                ret[y * 3 + x] = new Rectangle(xs[x], ys[y], xs[x + 1] - xs[x], ys[y + 1] - ys[y]);
        }
        return ret;
    }
}
