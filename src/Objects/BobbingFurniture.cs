/*
 * Shifts the draw position vertically with in-game time before the normal furniture draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Graphics;
using MLEM.Misc;
using MLEM.Textures;
using TinyLife.World;

namespace TinyLife.Objects;

/// <summary>
/// Furniture that gently moves up and down over time
/// </summary>
class BobbingFurniture : Furniture
{
    public BobbingFurniture(Guid id, FurnitureType type, int[] colors, Map map, Vector2 pos, float floor) : base(id, type, colors, map, pos, floor) { }

    public override void Draw(GameTime time, object batch, Vector2 pos, float floor, Vector2 drawPos, Color? overrideColor, Direction2 rotation, int[] colors,
        float drawScale, bool pivot, ParentInfo parent, float depthOffset, System.Collections.Generic.List<StaticSpriteBatch.Item> items)
    {
        // The sine of twice the total in-game minutes lies in [-1, 1]. Rounding it leaves -1, 0 or
        // 1, so the sprite moves by at most one pixel. drawPos is a struct parameter, so only this
        // call's copy changes.
        drawPos.Y += MathF.Round(MathF.Sin((float)this.Map.Time.TotalMinutes * 2));

        base.Draw(time, batch, pos, floor, drawPos, overrideColor, rotation, colors, drawScale, pivot, parent, depthOffset, items);
    }
}
