/*
 * Finished food item that draws its food type's texture with a tint that depends on quality. It
 * can also draw a candle overlay with rising particles, and it adds expiration and intolerance
 * text to its description. Draw, Update and GetDescription each run FoodTypedItem's version first.
 * GetDisplayName formats a furniture name with the food's display name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using MLEM.Graphics;
using MLEM.Misc;
using TinyLife.Skills;
using TinyLife.Utilities;

namespace TinyLife.Objects
{
    public class Food : FoodTypedItem
    {
        /// <summary>
        /// Left out of saved data when false.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool HasCandle;

        /// <summary>
        /// Remaining amount of food, starting at 100.
        /// </summary>
        [DataMember]
        public float FoodLeft = 100;

        public Food(Guid id, FurnitureType type, int[] colors, TinyLife.World.Map map, Vector2 pos, float floor) : base(id, type, colors, map, pos, floor)
        {
        }

        public override void Draw(GameTime time, object batch, Vector2 pos, float floor, Vector2 drawPos, Color? overrideColor, 
            Direction2 rotation, int[] colors, float drawScale, bool pivot, ParentInfo parent, float depthOffset, List<StaticSpriteBatch.Item> items)
        {
            base.Draw(time, batch, pos, floor, drawPos, overrideColor, rotation, colors, drawScale, pivot, parent, depthOffset, items);

            if (this.FoodType == null)
                return;

            var newDrawPos = drawPos;
            if (pivot)
                newDrawPos -= this.Type.GetReferenceTexture(rotation).PivotPixels;
            // Tint priority is overrideColor first. Otherwise the food type's color is multiplied
            // by DarkKhaki when expired, by SlateGray when quality is below Average, and by White
            // (leaving it unchanged) in all other cases.
            var color = overrideColor ?? this.FoodType.Color.Multiply(this.Expired ? Color.DarkKhaki : (this.Quality < TinyLife.Skills.Quality.Average ? Color.SlateGray : Color.White));
            // The texture varies with ServingSize.
            var tex = this.FoodType.GetTexture(this.ServingSize);
            // Food and candle use depth offsets 0.01 and 0.02 above the base furniture, so the
            // candle overlay sits on the food.
            this.Type.DrawColumns(this.Map, pos, floor, batch, newDrawPos, rotation, tex, color, drawScale, items, pivot, parent, depthOffset + 0.01f, SpriteEffects.None);
            if (this.HasCandle)
            {
                var overlayTex = FurnitureType.GetTexture("CandleOverlay");
                this.Type.DrawColumns(this.Map, pos, floor, batch, newDrawPos, rotation, overlayTex, color, drawScale, items, pivot, parent, depthOffset + 0.02f, SpriteEffects.None);
            }
        }

        public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
        {
            base.Update(time, passedInGame, speedMultiplier);

            // About 15% of updates spawn a one-second candle particle, and only while the item is
            // in the world. The particle starts at a small random camera offset, drifts with a
            // small negative camera motion, grows to 0.75 scale and shrinks back.
            if (this.HasCandle && Furniture.Random.NextSingle() <= 0.15f && this.IsInWorld)
            {
                Particle.Spawn(this.Map, this.Position, p => new Particle(TextureHandler.ParticleTexture[5, 0], TimeSpan.FromSeconds(1), p, this.Floor)
                {
                    CameraOffset = new Vector2(Furniture.Random.NextSingle(-0.1f, 0.1f), Furniture.Random.NextSingle(-0.1f, 0.1f)),
                    CameraMotion = new Vector2(-0.0025f * Furniture.Random.NextSingle(1, 1.5f), -0.0025f * Furniture.Random.NextSingle(1, 1.5f)),
                    DrawOffset = new Vector2(0, -TinyLife.World.Tile.Height * 0.425f),
                    ScaleFunction = Easings.AndReverse(Easings.ScaleOutput(Easings.InOutSine, 0, 0.75f)),
                    ParentInfo = this.ParentInfo,
                    DepthOffset = 0.025f
                });
            }
        }

        public override void GetDescription(List<string> description, bool forHoverInfo)
        {
            base.GetDescription(description, forHoverInfo);

            // An expired item says so. Otherwise a set expiration time shows ExpirationTime minus
            // map time, for example 2.5 hours for expiry at 10:00 and map time 7:30. A zero
            // expiration time adds nothing.
            if (this.Expired)
                description.Add(Localization.Get(LnCategory.Ui, "Expired"));
            else if (this.ExpirationTime != TimeSpan.Zero)
                description.Add(Localization.Get(LnCategory.Ui, "ExpiresIn", (this.ExpirationTime - this.Map.Time).ToSimpleLocalizedString()));

            // Without a food type there are no intolerances to describe.
            if (this.FoodType == null)
                return;
            // Intolerance lines are joined with newlines into one entry, which is added only when
            // it is not empty.
            var intolerances = string.Join('\n', this.FoodType.GetIntolerancesDescription(true));
            if (intolerances.Length > 0)
                description.Add(intolerances);
        }

        /// <summary>
        /// Fills the {0} placeholder of original with the food's display name. It falls back to the
        /// localized "Food" when instance is not a Food or has no food type.
        /// </summary>
        internal static string GetDisplayName(string original, Furniture instance)
            => string.Format(original, (instance as Food)?.FoodType?.DisplayName ?? Localization.Get(LnCategory.Ui, "Food"));
    }
}
