/*
 * Wall hanging that loads an extra overlay texture from its type name when it is constructed. When
 * drawn, it renders that overlay through the type's column drawing just behind the normal
 * furniture sprite. It mirrors the overlay for the Up and Down rotations.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Graphics;
using MLEM.Misc;
using MLEM.Textures;
using TinyLife.World;

namespace TinyLife.Objects;

public class OverlayWallHanging : Furniture
{
    private readonly TextureRegion overlay;

    public OverlayWallHanging(System.Guid id, FurnitureType type, int[] colors, Map map, Vector2 pos, float floor) : base(id, type, colors, map, pos, floor)
    {
        this.overlay = FurnitureType.GetTexture(type.Settings.Name, true);
    }

    public override void Draw(GameTime time, object batch, Vector2 pos, float floor, Vector2 drawPos, Color? overrideColor, Direction2 rotation, int[] colors, float drawScale, bool pivot, ParentInfo parent, float depthOffset, System.Collections.Generic.List<StaticSpriteBatch.Item> items)
    {
        Vector2 pivotOffset = drawPos;
        if (pivot)
        {
            // The pivot shift applies only to the overlay. Base.Draw still receives the unshifted
            // drawPos.
            pivotOffset -= this.Type.GetReferenceTexture(rotation).PivotPixels;
        }

        SpriteEffects effect = rotation == Direction2.Up || rotation == Direction2.Down ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
        // A depth offset 0.01 below the base sprite keeps the overlay behind it. Without an
        // override colour it is drawn untinted.
        this.Type.DrawColumns(this.Map, pos, floor, batch, pivotOffset, rotation, this.overlay, overrideColor ?? Color.White, drawScale, items, pivot, parent, depthOffset - 0.01f, effect);
        base.Draw(time, batch, pos, floor, drawPos, overrideColor, rotation, colors, drawScale, pivot, parent, depthOffset, items);
    }
}
