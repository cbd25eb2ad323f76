/*
 * Keeps a static registry of wallpapers keyed by base name, where each base name maps to one
 * instance per color combination, and draws them onto walls or UI previews. The static constructor
 * fills the registry through Register, which builds every variant by reflection and gives each a
 * unique Name that the JSON converter uses to map saved names back to shared instances. Draw
 * stacks one texture layer per color channel, each tinted from its own color scheme, then adds an
 * optional shadow overlay; DrawUi frames a single horizontal preview inside a UI element.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Data;
using MLEM.Data.Json;
using MLEM.Extensions;
using MLEM.Textures;
using MLEM.Ui.Elements;
using Newtonsoft.Json;
using TinyLife.Utilities;

namespace TinyLife.World
{
    [JsonConverter(typeof(Converter))]
    public class Wallpaper
    {
        private class Converter : StaticJsonConverter<Wallpaper>
        {
            /// <summary>
            /// The lookup is built from every variant registered when the converter is created,
            /// keyed by Name; two variants with the same Name would make ToDictionary throw.
            /// </summary>
            public Converter() : base(Wallpaper.Wallpapers.SelectMany(kv => kv.Value).ToDictionary(t => t.Name))
            {
            }
        }

        /// <summary>
        /// Values are the variant arrays returned by Register; Dictionary.Add makes a second
        /// registration of the same base name throw.
        /// </summary>
        private static readonly Dictionary<string, Wallpaper[]> PrivateWallpapers = new Dictionary<string, Wallpaper[]>();
        public static readonly ReadOnlyDictionary<string, Wallpaper[]> Wallpapers = new ReadOnlyDictionary<string, Wallpaper[]>(PrivateWallpapers);

        /// <summary>
        /// Shadow art is read from TextureHandler.WallpaperTextures at this region, not from the
        /// wallpaper's own Textures.
        /// </summary>
        private static readonly Point ShadowRegion = new Point(0, 4);

        public readonly string BaseName;
        public readonly string Name;
        public readonly int Price;

        public readonly ColorScheme[] ColorSchemes;
        public readonly int[] Colors;

        public readonly TextureRegion Icon;
        public readonly int[] DefaultColors;
        /// <summary>
        /// Texture regions for this wallpaper, looked up by points already shifted through
        /// WallMode.OffsetTextureRegion.
        /// </summary>
        public readonly Dictionary<Point, TextureRegion> Textures;
        /// <summary>
        /// Base region of the first color layer; layer i uses this point plus (i, 0).
        /// </summary>
        public readonly Point TextureRegion;

        static Wallpaper()
        {
            // Wall fills empty slots with Wallpapers["Default"][0], so this entry has to exist
            // before any wall is built or validated.
            Wallpaper.Register("Default", 0,
              TextureHandler.WallpaperTextures, new Point(0, 0), ColorScheme.White);
            Wallpaper.Register("SingleColor", 8,
              TextureHandler.WallpaperTextures, new Point(1, 0), ColorScheme.Pastel);
            Wallpaper.Register("ModernBricks", 16,
              TextureHandler.WallpaperTextures, new Point(2, 0), ColorScheme.Bricks);
            Wallpaper.Register("SingleColorWoodBottom", 12,
              TextureHandler.WallpaperTextures, new Point(0, 1), new[] { ColorScheme.Pastel, ColorScheme.DyedWood }, defaultColors: new[] { 0, 1 });
            Wallpaper.Register("BigTiles", 16,
              TextureHandler.WallpaperTextures, new Point(3, 0), ColorScheme.Grays);
            Wallpaper.Register("SingleColorBaseboard", 10,
              TextureHandler.WallpaperTextures, new Point(4, 0), new[] { ColorScheme.Pastel, ColorScheme.DyedWood }, defaultColors: new[] { 0, 1 });
            Wallpaper.Register("SmallClouds", 10,
              TextureHandler.WallpaperTextures, new Point(1, 4), new[] { ColorScheme.Pastel, ColorScheme.White }, defaultColors: new[] { 3, 0 });
            Wallpaper.Register("HorizontalWoodenSiding", 15,
              TextureHandler.WallpaperTextures, new Point(3, 2), ColorScheme.DyedWood);
            Wallpaper.Register("VerticalWoodenSiding", 15,
              TextureHandler.WallpaperTextures, new Point(3, 3), ColorScheme.DyedWood);
            Wallpaper.Register("Cacti", 10,
              TextureHandler.WallpaperTextures, new Point(4, 1), new[] { ColorScheme.Pastel, ColorScheme.Plants }, defaultColors: new[] { 8, 0 });
            Wallpaper.Register("ModernLines", 12,
              TextureHandler.WallpaperTextures, new Point(4, 2), new[] { ColorScheme.Modern, ColorScheme.Modern }, defaultColors: new[] { 5, 8 });
            Wallpaper.Register("ModernSquares", 12,
              TextureHandler.WallpaperTextures, new Point(4, 3), new[] { ColorScheme.Modern, ColorScheme.Modern }, defaultColors: new[] { 5, 8 });
            Wallpaper.Register("SingleColorTopBottomBoard", 12,
              TextureHandler.WallpaperTextures, new Point(3, 4), new[] { ColorScheme.Pastel, ColorScheme.DyedWood }, defaultColors: new[] { 0, 1 });
            Wallpaper.Register("VerticalStripes", 10,
              TextureHandler.WallpaperTextures, new Point(6, 0), new[] { ColorScheme.Pastel, ColorScheme.Pastel }, defaultColors: new[] { 0, 2 });
            Wallpaper.Register("Stars", 10,
              TextureHandler.WallpaperTextures, new Point(6, 1), new[] { ColorScheme.Pastel, ColorScheme.Jewelery }, defaultColors: new[] { 6, 6 });
            Wallpaper.Register("VerticalWallTiles", 17,
              TextureHandler.WallpaperTextures, new Point(5, 4), ColorScheme.ColoredConcrete);
            Wallpaper.Register("MismatchedBricks", 15,
              TextureHandler.WallpaperTextures, new Point(6, 2), ColorScheme.Bricks);
            Wallpaper.Register("DoubleTimbered", 22,
              TextureHandler.WallpaperTextures, new Point(0, 2), new[] { ColorScheme.Pastel, ColorScheme.SimpleWood }, Set.Woodworking.Icon());
            Wallpaper.Register("SingleTimbered", 20,
              TextureHandler.WallpaperTextures, new Point(0, 3), new[] { ColorScheme.Pastel, ColorScheme.SimpleWood }, Set.Woodworking.Icon());
            Wallpaper.Register("RockBase", 18,
              TextureHandler.WallpaperTextures, new Point(2, 1), new[] { ColorScheme.Pastel, ColorScheme.Bricks }, Set.Woodworking.Icon());
            // Shares base region (0, 2) with DoubleTimbered, but its third color scheme adds a
            // third layer read from region (2, 2).
            Wallpaper.Register("DoubleTimberedRockBase", 26,
              TextureHandler.WallpaperTextures, new Point(0, 2), new[] { ColorScheme.Pastel, ColorScheme.SimpleWood, ColorScheme.Bricks }, Set.Woodworking.Icon());
            Wallpaper.Register("SingleTimberedRockBase", 24,
              TextureHandler.WallpaperTextures, new Point(0, 3), new[] { ColorScheme.Pastel, ColorScheme.SimpleWood, ColorScheme.Bricks }, Set.Woodworking.Icon());
        }

        /// <summary>
        /// Protected, so instances come from Register, whose reflection call passes this argument
        /// order and also lists non-public constructors.
        /// </summary>
        protected Wallpaper(string baseName, string name, int price, Dictionary<Point, TextureRegion> textures, Point textureRegion, int[] colors, ColorScheme[] colorSchemes, TextureRegion icon, int[] defaultColors)
        {
            this.BaseName = baseName;
            this.Name = name;
            this.Price = price;
            this.Colors = colors;
            this.ColorSchemes = colorSchemes;
            this.Icon = icon;
            this.DefaultColors = defaultColors;
            this.Textures = textures;
            this.TextureRegion = textureRegion;
        }

        public virtual void Draw(GameTime time, SpriteBatch batch, Map map, Point pos1, Point pos2, int floor, Vector2 drawPos, WallMode mode, bool isDown, bool vertical, float scale, bool shadow, float depthOffset = 0, Color? overrideColor = null)
        {
            if (!vertical)
                drawPos.X += Tile.Width / 2 * scale;
            // For example, a horizontal wall at scale 2 moves right by Tile.Width and up by four
            // tile heights.
            drawPos.Y -= Tile.Height * 2 * scale; // we move this up because the texture starts at the top, not at the actual object's position

            for (var i = 0; i < this.Colors.Length; i++)
            {
                // For ModernLines at (4, 2) this tries regions (4, 2) and (5, 2) after mode and
                // direction offsets; a layer whose region is missing is skipped and nothing is
                // reported.
                if (this.Textures.TryGetValue(mode.OffsetTextureRegion(this.TextureRegion + new Point(i, 0), vertical, isDown), out var tex))
                {
                    // Each layer gets a slightly different depth, 0.001 per index, so overlapping
                    // layers sort in a fixed order.
                    var depth = World.Wall.GetDepth(map, pos1, pos2, floor, 0.001f * i + depthOffset);
                    // The tint is the color picked by Colors[i] from scheme i unless the caller
                    // overrides it for every layer.
                    batch.Draw(tex, drawPos, overrideColor ?? this.ColorSchemes[i][this.Colors[i]], 0, Vector2.Zero, scale, SpriteEffects.None, depth);
                }
            }

            // The shadow uses the same mode offset as the layers and a larger 0.01 depth step,
            // keeping it apart from the per-layer steps.
            if (shadow && TextureHandler.WallpaperTextures.TryGetValue(mode.OffsetTextureRegion(Wallpaper.ShadowRegion, vertical, isDown), out var shadowTex))
            {
                var depth = World.Wall.GetDepth(map, pos1, pos2, floor, 0.01f + depthOffset);
                batch.Draw(shadowTex, drawPos, overrideColor ?? Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, depth);
            }
            if (Debug.ShowDepth)
            {
                var drawPosDebug = World.Wall.GetCenterBottomPos(pos1, pos2).ToScreenPos(floor);
                batch.Draw(batch.GetBlankTexture(), drawPosDebug, null, Color.HotPink, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            }
        }

        public virtual void DrawUi(Element e, SpriteBatch batch, GameTime time, Map map, float drawScale)
        {
            var scale = e.Scale * drawScale;

            // Centers a one-tile box in the element, then nudges it left a quarter tile and down
            // 1.25 tiles, all scaled by the element and draw scale.
            var drawPos = e.DisplayArea.Location + (e.DisplayArea.Size - new Vector2(Tile.Width, Tile.Height) * scale) / 2;
            drawPos += new Vector2(-Tile.Width / 4, Tile.Height * 1.25f) * scale;

            this.Draw(time, batch, map, new Point(0, 0), new Point(1, 0), 0, drawPos, WallMode.Full, false, false, scale, false);
        }

        public virtual float GetPrice()
        {
            return Price;
        }

        public static void Register(string name, int price, Dictionary<Point, TextureRegion> textures, Point textureRegion, ColorScheme color, TextureRegion icon = null, int? defaultColor = null, Type constructedType = null)
        {
            // Wraps the single scheme and optional default color into one-element arrays; a
            // missing default becomes an all-zero array in the array overload.
            Wallpaper.Register(name, price, textures, textureRegion, new[] { color }, icon, defaultColor == null ? null : new[] { defaultColor.Value }, constructedType);
        }

        public static Wallpaper[] Register(string name, int price, Dictionary<Point, TextureRegion> textures, Point textureRegion, ColorScheme[] colors, TextureRegion icon = null, int[] defaultColors = null, Type constructedType = null)
        {
            SaveHandler.EnsureModdedName(name);
            // Each combination from IndexCombinations becomes the Colors array of one variant,
            // whose Name joins the indices, so SingleColorWoodBottom with {2, 1} gets Name
            // "SingleColorWoodBottom2,1".
            var result = colors.IndexCombinations().Select(s => s.ToArray()).Select(s =>
              {
                  try
                  {
                      // A subclass can be supplied through constructedType, but it must expose a
                      // constructor that takes these nine arguments in this order.
                      return (Wallpaper)Activator.CreateInstance(constructedType ?? typeof(Wallpaper),
                          BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance | BindingFlags.OptionalParamBinding, null,
                          new object[] { name, name + string.Join(',', s), price, textures, textureRegion, s, colors, icon, defaultColors ?? new int[colors.Length] }, null);
                  }
                  catch (Exception e)
                  {
                      // ToArray forces the lazy Select, so a failed construction throws here
                      // inside Register, naming the wallpaper.
                      throw new ArgumentException("Couldn't construct wallpaper " + name, e);
                  }
              }).ToArray();
            // Only a fully built array is stored, so a failed construction leaves nothing
            // registered under that name.
            Wallpaper.PrivateWallpapers.Add(name, result);
            return result;
        }
    }
}
