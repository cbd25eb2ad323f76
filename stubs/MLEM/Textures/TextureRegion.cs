// Part of the replacement for the MLEM library, written from the game's calls.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Misc;

namespace MLEM.Textures;

/// <summary>A rectangular part of a texture, with a pivot (relative to its size) and an optional name.</summary>
public class TextureRegion : GenericDataHolder
{
    public Texture2D Texture { get; }
    public Rectangle Area { get; }
    /// <summary>The pivot as a fraction of <see cref="Size"/> (0,0 top left, 1,1 bottom right).</summary>
    public Vector2 Pivot { get; set; }
    /// <summary>The pivot in pixels from the region's top left.</summary>
    public Vector2 PivotPixels {
        get => this.Pivot * this.Size.ToVector2();
        set => this.Pivot = this.Width > 0 && this.Height > 0 ? value / this.Size.ToVector2() : Vector2.Zero;
    }
    /// <summary>The region's name, as given by a data atlas; empty otherwise.</summary>
    public string Name { get; set; } = string.Empty;

    public Point Position => this.Area.Location;
    public Point Size => this.Area.Size;
    public int U => this.Area.X;
    public int V => this.Area.Y;
    public int Width => this.Area.Width;
    public int Height => this.Area.Height;

    public TextureRegion(Texture2D texture, Rectangle area)
    {
        this.Texture = texture;
        this.Area = area;
    }

    public TextureRegion(Texture2D texture) : this(texture, new Rectangle(0, 0, texture.Width, texture.Height)) { }

    public TextureRegion(Texture2D texture, Point uv, Point size) : this(texture, new Rectangle(uv, size)) { }

    public TextureRegion(Texture2D texture, int u, int v, int width, int height) : this(texture, new Rectangle(u, v, width, height)) { }

    /// <summary>A part of <paramref name="region"/>, at coordinates relative to it.</summary>
    public TextureRegion(TextureRegion region, Rectangle area) : this(region.Texture, new Rectangle(region.U + area.X, region.V + area.Y, area.Width, area.Height)) { }

    public TextureRegion(TextureRegion region, Point uv, Point size) : this(region, new Rectangle(uv, size)) { }

    public TextureRegion(TextureRegion region, int u, int v, int width, int height) : this(region, new Rectangle(u, v, width, height)) { }

    public override string ToString() => $"{this.Name} {this.Area} of {this.Texture?.Name}";
}
