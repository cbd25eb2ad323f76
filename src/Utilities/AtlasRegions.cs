using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MLEM.Textures;

namespace TinyLife.Utilities;

/// <summary>
/// The regions of a packed uniform atlas by their grid position, which can be read as <c>[point]</c> or as <c>[x, y]</c>.
/// </summary>
public class AtlasRegions : Dictionary<Point, TextureRegion>
{
    public AtlasRegions(IDictionary<Point, TextureRegion> regions) : base(regions) {}

    public TextureRegion this[int x, int y] => this[new Point(x, y)];
}
