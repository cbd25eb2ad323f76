// Part of the replacement for the MLEM library, written from the game's calls.
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Misc;
using MLEM.Textures;

namespace MLEM.Extensions;

public static class SpriteBatchExtensions
{
    private static readonly ConditionalWeakTable<GraphicsDevice, Texture2D> BlankTextures = new();

    /// <summary>A 1×1 white texture (one per graphics device, created once).</summary>
    public static Texture2D GetBlankTexture(this SpriteBatch batch)
    {
        var device = batch.GraphicsDevice;
        lock (BlankTextures) {
            if (!BlankTextures.TryGetValue(device, out var tex) || tex.IsDisposed) {
                tex = new Texture2D(device, 1, 1);
                tex.SetData(new[] {Color.White});
                BlankTextures.AddOrUpdate(device, tex);
                device.Disposing += (_, _) => tex.Dispose();
            }
            return tex;
        }
    }

    /// <summary>A 3×3 nine-patch: a one-pixel <paramref name="outlineColor"/> border (black by default) around <paramref name="color"/>.</summary>
    public static NinePatch GenerateTexture(this SpriteBatch batch, Color color, Color? outlineColor = null)
    {
        var outli = outlineColor ?? Color.Black;
        var tex = new Texture2D(batch.GraphicsDevice, 3, 3);
        tex.SetData(new[] {
            outli, outli, outli,
            outli, color, outli,
            outli, outli, outli
        });
        return new NinePatch(new TextureRegion(tex), new Padding(1));
    }

    public static void Draw(this SpriteBatch batch, Texture2D texture, RectangleF destinationRectangle, Color color) =>
        batch.Draw(texture, destinationRectangle, null, color, 0, Vector2.Zero, SpriteEffects.None, 0);

    /// <summary>Draws (part of) <paramref name="texture"/> stretched over a float rectangle; <paramref name="origin"/> is in source pixels and lands on the rectangle's location, as with MonoGame's own overload.</summary>
    public static void Draw(this SpriteBatch batch, Texture2D texture, RectangleF destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
    {
        var source = sourceRectangle ?? texture.Bounds;
        if (source.Width == 0 || source.Height == 0)
            return;
        var scale = new Vector2(destinationRectangle.Width / source.Width, destinationRectangle.Height / source.Height);
        batch.Draw(texture, destinationRectangle.Location, source, color, rotation, origin, scale, effects, layerDepth);
    }
}
