using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Textures;

namespace TinyLife.Utilities;

/// <summary>
/// Ordered palette of colors, indexed by the color values stored on tiles and objects. Never empty.
/// </summary>
public class ColorScheme : IReadOnlyCollection<Color> {

	/// <summary>
	/// Each palette is one 1-pixel row of the palette texture, and the region index is the
	/// palette's row.
	/// </summary>
	private static readonly UniformTextureAtlas Texture = new(TextureHandler.LoadGameTexture("Textures/ColorSchemes"), 1, 32);

	public static readonly ColorScheme Transparent = ColorScheme.Create(Color.Transparent);
	public static readonly ColorScheme White = ColorScheme.Create(Color.White);
	public static readonly ColorScheme SimpleWood = ColorScheme.Load(Texture[0]);
	public static readonly ColorScheme Ceramics = ColorScheme.Load(Texture[1]);

	public static readonly ColorScheme Pastel = ColorScheme.Load(Texture[2]);
	public static readonly ColorScheme Plants = ColorScheme.Load(Texture[3]);
	public static readonly ColorScheme Modern = ColorScheme.Load(Texture[4]);
	public static readonly ColorScheme Grays = ColorScheme.Load(Texture[5]);
	public static readonly ColorScheme Bricks = ColorScheme.Load(Texture[6]);
	public static readonly ColorScheme WarmDark = ColorScheme.Load(Texture[7]);
	public static readonly ColorScheme Skin = ColorScheme.Load(Texture[8]);
	public static readonly ColorScheme Hair = ColorScheme.Load(Texture[9]);
	public static readonly ColorScheme Eyes = ColorScheme.Load(Texture[10]);
	public static readonly ColorScheme Flannel = ColorScheme.Load(Texture[11]);
	public static readonly ColorScheme RetroAppliances = ColorScheme.Load(Texture[12]);
	public static readonly ColorScheme RetroTv = ColorScheme.Load(Texture[13]);
	public static readonly ColorScheme Dirt = ColorScheme.Load(Texture[14]);
	public static readonly ColorScheme Khakis = ColorScheme.Load(Texture[15]);
	public static readonly ColorScheme Rugs = ColorScheme.Load(Texture[16]);
	public static readonly ColorScheme Thatch = ColorScheme.Load(Texture[17]);
	public static readonly ColorScheme MutedPastels = ColorScheme.Load(Texture[18]);
	public static readonly ColorScheme DirtPaths = ColorScheme.Load(Texture[19]);
	public static readonly ColorScheme ModernShort = ColorScheme.Load(Texture[20]);
	public static readonly ColorScheme CardboardBoxes = ColorScheme.Load(Texture[21]);
	public static readonly ColorScheme Jewelery = ColorScheme.Load(Texture[22]);
	public static readonly ColorScheme Water = ColorScheme.Load(Texture[23]);
	public static readonly ColorScheme DyedWood = ColorScheme.Load(Texture[24]);
	public static readonly ColorScheme TrashCanTypes = ColorScheme.Load(Texture[25]);
	public static readonly ColorScheme TreeTinsle = ColorScheme.Load(Texture[26]);
	public static readonly ColorScheme TreeBaubles = ColorScheme.Load(Texture[27]);
	public static readonly ColorScheme ColoredConcrete = ColorScheme.Load(Texture[28]);
	public static readonly ColorScheme Sand = ColorScheme.Load(Texture[29]);

	public Color this[int index] => this.colors[index];

	public int Count => this.colors.Length;
	
	/// <summary>
	/// Cache for color scheme combinations
	/// </summary>
	private static readonly Dictionary<(ColorScheme, ColorScheme), ColorScheme> CombinedColorSchemes = new();
	/// <summary>
	/// Not readonly because MergeWith replaces the array.
	/// </summary>
	private Color[] colors;

	/// <summary>
	/// Rejecting empty input means index 0 always exists, which tile drawing relies on.
	/// </summary>
	private ColorScheme(Color[] colors) {
		if (colors.Length == 0) {
			throw new ArgumentException("Cannot create a color scheme without any colors", nameof(colors));
		}
		
		this.colors = colors;
	}

	/// <summary>
	/// merges a given color scheme into this scheme, retaining the current indices
	/// </summary>
	/// <param name="other">the scheme to merge into this one</param>
	public void MergeWith(ColorScheme other) {
		// Union keeps this scheme's colors in order and appends only colors not already present,
		// so existing indices stay valid.
		this.colors = this.Union(other).ToArray();
	}

	
	public IEnumerator<Color> GetEnumerator() {
		return this.colors.AsEnumerable().GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator() {
		return this.colors.GetEnumerator();
	}

	/// <summary>
	/// Creates a color scheme from a bunch of objects. Each object can either be a <see cref="Color"/>, <see cref="uint"/>,
	/// or <see cref="int"/>
	/// </summary>
	/// <param name="objs">the objects to use, types can be <see cref="Color"/>, <see cref="uint"/>, or <see cref="int"/></param>
	/// <returns>the color scheme</returns>
	/// <exception cref="ArgumentException">if one or more objects have a type that isn't <see cref="Color"/>, <see cref="uint"/>, or <see cref="int"/></exception>
	/// <exception cref="ArgumentNullException">if <paramref name="objs"/> is null</exception>
	public static ColorScheme Create(params object[] objs) {
		// Unsupported types throw while the array is being built, so no partial scheme is made.
		return new ColorScheme(objs.Select(c => c switch {
			Color co => co,
			int i => i.FromHexRgb(),
			uint u => ((int) u).FromHexRgb(),
			_ => throw new ArgumentException($"Cannot convert {c} to a color")
		}).ToArray());
	}

	public static ColorScheme Load(TextureRegion region) {
		List<Color> colors = new List<Color>();
		using(TextureExtensions.TextureData data = region.Texture!.GetTextureData()) {
			// Columns outer, rows inner, so a vertical strip is read top to bottom.
			for (int x = 0; x < region.Width; x++) {
				for (int y = 0; y < region.Height; y++) {
					Color col = data[region.U + x, region.V + y];
					// Fully transparent pixels are skipped, so trailing empty texels do not become
					// colors; an all-transparent region throws from the constructor.
					if (col.A > 0) {
						colors.Add(col);
					}
				}
			}
		
			return new ColorScheme(colors.ToArray());
		}
	}

	/// <summary>
	/// Combines two color schemes. Combined color schemes are cached to reduce memory usage.
	/// </summary>
	/// <param name="left">the left color scheme</param>
	/// <param name="right">the right color scheme</param>
	/// <returns>the combined color scheme, or a previously cached instance of it</returns>
	public static ColorScheme Combine(ColorScheme left, ColorScheme right) {
		// The key is ordered, so (a, b) and (b, a) are cached separately. The cache is a plain
		// Dictionary and never evicted.
		if (CombinedColorSchemes.TryGetValue((left, right), out ColorScheme scheme)) {
			return scheme;
		}
		
		// Duplicates of left's colors found in right are dropped, so right's indices shift by the
		// overlap.
		scheme = new ColorScheme(left.Union(right).ToArray());
		CombinedColorSchemes.Add((left, right), scheme);
		return scheme;

	}

	/// <summary>
	/// Combines two color schemes, the left scheme's colors coming first, followed by the right scheme's colors
	/// </summary>
	/// <param name="left">the left color scheme</param>
	/// <param name="right">the right color scheme</param>
	/// <returns>a combined scheme</returns>
	public static ColorScheme operator +(ColorScheme left, ColorScheme right) {
		return Combine(left, right);
	}
}
