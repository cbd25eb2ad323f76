/*
 * Base for furniture that carries a food type, a serving size and an optional expiration time.
 * Expired is derived from ExpirationTime and the map time. Validate rejects items with no food
 * type, and Update spawns occasional particles from expired items.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Misc;
using TinyLife.Skills;
using TinyLife.Utilities;

namespace TinyLife.Objects
{
    public class FoodTypedItem : Furniture, IUpdatingObject
    {
        [DataMember]
        public FoodType FoodType;

        [DataMember]
        public TimeSpan ExpirationTime;
        /// <summary>
        /// A zero ExpirationTime means the item never expires; otherwise it expires once the map
        /// time reaches that value.
        /// </summary>
        public bool Expired => this.ExpirationTime != TimeSpan.Zero && this.Map.Time >= this.ExpirationTime;

        [DataMember]
        public int ServingSize = 1;

        public FoodTypedItem(Guid id, FurnitureType type, int[] colors, TinyLife.World.Map map, Vector2 pos, float floor) : base(id, type, colors, map, pos, floor)
        {
        }

        /// <summary>
        /// An item without a food type fails validation regardless of the base checks.
        /// </summary>
        public override bool Validate()
            => this.FoodType != null && base.Validate();

        public override void GetDescription(List<string> description, bool forHoverInfo)
        {
            // Hover info starts with the food's name, tagged InProgress for any item that is not a
            // Food.
            if (forHoverInfo && this.FoodType != null)
            {
                var invoke = this.FoodType.DisplayName;

                if (this is not Food)
                    invoke += " (" + Localization.Get(LnCategory.Ui, "InProgress") + ")";
                description.Add(invoke);
            }
            base.GetDescription(description, forHoverInfo);
        }

        public virtual void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
        {
            // About 5% of updates on an expired item in the world spawn a particle that lasts 2 to
            // 4 seconds.
            if (this.Expired && Furniture.Random.NextSingle() <= 0.05f && this.IsInWorld)
            {
                Particle.Spawn(this.Map, this.Position, p => new Particle(TextureHandler.ParticleTexture[3, 0], TimeSpan.FromSeconds(Furniture.Random.NextSingle(2, 4)), p, this.Floor)
                {
                    CameraOffset = new Vector2(Furniture.Random.NextSingle(-0.1f, 0.1f), Furniture.Random.NextSingle(-0.1f, 0.1f)),
                    CameraMotion = new Vector2(-0.0025f * Furniture.Random.NextSingle(1, 1.5f), -0.0025f * Furniture.Random.NextSingle(1, 1.5f)),
                    DrawOffset = new Vector2(0, -TinyLife.World.Tile.Height * 0.1f),
                    ScaleFunction = Easings.AndReverse(Easings.ScaleOutput(Easings.InOutSine, 0, 0.75f)),
                    ParentInfo = this.ParentInfo,
                    DepthOffset = 0.015f
                });
            }
        }
    }
}
