/*
 * Ground tiles that blend into their neighbours draw four corner borders before the normal tile
 * sprite. Each corner takes its border from the neighbour in that corner's direction or the two
 * directions beside it, preferring the longest border offered, and falls back to a default texture
 * and plant colour. The ConnectsToTile callback tells the auto-tiling helper whether each
 * neighbour offset counts as joined, so a seam appears only where a neighbour whose name sorts
 * higher offers a border. Neighbour offsets pass through the camera rotation so the blending
 * follows the on-screen layout.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Graphics;
using MLEM.Textures;
using TinyLife.Utilities;
using MLEM.Misc;

namespace TinyLife.World;

public class AutoTile : Tile
{
    protected AutoTile(string baseName, string name, int price, Dictionary<Point, TextureRegion> textures, Dictionary<Direction2, Point[]> regions, ColorScheme[] colorSchemes, int[] colors, bool canBuy, float pathCostModifier, Category categories, TextureRegion icon, int[] defaultColors, System.Func<Point, float> regionWeights) : base(baseName, name, price, textures, regions, colorSchemes, colors, canBuy, pathCostModifier, categories, icon, defaultColors, regionWeights)
    {
    }

    /// <summary>
    /// Borders go first with a depth offset of 0.01, and the base tile draw supplies the return
    /// value.
    /// </summary>
    public override bool Draw(GameTime time, object batch, Map map, Point pos, int floor, Vector2 drawPos, float scale, float depthOffset, ICollection<StaticSpriteBatch.Item> items, bool hasStaticContext)
    {
        this.DrawBorder(batch, map, pos, floor, drawPos, scale, 0.01f, items);

        return base.Draw(time, batch, map, pos, floor, drawPos, scale, depthOffset, items, hasStaticContext);
    }

    /// <summary>
    /// Only floor 0 marks the ground tile at pos for redrawing, since its corner borders depend on
    /// the changed neighbour.
    /// </summary>
    public override void OnNeighborChanged(Map map, Point pos, Point neighbor, int floor)
    {
        if (floor == 0)
            map.MarkGroundTileDirtyForDrawing(pos);
    }

    /// <summary>
    /// Out-of-bounds cells, empty cells and same-named tiles count as connected. For two different
    /// tiles, only the one whose name sorts lower sees a seam, and only when the neighbour offers a
    /// border, so the two never both draw over one edge.
    /// </summary>
    protected virtual bool ConnectsToTile(Map map, Point pos, int floor, int x, int y)
    {
        Point checkPos = pos + Tile.GetVisualOffset(Options.Instance.CameraRotation, x, y);
        if (!map.IsInBounds(checkPos))
            return true;

        Tile tile = map.GetTile(checkPos, floor);
        if (tile != null && string.Compare(tile.Name, this.Name, System.StringComparison.Ordinal) > 0)
            return !tile.GetAutoTileBorder(map, checkPos, floor, pos, this).HasValue;
        return true;
    }

    /// <summary>
    /// When bestBorderTile is given it forces one border style on all four corners instead of
    /// choosing per corner; a null map draws nothing.
    /// </summary>
    protected void DrawBorder(object batch, Map map, Point pos, int floor, Vector2 drawPos, float scale, float depthOffset, ICollection<StaticSpriteBatch.Item> items, (System.Func<int, TextureRegion> texture, Color color)? bestBorderTile = null)
    {
        if (map == null)
            return;

        this.DrawCorner(batch, map, pos, floor, drawPos, scale, depthOffset, items, bestBorderTile, Direction2.UpLeft);
        this.DrawCorner(batch, map, pos, floor, drawPos, scale, depthOffset, items, bestBorderTile, Direction2.UpRight);
        this.DrawCorner(batch, map, pos, floor, drawPos, scale, depthOffset, items, bestBorderTile, Direction2.DownLeft);
        this.DrawCorner(batch, map, pos, floor, drawPos, scale, depthOffset, items, bestBorderTile, Direction2.DownRight);
    }

    /// <summary>
    /// Uses the forced border if given, else the best neighbour border, else column i of row 1 of
    /// the auto-tile texture tinted with the first plant colour.
    /// </summary>
    private void DrawCorner(object batch, Map map, Point pos, int floor, Vector2 drawPos, float scale, float depthOffset, ICollection<StaticSpriteBatch.Item> items, (System.Func<int, TextureRegion> texture, Color color)? bestBorderTile, Direction2 corner)
    {
        (System.Func<int, TextureRegion> texture, Color color) = bestBorderTile ?? this.GetBestBorderTile(map, pos, floor, corner) ?? (static i => TextureHandler.AutoTileTexture[new Point(i, 1)], ColorScheme.Plants[0]);
        // Depth comes from this tile's position and floor plus depthOffset, so the border sorts
        // with the tile it belongs to.
        float depth = Tile.GetDepth(map, pos.ToVector2(), floor, depthOffset, true);
        Vector2 vec = new(scale);
        // A static batch gets the corner added to items for later drawing, a SpriteBatch draws it
        // at once, and any other batch type draws nothing.
        switch (batch)
        {
            case StaticSpriteBatch staticBatch:
                AutoTiling.AddExtendedAutoTileCorner(staticBatch, drawPos, texture, (x, y) => this.ConnectsToTile(map, pos, floor, x, y), color, corner, null, vec, depth, items);
                break;
            case SpriteBatch spriteBatch:
                AutoTiling.DrawExtendedAutoTileCorner(spriteBatch, drawPos, texture, (x, y) => this.ConnectsToTile(map, pos, floor, x, y), color, corner, null, vec, depth);
                break;
        }
    }

    /// <summary>
    /// Checks the corner direction, then its counter-clockwise and clockwise neighbours; &gt;= lets
    /// the later candidate win ties. Example: lengths 2, 3 and 3 pick the clockwise border, and a
    /// corner border with no others kept stays.
    /// </summary>
    private (System.Func<int, TextureRegion> texture, Color color)? GetBestBorderTile(Map map, Point pos, int floor, Direction2 corner)
    {
        (System.Func<int, TextureRegion> texture, Color color, float length)? tile = this.GetBorderTile(map, pos, floor, corner);
        (System.Func<int, TextureRegion> texture, Color color, float length)? tileCcw = this.GetBorderTile(map, pos, floor, corner.RotateCcw(true));
        if (tile == null || (tileCcw != null && tileCcw.Value.length >= tile.Value.length))
            tile = tileCcw;

        (System.Func<int, TextureRegion> texture, Color color, float length)? tileCw = this.GetBorderTile(map, pos, floor, corner.RotateCw(true));
        if (tile == null || (tileCw != null && tileCw.Value.length >= tile.Value.length))
            tile = tileCw;

        return tile != null ? (tile.Value.texture, tile.Value.color) : null;
    }

    /// <summary>
    /// Returns the border a different neighbouring tile offers toward pos, or null when the offset
    /// cell is out of bounds, empty or holds this same tile.
    /// </summary>
    private (System.Func<int, TextureRegion> texture, Color color, float length)? GetBorderTile(Map map, Point pos, int floor, Direction2 dir)
    {
        Point offsetPos = pos + Tile.GetVisualOffset(Options.Instance.CameraRotation, dir.Offset().X, dir.Offset().Y);
        if (map.IsInBounds(offsetPos))
        {
            Tile tile2 = map.GetTile(offsetPos, floor);
            if (tile2 != this && tile2 != null)
                return tile2.GetAutoTileBorder(map, offsetPos, floor, pos, this);
        }

        return null;
    }
}
