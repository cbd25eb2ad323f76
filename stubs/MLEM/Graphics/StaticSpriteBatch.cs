// Part of the replacement for the MLEM library, written from the game's calls.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Textures;

namespace MLEM.Graphics;

/// <summary>
/// A batch whose items are added once (between <see cref="BeginBatch"/> and <see cref="EndBatch"/>) and then drawn every frame
/// with <see cref="Draw"/>. Items stay until they are removed or the batch is cleared. Items are kept in the order of the
/// batch's sort mode and replayed through an internal <see cref="SpriteBatch"/>, whose vertices carry each item's depth.
/// Adding and removing is thread-safe.
/// </summary>
public class StaticSpriteBatch : IDisposable
{
    // how many items one vertex buffer of the statistics holds
    private const int ItemsPerBuffer = 8192;

    private readonly SpriteBatch batch;
    private readonly HashSet<Item> items = new();
    private readonly object itemLock = new();
    private Item[] sorted = Array.Empty<Item>();
    private SpriteSortMode sortMode = SpriteSortMode.Texture;
    private bool batching;
    private bool dirty;
    private long nextIndex;
    private int maxItems;

    public GraphicsDevice GraphicsDevice { get; }
    /// <summary>The number of vertices the items use (four per item).</summary>
    public int Vertices => this.sorted.Length * 4;
    /// <summary>The number of buffers the largest item count so far needed.</summary>
    public int Buffers => (this.maxItems + ItemsPerBuffer - 1) / ItemsPerBuffer;
    /// <summary>The number of buffers the current items fill completely.</summary>
    public int FilledBuffers => this.sorted.Length / ItemsPerBuffer;
    /// <summary>The number of distinct textures the items use.</summary>
    public int Textures { get; private set; }

    public StaticSpriteBatch(GraphicsDevice graphicsDevice)
    {
        this.GraphicsDevice = graphicsDevice;
        this.batch = new SpriteBatch(graphicsDevice);
    }

    /// <summary>Starts adding or removing items; <paramref name="sortMode"/> is the order in which they are drawn.</summary>
    public void BeginBatch(SpriteSortMode sortMode = SpriteSortMode.Texture)
    {
        if (this.batching)
            throw new InvalidOperationException("BeginBatch was already called");
        if (sortMode == SpriteSortMode.Immediate)
            throw new NotSupportedException("A static batch cannot draw immediately");
        this.batching = true;
        if (this.sortMode != sortMode) {
            this.sortMode = sortMode;
            this.dirty = true;
        }
    }

    /// <summary>Finishes adding or removing items and sorts them for drawing.</summary>
    public void EndBatch()
    {
        if (!this.batching)
            throw new InvalidOperationException("BeginBatch has to be called first");
        this.batching = false;
        if (!this.dirty)
            return;
        lock (this.itemLock) {
            var list = this.items.ToList();
            Comparison<Item> byIndex = (a, b) => a.Index.CompareTo(b.Index);
            list.Sort(byIndex);
            // textures are grouped in the order in which they were first added
            var textureKeys = new Dictionary<Texture2D, int>();
            foreach (var item in list)
                textureKeys.TryAdd(item.Texture, textureKeys.Count);
            Comparison<Item> comparison = this.sortMode switch {
                SpriteSortMode.FrontToBack => (a, b) => a.Depth != b.Depth ? a.Depth.CompareTo(b.Depth) : byIndex(a, b),
                SpriteSortMode.BackToFront => (a, b) => a.Depth != b.Depth ? b.Depth.CompareTo(a.Depth) : byIndex(a, b),
                SpriteSortMode.Texture => (a, b) => a.Texture != b.Texture ? textureKeys[a.Texture].CompareTo(textureKeys[b.Texture]) : byIndex(a, b),
                _ => byIndex
            };
            list.Sort(comparison);
            this.sorted = list.ToArray();
            this.Textures = textureKeys.Count;
            this.maxItems = Math.Max(this.maxItems, this.sorted.Length);
            this.dirty = false;
        }
    }

    /// <summary>Draws all items, in the order of the sort mode given to <see cref="BeginBatch"/>.</summary>
    public void Draw(BlendState blendState = null, SamplerState samplerState = null, DepthStencilState depthStencilState = null,
        RasterizerState rasterizerState = null, Effect effect = null, Matrix? transformationMatrix = null)
    {
        if (this.batching)
            throw new InvalidOperationException("EndBatch has to be called before drawing");
        if (this.sorted.Length <= 0)
            return;
        this.batch.Begin(SpriteSortMode.Deferred, blendState, samplerState, depthStencilState, rasterizerState, effect, transformationMatrix);
        foreach (var i in this.sorted)
            this.batch.Draw(i.Texture, i.Position, i.Source, i.Color, i.Rotation, i.Origin, i.Scale, i.Effects, i.Depth);
        this.batch.End();
    }

    public Item Add(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
    {
        if (!this.batching)
            throw new InvalidOperationException("BeginBatch has to be called before adding items");
        lock (this.itemLock) {
            var item = new Item(this.nextIndex++, texture, position, sourceRectangle, color, rotation, origin, scale, effects, layerDepth);
            this.items.Add(item);
            this.dirty = true;
            return item;
        }
    }

    public Item Add(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) =>
        this.Add(texture, position, sourceRectangle, color, rotation, origin, new Vector2(scale), effects, layerDepth);

    public Item Add(Texture2D texture, Vector2 position, Color color) =>
        this.Add(texture, position, null, color, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);

    public Item Add(TextureRegion texture, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) =>
        this.Add(texture.Texture, position, texture.Area, color, rotation, origin, scale, effects, layerDepth);

    public Item Add(TextureRegion texture, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) =>
        this.Add(texture.Texture, position, texture.Area, color, rotation, origin, new Vector2(scale), effects, layerDepth);

    /// <summary>Removes an item that was added before; only allowed between <see cref="BeginBatch"/> and <see cref="EndBatch"/>.</summary>
    public bool Remove(Item item)
    {
        if (!this.batching)
            throw new InvalidOperationException("BeginBatch has to be called before removing items");
        lock (this.itemLock) {
            if (!this.items.Remove(item))
                return false;
            this.dirty = true;
            return true;
        }
    }

    /// <summary>Removes all items; only allowed between <see cref="BeginBatch"/> and <see cref="EndBatch"/>.</summary>
    public void ClearBatch()
    {
        if (!this.batching)
            throw new InvalidOperationException("BeginBatch has to be called before clearing");
        lock (this.itemLock) {
            this.items.Clear();
            this.dirty = true;
        }
    }

    public void Dispose()
    {
        this.batch.Dispose();
        GC.SuppressFinalize(this);
    }

    /// <summary>One sprite in a <see cref="StaticSpriteBatch"/>, returned by Add so it can be removed later.</summary>
    public class Item
    {
        internal readonly long Index;
        public Texture2D Texture { get; }
        public Vector2 Position { get; }
        public Rectangle? Source { get; }
        public Color Color { get; }
        public float Rotation { get; }
        public Vector2 Origin { get; }
        public Vector2 Scale { get; }
        public SpriteEffects Effects { get; }
        public float Depth { get; }

        internal Item(long index, Texture2D texture, Vector2 position, Rectangle? source, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float depth)
        {
            this.Index = index;
            this.Texture = texture;
            this.Position = position;
            this.Source = source;
            this.Color = color;
            this.Rotation = rotation;
            this.Origin = origin;
            this.Scale = scale;
            this.Effects = effects;
            this.Depth = depth;
        }
    }
}
