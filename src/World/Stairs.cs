/*
 * Represents one placed staircase on a map. It holds the tile position, floor, upward rotation,
 * type, color indices and optional wallpaper, and saves them through its data-member properties
 * and fields. Geometry helpers derive the two-tile footprint and the tiles where the stairs are
 * entered from below and above. Drawing turns the logical rotation into a camera-relative one,
 * computes a screen position, and passes everything to the stairs type. That call needs the map
 * set by the constructor or by Validate.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MLEM.Data;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Textures;
using Newtonsoft.Json;
using System.Linq;
using System.Runtime.Serialization;
using MLEM.Data.Json;
using MLEM.Ui.Elements;
using TinyLife.Objects;
using TinyLife.Tools;
using TinyLife.Utilities;

namespace TinyLife.World
{
    [DataContract]
    public class Stairs : JsonTypeSafeGenericDataHolder
    {
        /// <summary>
        /// The length of the stairs' main body in tiles, NOT including the landing tile
        /// </summary>
        public const int LengthTiles = 2;

        /// <summary>
        /// The position in tiles
        /// </summary>
        [DataMember]
        public Point Position { get; internal set; }

        /// <summary>
        /// The floor that will be used when drawing. Also corresponds to <see cref="MapObject.Floor"/>
        /// </summary>
        [DataMember]
        public int Floor { get; internal set; }

        /// <summary>
        /// The rotation. This is the direction the stairs go <b>up</b> in
        /// </summary>
        [DataMember]
        public Direction2 Rotation { get; internal set; }

        [DataMember]
        public readonly StairsType Type;

        /// <summary>
        /// One color index per entry of the type's ColorSchemes, read by position when drawing.
        /// </summary>
        [DataMember]
        public readonly int[] Colors;

        [DataMember]
        public Wallpaper Wallpaper;

        public Rectangle Area => GetArea(this.Position, this.Rotation);

        /// <summary>
        /// The tile just before the bottom step, one tile opposite to Rotation.
        /// </summary>
        public Point BottomEntryPosition => this.Position + Direction2Helper.Offset(this.Rotation.Opposite());
        
        /// <summary>
        /// Two tiles along Rotation, which is the first tile past the end of Area.
        /// </summary>
        public Point TopEntryPosition => this.Position + Direction2Helper.Offset(this.Rotation).Multiply(2);

        /// <summary>
        /// This is not a data member, so it is not saved; Validate sets it again and Draw depends
        /// on it.
        /// </summary>
        private Map map;

        public Stairs(StairsType type, int[] colors, Map map, Point position, int floor, Direction2 rotation)
        {
            this.Type = type;
            this.Colors = colors;
            this.map = map;
            this.Position = position;
            this.Floor = floor;
            this.Rotation = rotation;

            if (type != null && type.HasWallpaper)
                this.Wallpaper = Wallpaper.Wallpapers["Default"][0];
        }

        /// <summary>
        /// Returns false if no type is set. Otherwise it rebinds the map and makes the wallpaper
        /// agree with the type, giving the default one when the type supports wallpaper and
        /// clearing it when it does not.
        /// </summary>
        public bool Validate(Map map)
        {
            if (this.Type == null)
                return false;

            this.map = map;

            if (this.Type.HasWallpaper)
            {
                if (this.Wallpaper == null)
                    this.Wallpaper = Wallpaper.Wallpapers["Default"][0];
            }
            else
            {
                this.Wallpaper = null;
            }

            return true;
        }

        public void Draw(GameTime time, SpriteBatch batch, Color? overrideColor = null)
        {
            var visualRotation = Direction2Helper.RotateBy(this.Rotation, Options.Instance.CameraRotation);
            // The draw position uses the camera-relative rotation, while the type also gets the
            // logical rotation for map lookups.
            var drawPos = GetDrawPos(this.Position, this.Floor, visualRotation);

            this.Type.Draw(time, batch, this.map, this.Position, this.Floor, drawPos, this.Rotation, visualRotation, this.Colors, this.Wallpaper, overrideColor: overrideColor);
        }

        /// <summary>
        /// Union of two single tiles: position (3,5) with an offset of (1,0) gives a 2x1 rectangle
        /// at (3,5), while an offset of (-1,0) makes it start at (2,5).
        /// </summary>
        public static Rectangle GetArea(Point position, Direction2 rotation) => Rectangle.Union(new Rectangle(position, new Point(1)), new Rectangle(position + Direction2Helper.Offset(rotation), new Point(1)));

        internal static Vector2 GetDrawPos(Point position, int floor, Direction2 rotation)
        {
            var ret = position.ToVector2().ToScreenPos(floor);
            Vector2 offset;

            switch (rotation)
            {
                case Direction2.Right:
                    offset = new Vector2(4, 2);
                    break;
                case Direction2.Down:
                    offset = new Vector2(4, 2);
                    break;
                case Direction2.Left:
                    offset = new Vector2(5, 2);
                    break;
                default:
                    offset = new Vector2(4, 3);
                    break;
            }

            // Shifts the tile's screen position back by a per-rotation amount converted to screen
            // space at floor 0; Right and Down share one amount, and Up falls to the default.
            return ret - offset.ToScreenPos(0, false, false, false);
        }
    }
}
