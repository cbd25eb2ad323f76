// Part of the replacement for the MLEM library, written from the game's calls.
//
// The .atlas format (plain text, read by DataTextureAtlas.LoadAtlasData):
//   - one region per line:  <name> <x> <y> <width> <height> [<pivotX> <pivotY>]
//   - x, y, width, height: integer pixels; x and y from the top-left corner of the texture the file describes
//   - pivotX, pivotY (optional, default 0 0): pixels from the region's own top-left corner, e.g. the ground point of
//     a sprite; the region's Pivot becomes (pivotX / width, pivotY / height)
//   - fields are separated by spaces or tabs; blank lines and lines starting with '#' are ignored
// Example:
//   # name           x  y  w  h   pivot
//   SimpleCarRight   0  0  32 32  16 28
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using MLEM.Textures;

namespace MLEM.Data;

/// <summary>Named regions of a texture, read from a text <c>.atlas</c> file (format at the top of this file).</summary>
public class DataTextureAtlas {

    public readonly TextureRegion Texture;
    private readonly Dictionary<string, TextureRegion> regions = new();

    public IEnumerable<string> RegionNames => this.regions.Keys;
    public IEnumerable<TextureRegion> Regions => this.regions.Values;

    /// <summary>The region with the given name, or null if there is none.</summary>
    public TextureRegion this[string name] => this.regions.GetValueOrDefault(name);

    private DataTextureAtlas(TextureRegion texture) {
        this.Texture = texture;
    }

    /// <summary>
    /// Reads the atlas file <c>&lt;content root&gt;/&lt;infoPath&gt;</c>. Region coordinates are relative to
    /// <paramref name="texture"/>, which may itself be a region of a bigger (packed) texture.
    /// </summary>
    /// <exception cref="ContentLoadException">The file doesn't exist or a line can't be read.</exception>
    public static DataTextureAtlas LoadAtlasData(TextureRegion texture, ContentManager content, string infoPath) {
        var file = ContentExtensions.ResolvePath(content.RootDirectory, infoPath);
        if (!File.Exists(file))
            throw new ContentLoadException($"Atlas file {file} not found");
        var atlas = new DataTextureAtlas(texture);
        var lineNumber = 0;
        foreach (var line in File.ReadLines(file)) {
            lineNumber++;
            var parts = line.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length <= 0 || parts[0].StartsWith('#'))
                continue;
            if (parts.Length is not (5 or 7) || !parts.Skip(1).All(p => int.TryParse(p, out _)))
                throw new ContentLoadException($"{file}:{lineNumber}: expected <name> <x> <y> <width> <height> [<pivotX> <pivotY>]");
            var v = parts.Skip(1).Select(int.Parse).ToArray();
            var area = new Rectangle(texture.Area.X + v[0], texture.Area.Y + v[1], v[2], v[3]);
            atlas.regions[parts[0]] = new TextureRegion(texture.Texture, area) {
                Name = parts[0],
                PivotPixels = v.Length > 4 ? new Vector2(v[4], v[5]) : Vector2.Zero
            };
        }
        return atlas;
    }

}
