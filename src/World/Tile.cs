/*
 * Keeps a registry of floor tile types and draws their instances. The static constructor calls
 * Register for each base name, which creates one instance per color index combination by
 * reflection, stores the array under that name, and fills a direction-keyed table of candidate
 * texture regions. The JSON converter resolves tiles by their full name from a snapshot of that
 * registry, so a tile only resolves if it was registered before the converter was built. Draw
 * picks a region for the current camera rotation and position, then stacks one tinted sprite per
 * color scheme, each from the next texture column and at a slightly different depth.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Data.Json;
using MLEM.Extensions;
using MLEM.Graphics;
using MLEM.Misc;
using MLEM.Textures;
using MLEM.Ui;
using MLEM.Ui.Elements;
using Newtonsoft.Json;
using TinyLife.Objects;
using TinyLife.Utilities;
using Point = Microsoft.Xna.Framework.Point;

namespace TinyLife.World;

[JsonConverter(typeof(Converter))]
public class Tile {

    /// <summary>
    /// Builds its lookup once, from every tile registered at that moment, keyed by full Name;
    /// ToDictionary throws if two tiles share a Name.
    /// </summary>
    private class Converter : StaticJsonConverter<Tile> {
        public Converter() : base(Tiles.SelectMany(kv => kv.Value).ToDictionary(t => t.Name)) { }
    }

    /// <summary>
    /// Each value is its own bit, so values combine, e.g. Natural | Water is 3 and matches both
    /// HasFlag checks.
    /// </summary>
    [Flags]
    public enum Category {
        None = 0,
        Natural = 1 << 0,
        Water = 1 << 1,
        ValidExitPoint = 1 << 2,
        Road = 1 << 3
    }

    /// <summary>
    /// All the registered tiles, by their name
    /// </summary>
    private static readonly Dictionary<string, Tile[]> PrivateTiles = new Dictionary<string, Tile[]>();
    /// <summary>
    /// All the registered tiles, by their name
    /// </summary>
    public static readonly ReadOnlyDictionary<string, Tile[]> Tiles = new ReadOnlyDictionary<string, Tile[]>(PrivateTiles);

    public static int Width => TextureHandler.TileTexture[Point.Zero].Width;
    /// <summary>
    /// Half the height of the texture region at (0,0), so a 32-pixel-tall region gives a Height of
    /// 16.
    /// </summary>
    public static int Height => TextureHandler.TileTexture[Point.Zero].Height / 2;

    public const int ReferencePrice = 5;

    /// <summary>
    /// Registration order sets the order of base names in PrivateTiles; a repeated base name would
    /// make PrivateTiles.Add throw during type initialization.
    /// </summary>
    static Tile() {
        Register("Grass", 5, TextureHandler.TileTexture, new[] { new Point(0, 0), new Point(8, 0), new Point(9, 0) }, new[] { ColorScheme.Plants }, 5f, true, Category.Natural, constructedType: typeof(AutoTile));
        Register("FlowerGrass", 5, TextureHandler.TileTexture, new Point(4, 2), new[] { ColorScheme.Plants, ColorScheme.Pastel }, 5f, true, Category.Natural);

        // With these weights the region (1,0) is weighted 50 and (12,0) and (13,0) 1 each, so the
        // first is chosen with weight 50 out of 52.
        Register("Concrete", 5, TextureHandler.TileTexture, new[] { new Point(1, 0), new Point(12, 0), new Point(13, 0) }, new[] { ColorScheme.ColoredConcrete }, 1, true, Category.ValidExitPoint, regionWeights: p => p.X > 1 ? 1 : 50);
        Register("LongBoards", 8, TextureHandler.TileTexture, new Point(2, 0), ColorScheme.DyedWood, 1, true);
        Register("ModernBricks", 10, TextureHandler.TileTexture, new Point(6, 0), ColorScheme.Bricks, 1, true);
        Register("BigTiles", 10, TextureHandler.TileTexture, new Point(7, 0), ColorScheme.WarmDark, 1, true);
        Register("Dirt", 5, TextureHandler.TileTexture, new Point(1, 1), ColorScheme.Dirt, 8, true, Category.Natural, constructedType: typeof(AutoTile));
        Register("DirtPath", 5, TextureHandler.TileTexture, new[] { new Point(1, 0), new Point(12, 0), new Point(9, 1) }, new[] { ColorScheme.DirtPaths }, 2f, true, Category.ValidExitPoint, regionWeights: p => p.X > 1 ? 1 : 15, constructedType: typeof(AutoTile));
        Register("SimpleCarpet", 7, TextureHandler.TileTexture, new Point(0, 3), ColorScheme.Rugs, 1, true, defaultColor: 5);
        Register("PuzzlePieces", 8, TextureHandler.TileTexture, new Point(1, 3), new[] { ColorScheme.Modern, ColorScheme.Pastel }, 1, true, defaultColors: new[] { 4, 11 });

        Register("Rocks", 5, TextureHandler.TileTexture, new Point(10, 0), ColorScheme.Grays + ColorScheme.Ceramics, 3, true, Category.Natural, constructedType: typeof(AutoTile));

        Register("DirtWithGrass", 5, TextureHandler.TileTexture, new Point(11, 0), ColorScheme.White, 5, true, Category.Natural, constructedType: typeof(AutoTile));

        Register("Water", 30, TextureHandler.WaterTexture, new Point(0, 0), ColorScheme.Water, 1, true, Category.Natural | Category.Water, constructedType: typeof(WaterTile));

        Register("LargeConcreteTiles", 8, TextureHandler.TileTexture, new Point(8, 1), ColorScheme.ColoredConcrete, 1, true, Category.ValidExitPoint);
        // Weights here are (6,2) 20, (7,2) 5, and (8,2) and (9,2) 1 each, out of a total of 27.
        Register("Sand", 5, TextureHandler.TileTexture, new[] { new Point(6, 2), new Point(7, 2), new Point(8, 2), new Point(9, 2) }, new[] {ColorScheme.Sand}, 1, true, Category.None, regionWeights: p => p.X > 7 ? 1 : p.X > 6 ? 5 : 20, constructedType: typeof(AutoTile));
        Register("IntricateCarpet", 8, TextureHandler.TileTexture, new Point(10, 1), ColorScheme.Rugs, 1, true, defaultColor: 8);
        Register("ModernTiles", 12, TextureHandler.TileTexture, new Point(11, 1), ColorScheme.ColoredConcrete, 1, true);
        Register("StraightBoards", 8, TextureHandler.TileTexture, new Point(12, 1), ColorScheme.DyedWood, 1, true);
        Register("OrnateHardwood", 12, TextureHandler.TileTexture, new Point(4, 1), ColorScheme.SimpleWood, 1, true, icon: Set.Woodworking.Icon());
        Register("RicketyHardwood", 6, TextureHandler.TileTexture, new Point(5, 1), ColorScheme.SimpleWood, 1, true, icon: Set.Woodworking.Icon());
        Register("CheckeredHardwood", 8, TextureHandler.TileTexture, new Point(6, 1), ColorScheme.DyedWood, 1, true, icon: Set.Woodworking.Icon());
        Register("SmallCheckeredHardwood", 8, TextureHandler.TileTexture, new Point(7, 1), ColorScheme.DyedWood, 1, true, icon: Set.Woodworking.Icon());

        Register("Road1", 0, TextureHandler.TileTexture, new[] { new Point(3, 0), new Point(14, 0), new Point(15, 0) }, new[] { ColorScheme.White }, 10, false, Category.Road, regionWeights: p => p.X > 3 ? 1 : 40);
        // Road2 and Road3 swap regions when the camera faces Left or Right; other directions keep
        // their own region.
        Register("Road2", 0, TextureHandler.TileTexture, new Point(4, 0), ColorScheme.White, 10, false, Category.Road, variations: d => GetRoadRotation(d, new Point(5, 0)));
        Register("Road3", 0, TextureHandler.TileTexture, new Point(5, 0), ColorScheme.White, 10, false, Category.Road, variations: d => GetRoadRotation(d, new Point(4, 0)));
        Register("Road4", 0, TextureHandler.TileTexture, new Point(0, 2), ColorScheme.White, 4, false, Category.Road, variations: d => GetRoadRotation(d, new Point(1, 2)));
        Register("Road5", 0, TextureHandler.TileTexture, new Point(1, 2), ColorScheme.White, 4, false, Category.Road, variations: d => GetRoadRotation(d, new Point(0, 2)));
        Register("DirtRoad", 0, TextureHandler.TileTexture, new Point(1, 0), ColorScheme.DirtPaths, 10, false, Category.Road, constructedType: typeof(AutoTile));
        Register("DirtRoadLines1", 0, TextureHandler.TileTexture, new Point(3, 3), ColorScheme.DirtPaths, 10, false, Category.Road, variations: d => GetRoadRotation(d, new Point(4, 3)), constructedType: typeof(AutoTile));
        Register("DirtRoadLines2", 0, TextureHandler.TileTexture, new Point(4, 3), ColorScheme.DirtPaths, 10, false, Category.Road, variations: d => GetRoadRotation(d, new Point(3, 3)), constructedType: typeof(AutoTile));
    }

    /// <summary>
    /// Name is BaseName followed by the comma-joined color indices, e.g. FlowerGrass with indices 2
    /// and 3 becomes "FlowerGrass2,3".
    /// </summary>
    public readonly string BaseName;
    public readonly string Name;
    public readonly int Price;
    public readonly ColorScheme[] ColorSchemes;
    /// <summary>
    /// One index per entry of ColorSchemes, at the same position; Draw uses it to pick each layer's
    /// color.
    /// </summary>
    public readonly int[] Colors;
    public readonly bool CanBuy;
    public readonly float PathCostModifier;
    public readonly Category Categories;
    public readonly TextureRegion Icon;
    public readonly int[] DefaultColors;
    /// <summary>
    /// Keyed by grid point; Draw reads the chosen region plus (i, 0) for layer i, so layer i must
    /// exist i columns to the right.
    /// </summary>
    public readonly Dictionary<Point, TextureRegion> Textures;
    /// <summary>
    /// Candidate base regions for each adjacent camera direction; GetVariationTexture reads entry 0
    /// when there is one candidate.
    /// </summary>
    public readonly Dictionary<Direction2, Point[]> Regions;
    public readonly Func<Point, float> RegionWeights;

    /// <summary>
    /// The parameter order must match the argument array built in Register, since Activator binds
    /// by position; subclasses need the same signature.
    /// </summary>
    protected Tile(string baseName, string name, int price, Dictionary<Point, TextureRegion> textures, Dictionary<Direction2, Point[]> regions, ColorScheme[] colorSchemes, int[] colors, bool canBuy, float pathCostModifier, Category categories, TextureRegion icon, int[] defaultColors, Func<Point, float> regionWeights) {
        this.Textures = textures;
        this.Regions = regions;
        this.ColorSchemes = colorSchemes;
        this.Colors = colors;
        this.CanBuy = canBuy;
        this.BaseName = baseName;
        this.Name = name;
        this.Price = price;
        this.PathCostModifier = pathCostModifier;
        this.Categories = categories;
        this.Icon = icon;
        this.DefaultColors = defaultColors;
        this.RegionWeights = regionWeights;
    }

    /// <summary>
    /// Draws one sprite per color layer and returns true here; a batch that is neither
    /// StaticSpriteBatch nor SpriteBatch draws nothing but still returns true.
    /// </summary>
    public virtual bool Draw(GameTime time, object batch, Map? map, Point pos, int floor, Vector2 drawPos, float scale = 1, float depthOffset = 0, ICollection<StaticSpriteBatch.Item>? items = null, bool hasStaticContext = false) {
        var textureRegion = this.GetVariationTexture(Options.Instance.CameraRotation, pos);
        for (int i = 0; i < this.Colors.Length; i++) {
            var color = this.ColorSchemes[i][this.Colors[i]];
            var textureRect = this.Textures[textureRegion + new Point(i, 0)];
            // Each layer adds 0.001 to the depth offset, so layers of one tile get ordered,
            // distinct depths; with a null map the depth is 0.
            var depth = GetDepth(map, pos.ToVector2(), floor, depthOffset + i * 1E-3f);

            switch (batch) {
                case StaticSpriteBatch staticBatch:
                    var item = staticBatch.Add(textureRect, drawPos, color, 0, Vector2.Zero, scale, SpriteEffects.None, depth);
                    // Static batch items are collected only when the caller passes a collection,
                    // so they can be tracked afterwards.
                    items?.Add(item);
                    break;
                case SpriteBatch spriteBatch:
                    spriteBatch.Draw(textureRect, drawPos, color, 0, Vector2.Zero, scale, SpriteEffects.None, depth);
                    break;
            }
        }

        return true;
    }
    public virtual void DrawUi(Element e, GameTime time, SpriteBatch batch, float drawScale) {
        float scale = e.Scale * drawScale;
        // Centers the tile in the element, e.g. a 100 by 100 area with Width 32, Height 16 and
        // scale 2 gives an offset of (18, 34).
        var pos = e.DisplayArea.Location + (e.DisplayArea.Size - new Vector2(Width, Height) * scale) / 2;

        // Point.Zero makes GetVariationTexture return the first region, so UI previews always show
        // the base look.
        this.Draw(time, batch, null, Point.Zero, 0, pos, scale, 0, null, false);
    }

    public virtual float GetPrice() {
        return this.Price;
    }

    public virtual void OnNeighborChanged(Map map, Point pos, Point neighbor, int floor) { }

    /// <summary>
    /// Selects a row of AutoTileTexture and a depth offset by base name; Grass and FlowerGrass give
    /// row 1, DirtPath row 2, Sand row 3, and any other name gives null.
    /// </summary>
    public virtual (Func<int, TextureRegion> texture, Color color, float depthOffset)? GetAutoTileBorder(Map map, Point pos, int floor, Point neighbor, Tile neighborTile) {
        var (index, depthOffset) = this.BaseName switch {
            "Grass" or "FlowerGrass" => (1, 10),
            "DirtPath" => (2, 1),
            "Sand" => (3, 10),
            _ => (-1, -1)
        };
        // The returned function maps a column index i to the region at (i, row), tinted with the
        // first layer's color.
        return index < 0 ? null : (i => TextureHandler.AutoTileTexture[new Point(i, index)], this.ColorSchemes[0][this.Colors[0]], depthOffset);
    }

    protected Point GetVariationTexture(Direction2 direction, Point pos) {
        var regions = this.Regions[direction];
        // Position (0,0) or a single candidate gives the first region; otherwise a weighted pick
        // using RegionWeights, seeded only from pos.X and pos.Y.
        return regions.Length <= 1 || pos == Point.Zero ? regions[0] : SingleRandom.GetRandomWeightedEntry(regions, this.RegionWeights, new SeedSource().Add(pos.X).Add(pos.Y));
    }

    /// <summary>
    /// Wraps the single scheme and optional default color into one-element arrays for the array
    /// overload.
    /// </summary>
    public static void Register(string name, int price, Dictionary<Point, TextureRegion> textures, Point textureRegion,
        ColorScheme color, float pathCostModifier = 1, bool canBuy = true, Category categories = Category.None, TextureRegion icon = null, Func<Direction2, Point?> variations = null, int? defaultColor = null, Func<Point, float> regionWeights = null, Type constructedType = null) {
        Register(name, price, textures, textureRegion, new[] { color }, pathCostModifier, canBuy, categories, icon, variations, defaultColor.HasValue ? new[] { defaultColor.Value } : null, regionWeights, constructedType);
    }
    public static void Register(string name, int price, Dictionary<Point, TextureRegion> textures, Point textureRegion,
        ColorScheme[] colors, float pathCostModifier = 1, bool canBuy = true, Category categories = Category.None, TextureRegion icon = null, Func<Direction2, Point?> variations = null, int[] defaultColors = null, Func<Point, float> regionWeights = null, Type constructedType = null) {
        // Adapts the variation function so a null point stays null, letting the main overload fall
        // back to the default regions.
        Register(name, price, textures, new[] { textureRegion }, colors, pathCostModifier, canBuy, categories, icon, d => { var v = variations?.Invoke(d); return v == null ? null : new[] { v.Value }; }, defaultColors, regionWeights, constructedType);
    }
    public static Tile[] Register(string name, int price, Dictionary<Point, TextureRegion> textures, Point[] textureRegions,
        ColorScheme[] colors, float pathCostModifier = 1, bool canBuy = true, Category categories = Category.None, TextureRegion icon = null, Func<Direction2, Point[]> variations = null, int[] defaultColors = null, Func<Point, float> regionWeights = null, Type constructedType = null) {
        SaveHandler.EnsureModdedName(name);

        // Each adjacent direction gets its variation regions, or the shared textureRegions when
        // there is no variation or it returns null.
        var regions = Direction2Helper.Adjacent.ToDictionary(d => d, d => variations?.Invoke(d) ?? textureRegions);
        // One tile is built for each index array that IndexCombinations yields over the schemes;
        // ToArray forces construction before the name is stored.
        var tiles = colors.IndexCombinations().Select(s => s.ToArray()).Select(s => {
            try {
                // NonPublic binding lets Activator reach the protected constructor;
                // constructedType defaults to Tile itself.
                return (Tile)Activator.CreateInstance(constructedType ?? typeof(Tile),
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance | BindingFlags.OptionalParamBinding, null,
                    new object[] {
                        name, name + string.Join(',', s), price, textures, regions, colors, s,
                        canBuy, pathCostModifier, categories, icon, defaultColors ?? new int[colors.Length], regionWeights ?? (_ => 1)
                    }, null)!;
            } catch (Exception e) {
                // Wraps any construction failure with the base name so the failing registration
                // can be found.
                throw new ArgumentException("Couldn't construct tile " + name, e);
            }
        }).ToArray();
        // Dictionary.Add throws on an existing base name, after the tiles were already
        // constructed.
        PrivateTiles.Add(name, tiles);
        return tiles;
    }

    /// <summary>
    /// Shifts the floor down by half before asking the map, and gives 0 when there is no map.
    /// </summary>
    public static float GetDepth(Map map, Vector2 worldPos, float floor, float offset = 0, bool borderOffset = true) => map?.GetDepth(worldPos, floor - 0.5f, offset, borderOffset: borderOffset) ?? 0;

    /// <summary>
    /// Rotates an offset by camera direction: Down negates both, Left maps (x, y) to (-y, x), Right
    /// to (y, -x); e.g. (1, 2) under Left becomes (-2, 1).
    /// </summary>
    protected static Point GetVisualOffset(Direction2 direction, int x, int y) => direction switch {
        Direction2.Down => new Point(-x, -y),
        Direction2.Left => new Point(-y, x),
        Direction2.Right => new Point(y, -x),
        _ => new Point(x, y)
    };

    /// <summary>
    /// Returns the alternate region only for Left and Right, and null otherwise so the default
    /// regions apply.
    /// </summary>
    private static Point? GetRoadRotation(Direction2 direction, Point rotated) => direction is Direction2.Right or Direction2.Left ? rotated : null;
}
