/*
 * Describes one placed roof: its RoofType, wallpaper, one color index per layer, rotation, tile
 * area and floor, all saved through data contract serialization. Validate has to run after loading
 * to fill in defaults and carry the older single Color value over into Colors. Price and gable
 * geometry are computed by the RoofType from this roof's area and rotation.
 */
using System;
using System.Runtime.Serialization;
using MLEM.Misc;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;
using TinyLife.Utilities;

namespace TinyLife.World
{
    [DataContract]
    public class Roof
    {
        [DataMember]
        public readonly RoofType Type;
        [DataMember]
        public Wallpaper Wallpaper;
        [DataMember]
        public int[] Colors { get; private set; }
        [DataMember]
        public Direction2 Rotation { get; internal set; }
        [DataMember]
        public Rectangle Area { get; internal set; }
        [DataMember]
        public int? Floor { get; internal set; }

        /// <summary>
        /// Only read in Validate, where a save without a Colors array gets this value as its single
        /// layer.
        /// </summary>
        [DataMember(EmitDefaultValue = false), Obsolete("Use the new Colors array instead")]
        public readonly int Color;

        public Roof(RoofType type, Rectangle area, int? floor, Direction2 rotation, int[] colors)
        {
            this.Type = type;
            this.Area = area;
            this.Floor = floor;
            this.Rotation = rotation;
            this.Colors = colors;
            this.Wallpaper = Wallpaper.Wallpapers["Default"][0];
        }

        public float GetPrice() => this.Type.GetPrice(this.Area);

        /// <summary>
        /// Validates all the loaded data
        /// </summary>
        public bool Validate()
        {
            if (this.Wallpaper == null)
                this.Wallpaper = Wallpaper.Wallpapers["Default"][0];
#pragma warning disable CS0618
            if (this.Colors == null)
                this.Colors = new[] {this.Color};
#pragma warning restore
            // A roof loaded without a floor is placed on floor 1.
            this.Floor ??= 1;

            // The defaults above are filled in before this check, so a missing type is the only
            // thing that makes a loaded roof invalid.
            return this.Type != null;
        }

        public (Vector2 offset, float layer) GetRoofAttachedFurnitureOffset(Vector2 position)
        {
            var offset = this.Type.GetGableOffset(this.Area, this.Rotation, position.ToPoint());
            // Lifts the item by half a tile plus half a tile per gable step, and raises its layer
            // with the step. For a gable offset of 2 this gives an upward shift of 1.5 tile
            // heights and a layer of 0.0103.
            return (-new Vector2(0, Tile.Height * 0.5f + offset * (Tile.Height / 2f)), (offset + 1) * 0.0001f + 0.01f);
        }
    }
}
