// Part of the replacement for the MLEM library, written from the game's calls.
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace MLEM.Data.Content;

/// <summary>
/// A <see cref="ContentManager"/> that reads raw files instead of compiled .xnb files. <c>Load&lt;T&gt;(name)</c> reads
/// <c>&lt;RootDirectory&gt;/&lt;name&gt;</c> plus the extension for T (or name as given, if it has an extension and no such file exists):
/// <list type="bullet">
/// <item><see cref="Texture2D"/>: <c>.png</c>, with alpha premultiplied as the content pipeline would.</item>
/// <item><see cref="SoundEffect"/>: <c>.wav</c>.</item>
/// <item><see cref="Song"/>: <c>.ogg</c>, streamed from the file.</item>
/// <item><see cref="Effect"/>: <c>.mgfx</c>, holding exactly the bytes MonoGame 3.8.3's
/// <c>Effect(GraphicsDevice, byte[])</c> reads (the packed MGFX effect, starting with "MGFX"; no XNB wrapper).</item>
/// </list>
/// A relative root is relative to the program's folder. Assets are cached by name until <see cref="UnloadAsset"/> or
/// <see cref="Unload"/>; a cached graphics resource that was disposed elsewhere is loaded again.
/// </summary>
public class RawContentManager : ContentManager {

    private static readonly Dictionary<Type, string> Extensions = new() {
        {typeof(Texture2D), ".png"},
        {typeof(SoundEffect), ".wav"},
        {typeof(Song), ".ogg"},
        {typeof(Effect), ".mgfx"}
    };

    private readonly Dictionary<string, object> assets = new();

    public RawContentManager(IServiceProvider serviceProvider, string rootDirectory) : base(serviceProvider, rootDirectory) { }

    public override T Load<T>(string assetName) {
        lock (this.assets) {
            if (this.assets.TryGetValue(assetName, out var cached) && cached is T ret && cached is not GraphicsResource { IsDisposed: true })
                return ret;
            var loaded = this.Read<T>(assetName);
            this.assets[assetName] = loaded;
            return loaded;
        }
    }

    public override void UnloadAsset(string assetName) {
        lock (this.assets) {
            if (this.assets.Remove(assetName, out var asset))
                (asset as IDisposable)?.Dispose();
        }
    }

    public override void Unload() {
        lock (this.assets) {
            foreach (var asset in this.assets.Values)
                (asset as IDisposable)?.Dispose();
            this.assets.Clear();
        }
    }

    private T Read<T>(string name) {
        if (!Extensions.TryGetValue(typeof(T), out var ext))
            throw new ContentLoadException($"{typeof(T)} can't be loaded raw (asset {name})");
        var file = ContentExtensions.ResolvePath(this.RootDirectory, name + ext);
        if (!File.Exists(file) && Path.HasExtension(name))
            file = ContentExtensions.ResolvePath(this.RootDirectory, name);
        if (!File.Exists(file))
            throw new ContentLoadException($"Asset {name} not found: no file {file}");
        try {
            if (typeof(T) == typeof(Song))
                return (T) (object) Song.FromUri(name, new Uri(file));
            if (typeof(T) == typeof(SoundEffect)) {
                using var wav = File.OpenRead(file);
                return (T) (object) SoundEffect.FromStream(wav);
            }
            var device = ((IGraphicsDeviceService) this.ServiceProvider.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice;
            if (typeof(T) == typeof(Effect))
                return (T) (object) new Effect(device, File.ReadAllBytes(file)) {Name = name};
            using var png = File.OpenRead(file);
            var texture = Texture2D.FromStream(device, png, DefaultColorProcessors.PremultiplyAlpha);
            texture.Name = name;
            return (T) (object) texture;
        } catch (Exception e) when (e is not ContentLoadException) {
            throw new ContentLoadException($"Couldn't load asset {name} from {file}", e);
        }
    }

}
