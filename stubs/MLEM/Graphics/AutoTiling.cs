// Part of the replacement for the MLEM library, written from the game's calls.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Misc;
using MLEM.Textures;

namespace MLEM.Graphics;

/// <summary>
/// Extended auto-tiling: a tile's border is drawn corner by corner. For each corner, the two side neighbours and the
/// diagonal neighbour decide which of four pieces to draw (or none, when all three connect). The piece for a corner is
/// <c>textureAt(state * 4 + corner)</c>, with corner 0..3 = UpLeft, UpRight, DownLeft, DownRight and state
/// 0 = no side connects (outer corner), 1 = only the horizontal neighbour connects, 2 = only the vertical one connects,
/// 3 = both sides connect but the diagonal doesn't (inner corner); so a tile set has 16 pieces. Each piece is a full
/// tile-sized image that only has pixels in its corner.
/// </summary>
public static class AutoTiling
{
    /// <summary>Whether the tile at the given offset (-1..1 on each axis) from the current one connects to it.</summary>
    public delegate bool ConnectsTo(int xOffset, int yOffset);

    public static void DrawExtendedAutoTileCorner(SpriteBatch batch, Vector2 pos, Func<int, TextureRegion> textureAt, ConnectsTo connectsTo, Color color,
        Direction2 corner, Vector2? origin = null, Vector2? scale = null, float layerDepth = 0)
    {
        var index = GetExtendedIndex(connectsTo, corner);
        if (index >= 0)
            batch.Draw(textureAt(index), pos, color, 0, origin ?? Vector2.Zero, scale ?? Vector2.One, SpriteEffects.None, layerDepth);
    }

    public static void AddExtendedAutoTileCorner(StaticSpriteBatch batch, Vector2 pos, Func<int, TextureRegion> textureAt, ConnectsTo connectsTo, Color color,
        Direction2 corner, Vector2? origin = null, Vector2? scale = null, float layerDepth = 0, ICollection<StaticSpriteBatch.Item> items = null)
    {
        var index = GetExtendedIndex(connectsTo, corner);
        if (index < 0)
            return;
        var item = batch.Add(textureAt(index), pos, color, 0, origin ?? Vector2.Zero, scale ?? Vector2.One, SpriteEffects.None, layerDepth);
        items?.Add(item);
    }

    /// <summary>The piece index for <paramref name="corner"/> as described on <see cref="AutoTiling"/>, or -1 if nothing is drawn there.</summary>
    public static int GetExtendedIndex(ConnectsTo connectsTo, Direction2 corner)
    {
        var cornerIndex = corner switch {
            Direction2.UpLeft => 0,
            Direction2.UpRight => 1,
            Direction2.DownLeft => 2,
            Direction2.DownRight => 3,
            _ => throw new ArgumentException($"{corner} is not a diagonal direction", nameof(corner))
        };
        var offset = corner.Offset();
        var horizontal = connectsTo(offset.X, 0);
        var vertical = connectsTo(0, offset.Y);
        int state;
        if (horizontal && vertical) {
            if (connectsTo(offset.X, offset.Y))
                return -1;
            state = 3;
        } else {
            state = horizontal ? 1 : vertical ? 2 : 0;
        }
        return state * 4 + cornerIndex;
    }
}
