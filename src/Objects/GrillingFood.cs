/*
 * Draws a grill furniture piece and, once it holds a food type, the food's sprite for the current
 * serving size on top of it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Graphics;
using MLEM.Misc;
using TinyLife.World;

namespace TinyLife.Objects
{
    internal class GrillingFood : FoodTypedItem
    {
        public GrillingFood(Guid id, FurnitureType type, int[] colors, Map map, Vector2 pos, float floor) : base(id, type, colors, map, pos, floor)
        {
        }

        public override void Draw(GameTime time, object batch, Vector2 pos, float floor, Vector2 drawPos, Color? overrideColor, Direction2 rotation, int[] colors, float drawScale, bool pivot, ParentInfo parent, float depthOffset, List<StaticSpriteBatch.Item> items)
        {
            base.Draw(time, batch, pos, floor, drawPos, overrideColor, rotation, colors, drawScale, pivot, parent, depthOffset, items);

            if (base.FoodType == null)
                return;

            var pivotPos = drawPos;
            // When pivoting, the position is moved back by the reference texture's pivot for this
            // rotation.
            if (pivot)
                pivotPos -= base.Type.GetReferenceTexture(rotation).PivotPixels;

            // An override color, such as for held objects or previews, replaces the food's own
            // color.
            var color = overrideColor ?? base.FoodType.Color;

            // The extra 0.01 depth offset places the food just in front of the furniture drawn by
            // the base call.
            base.Type.DrawColumns(this.Map, pos, floor, batch, pivotPos, rotation, base.FoodType.GetTexture(this.ServingSize), color, drawScale, items, pivot, parent, depthOffset + 0.01f, SpriteEffects.None);
        }
    }
}
