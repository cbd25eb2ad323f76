/*
 * Keeps a registry of fence kinds and draws their segments and poles. The static constructor
 * registers four built-in kinds through Register into a private name-keyed dictionary, which Types
 * exposes read-only and the JSON converter uses. Draw renders each color layer from texture cells
 * found relative to TextureRegion. It places poles through GetPoleOffset according to camera
 * rotation, and DrawUi reuses Draw for a one-tile preview.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Textures;
using MLEM.Ui.Elements;
using Newtonsoft.Json;
using MLEM.Data.Json;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Objects
{
    /// <summary>
    /// Fence types are saved as their registered name and resolved through PrivateTypes on load.
    /// </summary>
    [JsonConverter(typeof(StaticJsonConverter<FenceType>), typeof(FenceType), "PrivateTypes")]
    public class FenceType
    {
        private static readonly Dictionary<string, FenceType> PrivateTypes = new Dictionary<string, FenceType>();
        /// <summary>
        /// Wraps PrivateTypes without copying it, so types registered later appear here as well.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, FenceType> Types = new ReadOnlyDictionary<string, FenceType>(PrivateTypes);

        public readonly string Name;
        public readonly float Price;
        public readonly TextureRegion Icon;
        public readonly ColorScheme[] ColorSchemes;
        public readonly Dictionary<Point, TextureRegion> Textures;
        /// <summary>
        /// First cell of this type's block in Textures. Layer i uses cell TextureRegion + (3i, 0)
        /// for the pole, +1 for the horizontal segment and +2 for the vertical one.
        /// </summary>
        public readonly Point TextureRegion;

        static FenceType()
        {
            Register(new FenceType("ModernMetalFence", 40, null, TextureHandler.FenceTextures, new Point(0, 0), ColorScheme.MutedPastels));
            Register(new FenceType("CountryFence", 25, null, TextureHandler.FenceTextures, new Point(3, 0), ColorScheme.DyedWood));
            Register(new FenceType("TallCountryFence", 35, null, TextureHandler.FenceTextures, new Point(6, 0), ColorScheme.DyedWood));
            Register(new FenceType("SimpleStoneWall", 35, null, TextureHandler.FenceTextures, new Point(9, 0), ColorScheme.Bricks));
        }

        public FenceType(string name, float price, TextureRegion icon, Dictionary<Point, TextureRegion> textures, Point textureRegion, params ColorScheme[] colorSchemes)
        {
            this.Name = name;
            this.Price = price;
            this.Icon = icon;
            this.ColorSchemes = colorSchemes;
            this.Textures = textures;
            this.TextureRegion = textureRegion;
        }

        public virtual void Draw(GameTime time, SpriteBatch batch, Map map, Point pos1, Point pos2, int floor, Vector2 drawPos, bool vertical, float scale, bool hasPoleNeg, bool hasPolePos, int[] colors, Direction2 cameraRotation, Color? overrideColor = null)
        {
            // Horizontal segments start half a tile further right, and both orientations are
            // raised by two tile heights, all scaled.
            if (!vertical)
                drawPos.X += Tile.Width / 2 * scale;
            drawPos.Y -= Tile.Height * 2 * scale;

            for (int i = 0; i < colors.Length; i++)
            {
                // Layer i uses scheme i and entry colors[i], so colors must not outnumber
                // ColorSchemes. An override color tints every layer alike.
                var color = overrideColor ?? this.ColorSchemes[i][colors[i]];

                // For CountryFence, whose region is (3,0), layer 0 draws cell (4,0) when
                // horizontal or (5,0) when vertical. A missing cell is skipped.
                if (this.Textures.TryGetValue(this.TextureRegion + new Point(1 + 3 * i + (vertical ? 1 : 0), 0), out var tex))
                {
                    // Adding 0.001 per layer gives the layers distinct depths in layer order.
                    float depth = WallLike.GetDepth(map, pos1, pos2, floor, 0.001f * i);
                    batch.Draw(tex, drawPos, color, 0, Vector2.Zero, scale, SpriteEffects.None, depth);
                }

                // The pole cell, for example (3,0), is drawn once for each end that has a pole,
                // each with its own position and depth offset.
                if (this.Textures.TryGetValue(this.TextureRegion + new Point(3 * i, 0), out tex))
                {
                    if (hasPolePos)
                    {
                        var posOffset = FenceType.GetPoleOffset(false, vertical, scale, cameraRotation);
                        float depth = WallLike.GetDepth(map, pos1, pos2, floor, 0.001f * i + posOffset.depthOffset);
                        batch.Draw(tex, drawPos + posOffset.posOffset, color, 0, Vector2.Zero, scale, SpriteEffects.None, depth);
                    }

                    if (hasPoleNeg)
                    {
                        var posOffset = FenceType.GetPoleOffset(true, vertical, scale, cameraRotation);
                        float depth = WallLike.GetDepth(map, pos1, pos2, floor, 0.001f * i + posOffset.depthOffset);
                        batch.Draw(tex, drawPos + posOffset.posOffset, color, 0, Vector2.Zero, scale, SpriteEffects.None, depth);
                    }
                }
            }

            // Debug aid that marks the fence's center-bottom screen position with the blank
            // texture at depth 1.
            if (Debug.ShowDepth)
            {
                var pos = WallLike.GetCenterBottomPos(pos1, pos2).ToScreenPos(floor);
                batch.Draw(batch.GetBlankTexture(), pos, null, Color.Purple, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            }
        }

        public virtual void DrawUi(Element e, SpriteBatch batch, GameTime time, Map map, int[] colors, float drawScale)
        {
            float scale = e.Scale * drawScale;
            var drawPos = e.DisplayArea.Location + (e.DisplayArea.Size - new Vector2(Tile.Width, Tile.Height) * scale) / 2;
            // After centering a tile-sized area in the element, shifts it a quarter tile left and
            // three quarters of a tile down.
            drawPos += new Vector2(-Tile.Width / 4, Tile.Height * 0.75f) * scale;

            // Draws a horizontal run from (0,0) to (1,0) on floor 0 with both poles, seen with the
            // camera facing Up.
            this.Draw(time, batch, map, Point.Zero, new Point(1, 0), 0, drawPos, false, scale, true, true, colors, Direction2.Up);
        }

        public static FenceType Register(FenceType type)
        {
            SaveHandler.EnsureModdedName(type.Name);

            // Add throws if the name is already registered.
            FenceType.PrivateTypes.Add(type.Name, type);
            return type;
        }

        /// <summary>
        /// Each camera case sets the signs: x moves a quarter tile either way, y stays or moves
        /// half a tile down, and depth shifts by 0.01 either way. In the default case (Up) with
        /// negative and vertical both false, offsetMod is (1,1) and depthMod is -1. That gives an
        /// offset of (Tile.Width/4, Tile.Height/2)*scale and a depth offset of +0.01.
        /// </summary>
        private static (Vector2 posOffset, float depthOffset) GetPoleOffset(bool negative, bool vertical, float scale, Direction2 cameraRotation)
        {
            Vector2 offsetMod;
            int depthMod;
            switch (cameraRotation)
            {
                case Direction2.Right:
                    (offsetMod, depthMod) = (new(negative ? 1 : -1, vertical != negative ? 1 : 0), vertical == negative ? 1 : -1);
                    break;
                case Direction2.Down:
                    (offsetMod, depthMod) = (new(vertical == negative ? -1 : 1, negative ? 1 : 0), negative ? -1 : 1);
                    break;
                case Direction2.Left:
                    (offsetMod, depthMod) = (new(negative ? -1 : 1, vertical == negative ? 1 : 0), vertical != negative ? 1 : -1);
                    break;
                default:
                    (offsetMod, depthMod) = (new(vertical != negative ? -1 : 1, negative ? 0 : 1), negative ? 1 : -1);
                    break;
            }

            return (new Vector2(Tile.Width / 4, Tile.Height / 2) * offsetMod * scale, depthMod * -0.01f);
        }
    }
}
