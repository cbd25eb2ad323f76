/*
 * Defines the kinds of roof, keeps them in a registry by name and draws them. Built-in types are
 * created as static fields and added through Register into the private dictionary, which the JSON
 * converter is pointed at and which Types exposes read-only. Each type has one color scheme per
 * texture layer. Its sprites sit in a texture lookup, starting at TextureRegion with the layers
 * spaced by the layer count. Draw renders every tile of an area as either a flat tile or a stepped
 * gable, whose per-tile height comes from GetGableOffset.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MLEM.Data.Json;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Textures;
using MLEM.Ui.Elements;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;
using TinyLife.Utilities;

namespace TinyLife.World
{
    [JsonConverter(typeof(StaticJsonConverter<RoofType>), typeof(RoofType), "PrivateTypes")]
    public class RoofType
    {
        private static readonly Dictionary<string, RoofType> PrivateTypes = new Dictionary<string, RoofType>();
        /// <summary>
        /// Wraps the same dictionary, so every type added by Register shows up here without
        /// copying.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, RoofType> Types = new ReadOnlyDictionary<string, RoofType>(PrivateTypes);

        /// <summary>
        /// Static field initializers run in the order they are written, so the dictionary above
        /// already exists when these registrations run.
        /// </summary>
        public static readonly RoofType ModernFlat = Register(new RoofType("ModernFlat", 0, ColorScheme.WarmDark, RoofStyle.Flat, TextureHandler.RoofTexture, new Point(0, 0)));
        public static readonly RoofType OldStyleFlat = Register(new RoofType("OldStyleFlat", 0, ColorScheme.WarmDark, RoofStyle.Flat, TextureHandler.RoofTexture, new Point(0, 1)));
        public static readonly RoofType SquareShingles = Register(new RoofType("SquareShingles", 20, ColorScheme.WarmDark, RoofStyle.Gable, TextureHandler.RoofTexture, new Point(2, 0)));
        public static readonly RoofType SheetMetal = Register(new RoofType("SheetMetal", 10, ColorScheme.Grays + ColorScheme.MutedPastels, RoofStyle.Gable, TextureHandler.RoofTexture, new Point(2, 3)));
        public static readonly RoofType FlatSheetMetal = Register(new RoofType("FlatSheetMetal", 10, ColorScheme.Grays + ColorScheme.MutedPastels, RoofStyle.Flat, TextureHandler.RoofTexture, new Point(0, 2)));
        public static readonly RoofType Thatch = Register(new RoofType("Thatch", 15, ColorScheme.Thatch, RoofStyle.Gable, TextureHandler.RoofTexture, new Point(2, 1), Extensions.Icon(Set.Woodworking)));
        public static readonly RoofType RoundedShingles = Register(new RoofType("RoundedShingles", 20, ColorScheme.WarmDark, RoofStyle.Gable, TextureHandler.RoofTexture, new Point(2, 2), Extensions.Icon(Set.Woodworking)));

        public readonly string Name;
        public readonly int Price;
        /// <summary>
        /// One scheme per texture layer; callers pass a color index array parallel to this one.
        /// </summary>
        public readonly ColorScheme[] Colors;
        public readonly IReadOnlyDictionary<Point, TextureRegion> Textures;
        /// <summary>
        /// Base key into Textures; layer i starts at an X offset of Colors.Length * i, and the
        /// orientation variant is added to that.
        /// </summary>
        public readonly Point TextureRegion;
        public readonly RoofStyle Style;

        public readonly TextureRegion Icon;

        public RoofType(string name, int price, ColorScheme[] colors, RoofStyle style, IReadOnlyDictionary<Point, TextureRegion> textures, Point textureRegion, TextureRegion icon = null)
        {
            this.Name = name;
            this.Price = price;
            this.Colors = colors;
            this.Textures = textures;
            this.TextureRegion = textureRegion;
            this.Icon = icon;
            this.Style = style;
        }

        /// <summary>
        /// Convenience form for a type with a single color layer.
        /// </summary>
        public RoofType(string name, int price, ColorScheme color, RoofStyle style, IReadOnlyDictionary<Point, TextureRegion> textures, Point textureRegion, TextureRegion icon = null) : this(name, price, new[] {color}, style, textures, textureRegion, icon)
        {
        }

        /// <summary>
        /// Draws every layer centered in the element's display area, shifted half a tile left and
        /// 1.25 tiles up at the combined scale. Always uses the first orientation variant of each
        /// layer.
        /// </summary>
        public virtual void DrawUi(SpriteBatch batch, Element element, int[] colorIndices, float drawScale)
        {
            float scale = element.Scale * drawScale;
            var point = element.DisplayArea.Location + (element.DisplayArea.Size / 2f);
            point -= new Vector2(Tile.Width / 2f, Tile.Height * 1.25f) * scale;
            for (var i = 0; i < this.Colors.Length; i++)
            {
                // colorIndices needs at least one entry per layer, or this indexing throws.
                var color = this.Colors[i][colorIndices[i]];
                batch.Draw(this.Textures[this.TextureRegion + new Point(i * this.Colors.Length, 0)], point, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            }
        }

        public virtual void Draw(GameTime time, SpriteBatch batch, Map map, Rectangle area, int floor, Direction2 rotation, int[] colorIndices, Wallpaper wallpaper, float depthOffset = 0f, Color? overrideColor = null)
        {
            // The texture variant depends on how the roof looks from the current camera, so the
            // stored rotation is turned by the camera rotation.
            var rot = rotation.RotateBy(Options.Instance.CameraRotation);
            for (int x = area.X; x < area.Right; x++)
            {
                for (int y = area.Y; y < area.Bottom; y++)
                {
                    var innerPos = new Point(x, y);
                    var pos = innerPos.ToVector2().ToScreenPos(floor);
                    // The tile's center is used for depth sorting; pos is the tile's screen
                    // position.
                    var tilePos = innerPos.ToVector2() + (Vector2.One / 2f);

                    if (Debug.ShowDepth)
                        batch.Draw(batch.GetBlankTexture(), tilePos.ToScreenPos(floor, false, true, false), null, Color.Red, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);

                    switch (this.Style)
                    {
                        case RoofStyle.Flat:
                            // Flat roofs sit one tile height above the floor position.
                            pos.Y -= Tile.Height;

                            for (var i = 0; i < this.Colors.Length; i++)
                            {
                                var color = overrideColor ?? this.Colors[i][colorIndices[i]];

                                // Picks the second sprite of the layer when the on-screen rotation
                                // is vertical. With two layers, layer 1 in a vertical rotation
                                // reads TextureRegion + (3, 0).
                                var texture = this.Textures[this.TextureRegion + new Point((this.Colors.Length * i) + (rot.IsVertical() ? 1 : 0), 0)];
                                batch.Draw(texture.Texture, pos, texture.Area, color, 0f, Vector2.Zero, 1f, SpriteEffects.None, map.GetDepth(tilePos, floor, depthOffset));
                            }

                            break;
                        case RoofStyle.Gable:

                            int offset;
                            WallMode left, right;
                            // Chooses one of the four gable sprites and the wall modes for the two
                            // visible gable ends; null means nothing is drawn on that side.
                            switch (rot)
                            {
                                case Direction2.Up:
                                    offset = 0;
                                    left = null;
                                    right = WallMode.RoofGable;
                                    break;
                                case Direction2.Down:
                                    offset = 1;

                                    left = WallMode.Roof;
                                    right = WallMode.RoofGableInverse;
                                    break;
                                case Direction2.Left:
                                    offset = 2;

                                    left = WallMode.RoofGable;
                                    right = null;
                                    break;
                                default:
                                    offset = 3;

                                    left = WallMode.RoofGableInverse;
                                    right = WallMode.Roof;
                                    break;
                            }
                            // Neighbor offsets handed to the wallpaper as the second wall
                            // position; which neighbor is on screen right or left depends on the
                            // camera rotation.
                            var right2 = this.Style == RoofStyle.Gable ? Options.Instance.CameraRotation switch {
                                Direction2.Up => new Point(0, 1),
                                Direction2.Down => new Point(0, -1),
                                Direction2.Left => new Point(-1, 0),
                                _ => new Point(1, 0),
                            } : Point.Zero;
                            var left2 = this.Style == RoofStyle.Gable ? Options.Instance.CameraRotation switch {
                                Direction2.Up => new Point(1, 0),
                                Direction2.Down => new Point(-1, 0),
                                Direction2.Left => new Point(0, 1),
                                _ => new Point(0, -1),
                            } : Point.Zero;

                            // Uses the unrotated rotation, because the step count is measured
                            // along the roof's own area in world tiles.
                            var gableOffset = this.GetGableOffset(area, rotation, innerPos);

                            // Fills the side wall under a raised tile, one pair of wallpaper
                            // segments per step, each half a tile higher than the last.
                            for (int i = 0; i < gableOffset; i++)
                            {
                                var p = pos + new Vector2(Tile.Width / 2f, -Tile.Height / 2f * i + Tile.Height * 2 - 1);
                                wallpaper.Draw(time, batch, map, innerPos, innerPos + right2, floor, p - new Vector2(Tile.Width, 0), WallMode.Roof, false, false, 1f, false, depthOffset, overrideColor);
                                wallpaper.Draw(time, batch, map, innerPos, innerPos + left2, floor, p, WallMode.Roof, false, true, 1f, false, depthOffset, overrideColor);
                            }

                            // Raises the roof surface by half a tile per step plus one tile; with
                            // 3 steps that is 2.5 tile heights.
                            pos.Y -= (gableOffset * (Tile.Height / 2f)) + Tile.Height;

                            for (int i = 0; i < this.Colors.Length; i++)
                            {
                                var color = overrideColor ?? this.Colors[i][colorIndices[i]];

                                var texture = this.Textures[this.TextureRegion + new Point((this.Colors.Length * i) + offset, 0)];
                                // Depth grows with the step, so higher parts of the gable get a
                                // larger depth value than lower ones.
                                batch.Draw(texture.Texture, pos, texture.Area, color, 0f, Vector2.Zero, 1f, SpriteEffects.None, map.GetDepth(tilePos, floor, depthOffset + (gableOffset + 4) * 0.001f));
                            }

                            // The gable end pieces are drawn at the raised position, using the
                            // same neighbor offsets as the side walls.
                            if (left != null)
                                wallpaper.Draw(time, batch, map, innerPos, innerPos + right2, floor, pos + new Vector2(-Tile.Width / 2f, Tile.Height * 3 - 1), left, false, false, 1f, false, depthOffset, overrideColor);
                            if (right != null)
                                wallpaper.Draw(time, batch, map, innerPos, innerPos + left2, floor, pos + new Vector2(Tile.Width / 2f, Tile.Height * 3 - 1), right, false, true, 1f, false, depthOffset, overrideColor);

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Counts steps from the low edge of the area in the roof's direction; flat roofs always
        /// give 0. For an area with X = 2 and Width = 4, Left gives 3 at x = 2 and 0 at x = 5,
        /// while Right gives the reverse. For tiles inside the area the result ranges from 0 to the
        /// width or height minus one.
        /// </summary>
        public virtual int GetGableOffset(Rectangle area, Direction2 rotation, Point innerPos)
            => this.Style == RoofStyle.Gable
                ? rotation switch
                {
                    Direction2.Up => (area.Height - 1) - innerPos.Y + area.Y,
                    Direction2.Down => innerPos.Y - area.Y,
                    Direction2.Left => (area.Width - 1) - innerPos.X + area.X,
                    _ => innerPos.X - area.X
                }
                : 0;

        /// <summary>
        /// Charged per tile: SquareShingles at 20 over a 3 by 4 area costs 240, and the flat types
        /// priced 0 cost nothing.
        /// </summary>
        public virtual int GetPrice(Rectangle area)
            => this.Price * area.Width * area.Height;

        public static RoofType Register(RoofType type)
        {
            // The name is passed to SaveHandler.EnsureModdedName before it becomes the registry
            // key.
            SaveHandler.EnsureModdedName(type.Name);
            // Dictionary.Add throws if a type with the same name is already registered.
            PrivateTypes.Add(type.Name, type);
            return type;
        }
    }
}
