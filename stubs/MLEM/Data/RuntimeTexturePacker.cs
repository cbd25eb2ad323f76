// Part of the replacement for the MLEM library, written from the game's calls.
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Textures;

namespace MLEM.Data;

/// <summary>
/// Collects textures, texture regions and atlases, and on <see cref="Pack"/> copies them all into one new texture,
/// then calls each callback (in the order they were added) with the regions' places in that texture.
/// Packing places the regions in rows, tallest first, within <c>maxWidth</c>.
/// </summary>
public class RuntimeTexturePacker : IDisposable {

    public Texture2D PackedTexture { get; private set; }
    /// <summary>The number of regions the last <see cref="Pack"/> placed.</summary>
    public int PackedTextures { get; private set; }
    public TimeSpan LastCalculationTime { get; private set; }
    public TimeSpan LastPackTime { get; private set; }
    public TimeSpan LastTotalTime => this.LastCalculationTime + this.LastPackTime;

    private readonly List<Request> requests = [];
    private readonly List<Texture2D> ownTextures = [];
    private readonly int maxWidth;
    private readonly bool autoIncreaseMaxWidth, forcePowerOfTwo, forceSquare, disposeTextures;

    /// <param name="maxWidth">The width of a row of packed regions.</param>
    /// <param name="autoIncreaseMaxWidth">Whether to widen the rows when a region is wider, or when the result would be taller than wide.</param>
    /// <param name="forcePowerOfTwo">Whether the packed texture's sides are rounded up to powers of two.</param>
    /// <param name="forceSquare">Whether the packed texture is square.</param>
    /// <param name="disposeTextures">Whether the added textures are disposed once packed.</param>
    public RuntimeTexturePacker(int maxWidth = 2048, bool autoIncreaseMaxWidth = false, bool forcePowerOfTwo = false, bool forceSquare = false, bool disposeTextures = false) {
        this.maxWidth = maxWidth;
        this.autoIncreaseMaxWidth = autoIncreaseMaxWidth;
        this.forcePowerOfTwo = forcePowerOfTwo;
        this.forceSquare = forceSquare;
        this.disposeTextures = disposeTextures;
    }

    /// <summary>Adds every cell of the atlas; the result is keyed by cell. With <paramref name="ignoreTransparent"/>, fully transparent cells are left out.</summary>
    /// <param name="padding">Pixels kept free around each region.</param>
    /// <param name="padWithPixels">Whether the padding repeats the region's edge pixels (against bleeding when scaled).</param>
    public void Add(UniformTextureAtlas atlas, Action<Dictionary<Point, TextureRegion>> result, int padding = 0, bool padWithPixels = false, bool ignoreTransparent = false) {
        var cells = new Dictionary<Point, TextureRegion>();
        for (var x = 0; x < atlas.RegionAmountX; x++) {
            for (var y = 0; y < atlas.RegionAmountY; y++)
                cells[new Point(x, y)] = atlas[x, y];
        }
        this.AddAll(cells, result, padding, padWithPixels, ignoreTransparent);
    }

    /// <summary>Adds every named region of the atlas, keeping their pivots; the result is keyed by name.</summary>
    public void Add(DataTextureAtlas atlas, Action<Dictionary<string, TextureRegion>> result, int padding = 0, bool padWithPixels = false, bool ignoreTransparent = false) {
        this.AddAll(atlas.RegionNames.ToDictionary(n => n, n => atlas[n]), result, padding, padWithPixels, ignoreTransparent);
    }

    public void Add(Texture2D texture, Action<TextureRegion> result, int padding = 0, bool padWithPixels = false, bool ignoreTransparent = false) {
        this.Add(new TextureRegion(texture), result, padding, padWithPixels, ignoreTransparent);
    }

    /// <summary>Adds a region; with <paramref name="ignoreTransparent"/>, a fully transparent region is left out and <paramref name="result"/> isn't called.</summary>
    public void Add(TextureRegion texture, Action<TextureRegion> result, int padding = 0, bool padWithPixels = false, bool ignoreTransparent = false) {
        this.requests.Add(new Request(texture, r => {
            if (r != null)
                result(r);
        }, padding, padWithPixels, ignoreTransparent));
    }

    private void AddAll<T>(Dictionary<T, TextureRegion> regions, Action<Dictionary<T, TextureRegion>> result, int padding, bool padWithPixels, bool ignoreTransparent) {
        var ret = new Dictionary<T, TextureRegion>();
        var remaining = regions.Count;
        if (remaining <= 0)
            this.requests.Add(new Request(null, _ => result(ret), 0, false, false));
        foreach (var (key, region) in regions) {
            this.requests.Add(new Request(region, r => {
                if (r != null)
                    ret[key] = r;
                if (--remaining <= 0)
                    result(ret);
            }, padding, padWithPixels, ignoreTransparent));
        }
    }

    /// <summary>Packs everything added since the last call into a new <see cref="PackedTexture"/> and calls the callbacks.</summary>
    public void Pack(GraphicsDevice device) {
        var watch = Stopwatch.StartNew();
        var data = new Dictionary<Texture2D, Color[]>();
        Color[] GetData(Texture2D texture) {
            if (!data.TryGetValue(texture, out var d)) {
                d = new Color[texture.Width * texture.Height];
                texture.GetData(d);
                data.Add(texture, d);
            }
            return d;
        }
        bool IsTransparent(TextureRegion region) {
            var d = GetData(region.Texture);
            var a = region.Area;
            for (var y = a.Top; y < a.Bottom; y++) {
                for (var x = a.Left; x < a.Right; x++) {
                    if (d[y * region.Texture.Width + x].A > 0)
                        return false;
                }
            }
            return true;
        }

        // place the regions, tallest first, in rows of the current width
        var placed = this.requests.Where(r => r.Region != null && !(r.IgnoreTransparent && IsTransparent(r.Region)))
            .OrderByDescending(r => r.Size.Y).ThenByDescending(r => r.Size.X).ToList();
        var widest = placed.Count > 0 ? placed.Max(r => r.Size.X) : 1;
        if (widest > this.maxWidth && !this.autoIncreaseMaxWidth)
            throw new InvalidOperationException($"A region of width {widest} doesn't fit the maximum width {this.maxWidth}");
        var rowWidth = Math.Max(this.maxWidth, widest);
        Point size;
        while (true) {
            int x = 0, y = 0, rowHeight = 0, usedWidth = 1;
            foreach (var r in placed) {
                if (x + r.Size.X > rowWidth) {
                    x = 0;
                    y += rowHeight;
                    rowHeight = 0;
                }
                r.Position = new Point(x, y);
                x += r.Size.X;
                rowHeight = Math.Max(rowHeight, r.Size.Y);
                usedWidth = Math.Max(usedWidth, x);
            }
            size = new Point(usedWidth, Math.Max(1, y + rowHeight));
            if (!this.autoIncreaseMaxWidth || size.Y <= rowWidth)
                break;
            rowWidth *= 2;
        }
        if (this.forcePowerOfTwo)
            size = new Point((int) System.Numerics.BitOperations.RoundUpToPowerOf2((uint) size.X), (int) System.Numerics.BitOperations.RoundUpToPowerOf2((uint) size.Y));
        if (this.forceSquare)
            size = new Point(Math.Max(size.X, size.Y));
        this.LastCalculationTime = watch.Elapsed;
        watch.Restart();

        // copy the pixels, repeating edge pixels into the padding where asked
        var packed = new Color[size.X * size.Y];
        foreach (var r in placed) {
            var src = GetData(r.Region.Texture);
            var srcWidth = r.Region.Texture.Width;
            var area = r.Region.Area;
            var p = r.Padding;
            for (var y = 0; y < area.Height; y++)
                Array.Copy(src, (area.Y + y) * srcWidth + area.X, packed, (r.Position.Y + p + y) * size.X + r.Position.X + p, area.Width);
            if (!r.PadWithPixels || p <= 0 || area.Width <= 0 || area.Height <= 0)
                continue;
            for (var y = -p; y < area.Height + p; y++) {
                for (var x = -p; x < area.Width + p; x++) {
                    if (x >= 0 && y >= 0 && x < area.Width && y < area.Height)
                        continue;
                    var sx = Math.Clamp(x, 0, area.Width - 1);
                    var sy = Math.Clamp(y, 0, area.Height - 1);
                    packed[(r.Position.Y + p + y) * size.X + r.Position.X + p + x] = src[(area.Y + sy) * srcWidth + area.X + sx];
                }
            }
        }
        var texture = new Texture2D(device, size.X, size.Y);
        texture.SetData(packed);
        this.PackedTexture = texture;
        this.ownTextures.Add(texture);
        this.PackedTextures = placed.Count;
        this.LastPackTime = watch.Elapsed;

        var placedSet = placed.ToHashSet();
        var done = this.requests.ToArray();
        this.requests.Clear();
        if (this.disposeTextures) {
            foreach (var source in done.Where(r => r.Region != null).Select(r => r.Region.Texture).Distinct())
                source.Dispose();
        }
        foreach (var r in done) {
            var inPacked = placedSet.Contains(r) ? new TextureRegion(texture, new Rectangle(r.Position + new Point(r.Padding), r.Region.Area.Size)) {Pivot = r.Region.Pivot, Name = r.Region.Name} : null;
            r.Result(inPacked);
        }
    }

    /// <summary>Disposes every texture this packer created and forgets pending additions.</summary>
    public void Dispose() {
        foreach (var texture in this.ownTextures)
            texture.Dispose();
        this.ownTextures.Clear();
        this.requests.Clear();
        GC.SuppressFinalize(this);
    }

    private class Request(TextureRegion region, Action<TextureRegion> result, int padding, bool padWithPixels, bool ignoreTransparent) {

        public readonly TextureRegion Region = region;
        public readonly Action<TextureRegion> Result = result;
        public readonly int Padding = padding;
        public readonly bool PadWithPixels = padWithPixels;
        public readonly bool IgnoreTransparent = ignoreTransparent;
        public Point Size => this.Region.Area.Size + new Point(2 * this.Padding);
        public Point Position;

    }

}
