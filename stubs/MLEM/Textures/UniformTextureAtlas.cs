// Part of the replacement for the MLEM library, written from the game's calls.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MLEM.Textures;

/// <summary>A texture (or region) cut into a grid of equally sized cells. An int index i means cell (i % columns, i / columns).</summary>
public class UniformTextureAtlas
{
    public TextureRegion Region { get; }
    public Texture2D Texture => this.Region.Texture;
    public int RegionAmountX { get; }
    public int RegionAmountY { get; }
    public int RegionWidth { get; }
    public int RegionHeight { get; }

    private readonly TextureRegion[] regions;

    public UniformTextureAtlas(TextureRegion region, int regionAmountX, int regionAmountY)
    {
        this.Region = region;
        this.RegionAmountX = regionAmountX;
        this.RegionAmountY = regionAmountY;
        this.RegionWidth = region.Width / regionAmountX;
        this.RegionHeight = region.Height / regionAmountY;
        this.regions = new TextureRegion[regionAmountX * regionAmountY];
        for (var y = 0; y < regionAmountY; y++) {
            for (var x = 0; x < regionAmountX; x++)
                this.regions[y * regionAmountX + x] = new TextureRegion(region, x * this.RegionWidth, y * this.RegionHeight, this.RegionWidth, this.RegionHeight);
        }
    }

    public UniformTextureAtlas(Texture2D texture, int regionAmountX, int regionAmountY) : this(new TextureRegion(texture), regionAmountX, regionAmountY) { }

    public TextureRegion this[int index] => this.regions[index];

    public TextureRegion this[int x, int y] {
        get {
            if (x < 0 || y < 0 || x >= this.RegionAmountX || y >= this.RegionAmountY)
                throw new ArgumentOutOfRangeException(nameof(x), $"Cell ({x}, {y}) is outside the {this.RegionAmountX}x{this.RegionAmountY} atlas");
            return this.regions[y * this.RegionAmountX + x];
        }
    }

    public TextureRegion this[Point position] => this[position.X, position.Y];
}
