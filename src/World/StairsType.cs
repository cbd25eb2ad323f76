/*
 * Defines kinds of stairs and keeps a registry of them by name, which gets a built-in wooden type
 * when the class is first used. Each type holds textures, a base texture coordinate, color
 * schemes, an optional icon and whether wallpaper is allowed. Draw renders the body once per color
 * scheme using the texture for the camera-relative rotation. If a wallpaper is given, it then
 * draws up to three wallpaper pieces wherever the map has no wall. DrawUi reuses Draw to show a
 * scaled preview centered inside a UI element.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MLEM.Data.Json;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Textures;
using MLEM.Ui;
using MLEM.Ui.Elements;
using MLEM.Ui.Style;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TinyLife.Objects;
using TinyLife.Utilities;

namespace TinyLife.World
{
    /// <summary>
    /// A (static) class that contains a multitude of <see cref="StairsType"/>s.<para/>
    /// It contains all default stairs types. <see cref="Types"/> allows for access to all of the types.
    /// </summary>
    [JsonConverter(typeof(StaticJsonConverter<StairsType>), typeof(StairsType), nameof(PrivateTypes))]
    public class StairsType
    {
        /// <summary>
        /// The JSON converter attribute names this dictionary, so it is where stairs types are
        /// looked up by name; entries only enter it through Register.
        /// </summary>
        private static readonly Dictionary<string, StairsType> PrivateTypes = new();
        /// <summary>
        /// A read-only view over PrivateTypes, so types registered later are visible through it
        /// too.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, StairsType> Types = new(PrivateTypes);

        /// <summary>
        /// The name of this stairs type
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// The cost of this stairs type
        /// </summary>
        public readonly int Price;

        /// <summary>
        /// This object's textures
        /// </summary>
        public readonly Dictionary<Point, TextureRegion> Textures;

        /// <summary>
        /// The texture region coordinates of the first texture (the one in <see cref="Direction2.Up"/>)
        /// </summary>
        public readonly Point TextureRegion;

        /// <summary>
        /// An array of all color schemes used by this stairs type
        /// </summary>
        public readonly ColorScheme[] ColorSchemes;

        /// <summary>
        /// The icon texture for this stair type
        /// </summary>
        public readonly TextureRegion Icon;

        /// <summary>
        /// A bool indicating if this stairs support wallpapers
        /// </summary>
        public readonly bool HasWallpaper;

        static StairsType()
        {
            // Runs before the class is first used, so the built-in type is registered before any
            // lookup.
            Register(new StairsType("BasicWood", 950, TextureHandler.StairsTextures, new Point(0, 0), true, ColorScheme.DyedWood));
        }

        public StairsType(string name, int price, Dictionary<Point, TextureRegion> textures, Point textureRegion, bool hasWallpaper, TextureRegion icon, params ColorScheme[] colorSchemes)
        {
            this.Name = name;
            this.Price = price;
            this.Textures = textures;
            this.TextureRegion = textureRegion;
            this.ColorSchemes = colorSchemes;
            this.HasWallpaper = hasWallpaper;
            this.Icon = icon;
        }

        /// <summary>
        /// Leaves Icon null.
        /// </summary>
        public StairsType(string name, int price, Dictionary<Point, TextureRegion> textures, Point textureRegion, bool hasWallpaper, params ColorScheme[] colorSchemes) : this(name, price, textures, textureRegion, hasWallpaper, null, colorSchemes) { }

        /// <summary>
        /// Override this method to draw custom UI
        /// </summary>
        public virtual void DrawUi(Element e, SpriteBatch batch, GameTime time, Map map, int[] colorIndices, float drawScale = 0.3f)
        {
            var tileScale = e.Scale * drawScale;
            // Centers the preview at half the display size, minus 1.25 tile widths and 2.75 tile
            // heights at tileScale; with an element scale of 1 and the default drawScale,
            // tileScale is 0.3.
            var pos = e.DisplayArea.Location + e.DisplayArea.Size / 2 - new Vector2(Tile.Width * 1.25f, Tile.Height * 2.75f) * tileScale;
            
            // Drawn at tile zero on floor 0 facing Up with no wallpaper, so only the body appears.
            this.Draw(time, batch, map, Point.Zero, 0, pos, Direction2.Up, Direction2.Up, colorIndices, null, tileScale);
        }

        /// <summary>
        /// Called whenever these stairs are supposed to be drawn
        /// </summary>
        public virtual void Draw(GameTime time, SpriteBatch batch, Map map, Point position, int floor, Vector2 drawPos, Direction2 rotation, Direction2 visualRotation, int[] colorIndices, Wallpaper wallpaper, float scale = 1, float depthOffset = 0, Color? overrideColor = null)
        {
            // Each visual rotation's texture sits as many columns right of TextureRegion as its
            // index in Direction2Helper.Adjacent. When no texture exists the body is skipped, but
            // wallpaper is still drawn.
            if (this.Textures.TryGetValue(this.TextureRegion + new Point(Array.IndexOf(Direction2Helper.Adjacent, visualRotation), 0), out var tex))
            {
                // The footprint origin comes from the logical rotation and is moved to the tile
                // center, while the size comes from the visual rotation so it follows the camera.
                var mapPos = Stairs.GetArea(position, rotation).Location.ToVector2() + Vector2.One / 2;
                var mapSize = Stairs.GetArea(position, visualRotation).Size;

                for (var i = 0; i < this.ColorSchemes.Length; i++)
                {
                    // colorIndices needs an entry for each color scheme; overrideColor, when
                    // given, replaces every layer's color.
                    var color = overrideColor ?? this.ColorSchemes[i][colorIndices[i]];
                    MapObject.DrawColumns(map, mapPos, floor, batch, drawPos, tex, color, scale, mapSize, null, true, default, depthOffset, SpriteEffects.None, true);
                }
            }

            // wpLeft goes to the side pieces as-is and negated to the end piece; wpRight picks
            // between the two StairsBottom or StairsTop modes.
            var wpLeft = visualRotation is Direction2.Up or Direction2.Down;
            var wpRight = visualRotation is Direction2.Right or Direction2.Down;

            var adjOffset = Direction2Helper.Offset(rotation);
            var boundsOffset = drawPos + new Vector2(Tile.Width / 2f, Tile.Height * 3.5f) * scale;

            if (wallpaper != null)
            {
                // The side that gets wallpaper, turned clockwise or counter-clockwise from the
                // logical rotation depending on the visual one.
                var adjacentBottomLeft = visualRotation is Direction2.Up or Direction2.Right ? rotation.RotateCw() : rotation.RotateCcw();
                
                // End piece between the second tile and the tile beyond it, drawn only when no
                // wall is already there.
                if (map.GetWallBetween<Wall>(position + adjOffset, position + adjOffset.Multiply(2), floor) == null)
                {
                    // Screen shift for this piece per visual rotation, scaled like the rest.
                    var next = visualRotation switch
                    {
                        Direction2.Up => new Vector2(Tile.Width / 2f, -Tile.Height / 2f),
                        Direction2.Right => new Vector2(Tile.Width * 1.5f, Tile.Height / 2f),
                        Direction2.Left => new Vector2(Tile.Width / 2f, -Tile.Height / 2f),
                        _ => new Vector2(-Tile.Width / 2f, Tile.Height / 2f)
                    };

                    var wpBoundsOffset = boundsOffset + next * scale;
                    wallpaper.Draw(time, batch, map, position + adjOffset, position + adjOffset.Multiply(2), floor, wpBoundsOffset, WallMode.Full, false, !wpLeft, scale, true, depthOffset, overrideColor);
                }
                
                // Side piece of the bottom tile, again drawn only where the map has no wall.
                if (map.GetWallBetween<Wall>(position, position + Direction2Helper.Offset(adjacentBottomLeft), floor) == null)
                {
                    var next = visualRotation switch
                    {
                        Direction2.Up => new Vector2(Tile.Width / 2f, Tile.Height / 2f),
                        Direction2.Down => new Vector2(Tile.Width, 0),
                        Direction2.Left => new Vector2(Tile.Width / 2f, Tile.Height / 2f),
                        _ => Vector2.Zero
                    };

                    var wpBoundsOffset = boundsOffset + next * scale;
                    wallpaper.Draw(time, batch, map, position, position + Direction2Helper.Offset(adjacentBottomLeft), floor, wpBoundsOffset, WallMode.StairsBottom[wpRight ? 1 : 0], false, wpLeft, scale, true, depthOffset, overrideColor);
                }
                
                // Side piece of the upper tile, between it and its neighbor on the same side.
                if (map.GetWallBetween<Wall>(position + adjOffset, position + adjOffset + Direction2Helper.Offset(adjacentBottomLeft), floor) == null)
                {
                    var next = visualRotation switch
                    {
                        Direction2.Right => new Vector2(Tile.Width / 2f, Tile.Height / 2f),
                        Direction2.Down => new Vector2(Tile.Width / 2f, Tile.Height / 2f),
                        Direction2.Up => new Vector2(Tile.Width, 0),
                        _ => Vector2.Zero
                    };

                    var wpBoundsOffset = boundsOffset + next * scale;
                    wallpaper.Draw(time, batch, map, position + adjOffset, position + adjOffset + Direction2Helper.Offset(adjacentBottomLeft), floor, wpBoundsOffset, WallMode.StairsTop[wpRight ? 1 : 0], false, wpLeft, scale, true, depthOffset, overrideColor);
                }
            }
        }

        public static StairsType Register(StairsType type)
        {
            // The name is checked before adding, and Dictionary.Add throws if a type with the same
            // name is already registered.
            SaveHandler.EnsureModdedName(type.Name);
            PrivateTypes.Add(type.Name, type);
            return type;
        }
    }
}
