/*
 * Holds a lot's contents in a detached form (area, type, furniture, wall-likes, roofs, stairs and
 * per-floor tile grids) and derives two values from them: a total price, and the covered area,
 * which is passed on to Lot.GetCoveredArea.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace TinyLife.World;

public class ExportedLot {
    public string ExportedVersion;

    public Rectangle Area;
    public LotType Type;
    public List<TinyLife.Objects.Furniture> Furniture;
    [Obsolete("Use the new WallLikes instead")] public List<Wall> Walls = new List<Wall>();
    public List<TinyLife.Objects.WallLike> WallLikes = new List<TinyLife.Objects.WallLike>();
    public List<Roof> Roofs;
    public List<Stairs> Stairs = new List<Stairs>();
    public Tile[,] Tiles;
    public Dictionary<int, Tile[,]> OtherFloorTiles = new Dictionary<int, Tile[,]>();

    /// <summary>
    /// Adds up the prices of all parts, with each tile counted at its GetPrice minus 5. Null
    /// entries are filtered only from the upper-floor grids, and Furniture, Roofs and Tiles have no
    /// default value, so all three must be set before calling.
    /// </summary>
    public float GetPrice() => this.Furniture.Sum(f => f.GetPrice()) +
        this.WallLikes.Sum(w => w.GetPrice()) +
        this.Roofs.Sum(r => r.GetPrice()) +
        this.Stairs.Sum(s => s.Type.Price) +
        Tiles.Cast<TinyLife.World.Tile>().Concat(this.OtherFloorTiles.Values.SelectMany(l => l.Cast<TinyLife.World.Tile>().Where(t => t != null))).Sum(t => t.GetPrice() - 5);

    public MLEM.Misc.RectangleF GetCoveredArea() {
        var list = new List<(Point Offset, int Floor, Tile Tile)>();
        for (var x = 0; x < this.Area.Width; x++)
            for (var y = 0; y < this.Area.Height; y++) {
                // The grids are indexed by local x and y, but each entry records the absolute
                // position, Area.Location plus that offset. Ground tiles are always added as floor
                // 0, while upper floors add only the cells that hold a tile.
                var tile = this.Area.Location + new Point(x, y);
                list.Add((tile, 0, this.Tiles[x, y]));
                foreach (var (floor, floorTiles) in this.OtherFloorTiles)
                    if (floorTiles[x, y] is {} floorTile)
                        list.Add((tile, floor, floorTile));
            }
        return Lot.GetCoveredArea(list, this.WallLikes, this.Furniture, this.Roofs, this.Stairs);
    }
}
