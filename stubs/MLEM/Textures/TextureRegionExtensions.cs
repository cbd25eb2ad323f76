// Part of the replacement for the MLEM library, written from the game's calls.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using MLEM.Misc;

namespace MLEM.Textures;

/// <summary>Drawing of <see cref="TextureRegion"/>s and <see cref="NinePatch"/>es through a MonoGame <see cref="SpriteBatch"/>.</summary>
public static class TextureRegionExtensions
{
    public static TextureRegion OffsetCopy(this TextureRegion region, Point offset) =>
        new(region.Texture, new Rectangle(region.Area.Location + offset, region.Area.Size)) { Pivot = region.Pivot, Name = region.Name };

    public static void Draw(this SpriteBatch batch, TextureRegion texture, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) =>
        batch.Draw(texture.Texture, position, texture.Area, color, rotation, origin, scale, effects, layerDepth);

    public static void Draw(this SpriteBatch batch, TextureRegion texture, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) =>
        batch.Draw(texture.Texture, position, texture.Area, color, rotation, origin, scale, effects, layerDepth);

    public static void Draw(this SpriteBatch batch, TextureRegion texture, Vector2 position, Color color) =>
        batch.Draw(texture.Texture, position, texture.Area, color);

    public static void Draw(this SpriteBatch batch, TextureRegion texture, Rectangle destinationRectangle, Color color) =>
        batch.Draw(texture.Texture, destinationRectangle, texture.Area, color);

    /// <summary>Draws the region stretched over a float rectangle; <paramref name="origin"/> (in region pixels) lands on the rectangle's location.</summary>
    public static void Draw(this SpriteBatch batch, TextureRegion texture, RectangleF destinationRectangle, Color color, float rotation = 0, Vector2 origin = default, SpriteEffects effects = SpriteEffects.None, float layerDepth = 0) =>
        batch.Draw(texture.Texture, destinationRectangle, texture.Area, color, rotation, origin, effects, layerDepth);

    /// <summary>Draws the region with <paramref name="batch"/>; the argument order lets callers name only what they need.</summary>
    public static void Draw(this TextureRegion texture, SpriteBatch batch, Vector2 position, Color color, float rotation = 0, Vector2 origin = default, float scale = 1, SpriteEffects effects = SpriteEffects.None, float layerDepth = 0) =>
        batch.Draw(texture, position, color, rotation, origin, scale, effects, layerDepth);

    /// <summary>Draws the nine-patch stretched over <paramref name="destination"/>, its border scaled by <paramref name="patchScale"/>.</summary>
    public static void Draw(this SpriteBatch batch, NinePatch texture, RectangleF destination, Color color, float patchScale = 1) =>
        batch.Draw(texture, destination, color, 0, patchScale);

    /// <summary>Draws the nine-patch stretched over <paramref name="destination"/> at <paramref name="layerDepth"/>, its border scaled by <paramref name="patchScale"/>.</summary>
    public static void Draw(this SpriteBatch batch, NinePatch texture, RectangleF destination, Color color, float layerDepth, float patchScale)
    {
        var dest = texture.CreateRectangles(destination, patchScale);
        for (var i = 0; i < dest.Length; i++) {
            var src = texture.SourceRectangles[i];
            var d = dest[i];
            if (src.Width <= 0 || src.Height <= 0 || d.Width <= 0 || d.Height <= 0)
                continue;
            var scale = new Vector2(d.Width / src.Width, d.Height / src.Height);
            batch.Draw(texture.Region.Texture, d.Location, src, color, 0, Vector2.Zero, scale, SpriteEffects.None, layerDepth);
        }
    }
}
